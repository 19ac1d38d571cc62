/*
 * Settings for loading a SIP client, as plain settable properties. Defaults are proxy port 5060,
 * the any-source IP constant, info log level and the agent string constant. The register timer and
 * four feature flags are read from the current branding each time an instance is built, converted
 * with ToSafe against the fallback written beside each. Properties with no initializer start at
 * null, 0 or false.
 */
using Device.Sip.Utils;
using PortSIP;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Extensions;

namespace Device.Sip.Client
{
    public class SipClientLoadInfo
    {
        public string DisplayName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Ext { get; set; }
        public string Proxy { get; set; }
        public int ProxyPort { get; set; } = 5060;
        public string StunServer { get; set; }
        public int StunServerPort { get; set; }
        public string SourceIp { get; set; } = Constants.AnySourceIp;
        public string BlfUser { get; set; }
        public TRANSPORT_TYPE TransportType { get; set; }
        public PORTSIP_LOG_LEVEL LogLevel { get; set; } = PORTSIP_LOG_LEVEL.PORTSIP_LOG_INFO;
        public string AgentString { get; set; } = Constants.AgentString;
        /// <summary>
        /// Read at construction, so a later branding change does not reach an existing instance.
        /// </summary>
        public int RegisterTimer { get; set; } = Branding.Current.GetString(Constants.DEFAULT_REGISTER_TIMER).ToSafe(120);
        public bool EnableRport { get; set; } = Branding.Current.GetString(Constants.DEFAULT_EnableRport).ToSafe(false);
        public bool EnablePrack { get; set; } = Branding.Current.GetString(Constants.DEFAULT_ENABLE_PRACK).ToSafe(false);
        public bool Enable3GppTags { get; set; } = Branding.Current.GetString(Constants.DEFAULT_Enable3GppTags).ToSafe(false);
        public bool EnableEarlyMedia { get; set; } = Branding.Current.GetString(Constants.DEFAULT_ENABLE_EARLY_MEDIA).ToSafe(false);
        public bool RtpSecure { get; set; }
        public int RtpPortStart { get; set; }
        public int RtpPortEnd { get; set; }
    }
}
