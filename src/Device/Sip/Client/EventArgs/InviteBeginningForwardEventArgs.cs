/*
 * Session event data for an invite being forwarded, with its forward target.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteBeginningForwardEventArgs : SessionEventArgs
    {
        public string ForwardTo { get; set; }
    }
}
