/*
 * Event data for a registration result: status text, status code and the parsed SIP message. These
 * are read-only and set once in the constructor. It derives from System.EventArgs directly, so
 * unlike the session events it has no session id.
 */
using System;
using System.Text;

namespace Device.Sip.Client.EventArgs
{
    public class RegisterEventArgs : System.EventArgs
    {
        private readonly int _callbackIndex;
        private readonly int _callbackObject;
        private readonly string _statusText;
        private readonly int _statusCode;
        private readonly SipMessage _message;

        /// <summary>
        /// The builder is parsed into a SipMessage here by that class's implicit operator, and a
        /// null builder throws at that point.
        /// </summary>
        public RegisterEventArgs(String statusText, int statusCode, StringBuilder sipMessage)
        {
            this._statusText = statusText;
            this._statusCode = statusCode;
            this._message = sipMessage;
        }

        public int CallbackIndex
        {
            get { return _callbackIndex; }
        }

        public int CallbackObject
        {
            get { return _callbackObject; }
        }

        public string StatusText
        {
            get { return _statusText; }
        }

        public int StatusCode
        {
            get { return _statusCode; }
        }

        public SipMessage SipMessage
        {
            get { return _message; }
        }
    }
}
