/*
 * Exception for a numeric SIP error code, kept in ErrorCode and formatted into the message.
 */
using System;

namespace Device.Sip.Client.Exceptions
{
    public class SipException : Exception
    {
        public SipException(int ec)
            : base(string.Format(Strings.ERROR_Device_Sip_Client_Exception_ErrorCode, ec))
        {
            this.ErrorCode = ec;
        }

        public int ErrorCode { get; set; }
    }
}
