using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Device.Sip.Client;

namespace Device.Sip.Tests.Support;

/// <summary>
/// The SIP server of a test, on 127.0.0.1: it answers REGISTER, OPTIONS, SUBSCRIBE and the
/// device's in-dialog requests by itself, keeps every message it receives for the test to take,
/// and sends what the test asks to the device's registered contact. With an account it challenges
/// every REGISTER that lacks that account's digest, as a registrar does.
/// </summary>
internal sealed class SipPeer : IDisposable
{
    public const string Tag = "peer-tag";

    public const string Sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\n" +
                              "m=audio 30000 RTP/AVP 0 8\r\na=sendrecv\r\n";

    private readonly UdpClient _udp;
    private readonly List<SipMessage> _inbox = new();
    private readonly CancellationTokenSource _stop = new();
    private int _cseq = 100;

    public SipPeer(int port = 0)
    {
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        Port = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = Task.Run(Receive);
    }

    public int Port { get; }

    /// <summary>
    /// The answer to REGISTER; 0 leaves it unanswered.
    /// </summary>
    public int RegisterCode { get; set; } = 200;

    public bool AnswerOptions { get; set; } = true;

    /// <summary>
    /// The auth name and password a REGISTER must answer the challenge with; null takes any.
    /// </summary>
    public (string AuthName, string Password)? Account { get; set; }

    public string Challenge { get; } = $"Digest realm=\"example.test\", nonce=\"{Guid.NewGuid():N}\", qop=\"auth,auth-int\", opaque=\"op1\", algorithm=MD5";

    /// <summary>
    /// Where the device said it can be reached, from its last REGISTER.
    /// </summary>
    public IPEndPoint? Device { get; private set; }

    public string DeviceUri { get; private set; } = "";

    public void Dispose()
    {
        _stop.Cancel();
        _udp.Dispose();
    }

    public Task<SipMessage> Expect(string method, int timeoutMs = 6000)
    {
        return Expect(m => m.Prefix!.StartsWith(method + " "), $"a {method}", timeoutMs);
    }

    public Task<SipMessage> ExpectResponse(int code, string method, int timeoutMs = 6000)
    {
        return Expect(m => m.Prefix!.StartsWith($"SIP/2.0 {code} ") && m.Headers["CSeq"]!.EndsWith(" " + method),
            $"a {code} to {method}", timeoutMs);
    }

