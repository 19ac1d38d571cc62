/*
 * Applies audio settings to the live client, if any, on the UI context, filtered by the account's
 * codecs. The settings are stored on the device whether or not a client exists, so a rebuilt
 * client and the ringer use them later.
 */
using System.Threading.Tasks;
using UC.Common.Device;
using UC.Common.Device.Features;

namespace Device.Sip
{
    partial class SipDevice
    {
        /// <summary>
        ///     Handles audio setup.
        /// </summary>
        private class AudioFeature : Feature<SipDevice>, IAudioFeature
        {
            public AudioFeature(SipDevice device) : base(device)
            {
            }

            public Task Setup(AudioInfo info)
            {
                return Device.ClientLock.ReaderLock(async client =>
                {
                    if (client != null)
                    {
                        await SetupAudioInUiThread(client, info, Device.Account?.RtpCodecs);
                    }

                    Device._audioInfo = info;
                }, false);
            }
        }
    }
}
