namespace Device.Sip.Client
{
    public static class PortSipSettings
    {
        /// <summary>
        /// A body that still starts with this is a multipart body whose boundary was not split off.
        /// </summary>
        public const string ContentPrefix = "--";
    }
}
