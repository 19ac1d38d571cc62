/*
 * Stores a fixed network interface choice on the device for the next registration pass to compare
 * and bind to. Null or auto-detect settings are ignored and leave any earlier choice in place.
 */
using UC.Common.Device.Features;

namespace Device.Sip
{
    partial class SipDevice
    {
        /// <summary>
        ///     Handles network setup.
        /// </summary>
        private class NetworkFeature : Feature<SipDevice>, INetworkFeature
        {
            public NetworkFeature(SipDevice device) : base(device)
            {
            }

            public void Setup(UC.Common.Device.NetworkInfo info)
            {
                if (info?.IsAutoDetect ?? true)
                {
                    // no-op
                }
                else
                {
                    Device._networkInfo = info;
                }
            }
        }
    }
}
