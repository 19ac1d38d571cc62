/*
 * Base event data for a session: the SIP message and the session id.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class SessionEventArgs : System.EventArgs
    {
        public SipMessage SipMessage { get; set; }
        public int SessionId { get; set; }
    }
}
