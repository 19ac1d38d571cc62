/*
 * Session event data for a closed invite, adding nothing to its base.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteClosedEventArgs : SessionEventArgs
    {
    }
}
