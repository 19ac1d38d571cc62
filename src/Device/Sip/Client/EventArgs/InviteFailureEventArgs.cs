/*
 * Session event data for a failed invite, with its reason and status code.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteFailureEventArgs : SessionEventArgs
    {
        public string Reason { get; set; }

        public int StatusCode { get; set; }
    }
}
