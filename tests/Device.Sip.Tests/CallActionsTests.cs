/*
 * Checks which actions the call hub reports for a call in each state, using a fresh device that is
 * never loaded. The ringing test shows that actions and custom action names follow branding
 * changes made after the call already exists, since the same call object reports a smaller set
 * once the flags are switched off.
 */
using Device.Sip.Tests.Support;
using UC.Common.Device;
using Xunit;
using BrandingStore = UC.Common.Branding.Branding;

namespace Device.Sip.Tests;

public class CallActionsTests
{
    [Fact]
    public void Ringing_call_offers_reject_and_deflect_as_branding_allows()
    {
        Host.Brand(("sipRejectMethod", "busy"));
        var hub = new SipDevice().Telephony().CallHub;

        // Updating a new id to Connecting gives the ringing case, so answer, deflect and reject
        // join hangup.
        var ringing = hub.UpdateCall(new CallUpdateInfo("1", CallState.Connecting));

        Assert.Equal(CallAction.Hangup | CallAction.Answer | CallAction.Deflect | CallAction.Reject, ringing.Actions);
        // The reject action takes the branding's reject method as its custom name.
        Assert.Equal("busy", ringing.GetCustomCallActionsNames()[CallAction.Reject]);
        BrandingStore.Current.SetString("sipUseReject", "false");
        BrandingStore.Current.SetString("sipUseDeflect", "false");
        BrandingStore.Current.SetString("sipRejectMethod", null);
        Assert.Equal(CallAction.Hangup | CallAction.Answer, ringing.Actions);
        Assert.Null(ringing.GetCustomCallActionsNames());
    }

    [Fact]
    public void Live_call_offers_hold_transfer_and_the_other_microphone_state_but_no_conference()
    {
        Host.Brand(("sipRejectMethod", "busy"));
        var hub = new SipDevice().Telephony().CallHub;

        var live = hub.UpdateCall(new CallUpdateInfo("2", CallState.Confirmed));
        var dialing = hub.UpdateCall(new CallUpdateInfo("3", CallState.Dialing));

        Assert.Equal(CallAction.Hangup | CallAction.Transfer | CallAction.Hold | CallAction.MicrofoneOff, live.Actions);
        Assert.Null(live.GetCustomCallActionsNames());
        // An update with only the id and IsMuted changes the existing call object, so live swaps
        // MicrofoneOff for MicrofoneOn.
        hub.UpdateCall(new CallUpdateInfo("2") { IsMuted = true });
        Assert.Equal(CallAction.Hangup | CallAction.Transfer | CallAction.Hold | CallAction.MicrofoneOn, live.Actions);
        Assert.Equal(CallAction.Hangup, dialing.Actions);
    }
}
