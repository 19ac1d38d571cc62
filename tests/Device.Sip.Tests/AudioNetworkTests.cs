using System.Threading.Tasks;
using Device.Sip.Tests.Support;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.Sip.Tests;

public class AudioNetworkTests
{
    /// <summary>
    /// Each call takes its own number, so a retransmitted INVITE of an earlier call is not taken.
    /// </summary>
    private static async Task<string> OfferedPayloads(SipDevice device, SipPeer peer, string number)
    {
        await device.Telephony().MakeCallAsync(new PreparedNumber(number), null);
        var body = (await peer.Expect(m => m.Prefix!.StartsWith($"INVITE sip:{number}@"), $"the call to {number}")).Body!;
        var media = body.Substring(body.IndexOf("m=audio "));
        return media.Substring(0, media.IndexOf('\r')).Split(" RTP/AVP ")[1];
    }

    /// <summary>
    /// The account allows PCMA, G729 and G722 and asks for PCMA, G722 and Opus; what is asked for
    /// is narrowed to those, and when none of them is asked for, all three are offered. Audio set
    /// up before the load is kept and wins over the account's.
    /// </summary>
    [Fact]
    public async Task Audio_offers_the_asked_codecs_the_account_allows_from_before_load_to_a_rebuilt_client()
    {
        Host.Brand(("serverRegisterTimeout", "300"));
        using var peer = new SipPeer();
        var device = new SipDevice();
        var audio = (IAudioFeature)device.GetFeature(FeatureType.Audio);
        var info = Host.LoadInfo(peer);
        info.CustomData["SipCodecs"] = "Pcma, G729, G722";
        info.AudioInfo = new AudioInfo { Codecs = AudioCodecs.Pcma | AudioCodecs.G722 | AudioCodecs.Opus, NoiseReduction = NoiseReduction.Default };

        await audio.Setup(new AudioInfo { Codecs = AudioCodecs.Opus, Headset = new("x", "No such speaker") });
        await device.Load(info);
        await Host.Until(() => device.HookState == HookState.Available, "the device to be available");
        Assert.Equal("8 18 9", await OfferedPayloads(device, peer, "301"));

        await audio.Setup(new AudioInfo { Codecs = AudioCodecs.Pcma });
        Assert.Equal("8", await OfferedPayloads(device, peer, "302"));

        ((INetworkFeature)device.GetFeature(FeatureType.Network)).Setup(new NetworkInfo { InterfaceName = "lo" });
        await peer.Expect(m => m.Prefix!.StartsWith("REGISTER") && m.Headers["Expires"] == "0", "the old client's unregistration");
        await Host.Until(() => device.HookState == HookState.Available, "the rebuilt client");
        Assert.Equal("8", await OfferedPayloads(device, peer, "303"));
        await device.Unload(false);
    }

    [Fact]
    public async Task Network_with_another_address_rebuilds_the_client_on_it_and_auto_detect_changes_nothing()
    {
        Host.Brand(("serverRegisterTimeout", "300"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer);
        var first = await peer.Expect("REGISTER");
        var network = (INetworkFeature)device.GetFeature(FeatureType.Network);

        network.Setup(null);
        network.Setup(new NetworkInfo { IsAutoDetect = true, InterfaceName = "lo" });
        Assert.False(await peer.Gets("REGISTER", 1000));
        network.Setup(new NetworkInfo { InterfaceName = "lo" });

        Assert.Equal("0", (await peer.Expect("REGISTER")).Headers["Expires"]);
        var rebuilt = await peer.Expect("REGISTER");
        Assert.NotEqual(first.Headers["Call-ID"], rebuilt.Headers["Call-ID"]);
        Assert.StartsWith("SIP/2.0/UDP 127.0.0.1:", rebuilt.Headers["Via"]);
        await device.Unload(false);
    }
}
