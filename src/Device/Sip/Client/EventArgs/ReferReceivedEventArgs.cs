/*
 * Session event data for a received refer: its id, from and to.
 */
namespace Device.Sip.Client.EventArgs
{
    public class ReferReceivedEventArgs : SessionEventArgs
    {
        public int ReferId { get; set; }
        public string From { get; set; }
        public string To { get; set; }
    }
}
