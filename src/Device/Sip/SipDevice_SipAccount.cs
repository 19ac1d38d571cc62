/*
 * Holds one SIP account: the device load info exposed as typed properties, plus a list of proxy
 * endpoints resolved once at load. LoadAccountAsync queries DNS SRV records for UDP SIP on the
 * host's domain and falls back to the host and port themselves. NextProxy then walks that list
 * round-robin, once per client build. Custom data entries are looked up and converted on every
 * read, with fallbacks when they are absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Heijden.DNS;
using Heijden.Dns.Portable;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Device;
using UC.Common.Extensions;

namespace Device.Sip
{
    partial class SipDevice
    {
        /// <summary>
        /// Instances come only from LoadAccountAsync, since the constructor is private.
        /// </summary>
        private class SipAccount
        {
            public string UserName => LoadInfo.Username;
            public string InternalTel => LoadInfo.InternalTel;
            public string ExternalTel => LoadInfo.ExternalTel;
            public string OwnerName => LoadInfo.OwnerName;
            public string Extension => LoadInfo.Extension;

            public string Password => LoadInfo.Password;
            public string Domain => LoadInfo.Domain;

            /// <summary>
            /// Never empty: it holds either the SRV targets sorted by priority, then weight, or the
            /// single host fallback.
            /// </summary>
            public Tuple<string, int>[] ProxyList { get; }

            /// <summary>
            /// Index of the next proxy to hand out; it wraps back to 0 once it passes the end.
            /// </summary>
            private int _currentEndpointIndex;

            private SipAccount(DeviceLoadInfo loadInfo, Tuple<string, int>[] proxyList)
            {
                LoadInfo = loadInfo;
                ProxyList = proxyList;
            }

            public static async Task<SipAccount> LoadAccountAsync(DeviceLoadInfo info)
            {
                // A DNS server set in branding, queried on port 53, replaces the default resolver.
                var dnsAddress = Branding.Current.GetString("serverDnsAddress");
                var resolver = !dnsAddress.IsNullOrEmpty()
                    ? new Resolver(dnsAddress, 53)
                    : new Resolver();
                var serverUri = new Uri($"sip://{info.Host}");
                var domain = serverUri.Host;
                var port = serverUri.IsDefaultPort ? info.Port ?? 5060 : serverUri.Port;
                // Only the _sip._udp service is queried, whatever transport the account is
                // configured for.
                var response = await resolver.Query($"_sip._udp.{domain}", QType.SRV, QClass.IN);

                var targetEndpoints = new List<Tuple<string, int>>();

                // The fallback is used both when the query reports an error and when it returns no
                // SRV records.
                if (string.IsNullOrEmpty(response.Error) && response.RecordsSRV.Any())
                {
                    var rawEndpoints = response.RecordsSRV;
                    targetEndpoints.AddRange(rawEndpoints
                        .OrderBy(k => k.PRIORITY).ThenBy(k => k.WEIGHT).Select(k => new Tuple<string, int>( k.TARGET, k.PORT)));
                }
                else
                {
                    targetEndpoints.Add(new Tuple<string, int>(domain, port));
                }

                // A missing domain is filled in on the load info itself with the host's domain.
                if (info.Domain == null)
                {
                    info.Domain = domain;
                }

                return new SipAccount(info, targetEndpoints.ToArray());
            }

            /// <summary>
            /// Example: with three proxies, successive calls return entries 0, 1, 2, 0 and so on.
            /// </summary>
            public Tuple<string, int> NextProxy()
            {
                if (this._currentEndpointIndex >= this.ProxyList.Length)
                {
                    _currentEndpointIndex = 0;
                }

                var result = ProxyList[this._currentEndpointIndex];

                this._currentEndpointIndex++;
                
                return result;
            }

            public DeviceLoadInfo LoadInfo { get; }

            /// <summary>
            /// Missing custom data, a missing key or a value that cannot be converted all give UDP.
            /// </summary>
            public SipTransportType TransportType => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipTransportType, null)
                .ToSafeEnum(SipTransportType.Udp) ?? SipTransportType.Udp;

            public string BlfUser => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipClientElmevelUserAgent, null);

            public bool RtpSecure => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipRtpSecureEnabled, null)
                .ToSafe(false) ?? false;
            
            public string RtpCodecs => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipCodecs, null);

            public int RtpPortStart => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipRtpPortStart, null)
                .ToSafe(0) ?? 0;

            public int RtpPortEnd => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipRtpPortEnd, null)
                .ToSafe(0) ?? 0;

            public bool StripNonDigits => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.SipTransportEncryptEnabled, null)
                .ToSafe(false) ?? false;

            public AudioInfo AudioInfo => LoadInfo.AudioInfo;

            public NetworkInfo NetworkInfo => LoadInfo.NetworkInfo;

            public string DialPrefix => LoadInfo.CustomData?
                .GetValueOrDefault(CustomDataKeys.VoicemailPennyToneText, null);
        }
    }
}
