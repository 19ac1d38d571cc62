/*
 * Tests SipMessage parsing directly from raw text, without any network. It covers start lines,
 * headers, contacts with and without display names, plain bodies, and multipart bodies. The
 * multipart parts are turned into typed Extras: a resource list and dialog-info.
 */
using Device.Sip.Client;
using Device.Sip.Client.Extras;
using Xunit;

namespace Device.Sip.Tests;

public class MessageParsingTests
{
    [Fact]
    public void Headers_and_contacts_are_read_with_and_without_display_names()
    {
        // The lowercase "from:" header name is still read as FromContact, so header names are
        // matched regardless of case.
        var message = new SipMessage("SIP/2.0 180 Ringing\r\nfrom: \"Bob\" <sip:202@example.test>;tag=1\r\n" +
                                     "To: <sip:300@example.test>\r\nP-Asserted-Identity: Carol <sip:303@example.test;user=phone>\r\n" +
                                     "Call-Info: <sip:x>;answer-after=0\r\nContent-Length: 0\r\n\r\n");
        // Uses LF-only line endings and has no Content-Length. The body is taken after the blank
        // line, and its trailing newline is dropped.
        var plain = new SipMessage("OPTIONS sip:x SIP/2.0\nFrom: sip:1@x\nTo: sip:2@x\nServer: Peer/2\n\nbody line\n");

        Assert.Equal("SIP/2.0 180 Ringing", message.Prefix);
        Assert.Equal(("\"Bob\" ", "sip:202@example.test"), (message.FromContact.Name, message.FromContact.Address));
        // A contact without a display name gives an empty Name, not null.
        Assert.Equal(("", "sip:300@example.test"), (message.ToContact.Name, message.ToContact.Address));
        // The Address loses the ";user=phone" URI parameter inside the angle brackets, as well as
        // any parameters after them.
        Assert.Equal(("Carol ", "sip:303@example.test"), (message.AssertedIdentityContact.Name, message.AssertedIdentityContact.Address));
        // Call-Info is kept as its raw header value.
        Assert.Equal("<sip:x>;answer-after=0", message.CallInfo);
        Assert.Null(plain.AssertedIdentityContact);
        // A header that is absent, such as User-Agent or P-Asserted-Identity, reads as null.
        Assert.Equal(("sip:1@x", "Peer/2", null), (plain.FromContact.Address, plain.Server, plain.UserAgent));
        Assert.Equal("body line", plain.Body);
    }

    [Fact]
    public void Multipart_body_is_split_on_the_boundary_and_its_dialog_info_and_resource_list_read()
    {
        // An RLMI resource list whose instance points at the dialog part through cid "d1@x".
        const string list = "<list xmlns=\"urn:ietf:params:xml:ns:rlmi\" uri=\"sip:blf@example.test\" version=\"300\" " +
                            "fullState=\"false\"><resource uri=\"sip:202@example.test\"><name>Bob</name>" +
                            "<instance id=\"i1\" state=\"active\" cid=\"d1@x\"/></resource></list>";
        const string dialog = "<?xml version=\"1.0\"?>\r\n<dialog-info xmlns=\"urn:ietf:params:xml:ns:dialog-info\" version=\"256\" " +
                              "state=\"full\" entity=\"sip:202@example.test\"><dialog id=\"d1\" direction=\"recipient\">" +
                              "<state>early</state><local><identity display=\"Bob\">sip:202@example.test</identity>" +
                              "<identity>num=202;did=5550202</identity></local><remote><identity display=\"Carol\">" +
                              "sip:303@example.test</identity></remote></dialog></dialog-info>";
        // The Content-Type boundary parameter splits the body into two parts. Each part has its
        // own headers before its blank line.
        var message = new SipMessage("NOTIFY sip:alice@127.0.0.1 SIP/2.0\r\nFrom: <sip:202@example.test>;tag=1\r\n" +
                                     "Content-Type: multipart/related;boundary=UniqueBroadWorksBoundary\r\n\r\n" +
                                     "--UniqueBroadWorksBoundary\r\nContent-Type: application/rlmi+xml\r\n\r\n" + list + "\r\n" +
                                     "--UniqueBroadWorksBoundary\r\nContent-Type: application/dialog-info+xml\r\nContent-ID: <d1@x>\r\n\r\n" +
                                     dialog + "\r\n--UniqueBroadWorksBoundary--\r\n");

        // The parts appear in Extras in body order: the rlmi+xml part first, then dialog-info.
        Assert.Equal(2, message.Extras.Count);
        // Each part's Content-Type decides the deserialized type, either list or dialoginfo.
        var resources = Assert.IsType<list>(message.Extras[0].Content);
        var extra = message.Extras[1];
        var info = Assert.IsType<dialoginfo>(extra.Content);
        // When the body is multipart, Body itself is empty.
        Assert.Equal("", message.Body);
        // ContentId keeps its angle brackets, so "<d1@x>" differs from the cid value "d1@x".
        Assert.Equal(("application/dialog-info+xml", "<d1@x>"), (extra.ContentType, extra.ContentId));
        // XML version attributes come back as unsigned integers, for example 300u.
        Assert.Equal((300u, "sip:202@example.test", "active"), (resources.version, resources.resource[0].uri, resources.resource[0].instance.state));
        Assert.Equal((256u, "sip:202@example.test", "early", "recipient"), (info.version, info.entity, info.dialog.state, info.dialog.direction));
        Assert.Equal(new[] { "sip:202@example.test", "num=202;did=5550202" }, new[] { info.dialog.local[0].Value, info.dialog.local[1].Value });
        Assert.Equal(("Carol", "sip:303@example.test"), (info.dialog.remote.identity.display, info.dialog.remote.identity.Value));
    }
}
