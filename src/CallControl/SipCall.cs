using System.Collections.Generic;
using Microsoft.IdentityModel.Tokens;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Device;
using UC.Common.Device.Features;
namespace CallControl
{
	internal class SipCall : Call
	{
		/// <summary>
		/// Conference is never offered. Reject is added only for incoming calls when branding
		/// allows it, and Deflect is removed whenever branding disables it. Hold, the microphone
		/// toggle and Transfer are available only once the call is confirmed.
		/// </summary>
		public override CallAction Actions
		{
			get
			{
				CallAction callAction = base.Actions;
				callAction &= ~CallAction.Conference;
				if (CallState == CallState.Connecting && UC.Common.Branding.Branding.Sip.UseReject.Value)
				{
					callAction |= CallAction.Reject;
				}
				if (!UC.Common.Branding.Branding.Sip.UseDeflect.Value)
				{
					callAction &= ~CallAction.Deflect;
				}
				if (CallState == CallState.Confirmed)
				{
					callAction |= CallAction.Hold;
					// Offers the opposite of the current mute state, so a muted call gets
					// MicrofoneOn.
					callAction = (callAction | (base.IsMuted ? CallAction.MicrofoneOn : CallAction.MicrofoneOff));
				}
				if (CallState != CallState.Confirmed)
				{
					callAction &= ~CallAction.Transfer;
				}
				return callAction;
			}
		}

		internal SipCall(ITelephonyFeature telephonyFeature, CallUpdateInfo updateInfo)
			: base(telephonyFeature, updateInfo)
		{
		}

		/// <summary>
		/// Returns null rather than an empty map when no custom label applies, so callers must
		/// check for null.
		/// </summary>
		public override Dictionary<CallAction, string> GetCustomCallActionsNames()
		{
			if (CallState == CallState.Connecting && !UC.Common.Branding.Branding.Sip.RejectMethod.Value.IsNullOrEmpty())
			{
				return new Dictionary<CallAction, string>
				{
					{
						CallAction.Reject,
						UC.Common.Branding.Branding.Sip.RejectMethod.Value
					}
				};
			}
			return null;
		}
	}
}
