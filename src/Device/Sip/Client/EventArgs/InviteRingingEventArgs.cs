/*
 * Session event data for a ringing invite, with status text and code.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteRingingEventArgs : SessionEventArgs
    {
        public string StatusText { get; set; }

        public int StatusCode { get; set; }
    }
}
