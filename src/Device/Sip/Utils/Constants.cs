namespace Device.Sip.Utils
{
    /// <summary>
    /// Fixed values of the SIP client, and the branding keys its load defaults are read from.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Binding to every local address lets the engine pick the interface that reaches the server.
        /// </summary>
        public const string AnySourceIp = "0.0.0.0";

        public const string AgentString = "Device.Sip";

        public const string DEFAULT_REGISTER_TIMER = "sipRegisterTimer";
        public const string DEFAULT_EnableRport = "sipEnableRport";
        public const string DEFAULT_ENABLE_PRACK = "sipEnablePrack";
        public const string DEFAULT_Enable3GppTags = "sipEnable3GppTags";
        public const string DEFAULT_ENABLE_EARLY_MEDIA = "sipEnableEarlyMedia";
    }

    /// <summary>
    /// Header names as RFC 3261 and its extensions spell them; lookups ignore case.
    /// </summary>
    public static class SipHeaders
    {
        public const string To = "To";
        public const string From = "From";
        public const string PAssertedIdentity = "P-Asserted-Identity";
        public const string CallInfo = "Call-Info";
        public const string UserAgent = "User-Agent";
        public const string Server = "Server";
        public const string ContentType = "Content-Type";
        public const string ContentLength = "Content-Length";
        public const string ContentId = "Content-ID";
    }

    /// <summary>
    /// The MIME types of the XML parts a multipart NOTIFY carries.
    /// </summary>
    public static class SipContentType
    {
        public const string RlmiXml = "application/rlmi+xml";
        public const string DialogInfoXml = "application/dialog-info+xml";
    }
}