    public async Task<SipMessage> Expect(Func<SipMessage, bool> match, string what, int timeoutMs = 6000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (true)
        {
            lock (_inbox)
            {
                var found = _inbox.FirstOrDefault(match);
                if (found != null)
                {
                    _inbox.Remove(found);
                    return found;
                }
            }
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException($"The peer got no {what}.");
            }
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// True when a request of the method arrives within the time; it is left in the inbox.
    /// </summary>
    public async Task<bool> Gets(string method, int timeoutMs)
    {
        await Task.Delay(timeoutMs);
        lock (_inbox)
        {
            return _inbox.Any(m => m.Prefix!.StartsWith(method + " "));
        }
    }

    /// <summary>
    /// Whether the request carries, in the header, the account's digest for the peer's challenge
    /// and the request's own method and URI (RFC 2617, qop=auth).
    /// </summary>
    public bool Authorized(SipMessage request, string header = "Authorization")
    {
        var credentials = request.Headers[header];
        if (credentials == null || Account is not var (authName, password))
        {
            return false;
        }
        static Dictionary<string, string> Parameters(string value) => Regex.Matches(value, "(\\w+)=(?:\"([^\"]*)\"|([^,\\s]*))")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value);
        static string Md5(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        var given = Parameters(credentials);
        var asked = Parameters(Challenge);
        var line = request.Prefix!.Split(' ');
        var ha1 = Md5($"{authName}:{asked["realm"]}:{password}");
        var ha2 = Md5($"{line[0]}:{line[1]}");
        return given.GetValueOrDefault("username") == authName && given.GetValueOrDefault("uri") == line[1] &&
               given.GetValueOrDefault("opaque") == asked["opaque"] && given.GetValueOrDefault("response") ==
               Md5($"{ha1}:{asked["nonce"]}:{given.GetValueOrDefault("nc")}:{given.GetValueOrDefault("cnonce")}:auth:{ha2}");
    }

    /// <summary>
    /// Answers a request; from 101 on, the To of the answer carries the peer's tag, and the peer's
    /// contact is given unless the extra headers give one.
    /// </summary>
    public void Reply(SipMessage request, int code, string reason, string extra = "", string body = "")
    {
        var to = request.To;
        if (code > 100 && !to.Contains(";tag="))
        {
            to += ";tag=" + Tag;
        }
        var via = request.Headers["Via"]!;
        var sentBy = via.Split(' ')[1].Split(';')[0].Split(':');
        Send(new IPEndPoint(IPAddress.Parse(sentBy[0]), int.Parse(sentBy[1])),
            $"SIP/2.0 {code} {reason}\r\nVia: {via}\r\nFrom: {request.From}\r\nTo: {to}\r\n" +
            $"Call-ID: {request.Headers["Call-ID"]}\r\nCSeq: {request.Headers["CSeq"]}\r\n" +
            (extra.Contains("Contact:") ? "" : $"Contact: <sip:peer@127.0.0.1:{Port}>\r\n") + $"Server: TestPeer/1.0\r\n{extra}", body);
    }

    /// <summary>
    /// Sends a request to the device's contact.
    /// </summary>
    public void Request(string method, string from, string to, string callId, string extra = "", string body = "",
        string contentType = "application/sdp")
    {
        var type = body.Length > 0 ? $"Content-Type: {contentType}\r\n" : "";
        Send(Device!, $"{method} {DeviceUri} SIP/2.0\r\nVia: SIP/2.0/UDP 127.0.0.1:{Port};branch=z9hG4bK{Guid.NewGuid():N}\r\n" +
            $"From: {from}\r\nTo: {to}\r\nCall-ID: {callId}\r\nCSeq: {Interlocked.Increment(ref _cseq)} {method}\r\n" +
            $"Contact: <sip:peer@127.0.0.1:{Port}>\r\nMax-Forwards: 70\r\n{extra}{type}", body);
    }

    /// <summary>
    /// Calls the device; returns the call's Call-ID.
    /// </summary>
    public string Call(string from, string extra = "")
    {
        var callId = Guid.NewGuid().ToString("N");
        Request("INVITE", from + ";tag=" + Tag, $"<{DeviceUri}>", callId, extra, Sdp);
        return callId;
    }

    /// <summary>
    /// A request from the peer inside the dialog of an INVITE the device sent, after the peer answered it.
    /// </summary>
    public void InDialog(SipMessage invite, string method, string extra = "", string body = "", string? from = null)
    {
        Request(method, (from ?? invite.To) + ";tag=" + Tag, invite.From, invite.Headers["Call-ID"]!, extra, body);
    }

    private void Send(IPEndPoint to, string head, string body)
    {
        var bytes = Encoding.UTF8.GetBytes($"{head}Content-Length: {Encoding.UTF8.GetByteCount(body)}\r\n\r\n{body}");
        _udp.Send(bytes, bytes.Length, to);
    }

    private async Task Receive()
    {
        while (!_stop.IsCancellationRequested)
        {
            UdpReceiveResult received;
            try
            {
                received = await _udp.ReceiveAsync(_stop.Token);
            }
            catch (Exception)
            {
                return;
            }
            var message = new SipMessage(Encoding.UTF8.GetString(received.Buffer));
            lock (_inbox)
            {
                _inbox.Add(message);
            }
            AnswerByItself(message, received.RemoteEndPoint);
        }
    }

    private void AnswerByItself(SipMessage message, IPEndPoint from)
    {
        var method = message.Prefix!.Split(' ')[0];
        switch (method)
        {
            case "REGISTER":
                Device = from;
                DeviceUri = SipMessage.GetContact(message.Headers["Contact"]!).Address;
                if (Account != null && !Authorized(message))
                {
                    Reply(message, 401, "Unauthorized", $"WWW-Authenticate: {Challenge}\r\n");
                }
                else if (RegisterCode != 0)
                {
                    Reply(message, RegisterCode, RegisterCode == 200 ? "OK" : "Refused");
                }
                break;
            case "OPTIONS" when AnswerOptions:
            case "SUBSCRIBE":
            case "BYE":
            case "CANCEL":
            case "INFO":
                Reply(message, 200, "OK");
                break;
            case "REFER":
                Reply(message, 202, "Accepted");
                break;
            case "INVITE" when message.To.Contains(";tag="):
                Reply(message, 200, "OK", "", Sdp);
                break;
        }
    }
}
