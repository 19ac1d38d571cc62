using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Platform;
using BrandingStore = UC.Common.Branding.Branding;

namespace Device.Sip.Tests.Support;

/// <summary>
/// Does the host's part: sets the branding, loads a device against a peer, and waits on what the
/// device reports. A DNS server for the whole run answers the device's SRV queries.
/// </summary>
internal static class Host
{
    /// <summary>
    /// SRV records the name server holds, with the ports their test peers take.
    /// </summary>
    public const string SrvDomain = "srv.test";
    public static readonly int[] SrvPorts = { 25061, 25062, 25063 };

    private static readonly string[] BrandingKeys =
    {
        "useTransferRefer", "useDiversionForCallName", "serverRegisterTimeout", "disableCollapsingConf",
        "serverRtpSymmetric", "enableNoCallTimeout", "playRingtone", "useOriginalCalledInfo", "sipRejectMethod",
        "sipUseReject", "sipUseDeflect", "sipUseVideoCall"
    };

    private static readonly Lazy<Process> NameServer = new(StartNameServer);

    public static AudioDevice Speaker => Platform.Current.Audio.Speaker;

    /// <summary>
    /// Clears what earlier tests set, then sets the given keys.
    /// </summary>
    public static void Brand(params (string Key, string Value)[] values)
    {
        foreach (var key in BrandingKeys)
        {
            BrandingStore.Current.SetString(key, null);
        }
        BrandingStore.Current.SetString("serverDnsAddress", "127.0.0.1");
        foreach (var (key, value) in values)
        {
            BrandingStore.Current.SetString(key, value);
        }
        _ = NameServer.Value;
    }

    public static DeviceLoadInfo LoadInfo(SipPeer peer) => new()
    {
        Username = "alice",
        Password = "secret",
        Domain = "example.test",
        Host = $"127.0.0.1:{peer.Port}",
        Extension = "201",
        InternalTel = "201",
        ExternalTel = "5550201",
        OwnerName = "Alice Smith"
    };

    /// <summary>
    /// Loads a device and waits until it is available.
    /// </summary>
    public static async Task<SipDevice> Load(SipPeer peer, Action<DeviceLoadInfo>? configure = null)
    {
        var device = new SipDevice();
        var info = LoadInfo(peer);
        configure?.Invoke(info);
        await device.Load(info);
        await Until(() => device.HookState == HookState.Available, "the device to be available");
        return device;
    }

    public static TelephonyFeature<SipDevice> Telephony(this SipDevice device) =>
        (TelephonyFeature<SipDevice>)device.GetFeature(FeatureType.Telephony);

    public static async Task Until(Func<bool> condition, string what, int timeoutMs = 6000)
    {
        var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.UtcNow > deadline)
            {
                throw new TimeoutException($"Waited in vain for {what}.");
            }
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// Waits for the call with the host id to reach the state.
    /// </summary>
    public static Task Until(this SipDevice device, string hostId, CallState state) =>
        Until(() => device.Telephony().CallHub.GetCallById(hostId)?.CallState == state, $"call {hostId} to be {state}");

    /// <summary>
    /// dnsmasq from Debian, on 127.0.0.1 port 53 as the device asks it, with no upstream: it
    /// answers the SRV records below and refuses every other name at once.
    /// </summary>
    private static Process StartNameServer()
    {
        var records = new[] { (SrvPorts[0], 10, 5), (SrvPorts[1], 10, 1), (SrvPorts[2], 20, 9) }
            .Select(r => $"--srv-host=_sip._udp.{SrvDomain},localhost,{r.Item1},{r.Item2},{r.Item3}");
        var start = new ProcessStartInfo("dnsmasq")
        {
            RedirectStandardError = true
        };
        foreach (var argument in new[] { "-k", "--no-resolv", "--no-hosts", "--bind-interfaces", "--listen-address=127.0.0.1", "--port=53", "--pid-file=" }.Concat(records))
        {
            start.ArgumentList.Add(argument);
        }
        var process = Process.Start(start)!;
        AppDomain.CurrentDomain.ProcessExit += (_, _) => process.Kill();
        return process;
    }
}
