/*
 * Session event data for an invite in trying state, adding no members.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteTryingEventArgs : SessionEventArgs
    {
    }
}
