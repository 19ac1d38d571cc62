/*
 * Session event data for a rejected refer, with its reason and code.
 */
namespace Device.Sip.Client.EventArgs
{
    public class ReferRejectedEventArgs : SessionEventArgs
    {
        public string Reason { get; set; }
        public int Code { get; set; }
    }
}
