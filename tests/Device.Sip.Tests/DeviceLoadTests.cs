/*
 * Tests loading a SipDevice against a local SipPeer: registration, a refused registration,
 * keep-alive OPTIONS, SRV target failover, and unloading. Each test first resets branding with
 * Host.Brand, then loads the device and checks two things: messages the peer captured, and device
 * state polled through Host.Until. Each test ends with Unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Device.Sip.Tests.Support;
using UC.Common.Core;
using UC.Common.Device;
using Xunit;

namespace Device.Sip.Tests;

public class DeviceLoadTests
{
    /// <summary>
    /// Subscribes to ReadyStateChanged and returns a list that keeps growing as events fire.
    /// Callers must lock the list when reading it, because the handler may be adding to it at the
    /// same time.
    /// </summary>
    private static List<HookState> Record(SipDevice device)
    {
        var states = new List<HookState>();
        device.ReadyStateChanged += (_, _) =>
        {
            lock (states)
            {
                // Stores the device's HookState at the moment the event fires, since the event
                // arguments are ignored.
                states.Add(device.HookState);
            }
        };
        return states;
    }

    [Fact]
    public async Task Load_registers_the_account_and_makes_the_device_available()
    {
        Host.Brand();
        using var peer = new SipPeer();

        var device = await Host.Load(peer);

        var register = await peer.Expect("REGISTER");
        Assert.Equal("sip:alice@example.test", register.FromContact.Address);
        // The display name is kept with its quotes and the space before the angle bracket, as
        // MessageParsingTests also shows.
        Assert.Equal("\"Alice Smith\" ", register.FromContact.Name);
        Assert.True(device.IsReady);
        Assert.Equal("201", device.OwnerContactInt.Tel);
        await device.Unload(false);
    }

    [Fact]
    public async Task Refused_registration_sends_the_device_to_error_without_a_client()
    {
        Host.Brand();
        using var peer = new SipPeer { RegisterCode = 403 };
        var device = new SipDevice();

        await device.Load(Host.LoadInfo(peer));

        // A 403 to REGISTER leaves the device in Error rather than Available.
        await Host.Until(() => device.HookState == HookState.Error, "the error state");
        Assert.False(device.IsReady);
        // With no registered client, placing a call is refused with InvalidOperationException.
        await Assert.ThrowsAsync<InvalidOperationException>(() => device.Telephony().MakeCallAsync(new PreparedNumber("300"), null));
        await device.Unload(false);
    }

    [Fact]
    public async Task Keep_alive_sends_options_and_a_silent_server_sends_the_device_to_error()
    {
        // Sets serverRegisterTimeout to 400 so the keep-alive and silence timing fit within
        // Until's default wait.
        Host.Brand(("serverRegisterTimeout", "400"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        // Recording starts after load, so only states after becoming available are seen.
        var states = Record(device);

        await peer.Expect("OPTIONS");
        // Two OPTIONS show that the keep-alive repeats and is not a single probe.
        await peer.Expect("OPTIONS");
        peer.AnswerOptions = false;

        await Host.Until(() => { lock (states) { return states.Contains(HookState.Error); } }, "the error state");
        await device.Unload(false);
    }

    /// <summary>
    /// The name server orders srv.test's targets 25062 (priority 10, weight 1), 25061 (10, 5),
    /// then 25063 (20); every other test's host has no records and is used itself.
    /// </summary>
    [Fact]
    public async Task Srv_targets_are_tried_in_order_and_a_silent_one_gives_way_to_the_next()
    {
        Host.Brand();
        // SrvPorts[1] is 25062, the first target by the name server's ordering. RegisterCode 0
        // makes it leave REGISTER unanswered.
        using var silent = new SipPeer(Host.SrvPorts[1]) { RegisterCode = 0 };
        using var second = new SipPeer(Host.SrvPorts[0]);
        using var last = new SipPeer(Host.SrvPorts[2]);
        var device = new SipDevice();

        await device.Load(new DeviceLoadInfo { Username = "alice", Domain = "example.test", Host = Host.SrvDomain });

        await silent.Expect("REGISTER");
        // Uses 12000 ms because the device must first give up on the silent target.
        await Host.Until(() => device.HookState == HookState.Available, "registration on the next target", 12000);
        await second.Expect("REGISTER");
        // With a timeout of 0, Gets checks the inbox immediately. The priority-20 target must
        // never have been contacted.
        Assert.False(await last.Gets("REGISTER", 0));
        await device.Unload(false);
    }

    [Fact]
    public async Task Unload_unregisters_and_a_second_unload_is_harmless()
    {
        Host.Brand();
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        // Consumes the load-time REGISTER so the next Expect finds the unregister.
        await peer.Expect("REGISTER");

        await device.Unload(false);
        await device.Unload(false);

        // Unregistering is a REGISTER with Expires 0. Only one is expected, although Unload ran
        // twice.
        Assert.Equal("0", (await peer.Expect("REGISTER")).Headers["Expires"]);
        await Assert.ThrowsAsync<InvalidOperationException>(() => device.Telephony().MakeCallAsync(new PreparedNumber("300"), null));
    }
}
