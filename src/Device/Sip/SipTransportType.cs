namespace Device.Sip
{
    /// <summary>
    /// The SIP transport an account's custom data asks for.
    /// </summary>
    public enum SipTransportType
    {
        Udp,
        Tcp,
        Tls
    }
}
