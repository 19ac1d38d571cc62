using System.Threading.Tasks;
using Device.Sip.Tests.Support;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using Xunit;

namespace Device.Sip.Tests;

public class AudioNetworkTests
{
    private static async Task<string> OfferedPayloads(SipDevice device, SipPeer peer)
    {
        await device.Telephony().MakeCallAsync(new PreparedNumber("300"), null);
        var body = (await peer.Expect("INVITE")).Body!;
        var media = body.Substring(body.IndexOf("m=audio "));
        return media.Substring(0, media.IndexOf('\r')).Split(" RTP/AVP ")[1];
    }

    /// <summary>
    /// The account allows PCMA, G729 and G722; what is asked for is narrowed to those, and when
    /// none of them is asked for, all three are offered.
    /// </summary>
    [Fact]
    public async Task Audio_offers_the_asked_codecs_the_account_allows_and_survives_a_rebuilt_client()
    {
        Host.Brand(("serverRegisterTimeout", "300"));
        using var peer = new SipPeer();
        var device = await Host.Load(peer, info =>
        {
            info.CustomData["SipCodecs"] = "Pcma, G729, G722";
            info.AudioInfo = new AudioInfo { Codecs = AudioCodecs.Pcma | AudioCodecs.G722 | AudioCodecs.Opus, NoiseReduction = NoiseReduction.Default };
        });
        var audio = (IAudioFeature)device.GetFeature(FeatureType.Audio);
        Assert.Equal("8 9", await OfferedPayloads(device, peer));

        await audio.Setup(new AudioInfo { Codecs = AudioCodecs.Opus, Headset = new("x", "No such speaker") });
        Assert.Equal("8 18 9", await OfferedPayloads(device, peer));

        ((INetworkFeature)device.GetFeature(FeatureType.Network)).Setup(new NetworkInfo { InterfaceName = "lo" });
        await peer.Expect(m => m.Prefix!.StartsWith("REGISTER") && m.Headers["Expires"] == "0", "the old client's unregistration");
        await Host.Until(() => device.HookState == HookState.Available, "the rebuilt client");
        Assert.Equal("8 18 9", await OfferedPayloads(device, peer));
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
