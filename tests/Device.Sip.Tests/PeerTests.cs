/*
 * Tests the Peer feature. Monitoring a peer sends a dialog SUBSCRIBE, and later NOTIFYs from the
 * SipPeer update the monitored peer's "hookState" and "caller" entries in Info. DialogInfo and
 * Notify build these requests. Monitor asserts the subscription and returns the MonitoredPeer, and
 * Until polls its Info. Both plain dialog-info NOTIFYs and multipart NOTIFYs from a BLF user are
 * covered, along with version ordering, the own line's do-not-disturb, and unmonitoring.
 */
using System.Threading.Tasks;
using Device.Sip.Tests.Support;
using UC.Common.Contacts;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.Sip.Tests;

public class PeerTests
{
    private const string Lisa = "202@example.test";

    private static PeerFeature<SipDevice> Peers(SipDevice device) => (PeerFeature<SipDevice>)device.GetFeature(FeatureType.Peer);

    /// <summary>
    /// When state is null, the dialog element is left out entirely, giving a full-state document
    /// with no dialogs.
    /// </summary>
    private static string DialogInfo(string entity, int version, string? state, string direction = "initiator",
        string remote = "<identity display=\"Carol\">sip:303@example.test</identity>", string local = "")
    {
        var dialog = state == null ? "" :
            $"<dialog id=\"d1\" direction=\"{direction}\"><state>{state}</state>{local}<remote>{remote}</remote></dialog>";
        return "<?xml version=\"1.0\"?>\r\n<dialog-info xmlns=\"urn:ietf:params:xml:ns:dialog-info\" " +
               $"version=\"{version}\" state=\"full\" entity=\"sip:{entity}\">{dialog}</dialog-info>";
    }

    /// <summary>
    /// The Call-ID is fixed per sender, so repeated notifies from one entity share a dialog.
    /// Request adds a Content-Type only when the body is non-empty.
    /// </summary>
    private static void Notify(SipPeer peer, string from, string body, string type = "application/dialog-info+xml") =>
        peer.Request("NOTIFY", $"<sip:{from}>;tag=n", "<sip:alice@example.test>;tag=d", "notify-" + from,
            "Event: dialog\r\nSubscription-State: active\r\n", body, type);

    private static async Task<MonitoredPeer> Monitor(SipDevice device, SipPeer peer, string id)
    {
        Assert.Equal(MonitorResult.Valid, await Peers(device).MonitorPeer(new Peer(Peers(device), id, null)));
        // Expect removes this SUBSCRIBE from the inbox, so later Expect or Gets calls only see
        // newer ones.
        var subscribe = await peer.Expect("SUBSCRIBE");
        Assert.Equal(($"sip:{id}", "dialog"), (subscribe.ToContact.Address, subscribe.Headers["Event"]));
        return Peers(device).GetMonitoredPeerById(id);
    }

    /// <summary>
    /// Uses TryGetValue because "hookState" is absent until the first NOTIFY has been processed.
    /// </summary>
    private static Task Until(MonitoredPeer monitored, HookState state) =>
        Host.Until(() => monitored.Info.TryGetValue("hookState", out var hs) && (HookState)hs! == state, $"{monitored.Id} to be {state}");

