// A short host for the plug-in: it signs in through SipProvider, loads a SipDevice from the
// profile, waits until the device is available, calls the number given (with none it only stays
// registered), prints each call's state as the call hub reports it, and hangs up and unloads on
// Enter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Device.Sip;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;

if (args.Length < 2)
{
    Console.WriteLine("Usage: Example <user[@domain]> <server> [number]");
    return 1;
}

var credentials = new LoginCredentials { Username = args[0], Password = "", Server = args[1] };
var profile = (await new SipProvider().GetDeviceProfiles(credentials)).First();

var device = new SipDevice();
var available = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
device.ReadyStateChanged += (_, _) =>
{
    Console.WriteLine($"Device: {device.HookState}");
    if (device.HookState == HookState.Available)
    {
        available.TrySetResult();
    }
};
await device.Load(new DeviceLoadInfo
{
    Username = profile.Username,
    Password = profile.Password,
    Domain = profile.Domain,
    Host = profile.Server,
    Extension = profile.Extension,
    OwnerName = profile.Username,
    AudioInfo = profile.AudioInfo,
    NetworkInfo = profile.NetworkInfo
});
await available.Task;

var telephony = (TelephonyFeature<SipDevice>)device.GetFeature(FeatureType.Telephony);
var printed = new Dictionary<string, CallState>();
void Print(Call call)
{
    lock (printed)
    {
        if (printed.TryGetValue(call.HostId, out var state) && state == call.CallState)
        {
            return;
        }
        printed[call.HostId] = call.CallState;
    }
    var party = call.Direction == CallDirection.Incoming ? call.Caller : call.Called;
    Console.WriteLine($"Call {call.HostId}: {call.CallState} ({party?.Tel})");
}
telephony.CallHub.CallCreated += (_, e) =>
{
    Print(e.Call);
    e.Call.Updated += (_, _) => Print(e.Call);
};
telephony.CallHub.CallRemoved += (_, e) => Console.WriteLine($"Call {e.Call.HostId}: ended");

if (args.Length > 2)
{
    await telephony.MakeCallAsync(new PreparedNumber(args[2]), null);
}

Console.WriteLine("Press Enter to hang up and quit.");
Console.ReadLine();
foreach (var call in telephony.Calls)
{
    await telephony.Hangup(call);
}
await device.Unload(false);
return 0;
