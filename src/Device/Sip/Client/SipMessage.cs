/*
 * Parses SIP message text into a prefix, headers and body as SipParser returns them, plus extra
 * parts split off at a fixed boundary string. Each non-blank part after the first becomes an
 * Extra. Its body is deserialized into the list or dialoginfo types when its content type is in
 * Extra's map. Contact accessors pull a display name and address out of From, To and the asserted
 * identity header with one regex.
 */
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using Device.Sip.Utils;
using UC.Common.Extensions;
using UC.Common.Logging;

namespace Device.Sip.Client
{
    public class SipMessage
    {
        public const string UniqueBroadWorksBoundarySeparator = "--UniqueBroadWorksBoundary";
        public const string WrongUniqueBroadWorksBoundarySeparator = "--UniqueBroadWorksBoundary--";
        private readonly string _raw;
        private readonly string _prefix;
        private readonly string _body;
        private readonly NameValueCollection _headers;
        private readonly List<Extra> _extras = new List<Extra>();

        /// <summary>
        /// Parses the builder's whole text on each conversion, and a null builder throws
        /// NullReferenceException.
        /// </summary>
        public static implicit operator SipMessage(StringBuilder sb)
        {
            return new SipMessage(sb.ToString());
        }

        /// <summary>
        /// Group 1 is the text before '&lt;', untrimmed and with any quotes kept, and group 2 is
        /// the text up to the next '&gt;'. With no '&lt;', group 1 does not match and group 2 takes
        /// the whole string.
        /// </summary>
        private static readonly Regex RxContactAddr = new Regex(@"(?:([^<]*)<)*\s*([^>]+)\s*>*");

        public SipMessage(string str)
        {
            this._raw = str;
            // Example: "A--UniqueBroadWorksBoundary B--UniqueBroadWorksBoundary--" becomes
            // "A--UniqueBroadWorksBoundary B--UniqueBroadWorksBoundary". That splits into "A", "
            // B" and "", and the empty tail is dropped below, leaving one extra, "B". Raw keeps
            // the text from before this rewrite.
            str = str.Replace(WrongUniqueBroadWorksBoundarySeparator, UniqueBroadWorksBoundarySeparator);

            var segments = str.Split(new[] { UniqueBroadWorksBoundarySeparator }, StringSplitOptions.None);
            // The first segment is parsed with the flag true and extras with false. On null the
            // constructor returns with Prefix, Body and Headers null and no extras, so the header
            // properties cannot be read from such a message.
            var firstSegmentParsed = SipParser.Parse(segments[0], true);
            if (firstSegmentParsed == null)
                return;

            this._prefix = firstSegmentParsed.Prefix;
            this._body = firstSegmentParsed.Body;
            this._headers = firstSegmentParsed.Headers; 

            // Blank segments, such as the tail after the last boundary, are skipped, and each part
            // is trimmed before parsing.
            _extras.AddRange(
                segments.Skip(1)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Select(x => new Extra(x.Trim())));
        }
        #region Properties

        public string Raw
        {
            get { return this._raw; }
        }

        public string Prefix
        {
            get { return this._prefix; }
        }

        public string Body
        {
            get { return this._body; }
        }

        public Contact FromContact
        {
            get { return GetContact(this.From); }
        }

        public Contact ToContact
        {
            get { return GetContact(this.To); }
        }

        public Contact AssertedIdentityContact
        {
            // Only the asserted identity is checked for null and stripped of ';' parameters. From
            // and To go to GetContact as they are, and Regex.Match throws ArgumentNullException on
            // a null header.
            get { return (this.AssertedIdentity != null) ? GetContact(this.AssertedIdentity, true) : null; }
        }

        public string To
        {
            get { return Headers[SipHeaders.To]; }
        }

        public string From
        {
            get { return Headers[SipHeaders.From]; }
        }

        public string AssertedIdentity
        {
            get { return Headers.GetValueOrDefault(SipHeaders.PAssertedIdentity); }
        }

        public string CallInfo
        {
            get { return Headers.GetValueOrDefault(SipHeaders.CallInfo); }
        }

        public string UserAgent
        {
            get { return Headers.GetValueOrDefault(SipHeaders.UserAgent); }
        }

        public string Server
        {
            get { return Headers.GetValueOrDefault(SipHeaders.Server); }
        }
        #endregion
      
        #region Methods
        public static Contact GetContact(string str, bool stripSuffix = false)
        {
            // Example: "Desk <sip:100@host>;tag=1" gives name "Desk " and address "sip:100@host".
            // "sip:100@host;tag=1" with no brackets gives an empty name and the whole string as
            // the address, cut to "sip:100@host" only when stripSuffix is true.
            var match = RxContactAddr.Match(str);
            var name = match.Groups[1].Value;
            var address = match.Groups[2].Value;

            if (stripSuffix)
                address = address.Split(';')[0];
            
            return new Contact(name, address);
        }
        #endregion

        public NameValueCollection Headers
        {
            get { return _headers; }
        }

        public List<Extra> Extras
        {
            get { return _extras; }
        }
        
        public class Extra
        {
            /// <summary>
            /// Keys match case-insensitively against the whole Content-Type value, so a value with
            /// added parameters finds no type.
            /// </summary>
            private static readonly Dictionary<string, Type> Extras = new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase)
            {
                { SipContentType.RlmiXml, typeof(Client.Extras.list) },
                { SipContentType.DialogInfoXml, typeof(Client.Extras.dialoginfo) }
            };

            private readonly object _content;

            private readonly string _body;

            private readonly string _raw;

            private readonly NameValueCollection _headers;

            public Extra(string str)
            {
                _raw = str;
                var parsed = SipParser.Parse(str, false);
                _body = parsed.Body;
                _headers = parsed.Headers;

                Type extraType;
                object o = null;
                // Content stays null when the part has no content type, its type is not in the
                // map, or deserialization fails, so readers must type-test it.
                if (this.ContentType != null && Extras.TryGetValue(this.ContentType, out extraType) && this.Body.TryDeserialize(extraType, ref o))
                    _content = o;
            }
            public string ContentType
            {
                get { return Headers.GetValueOrDefault(SipHeaders.ContentType); }
            }
            
            public int ContentLength
            {
                // Convert.ToInt32 gives 0 for a missing header and throws FormatException on
                // non-numeric text. The value is the declared length, not Body's length.
                get { return Convert.ToInt32(Headers.GetValueOrDefault(SipHeaders.ContentLength)); }
            }

            public string ContentId
            {
                get { return Headers.GetValueOrDefault(SipHeaders.ContentId); }
            }

            public object Content
            {
                get { return _content; }
            }

            public string Body
            {
                get { return _body; }
            }

            public string Raw
            {
                get { return _raw; }
            }

            public NameValueCollection Headers
            {
                get { return _headers; }
            }
        }

        public class Contact
        {
            private readonly string _name;
            private readonly string _address;

            internal Contact(string name, string address)
            {
                _name = name;
                _address = address;
            }

            public string Name
            {
                get { return _name; }
            }

            public string Address
            {
                get { return _address; }
            }
        }
    }
}
