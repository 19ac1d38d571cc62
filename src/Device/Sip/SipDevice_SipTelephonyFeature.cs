/*
 * Implements call control over the SIP client and keeps the CallHub in step with each action. Each
 * call operation runs under ClientLock's reader lock, converts the call's HostId back to the
 * client's integer session id, and then updates or removes the call in the hub. Call creation,
 * update and removal events trigger a ringer refresh, which picks the dial or ring tone from the
 * calls present and keeps one SoundHandle in _ringerObject. Removing a muted call also clears the
 * client's input mute.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CallControl;
using Device.Sip.Client;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Contacts;
using UC.Common.Core;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.EventArgs;
using UC.Common.Exceptions;
using UC.Common.Extensions;
using UC.Common.Misc;
using UC.Common.Platform;

namespace Device.Sip
{
    partial class SipDevice
    {
        /// <summary>
        ///     Handles phone-calling features.
        /// </summary>
        private class SipTelephonyFeature : TelephonyFeature<SipDevice>, IDisposable
        {
            /// <summary>
            /// The tone being played, or null. Changes go through UpdateObject, whose delegate
            /// returns the handle to keep.
            /// </summary>
            private AsyncLocked<SoundHandle> _ringerObject;

            public SipTelephonyFeature(SipDevice device)
                : base(device)
            {
                this._ringerObject = new AsyncLocked<SoundHandle>();

                // Hub events are hooked for the feature's lifetime; per-call Updated handlers are
                // added when a call is created and removed when it is removed.
                CallHub.CallCreated += CallHub_CallCreated;
                CallHub.CallRemoved += CallHub_CallRemoved;
            }

            /// <summary>
            /// Input mute is set on the client rather than per call, so removing a muted call
            /// unmutes it on the UI context. That work and the ringer refresh run on pool threads
            /// and the handler returns at once.
            /// </summary>
            private void CallHub_CallRemoved(object sender, CallEventArgs e)
            {
                _ = Task.Run(UpdateSound);
                _ = Task.Run(() => Device.ClientLock.ReaderLock(async client =>
                {
                    if (client == null)
                    {
                        return;
                    }

                    if (e.Call.IsMuted)
                    {
                        await UiContext.ExecuteUiNonblockingAsync<bool>(() =>
                        {
                            client.MuteInput(false);
                            return Task.FromResult(true);
                        });
                    }
                }, false));
                e.Call.Updated -= CallHub_CallUpdated;
            }

            private void CallHub_CallCreated(object sender, CallEventArgs e)
            {
                _ = Task.Run(UpdateSound);
                e.Call.Updated += CallHub_CallUpdated;
            }

            private void CallHub_CallUpdated(object sender, UpdatedEventArgs e)
            {
                _ = Task.Run(UpdateSound);
            }

            private Task UpdateSound()
            {
                return Device.ClientLock.ReaderLock(UpdateSoundAsync, false);
            }

            /// <summary>
            /// Trying takes priority over Connecting: while any call is Trying, the dial tone is
            /// chosen even if another call is ringing in. With neither present, the sound is None
            /// and disabled, which stops the current tone.
            /// </summary>
            private async Task UpdateSoundAsync(SipClient client)
            {
                if (client == null)
                {
                    return;
                }

                var sound = Sounds.None;
                var enabled = false;

                if (CallHub.Calls.Any(iter => iter.CallState == CallState.Trying))
                {
                    sound = Sounds.Dial;
                    enabled = Device.EnableNoCallTimeout.Value;
                }
                else if (CallHub.Calls.Any(iter => iter.CallState == CallState.Connecting))
                {
                    sound = Sounds.Ring;
                    enabled = Device.PlayRingtone.Value;
                }

                await _ringerObject.UpdateObject(current => Task.FromResult(SelectSound(current, sound, enabled, client)));
            }

            /// <summary>
            /// Returns the handle to keep. That is the current one when it already plays the wanted
            /// kind, a new playing one otherwise, or null, after disposing the old one, when no
            /// audio capability or matching playout device exists.
            /// </summary>
            private SoundHandle SelectSound(SoundHandle current, Sounds sound, bool enabled, SipClient client)
            {
                if (enabled)
                {
                    if (current != null && current.SoundKind == sound)
                    {
                        return current;
                    }

                    var audio = (IAudioCapability)Platform.Current.GetCapability(PlatformCapabilityKind.Audio);

                    if (audio == null)
                    {
                        current?.Dispose();
                        return null;
                    }

                    // Audio set through AudioFeature is preferred over the load info's.
                    var audioInfo = Device._audioInfo ?? Device.LoadInfo.AudioInfo;
                    var ringerKey = audioInfo?.Ringer?.Key;
                    var playout = audio.EnumerateDevices(ActiveState.Current, AudioDeviceKind.Playout)
                        .ToArray();
                    IAudioDevice internal_playout = null;

                    // Without a configured ringer, the client's first playout device name is
                    // matched case-insensitively against the platform's devices; otherwise the
                    // ringer key is matched against EquipmentId.
                    if (ringerKey.IsNullOrEmpty())
                    {
                        //find default device
                        var device_key = client.EnumeratePlayoutDevices().FirstOrDefault();
                        if (device_key != null)
                        {
                            internal_playout = playout.FirstOrDefault(k => k.Name.Equals(device_key, StringComparison.OrdinalIgnoreCase));
                        }
                    }
                    else
                    {
                        internal_playout = playout.FirstOrDefault(k => k.EquipmentId == ringerKey);
                    }

                    if (internal_playout == null)
                    {
                        current?.Dispose();
                        return null;
                    }

                    current?.Dispose();
                    var soundInput = audio.GetStandardSound(sound);
                    var playback = internal_playout.LoadSound(soundInput);
                    playback.Play(true);

                    return new SoundHandle(playback, sound);
                }

                // When the chosen tone is disabled but some call still calls for it, whatever is
                // playing is left alone; only a None selection stops it.
                if (sound == Sounds.None && current != null)
                {
                    current.Dispose();
                    return null;
                }

                return current;
            }

            /// <summary>
            /// Every call in this feature's hub is a SipCall.
            /// </summary>
            public override Call CreateCall(CallUpdateInfo info)
            {
                return new SipCall(this, info);
            }

            #region Call flow

            /// <summary>
            /// The client's session id becomes the call's HostId. The call enters Dialing as an
            /// outgoing call with the dial string as the called contact, and INVITE events for that
            /// session update it afterwards. Video is requested according to branding.
            /// </summary>
            protected override Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null)
            {
                return Device.ClientLock.ReaderLockForResult<Call>(client =>
                {
                    var hostCallId = client.Call(destination.DialString, Branding.Sip.UseVideoCall.Value);

                    return Task.FromResult(CallHub.UpdateCall(new CallUpdateInfo(hostCallId.ToString(), CallState.Dialing)
                    {
                        Direction = CallDirection.Ringback,
                        IsCallerOwner = true,
                        Called = Device.CreateContact(new ContactInfo(destination.DialString, null))
                    }));
                }, true);
            }

            /// <summary>
            /// Works like an ordinary call but is placed through the client's FeatureCall.
            /// </summary>
            public override Task<Call> FeatureCall(PreparedNumber destination, DialingEndpoint dialingEndpoint)
            {
                return Device.ClientLock.ReaderLockForResult<Call>(client =>
                {
                    var hostCallId = client.FeatureCall(destination.DialString);

                    return Task.FromResult(CallHub.UpdateCall(new CallUpdateInfo(hostCallId.ToString(), CallState.Dialing)
                    {
                        Direction = CallDirection.Ringback,
                        IsCallerOwner = true,
                        Called = Device.CreateContact(new ContactInfo(destination.DialString, null))
                    }));
                }, true);
            }

            /// <summary>
            /// Click-to-dial places an ordinary call to the destination with the account's
            /// dial prefix in front; it fails when no prefix is set.
            /// </summary>
            public override async Task<Call> PickupCall(PreparedNumber destination, DialingEndpoint dialingEndpoint)
            {
                var clickToDialUser = Device.Account;

                if (String.IsNullOrEmpty(clickToDialUser.DialPrefix))
                {
                    throw new UserFriendlyException("CLICK TO DIAL IS NULL/MISSING");
                }

                //call with prefix on server
                return await InnerMakeCallAsync((PreparedNumber)(clickToDialUser.DialPrefix + destination), null);
            }

            /// <summary>
            /// Confirmed is set right after the answer request, without waiting for the connected
            /// event.
            /// </summary>
            protected override Task InnerAnswer(Call call, DialingEndpoint dialingEndpoint)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.Answer(Convert.ToInt32(call.HostId));
                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId, CallState.Confirmed));
                }, true);
            }

            /// <summary>
            /// A call still ringing in (Connecting) is refused according to the branded reject
            /// method. decline sends 603, busy sends 486, no-answer hangs up, and answer-hangup
            /// answers and then hangs up; any other value sends nothing. Client errors are
            /// swallowed, and the call is removed from the hub in every case.
            /// </summary>
            public override Task Hangup(Call call)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    try
                    {
                        if (call.CallState == CallState.Connecting)
                        {
                            switch (Branding.Sip.RejectMethod.Value)
                            {
                                case "decline":
                                    c.Reject(Convert.ToInt32(call.HostId), 603);
                                    break;
                                case "busy":
                                    c.Reject(Convert.ToInt32(call.HostId), 486);
                                    break;
                                case "no-answer":
                                    c.Hangup(Convert.ToInt32(call.HostId));
                                break;
                                case "answer-hangup":
                                    c.Answer(Convert.ToInt32(call.HostId));
                                    c.Hangup(Convert.ToInt32(call.HostId));
                                break;
                            }
                        }
                        else
                        {
                            c.Hangup(Convert.ToInt32(call.HostId));
                        }
                    }
                    catch (Exception)
                    {
                    }

                    CallHub.RemoveCallByHostId(call.HostId);
                }, true);
            }

            /// <summary>
            /// The hub state becomes LocalHold right after the hold request, without waiting for
            /// any response.
            /// </summary>
            public override Task Hold(Call call)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.Hold(Convert.ToInt32(call.HostId));
                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId, CallState.LocalHold));
                }, true);
            }

            /// <summary>
            /// Since mute belongs to the client rather than the call, unholding a call flagged
            /// muted applies input mute again.
            /// </summary>
            protected override Task InnerUnhold(Call call)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.Unhold(Convert.ToInt32(call.HostId));

                    if (call.IsMuted == true)
                    {
                        c.MuteInput(true);
                    }

                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId, CallState.Confirmed));
                }, true);
            }

            /// <summary>
            /// Input mute is cleared on the UI context before the call's IsMuted flag is updated.
            /// </summary>
            public override Task Unmute(Call call)
            {
                return Device.ClientLock.ReaderLock(async client =>
                {
                    await UC.Common.Platform.UiContext.ExecuteUiNonblockingAsync<bool>(() =>
                    {
                        client.MuteInput(false);
                        return Task.FromResult(true);
                    });

                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId)
                    {
                        IsMuted = false
                    });
                }, true);
            }

            /// <summary>
            /// Input mute is set on the UI context before the call's IsMuted flag is updated.
            /// </summary>
            public override Task Mute(Call call)
            {
                return Device.ClientLock.ReaderLock(async client =>
                {
                    await UC.Common.Platform.UiContext.ExecuteUiNonblockingAsync<bool>(() =>
                    {
                        client.MuteInput(true);
                        return Task.FromResult(true);
                    });

                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId)
                    {
                        IsMuted = true
                    });
                }, true);
            }

            /// <summary>
            /// The call is removed at once after the client deflects it.
            /// </summary>
            public override Task Deflect(Call call, PreparedNumber destination)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.Deflect(Convert.ToInt32(call.HostId), destination.DialString);
                    CallHub.RemoveCallByHostId(call.HostId);
                }, true);
            }

            /// <summary>
            /// Digits go to the client as DTMF for the call's session, and the hub is not changed.
            /// </summary>
            public override Task SendDigits(Call call, string digits)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.SendDtmf(Convert.ToInt32(call.HostId), digits);
                }, true);
            }

            /// <summary>
            /// With DisableCollapsingConf set, the base class performs the transfer. Otherwise the
            /// client transfers, receiving the UseTransferRefer flag, and the call is removed at
            /// once.
            /// </summary>
            public override async Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint)
            {
                if (Device.DisableCollapsingConf.Value)
                {
                    await base.TransferBlind(call, destination, dialingEndpoint);
                }
                else
                {
                    await Device.ClientLock.ReaderLock(async c =>
                    {
                        c.TransferBlind(Convert.ToInt32(call.HostId), destination.DialString, Device.UseTransferRefer.Value);
                        CallHub.RemoveCallByHostId(call.HostId);
                    }, true);
                }
            }

            /// <summary>
            /// The client returns a new consult session. The original call is marked Held, and the
            /// consult call is added as an outgoing call in Dialing.
            /// </summary>
            public override Task<Call> TransferConsult(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint)
            {
                return Device.ClientLock.ReaderLockForResult<Call>(c =>
                {
                    var consult = c.TransferConsult(Convert.ToInt32(call.HostId), destination.DialString);
                    CallHub.UpdateCall(new CallUpdateInfo(call.HostId, CallState.Held));

                    return Task.FromResult(CallHub.UpdateCall(new CallUpdateInfo(consult.ToString(), CallState.Dialing)
                    {
                        Direction = CallDirection.Ringback
                    }));
                }, true);
            }

            /// <summary>
            /// Joins the held call to the consult call, passing the owner's internal number. Only
            /// the held call is removed here; the other call is left to the client's events.
            /// </summary>
            public override Task TransferComplete(Call heldcall, Call call)
            {
                return Device.ClientLock.ReaderLock(async c =>
                {
                    c.TransferComplete(Convert.ToInt32(heldcall.HostId), Convert.ToInt32(call.HostId), Device.OwnerContactInt.Tel);
                    CallHub.RemoveCallByHostId(heldcall.HostId);
                }, true);
            }

            #endregion

            /// <summary>
            /// Releases the tone from a pool thread, so Dispose returns before the sound is
            /// stopped.
            /// </summary>
            public void Dispose()
            {
                Task.Run(DisposeSounds);
            }

            private Task DisposeSounds()
            {
                return _ringerObject.UpdateObject(s =>
                {
                    s?.Dispose();
                    return Task.FromResult<SoundHandle>(null);
                });
            }

            /// <summary>
            /// Pairs a playing sound with its kind so SelectSound can keep it when the same tone is
            /// wanted again; disposing stops it before releasing it.
            /// </summary>
            private class SoundHandle : IDisposable
            {
                public SoundHandle(ISound sound, Sounds soundKind)
                {
                    Sound = sound;
                    SoundKind = soundKind;
                }

                public ISound Sound { get; }

                public Sounds SoundKind { get; }

                public void Dispose()
                {
                    Sound.Stop();
                    (Sound as IDisposable)?.Dispose();
                }
            }
        }
    }
}
