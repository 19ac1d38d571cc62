/*
 * Session event data for an invite. It holds caller and callee names and addresses, and the codec
 * names as single strings. It also has flags for audio, video and early media, and the status
 * text, code and reason, all as plain settable properties.
 */
using System;

namespace Device.Sip.Client.EventArgs
{
    public class InviteEventArgs : SessionEventArgs
    {
        public string CallerDisplayName { get; set; }
        public string Caller { get; set; }
        public string CalleeDisplayName { get; set; }
        public string Callee { get; set; }
        public string AudioCodecNames { get; set; }
        public string VideoCodecNames { get; set; }
        public bool ExistsAudio { get; set; }
        public bool ExistsVideo { get; set; }
        public bool ExistsEarlyMedia { get; set; }
        public string StatusText { get; set; }
        public int StatusCode { get; set; }
        public string Reason { get; set; }
    }
}
