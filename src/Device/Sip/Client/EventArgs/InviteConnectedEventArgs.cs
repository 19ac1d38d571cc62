/*
 * Session event data for a connected invite, with no added members.
 */
namespace Device.Sip.Client.EventArgs
{
    public class InviteConnectedEventArgs : SessionEventArgs
    {
    }
}
