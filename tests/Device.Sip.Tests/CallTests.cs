/*
 * Drives a SIP device against a scripted peer through whole call flows: outgoing and incoming
 * calls, answer and refusal, hold, mute, DTMF, deflect, transfers, redirects, authentication
 * challenges and proxy routing. The tests brand the host, load a device bound to a fresh peer,
 * then act through the telephony feature or have the peer send requests and replies. They check
 * both the messages the peer receives and the call state in the hub, then unload the device. The
 * private helpers set up the common starting points. Outgoing dials and waits for the INVITE. Live
 * answers that INVITE and waits for ACK and Confirmed. Incoming has the peer call in and finds the
 * new call by comparing host ids. Gone waits for a call to leave the hub.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Device.Sip.Client;
using Device.Sip.Client.Exceptions;
using Device.Sip.Tests.Support;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Exceptions;
using Xunit;

namespace Device.Sip.Tests;

public class CallTests
{
    /// <summary>
    /// From header the peer uses for incoming calls; its user 100 and display name Bob are what the
    /// ringing test expects as the caller.
    /// </summary>
    private const string Bob = "\"Bob\" <sip:100@example.test>";
    private static readonly PreparedNumber Carol = new("300");

    /// <summary>
    /// Places a call and returns it together with the first INVITE the peer sees; with no number
    /// given, Carol is dialed.
    /// </summary>
    private static async Task<(Call Call, SipMessage Invite)> Outgoing(SipDevice device, SipPeer peer, PreparedNumber? number = null)
    {
        var call = await device.Telephony().MakeCallAsync(number ?? Carol, null);
        return (call, await peer.Expect("INVITE"));
    }

    /// <summary>
    /// Brings an outgoing call to Confirmed: the peer answers 200 with SDP, and the ACK is awaited
    /// before waiting for the state.
    /// </summary>
    private static async Task<(Call Call, SipMessage Invite)> Live(SipDevice device, SipPeer peer)
    {
        var (call, invite) = await Outgoing(device, peer);
        peer.Reply(invite, 200, "OK", "", SipPeer.Sdp);
        await peer.Expect("ACK");
        await device.Until(call.HostId, CallState.Confirmed);
        return (call, invite);
    }

    /// <summary>
    /// The peer calls the device; returns the new call and the peer's Call-ID for it.
    /// </summary>
    private static async Task<(Call Call, string CallId)> Incoming(SipDevice device, SipPeer peer, string from = Bob, string extra = "")
    {
        // Ids are taken before the peer calls, so an already live call, as in the call-waiting
        // test, is not mistaken for the new one.
        var before = device.Telephony().Calls.Select(c => c.HostId).ToArray();
        var callId = peer.Call(from, extra);
        // The 180 to the INVITE shows the device has taken the call; only after that is the hub
        // polled.
        await peer.ExpectResponse(180, "INVITE");
        await Host.Until(() => device.Telephony().Calls.Any(c => !before.Contains(c.HostId)), "the incoming call");
        // Single throws if more than one new call appeared, so a duplicate call from one INVITE
        // would fail here.
        return (device.Telephony().Calls.Single(c => !before.Contains(c.HostId)), callId);
    }

    /// <summary>
    /// Waits up to 6000 ms by default; the busy test passes BusyWaitTimeout because a failed call
    /// stays in the hub that long.
    /// </summary>
    private static Task Gone(SipDevice device, Call call, int timeoutMs = 6000) =>
        Host.Until(() => device.Telephony().CallHub.GetCallById(call.HostId) == null, $"call {call.HostId} to leave the hub", timeoutMs);

    [Fact]
    public async Task Outgoing_call_goes_through_dialing_trying_and_confirmed_until_the_peer_hangs_up()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        var (call, invite) = await Outgoing(device, peer);
        Assert.StartsWith("INVITE sip:300@example.test ", invite.Prefix);
        Assert.Equal((CallState.Dialing, CallDirection.Ringback, "300"), (call.CallState, call.Direction, call.Called.Tel));
        // A 100 and then a 180 with P-Asserted-Identity move the call to Trying and replace the
        // called number 300 with 303. The display name is kept as written, quotes and trailing
        // space included.
        peer.Reply(invite, 100, "Trying");
        peer.Reply(invite, 180, "Ringing", "P-Asserted-Identity: \"Carol Jones\" <sip:303@example.test>\r\n");
        await device.Until(call.HostId, CallState.Trying);
        Assert.Equal(("303", "\"Carol Jones\" "), (call.Called.Tel, call.Called.DisplayName));
        // The dial tone plays while the call is Trying and must stop once it is confirmed.
        await Host.Until(() => Host.Speaker.Playing == "Dial.wav", "the dial tone");
        // A 183 with early SDP arrives before the final 200; ACK and Confirmed are still expected.
        peer.Reply(invite, 183, "Session Progress", "", SipPeer.Sdp);
        peer.Reply(invite, 200, "OK", "", SipPeer.Sdp);
        await peer.Expect("ACK");
        await device.Until(call.HostId, CallState.Confirmed);
        await Host.Until(() => Host.Speaker.Playing == null, "the dial tone to stop");

        // The peer ends the dialog with BYE, after which the call must leave the hub.
        peer.InDialog(invite, "BYE");

        await Gone(device, call);
        await device.Unload(false);
    }

    [Fact]
    public async Task Busy_callee_fails_the_call_with_the_busy_tone_and_removes_it_later()
    {
        // With useOriginalCalledInfo off, the asserted 303 in the 180 leaves the dialed 300 in
        // place, unlike the first test.
        Host.Brand(("useOriginalCalledInfo", "false"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, invite) = await Outgoing(device, peer);

        peer.Reply(invite, 180, "Ringing", "P-Asserted-Identity: <sip:303@example.test>\r\n");
        await device.Until(call.HostId, CallState.Trying);
        Assert.Equal("300", call.Called.Tel);
        // 486 is a final failure: the device ACKs it, marks the call Failed with the busy sound,
        // and keeps it in the hub. Halfway through BusyWaitTimeout it is still there; by the end
        // it is gone.
        peer.Reply(invite, 486, "Busy Here");

        await peer.Expect("ACK");
        await device.Until(call.HostId, CallState.Failed);
        Assert.Equal(Sounds.Busy, call.Sound);
        await Task.Delay(SipDevice.BusyWaitTimeout / 2);
        Assert.NotNull(device.Telephony().CallHub.GetCallById(call.HostId));
        await Gone(device, call, SipDevice.BusyWaitTimeout);
        await device.Unload(false);
    }

    [Fact]
    public async Task Incoming_call_rings_with_the_caller_until_the_peer_cancels_it()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        var (call, callId) = await Incoming(device, peer);

        Assert.Equal((CallState.Connecting, CallDirection.Incoming, Sounds.Ring), (call.CallState, call.Direction, call.Sound));
        Assert.Equal(("100", "Bob"), (call.Caller.Tel, call.Caller.DisplayName));
        await Host.Until(() => Host.Speaker.Playing == "Ring.wav", "the ring tone");
        // CANCEL reuses the INVITE's Call-ID with the peer's tag on From. The device answers the
        // INVITE with 487, drops the call and stops the ring tone.
        peer.Request("CANCEL", Bob + ";tag=" + SipPeer.Tag, $"<{peer.DeviceUri}>", callId);
        await peer.ExpectResponse(487, "INVITE");
        await Gone(device, call);
        await Host.Until(() => Host.Speaker.Playing == null, "the ring tone to stop");
        await device.Unload(false);
    }

    [Fact]
    public async Task Incoming_call_beside_a_live_one_gets_the_call_waiting_tone()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        // A confirmed call exists first, so the new incoming call gets the call waiting sound
        // instead of Ring.
        await Live(device, peer);

        var (call, _) = await Incoming(device, peer);

        Assert.Equal(Sounds.CallWaiting, call.Sound);
        await device.Unload(false);
    }

    [Fact]
    public async Task Incoming_trunk_call_shows_the_callee_and_is_connected()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        // Only the From display name differs from Bob. The call is expected to start Connected
        // rather than Connecting, with alice as caller number.
        var (call, _) = await Incoming(device, peer, "\"SIP/Trunk-7\" <sip:100@example.test>");

        Assert.Equal((CallState.Connected, "alice"), (call.CallState, call.Caller.Tel));
        await device.Unload(false);
    }

    [Fact]
    public async Task Incoming_call_asking_answer_after_zero_is_answered_by_itself_only_with_symmetric_rtp()
    {
        // Call-Info with answer-after=0 is answered by the device itself only with
        // serverRtpSymmetric on: here a 200 with SDP and Confirmed are expected.
        Host.Brand(("serverRtpSymmetric", "true"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        var (call, _) = await Incoming(device, peer, Bob, "Call-Info: <sip:127.0.0.1>;answer-after=0\r\n");

        var ok = await peer.ExpectResponse(200, "INVITE");
        Assert.Contains("m=audio", ok.Body);
        await device.Until(call.HostId, CallState.Confirmed);
        await device.Unload(false);

        // Rebranded without serverRtpSymmetric, the same header brings no 200 within 600 ms.
        Host.Brand();
        device = await Host.Load(peer);
        await Incoming(device, peer, Bob, "Call-Info: <sip:127.0.0.1>;answer-after=0\r\n");
        Assert.False(await peer.Gets("SIP/2.0 200", 600));
        await device.Unload(false);
    }

    [Fact]
    public async Task Answer_sends_the_answer_and_the_call_is_confirmed_once_acknowledged()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, callId) = await Incoming(device, peer);

        // Answer sends a 200 whose SDP offers PCMU. The call reaches Confirmed only after the
        // peer's ACK, built from that 200's From and To.
        await device.Telephony().Answer(call, null);

        var ok = await peer.ExpectResponse(200, "INVITE");
        Assert.Contains("a=rtpmap:0 PCMU/8000", ok.Body);
        peer.Request("ACK", ok.From, ok.To, callId);
        await device.Until(call.HostId, CallState.Confirmed);
        await Host.Until(() => Host.Speaker.Playing == null, "the ring tone to stop");
        // Hanging up a confirmed call sends BYE rather than a response.
        await device.Telephony().Hangup(call);
        await peer.Expect("BYE");
        await Gone(device, call);
        await device.Unload(false);
    }

    [Theory]
    [InlineData("decline", 603)]
    [InlineData("busy", 486)]
    [InlineData("no-answer", 480)]
    [InlineData("answer-hangup", 200)]
    public async Task Hanging_up_a_ringing_call_refuses_it_as_the_reject_method_says(string method, int code)
    {
        // sipRejectMethod picks the response to the ringing INVITE: decline gives 603, busy 486
        // and no-answer 480. answer-hangup answers 200 and then ends with BYE.
        Host.Brand(("sipRejectMethod", method));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, callId) = await Incoming(device, peer);

        await device.Telephony().Hangup(call);

        var answer = await peer.ExpectResponse(code, "INVITE");
        // For answer-hangup no BYE may come before the ACK, so none is expected within 300 ms;
        // after the peer's ACK the BYE follows.
        if (code == 200)
        {
            Assert.False(await peer.Gets("BYE", 300));
            peer.Request("ACK", answer.From, answer.To, callId);
            await peer.Expect("BYE");
        }
        // With every method, the call is gone from the hub once the response has been seen.
        Assert.Null(device.Telephony().CallHub.GetCallById(call.HostId));
        await device.Unload(false);
    }

    [Fact]
    public async Task Hold_and_resume_send_re_invites_and_keep_the_mute()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        // Hold re-INVITEs with a=sendonly and moves the call to LocalHold.
        await device.Telephony().Hold(call);
        Assert.Contains("a=sendonly", (await peer.Expect("INVITE")).Body);
        Assert.Equal(CallState.LocalHold, call.CallState);
        // Muting while held must survive resuming: Unhold re-INVITEs with a=sendrecv and returns
        // to Confirmed, yet the call stays muted.
        await device.Telephony().Mute(call);
        await device.Telephony().Unhold(call);

        Assert.Contains("a=sendrecv", (await peer.Expect("INVITE")).Body);
        Assert.Equal(CallState.Confirmed, call.CallState);
        Assert.True(call.IsMuted);
        await device.Unload(false);
    }

    [Fact]
    public async Task Mute_and_unmute_follow_on_the_call()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        await device.Telephony().Mute(call);
        Assert.True(call.IsMuted);
        await device.Telephony().Unmute(call);

        Assert.False(call.IsMuted);
        await device.Unload(false);
    }

    [Fact]
    public async Task Digits_are_sent_one_info_each()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        // Each of the twelve characters, * and # included, goes out in order as its own INFO. Each
        // has Content-Type application/dtmf-relay and a body starting with Signal= and the digit.
        await device.Telephony().SendDigits(call, "0123456789*#");

        foreach (var digit in "0123456789*#")
        {
            var info = await peer.Expect("INFO");
            Assert.Equal("application/dtmf-relay", info.Headers["Content-Type"]);
            Assert.StartsWith($"Signal={digit}\r\n", info.Body);
        }
        await device.Unload(false);
    }

    [Fact]
    public async Task Deflect_redirects_the_ringing_call_to_the_number()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Incoming(device, peer);

        // Deflect answers the ringing INVITE with 302, whose Contact is the target at the account
        // domain, and the call leaves the hub.
        await device.Telephony().Deflect(call, new PreparedNumber("400"));

        var moved = await peer.ExpectResponse(302, "INVITE");
        Assert.Equal("<sip:400@example.test>", moved.Headers["Contact"]);
        Assert.Null(device.Telephony().CallHub.GetCallById(call.HostId));
        await device.Unload(false);
    }

    [Fact]
    public async Task Engine_refusal_of_a_consult_call_surfaces_with_its_code_and_leaves_the_call_unheld()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        // An empty consult number is refused by the SIP engine before any INVITE is sent. The
        // engine's code reaches the caller in a SipException, and the live call is not put on
        // hold.
        var error = await Assert.ThrowsAsync<SipException>(() => device.Telephony().TransferConsult(call, new PreparedNumber(""), null));

        Assert.Equal(PortSIP.PortSIP_Errors.ECoreInvalidArgument, error.ErrorCode);
        Assert.Equal(CallState.Confirmed, call.CallState);
        Assert.False(await peer.Gets("INVITE", 300));
        await device.Unload(false);
    }

    [Fact]
    public async Task Blind_transfer_refers_the_call_to_the_number()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        // Without disableCollapsingConf, the blind transfer sends REFER straight to 400 and
        // removes the call.
        await device.Telephony().TransferBlind(call, new PreparedNumber("400"), null);

        var refer = await peer.Expect("REFER");
        Assert.Equal("<sip:400@example.test>", refer.Headers["Refer-To"]);
        Assert.Null(device.Telephony().CallHub.GetCallById(call.HostId));
        await device.Unload(false);
    }

    [Fact]
    public async Task Blind_transfer_without_collapsing_conferences_consults_and_completes()
    {
        Host.Brand(("disableCollapsingConf", "true"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, _) = await Live(device, peer);

        // Not awaited yet: with disableCollapsingConf the transfer first dials 400 and holds the
        // original call. No REFER goes out while the consult call has not rung.
        var transfer = device.Telephony().TransferBlind(call, new PreparedNumber("400"), null);

        var consult = await peer.Expect(m => m.Prefix!.StartsWith("INVITE sip:400@example.test "), "the consult call");
        await peer.Expect(m => m.Prefix!.StartsWith("INVITE ") && m.Body!.Contains("a=sendonly"), "the hold");
        Assert.False(await peer.Gets("REFER", 300));
        // Once the consult call rings the transfer completes, referring the original call with
        // Replaces naming the consult dialog's Call-ID and tags.
        peer.Reply(consult, 180, "Ringing");
        await transfer;
        // Refer-To is URI-escaped, so it is unescaped before matching the Replaces parameter.
        var replaces = Uri.UnescapeDataString((await peer.Expect("REFER")).Headers["Refer-To"]!);
        Assert.Contains($"Replaces={consult.Headers["Call-ID"]};to-tag={SipPeer.Tag};from-tag=", replaces);
        Assert.Null(device.Telephony().CallHub.GetCallById(call.HostId));
        await device.Unload(false);
    }

    [Fact]
    public async Task Consult_transfer_holds_the_call_and_completion_refers_it_to_the_consulted_party()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, invite) = await Live(device, peer);

        // The live call goes to Held, not LocalHold, and 400 is dialed in a new dialog that starts
        // in Dialing.
        var consult = await device.Telephony().TransferConsult(call, new PreparedNumber("400"), null);

        var consultInvite = await peer.Expect(m => m.Prefix!.StartsWith("INVITE sip:400@example.test "), "the consult call");
        await peer.Expect(m => m.Prefix!.StartsWith("INVITE ") && m.Body!.Contains("a=sendonly"), "the hold");
        Assert.Equal((CallState.Held, CallState.Dialing), (call.CallState, consult.CallState));
        peer.Reply(consultInvite, 200, "OK", "", SipPeer.Sdp);
        await device.Until(consult.HostId, CallState.Confirmed);
        // Completion sends REFER inside the original dialog, with the same Call-ID, and Replaces
        // points at the consult dialog. The original leaves the hub while the consult call stays
        // Confirmed.
        await device.Telephony().TransferComplete(call, consult);

        var refer = await peer.Expect("REFER");
        Assert.Equal(invite.Headers["Call-ID"], refer.Headers["Call-ID"]);
        var replaces = Uri.UnescapeDataString(refer.Headers["Refer-To"]!);
        Assert.Contains($"Replaces={consultInvite.Headers["Call-ID"]};to-tag={SipPeer.Tag};from-tag=", replaces);
        Assert.Null(device.Telephony().CallHub.GetCallById(call.HostId));
        Assert.Equal(CallState.Confirmed, consult.CallState);
        await device.Unload(false);
    }

    [Fact]
    public async Task Feature_call_dials_the_code()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        // The feature code is dialed as given, so *72 appears unchanged in the request URI.
        var call = await device.Telephony().FeatureCall(new PreparedNumber("*72"), null);

        Assert.StartsWith("INVITE sip:*72@example.test ", (await peer.Expect("INVITE")).Prefix);
        Assert.Equal(CallState.Dialing, call.CallState);
        await device.Unload(false);
    }

    [Fact]
    public async Task Pickup_calls_the_number_behind_the_click_to_dial_prefix_and_needs_one()
    {
        Host.Brand();
        using var peer = new SipPeer();
        // The prefix comes from the VoicemailPennyToneText custom data entry: *8 before 300 gives
        // sip:*8300. The second device, loaded without it, makes PickupCall throw a
        // UserFriendlyException.
        var device = await Host.Load(peer, info => info.CustomData["VoicemailPennyToneText"] = "*8");
        var bare = await Host.Load(peer);

        var call = await device.Telephony().PickupCall(Carol, null);

        Assert.StartsWith("INVITE sip:*8300@example.test ", (await peer.Expect("INVITE")).Prefix);
        Assert.Equal(CallState.Dialing, call.CallState);
        await Assert.ThrowsAsync<UserFriendlyException>(() => bare.Telephony().PickupCall(Carol, null));
        await device.Unload(false);
        await bare.Unload(false);
    }

    [Fact]
    public async Task Re_invite_keeps_the_call_confirmed_and_takes_the_new_remote_identity()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, invite) = await Live(device, peer);

        // The in-dialog re-INVITE is answered 200 with SDP. The call stays Confirmed and takes the
        // P-Asserted-Identity as its new called party, display name kept with quotes.
        peer.InDialog(invite, "INVITE", "P-Asserted-Identity: \"Dave\" <sip:404@example.test>\r\n", SipPeer.Sdp);

        Assert.Contains("m=audio", (await peer.ExpectResponse(200, "INVITE")).Body);
        await Host.Until(() => call.Called.Tel == "404", "the new remote party");
        Assert.Equal((CallState.Confirmed, "\"Dave\" "), (call.CallState, call.Called.DisplayName));
        await device.Unload(false);
    }

    [Fact]
    public async Task Re_invite_on_a_held_call_leaves_it_held()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, invite) = await Live(device, peer);
        await device.Telephony().Hold(call);
        await peer.Expect("INVITE");

        // The re-INVITE's SDP is sendonly. The call takes the new number 404 but stays LocalHold.
        peer.InDialog(invite, "INVITE", "P-Asserted-Identity: <sip:404@example.test>\r\n", SipPeer.Sdp.Replace("sendrecv", "sendonly"));

        await Host.Until(() => call.Called.Tel == "404", "the new remote party");
        Assert.Equal(CallState.LocalHold, call.CallState);
        await device.Unload(false);
    }

    /// <summary>
    /// Through a record-routing proxy: the device answers with the INVITE's Record-Route and sends
    /// its own requests in that dialog along it, and routes the ACK of a call it placed along the
    /// answer's Record-Route in reverse.
    /// </summary>
    [Fact]
    public async Task Dialogs_follow_the_record_route_of_a_proxy_in_both_directions()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        // near is listed first in the INVITE's Record-Route; far second.
        const string near = "<sip:127.0.0.1;lr>", far = "<sip:edge.example.test;lr>";
        var recordRoute = $"Record-Route: {near}\r\nRecord-Route: {far}\r\n";
        var (incoming, callId) = await Incoming(device, peer, Bob, recordRoute);

        await device.Telephony().Answer(incoming, null);
        var ok = await peer.ExpectResponse(200, "INVITE");
        Assert.Equal(new[] { near, far }, ok.Headers.GetValues("Record-Route"));
        // Completing on the first Updated after the ACK lets the device take in the
        // acknowledgement before INFO and BYE are sent in the dialog.
        var acknowledged = new TaskCompletionSource();
        incoming.Updated += (_, _) => acknowledged.TrySetResult();
        peer.Request("ACK", ok.From, ok.To, callId);
        await acknowledged.Task.WaitAsync(TimeSpan.FromSeconds(6));
        await device.Telephony().SendDigits(incoming, "1");
        await device.Telephony().Hangup(incoming);

        // In a dialog it answered, the device's requests carry the route set in Record-Route
        // order, near first.
        Assert.Equal($"{near}, {far}", (await peer.Expect("INFO")).Headers["Route"]);
        Assert.Equal($"{near}, {far}", (await peer.Expect("BYE")).Headers["Route"]);
        var (_, invite) = await Outgoing(device, peer);
        // For a call the device placed, the route set is the 200's Record-Route reversed, so far
        // comes first on the ACK.
        peer.Reply(invite, 200, "OK", recordRoute, SipPeer.Sdp);
        Assert.Equal($"{far}, {near}", (await peer.Expect("ACK")).Headers["Route"]);
        await device.Unload(false);
    }

    [Fact]
    public async Task Redirected_call_goes_on_to_the_new_contact()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (call, invite) = await Outgoing(device, peer);

        // The 302 is ACKed and the device re-INVITEs the Contact under the same Call-ID. The same
        // Call object then reaches Confirmed on the new 200.
        peer.Reply(invite, 302, "Moved Temporarily", "Contact: <sip:400@example.test>\r\n");

        await peer.Expect("ACK");
        var redirected = await peer.Expect(m => m.Prefix!.StartsWith("INVITE sip:400@example.test "), "the INVITE to the new contact");
        Assert.Equal(invite.Headers["Call-ID"], redirected.Headers["Call-ID"]);
        peer.Reply(redirected, 200, "OK", "", SipPeer.Sdp);
        await device.Until(call.HostId, CallState.Confirmed);
        await device.Unload(false);
    }

    /// <summary>
    /// The peer takes the account's digest for the registration, so the device is available only
    /// once its answer to the challenge is right; the call is then challenged as a proxy does.
    /// </summary>
    [Fact]
    public async Task Challenged_registration_and_call_are_sent_again_with_the_account_digest()
    {
        Host.Brand();
        using var peer = new SipPeer { Account = ("201", "secret") };
        var device = await Host.Load(peer);
        var (call, invite) = await Outgoing(device, peer);

        // The 407 is ACKed and the INVITE is sent again under the same Call-ID with
        // Proxy-Authorization. The peer checks that digest against the account.
        peer.Reply(invite, 407, "Proxy Authentication Required", $"Proxy-Authenticate: {peer.Challenge}\r\n");

        await peer.Expect("ACK");
        var again = await peer.Expect(m => m.Prefix!.StartsWith("INVITE ") && m.Headers["Proxy-Authorization"] != null, "the INVITE with credentials");
        Assert.True(peer.Authorized(again, "Proxy-Authorization"));
        Assert.Equal(invite.Headers["Call-ID"], again.Headers["Call-ID"]);
        peer.Reply(again, 200, "OK", "", SipPeer.Sdp);
        await device.Until(call.HostId, CallState.Confirmed);
        await device.Unload(false);
    }

    [Fact]
    public async Task Tones_stay_off_under_their_branding_flags()
    {
        // With both flags off, neither the tone for an outgoing call in Trying nor the incoming
        // ring plays; after 300 ms nothing is playing.
        Host.Brand(("enableNoCallTimeout", "false"), ("playRingtone", "false"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var (outgoing, invite) = await Outgoing(device, peer);
        peer.Reply(invite, 180, "Ringing");
        await device.Until(outgoing.HostId, CallState.Trying);

        await Incoming(device, peer);

        await Task.Delay(300);
        Assert.Null(Host.Speaker.Playing);
        await device.Unload(false);
    }
}
