/*
 * Provides the video feature for the SIP device, which GetFeature returns for the video feature
 * type. Every member here has an empty body, so setup and local or remote video requests return
 * without effect. Whether an outgoing call asks for video is decided separately by the branding
 * flag that InnerMakeCallAsync passes to the client.
 */
using System;
using UC.Common;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Graphics.Primitives;

namespace Device.Sip
{
    partial class SipDevice
    {
        private class VideoFeature : Feature<SipDevice>, IVideoFeature
        {
            public VideoFeature(SipDevice device) : base(device)
            {
            }

            public void Setup(string cameraId, VideoCodecs codecs, UcSizeF resolution)
            {
            }

            public void AcceptRemoteVideo(Call call, IntPtr hWnd)
            {
            }

            public void ChangeRemoteVideoBitrate(Call call, int bitrateKbps)
            {
            }

            public void StartLocalVideo(IntPtr local)
            {
            }

            public void StopLocalVideo()
            {
            }

            public void SendVideo(Call call)
            {
            }

            public void StopVideo(Call call)
            {
            }
        }
    }
}