    [Fact]
    public async Task Monitoring_subscribes_to_the_peer_unless_a_blf_user_is_set_and_needs_a_client()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);

        await Monitor(device, peer, Lisa);

        // With the SipClientElmevelUserAgent custom data, the device subscribes once to the BLF
        // user when it loads.
        var blf = await Host.Load(peer, info => info.CustomData["SipClientElmevelUserAgent"] = "blf@example.test");
        Assert.Equal("sip:blf@example.test", (await peer.Expect("SUBSCRIBE")).ToContact.Address);
        Assert.Equal(MonitorResult.Valid, await Peers(blf).MonitorPeer(new Peer(Peers(blf), Lisa, null)));
        // Monitoring on the BLF device returns Valid without sending its own SUBSCRIBE within 300
        // ms.
        Assert.False(await peer.Gets("SUBSCRIBE", 300));
        var unloaded = new SipDevice();
        // A device that was never loaded reports Detached.
        Assert.Equal(MonitorResult.Detached, await Peers(unloaded).MonitorPeer(new Peer(Peers(unloaded), Lisa, null)));
        await device.Unload(false);
        await blf.Unload(false);
    }

    [Fact]
    public async Task Dialog_notifies_move_the_peer_and_an_older_version_is_ignored()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var lisa = await Monitor(device, peer, Lisa);

        // Maps dialog state and direction to the expected HookState. For example, early as
        // initiator gives Dialing, early as recipient gives Calling, held gives Offline, and no
        // dialog gives Available.
        var cases = new (string? State, string Direction, HookState Expected)[]
        {
            ("confirmed", "initiator", HookState.Calling), ("early", "initiator", HookState.Dialing),
            ("early", "recipient", HookState.Calling), ("terminated", "initiator", HookState.Available),
            ("confirmed", "initiator", HookState.Calling), ("held", "initiator", HookState.Offline),
            (null, "initiator", HookState.Available)
        };
        for (var version = 0; version < cases.Length; version++)
        {
            // Versions run 1 to 7 in step with the cases, so every notify is newer and is applied.
            Notify(peer, Lisa, DialogInfo(Lisa, version + 1, cases[version].State, cases[version].Direction));
            await Until(lisa, cases[version].Expected);
        }
        // Version 9 skips 8, so that 8 can arrive next as an older version.
        Notify(peer, Lisa, DialogInfo(Lisa, 9, "confirmed"));
        await Until(lisa, HookState.Calling);
        Assert.Equal(("303", "Carol"), (((Contact)lisa.Info["caller"]).Tel, ((Contact)lisa.Info["caller"]).DisplayName));

        Notify(peer, Lisa, DialogInfo(Lisa, 8, "terminated"));
        // The stale notify is still answered with 200, but the peer's state must not change. The
        // short delay that follows gives the device time to act on it if it were going to.
        await peer.ExpectResponse(200, "NOTIFY");
        await Task.Delay(300);
        Assert.Equal(HookState.Calling, lisa.Info["hookState"]);
        // A remote party whose display name is "Private" turns a confirmed dialog into NotDisturb
        // rather than Calling.
        Notify(peer, Lisa, DialogInfo(Lisa, 10, "confirmed", remote: "<identity display=\"Private\">sip:303@example.test</identity>"));
        await Until(lisa, HookState.NotDisturb);
        // A large version jump, from 10 to 300, is accepted.
        Notify(peer, Lisa, DialogInfo(Lisa, 300, "terminated"));
        await Until(lisa, HookState.Available);
        await device.Unload(false);
    }

    [Fact]
    public async Task Notify_about_the_own_line_sets_do_not_disturb()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var own = await Monitor(device, peer, "alice@example.test");

        Notify(peer, "alice@example.test", DialogInfo("alice@example.test", 1, "confirmed", remote: "<identity display=\"Private\">sip:x@y</identity>"));
        await Until(own, HookState.NotDisturb);
        // The own line's NotDisturb is mirrored in CallHub.IsDnd, and it clears again when the
        // dialog terminates.
        Assert.True(device.Telephony().CallHub.IsDnd);
        Notify(peer, "alice@example.test", DialogInfo("alice@example.test", 2, "terminated"));

        await Until(own, HookState.Available);
        Assert.False(device.Telephony().CallHub.IsDnd);
        await device.Unload(false);
    }

    /// <summary>
    /// Each line state reaches the peer through the BLF path as it does through a plain NOTIFY.
    /// </summary>
    [Fact]
    public async Task Multipart_notify_updates_the_peer_and_makes_it_fetchable()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var lisa = await Monitor(device, peer, Lisa);
        // The local identities carry the peer's URI, and also num and did values that end up on
        // the fetched owner.
        var local = $"<local><identity display=\"Lisa\">sip:{Lisa}</identity><identity>num=202;did=5550202</identity></local>";

        foreach (var (state, direction, expected) in new[]
                 {
                     ("early", "recipient", HookState.Calling), ("proceeding", "initiator", HookState.Dialing),
                     ("confirmed", "initiator", HookState.Calling)
                 })
        {
            Notify(peer, "blf@example.test", "--UniqueBroadWorksBoundary\r\nContent-Type: application/dialog-info+xml\r\n\r\n" +
                                             DialogInfo("blf@example.test", 1, state, direction, local: local) +
                                             "\r\n--UniqueBroadWorksBoundary--\r\n", "multipart/related;boundary=UniqueBroadWorksBoundary");
            await Until(lisa, expected);
        }
        var fetched = Assert.Single(await Peers(device).FetchPeers());
        Assert.Same(fetched, await Peers(device).FetchPeerById(Lisa));
        // The did value becomes the owner's Tel, and num becomes its Ddi.
        Assert.Equal(("5550202", "Lisa", "202"), (fetched.Owner.Tel, fetched.Owner.DisplayName, fetched.Owner.Info.InternalInfo.Ddi));
        await device.Unload(false);
    }

    [Fact]
    public async Task Unmonitored_peer_ignores_later_notifies()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var lisa = await Monitor(device, peer, Lisa);
        Notify(peer, Lisa, DialogInfo(Lisa, 1, "confirmed"));
        await Until(lisa, HookState.Calling);

        await Peers(device).UnmonitorPeer(new Peer(Peers(device), Lisa, null));
        Notify(peer, Lisa, DialogInfo(Lisa, 2, "terminated"));

        // After UnmonitorPeer, the NOTIFY is still answered with 200, but the old peer object
        // keeps Calling.
        await peer.ExpectResponse(200, "NOTIFY");
        await Task.Delay(300);
        Assert.Equal(HookState.Calling, lisa.Info["hookState"]);
        Assert.Null(Peers(device).GetMonitoredPeerById(Lisa));
        await device.Unload(false);
    }
}
