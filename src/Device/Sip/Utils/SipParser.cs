/*
 * Splits a text message into an optional prefix line, a run of header lines and a body.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using UC.Common.Extensions;

namespace Device.Sip.Utils;

public static class SipParser
{
    public static Parsed? Parse(string str, bool hasPrefix)
    {
        // Trimming line ends drops the \r of CRLF lines, so both kinds of line ending parse alike.
        var lines = str.Split('\n').Select(b => b.TrimEnd()).ToArray();
        if (lines.Length == 0)
            return null;

        var parsed = new Parsed();

        var index = 0;
        if (hasPrefix)
        {
            parsed.Prefix = lines[0];
            index = 1;
        }

        while (index < lines.Length)
        {
            // The first line that ExtractKeyValue rejects ends the headers and begins the body.
            if (!lines[index].ExtractKeyValue(out var key, out var value, ": "))
                break;
            
            // NameValueCollection keeps repeated header names and stores each value under the same
            // key.
            parsed.Headers.Add(key, value);
            index++;
        }
        
        parsed.Body = string.Join("\r\n", lines.Skip(index)).Trim();
        return parsed;
    }

    public class Parsed
    {
        private readonly NameValueCollection _headers = new NameValueCollection();

        public string? Prefix { get; set; }

        public string? Body { get; set; }

        public NameValueCollection Headers => _headers;
    }
}
