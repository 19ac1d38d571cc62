/*
 * Connects a SIP client library to the device model. Loading builds a SipAccount from the load
 * info. The keep-alive loop then registers a SipClient held behind ClientLock and, on each later
 * pass, checks that packets still arrive and sends a keep-alive. The client's register, invite and
 * signaling events are routed into the telephony feature's CallHub, which records call state,
 * caller and called contacts and sounds, or into the peer feature for SUBSCRIBE and NOTIFY
 * traffic. A registration failure or any error in the loop disposes the client and marks the
 * device not ready. Audio and network settings given through the features are kept in fields, so a
 * client rebuilt later picks them up again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Device.Sip.Client;
using Device.Sip.Client.EventArgs;
using Device.Sip.Extensions;
using PortSIP;
using UC.Common;
using UC.Common.Branding;
using UC.Common.Contacts;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Exceptions;
using UC.Common.Extensions;
using UC.Common.Logging;
using UC.Common.Misc;
using UC.Common.Platform;

namespace Device.Sip
{
    [DeviceDescription("SIP", DeviceType = DeviceType.SIP, Author = "Jordan Smith")]
    public partial class SipDevice : DeviceBase, IDisposable
    {
        public const DeviceType Type = DeviceType.SIP;

        #region Technical members

        /// <summary>
        /// Delay in milliseconds before a failed call is removed
        /// </summary>
        public const int BusyWaitTimeout = 4000;

        /// <summary>Fallback address</summary>
        private const string FallbackAddress = "0.0.0.0";

        /// <summary>
        /// Kept with the other technical constants; click-to-dial numbers are built from the
        /// account's DialPrefix value instead.
        /// </summary>
        private const string ClickToDialPrefix = "CLICKTODIAL";

        /// <summary>Call-Info parameter requesting an automatic answer</summary>
        private const string AutoAnswerParameter = "answer-after=0";

        /// <summary>
        /// Mapper from device settings values to PortSIP lib-native settings for SIP transport
        /// </summary>
        private static readonly Dictionary<SipTransportType, TRANSPORT_TYPE> TransportMapper =
            new Dictionary<SipTransportType, TRANSPORT_TYPE>
            {
                {SipTransportType.Udp, TRANSPORT_TYPE.TRANSPORT_UDP},
                {SipTransportType.Tcp, TRANSPORT_TYPE.TRANSPORT_TCP},
                {SipTransportType.Tls, TRANSPORT_TYPE.TRANSPORT_TLS}
            };

        private readonly SipTelephonyFeature _telephonyFeature;
        private readonly AudioFeature _audioFeature;
        private readonly VideoFeature _videoFeature;
        private readonly SipPeerFeature _peerFeature;
        private readonly NetworkFeature _networkFeature;
        /// <summary>
        /// Last User-Agent header seen on a register response, or the Server header when User-Agent
        /// is absent; success and failure responses both write it.
        /// </summary>
        private volatile string _serverVersion;
        /// <summary>
        /// Set only by NetworkFeature.Setup with a non-auto-detect value. RegisterAsync prefers it
        /// over the account's network info and rebuilds the client when its interface address no
        /// longer matches the client's source IP.
        /// </summary>
        private volatile NetworkInfo _networkInfo;
        /// <summary>
        /// Last audio setup given through AudioFeature. It is reapplied to a client rebuilt after a
        /// network change, and the ringer prefers it over the load info when choosing a playout
        /// device.
        /// </summary>
        private volatile AudioInfo _audioInfo;

        /// <summary>
        /// Read from branding once, on first use, with true as the ToSafe fallback; the value is
        /// passed to the client's blind transfer.
        /// </summary>
        private Lazy<bool> UseTransferRefer { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("useTransferRefer").ToSafe(true));

        /// <summary>
        /// When false, handlers leave display names out of the contacts they build and keep only
        /// the number. On answer, though, an asserted identity still supplies its name.
        /// </summary>
        private Lazy<bool> UseDiversionForCallName { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("useDiversionForCallName").ToSafe(true));

        /// <summary>
        /// Zero or less turns the keep-alive loop into a single registration; a positive value is
        /// both the loop period in milliseconds and half the silence limit in
        /// TrySendKeepAlive.
        /// </summary>
        private Lazy<int> ServerRegisterTimeout { get; } =
            new Lazy<int>(() => Branding.Current.GetString("serverRegisterTimeout").ToSafe(0));

        /// <summary>
        /// When true, blind transfer is delegated to the base TelephonyFeature instead of the
        /// client's own transfer call.
        /// </summary>
        private Lazy<bool> DisableCollapsingConf { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("disableCollapsingConf").ToSafe(false));

        /// <summary>
        /// Gates automatic answering of incoming INVITEs whose Call-Info contains answer-after=0.
        /// </summary>
        private Lazy<bool> ServerRtpSymmetric { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("serverRtpSymmetric").ToSafe(false));

        /// <summary>
        /// Decides whether the dial tone is played while any call is in the Trying state.
        /// </summary>
        private Lazy<bool> EnableNoCallTimeout { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("enableNoCallTimeout").ToSafe(true));

        /// <summary>
        /// Decides whether the ring tone is played while any call is Connecting, which is the state
        /// new incoming calls start in.
        /// </summary>
        private Lazy<bool> PlayRingtone { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("playRingtone").ToSafe(true));

        /// <summary>
        /// When true, the message's asserted identity contact replaces the To or From contact that
        /// would otherwise name the remote party.
        /// </summary>
        private Lazy<bool> UseOriginalCalledInfo { get; } =
            new Lazy<bool>(() => Branding.Current.GetString("useOriginalCalledInfo").ToSafe(true));

        /// <summary>
        /// Holds the one SipClient, or null when none is registered. RegisterAsync and Terminate
        /// replace it through the update path, while handlers and features use it under the reader
        /// lock.
        /// </summary>
        private AsyncLocked<SipClient> ClientLock { get; } = new AsyncLocked<SipClient>();

        #endregion

        /// <summary>
        /// Each feature keeps a reference back to this device and reaches the client through
        /// ClientLock; they are built once and handed out by GetFeature.
        /// </summary>
        public SipDevice() : base(DeviceType.SIP)
        {
            _telephonyFeature = new SipTelephonyFeature(this);
            _audioFeature = new AudioFeature(this);
            _peerFeature = new SipPeerFeature(this);
            _videoFeature = new VideoFeature(this);
            _networkFeature = new NetworkFeature(this);
        }

        /// <summary>
        /// Set by InnerLoad. Number extraction and the peer and telephony features read it, so they
        /// rely on loading having run first.
        /// </summary>
        private SipAccount Account { get; set; }

        #region Device overrides

        /// <summary>
        /// Unloading, with or without reset, only disposes the client and clears ClientLock.
        /// </summary>
        protected override Task InnerUnload(bool reset)
        {
            return Terminate();
        }

        /// <summary>
        /// Feature types not listed here yield null.
        /// </summary>
        public override IFeature GetFeature(FeatureType type)
        {
            switch (type)
            {
                case FeatureType.Telephony:
                    return _telephonyFeature;
                case FeatureType.Audio:
                    return _audioFeature;
                case FeatureType.Peer:
                    return _peerFeature;
                case FeatureType.Video:
                    return _videoFeature;
                case FeatureType.Network:
                    return _networkFeature;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Each pass registers, which builds a client only when none exists or the source address
        /// changed. When a positive ServerRegisterTimeout is set, the pass also checks for silence
        /// and sends a keep-alive. Any failure marks the device in error, disposes the client and
        /// rethrows with the original stack trace.
        /// </summary>
        protected override async Task KeepAliveProc(KeepAliveState arg)
        {
            // The initial state is expected to be the SipAccount that InnerLoad returns; the cast
            // throws for anything else.
            var deviceState = (SipAccount)arg.InitialState;
            var keepAlive = ServerRegisterTimeout.Value > 0;

            if (keepAlive)
            {
                // Example: a timeout of 30000 schedules the next pass 30 s later, and
                // TrySendKeepAlive throws once 60 s pass with no received packet.
                arg.NextIterationDelay = ServerRegisterTimeout.Value;
            }

            try
            {
                // initializing owner info once
                if (arg.IsFirstTime)
                {
                    UpdateOwnerInfo(deviceState);
                }

                // register client
                await RegisterAsync(deviceState);

                // IsReady is set through ReadyState, which the register success handler calls.
                // Until that event has arrived, no keep-alive is sent.
                if (IsReady && keepAlive)
                {
                    await ClientLock.ReaderLock(TrySendKeepAlive, false);
                }
            }
            catch (Exception e)
            {
                // The device is marked in error before the client is torn down, so observers see
                // the failure even if disposal takes time.
                ReadyState(false, HookState.Error);

                await Terminate();

                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace for
                // whatever runs the keep-alive loop.
                ExceptionDispatchInfo.Capture(e).Throw();
            }

            if (!keepAlive)
            {
                // Ends the loop after one successful registration when no positive register
                // timeout is configured. A failed pass has already rethrown above, so this line is
                // not reached then.
                throw new TerminateKeepAliveException($"{DeviceType} profile", null);
            }
        }

        /// <summary>
        /// Resolves the server endpoints through SipAccount and stores the account for handlers and
        /// features. The same object is returned and later arrives as the keep-alive state.
        /// </summary>
        protected override async Task<object> InnerLoad(DeviceLoadInfo cfg)
        {
            Logger.Debug($"InnerLoad. {cfg}", hkProfile, DeviceType.ToString(), 1091);

            var settings = await SipAccount.LoadAccountAsync(cfg);

            Account = settings;

            Logger.Debug($"Current settings: {settings.PrintProperties()}", hkProfile, DeviceType.ToString(), 1098);

            return settings;
        }

        #endregion

        #region Private calls
        /// <summary>
        /// Outgoing SUBSCRIBE requests are passed to the peer feature so it records the subscribed
        /// URI; only NOTIFY bodies from those URIs are later accepted.
        /// </summary>
        private void Server_OnSignalingSending(object sender, SignalingEventArgs e)
        {
            DataLogger.Log(DeviceType.ToString(), DataDirection.Outgoing, e.Signaling);

            // Only the method name at the start of the raw message is checked, ignoring case.
            if (e.Signaling.StartsWith("SUBSCRIBE", StringComparison.OrdinalIgnoreCase))
            {
                _peerFeature.OnSubscribeNotify(new SipMessage(e.Signaling));
            }
        }

        /// <summary>
        /// Every received message is logged; only NOTIFY and INVITE requests are handled further
        /// here.
        /// </summary>
        private void Server_OnSignalingReceived(object sender, SignalingEventArgs e)
        {
            DataLogger.Log(this.DeviceType.ToString(), DataDirection.Incoming, e.Signaling);

            if (e.Signaling.StartsWith("NOTIFY", StringComparison.OrdinalIgnoreCase))
            {
                _peerFeature.OnNotifyBody(new SipMessage(e.Signaling));
            }
            else if (e.Signaling.StartsWith("INVITE", StringComparison.OrdinalIgnoreCase))
            {
                var eventArgs = new InviteEventArgs
                {
                    SessionId = e.SessionId,
                    SipMessage = new SipMessage(e.Signaling)
                };

                // An INVITE for a session whose call is already Confirmed is a re-INVITE, so it
                // goes to the update handler. New incoming INVITEs reach Server_OnInviteReceived
                // through the client's InviteIncoming event instead.
                if (_telephonyFeature.Calls.Any(iter => iter.HostId == e.SessionId.ToString() && iter.CallState == CallState.Confirmed))
                {
                    Server_OnInviteUpdated(sender, eventArgs);
                }
            }
        }

        /// <summary>
        /// Client session ids, turned into strings, serve as call HostIds throughout this class.
        /// </summary>
        private void Server_OnInviteClosed(object sender, InviteClosedEventArgs e)
        {
            this._telephonyFeature.CallHub.RemoveCallByHostId(e.SessionId.ToString());
        }

        private void Server_OnInviteConnected(object sender, InviteConnectedEventArgs e)
        {
            // A connected session becomes Confirmed without changing contacts, direction or sound.
            _telephonyFeature.CallHub.UpdateCall(new CallUpdateInfo(e.SessionId.ToString(), CallState.Confirmed));
        }

        /// <summary>
        /// A failed outgoing call stays visible with the busy sound for BusyWaitTimeout (4 s) and
        /// is then removed from a pool thread; the handler itself returns at once.
        /// </summary>
        private void Server_OnInviteFailure(object sender, InviteFailureEventArgs e)
        {
            var hostId = e.SessionId.ToString();

            _telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(hostId, CallState.Failed)
                {
                    IsCallerOwner = true,
                    Sound = Sounds.Busy
                });

            Task.Run(async () =>
            {
                await Task.Delay(BusyWaitTimeout);
                _telephonyFeature.CallHub.RemoveCallByHostId(e.SessionId.ToString());
            });
        }

        /// <summary>
        /// Our outgoing call was answered. The called contact comes from the callee URI and, when
        /// display names are allowed, its name. With UseOriginalCalledInfo, an asserted identity
        /// replaces both address and name, even when display names are otherwise dropped.
        /// </summary>
        private void Server_OnInviteAnswered(object sender, InviteEventArgs e)
        {
            var contactAddress = e.Callee;
            string contactName = null;
            if (UseDiversionForCallName.Value)
            {
                contactName = e.CalleeDisplayName;
            }

            var assertedIdentityContact = e.SipMessage.AssertedIdentityContact;
            if (UseOriginalCalledInfo.Value && assertedIdentityContact != null)
            {
                contactAddress = assertedIdentityContact.Address;
                contactName = assertedIdentityContact.Name;
            }

            this._telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(e.SessionId.ToString(), CallState.Confirmed)
                {
                    IsCallerOwner = true,
                    Called = CreateContact(new ContactInfo(
                        ExtractNumberFromSipUri(contactAddress, Account),
                        contactName))
                }
            );
        }

        /// <summary>
        /// A re-INVITE on a live call keeps it in the state it is in, held or not. Its From names the
        /// remote party, which the asserted identity overrides as on answer; the contact on the
        /// remote side is refreshed.
        /// </summary>
        private void Server_OnInviteUpdated(object sender, InviteEventArgs e)
        {
            var callId = e.SessionId.ToString();
            var call = _telephonyFeature.CallHub.GetCallById(callId);
            // A re-INVITE for a session the hub does not know is ignored.
            if (call == null)
            {
                return;
            }

            var endpoint = e.SipMessage.FromContact;
            var assertedIdentityContact = e.SipMessage.AssertedIdentityContact;
            if (UseOriginalCalledInfo.Value && assertedIdentityContact != null)
            {
                endpoint = assertedIdentityContact;
            }

            var remote = CreateContact(new ContactInfo(
                ExtractNumberFromSipUri(endpoint.Address, Account),
                UseDiversionForCallName.Value ? endpoint.Name : null));

            // Which side is refreshed depends on who placed the call: the called party for a call
            // we placed, otherwise the caller; the other field is passed as null.
            _telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(callId)
                {
                    Called = call.IsCallerOwner ? remote : null,
                    Caller = call.IsCallerOwner ? null : remote
                });
        }

        /// <summary>
        /// The To contact names the called party and the asserted identity may replace it. The
        /// asserted name is used whenever its address equals the chosen endpoint's, whether or not
        /// UseOriginalCalledInfo is set. Example: To sip:200@pbx with an asserted identity
        /// sip:200@pbx named Reception gives number 200 shown as Reception.
        /// </summary>
        private void Server_OnInviteRinging(object sender, InviteRingingEventArgs e)
        {
            var endpoint = e.SipMessage.ToContact;
            var fromPresentationStr = endpoint.Name;

            var assertedIdentityContact = e.SipMessage.AssertedIdentityContact;
            if (UseOriginalCalledInfo.Value && assertedIdentityContact != null)
            {
                endpoint = assertedIdentityContact;
            }

            if (assertedIdentityContact != null && assertedIdentityContact.Address == endpoint.Address)
            {
                fromPresentationStr = assertedIdentityContact.Name;
            }

            var currentCall =
                _telephonyFeature.CallHub.GetCallById(e.SessionId.ToString());
            // A call already Queued keeps that state; a ringing response does not move it back to
            // Trying.
            if (currentCall != null && currentCall.CallState == CallState.Queued)
            {
                return;
            }

            if (!UseDiversionForCallName.Value)
            {
                fromPresentationStr = null;
            }

            var callId = e.SessionId.ToString();

            // Ringing sets Trying with the dial sound and the Ringback direction, which
            // UpdateSoundAsync turns into the dial tone.
            this._telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(callId, CallState.Trying)
                {
                    IsCallerOwner = true,
                    Called = CreateContact(new ContactInfo(
                        ExtractNumberFromSipUri(endpoint.Address, Account),
                        fromPresentationStr)),
                    Direction = CallDirection.Ringback,
                    Sound = Sounds.Dial
                });
        }

        /// <summary>
        /// Session progress on an outgoing call sets Trying and refreshes the called contact the
        /// same way ringing does, but without the Queued check, direction or sound.
        /// </summary>
        private void Server_OnInviteSessionProgress(object sender, InviteEventArgs e)
        {
            var fromContact = e.SipMessage.FromContact;
            var endpoint = e.SipMessage.ToContact;
            var assertedIdentityContact = e.SipMessage.AssertedIdentityContact;
            if (UseOriginalCalledInfo.Value && assertedIdentityContact != null)
            {
                endpoint = assertedIdentityContact;
            }

            var fromPresentationStr = fromContact.Name;
            var toPresentationStr = endpoint.Name;

            if (assertedIdentityContact != null && assertedIdentityContact.Address == endpoint.Address)
            {
                toPresentationStr = assertedIdentityContact.Name;
            }

            if (!UseDiversionForCallName.Value)
            {
                toPresentationStr = null;
            }

            var callId = e.SessionId.ToString();
            this._telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(callId, CallState.Trying)
                {
                    IsCallerOwner = true,
                    Called = CreateContact(new ContactInfo(
                        ExtractNumberFromSipUri(endpoint.Address, Account),
                        toPresentationStr))
                }
            );
        }

        /// <summary>
        /// A provisional response moves the call to Dialing unless it is Queued.
        /// </summary>
        private void Server_OnInviteTrying(object sender, InviteTryingEventArgs e)
        {
            var currentCall = _telephonyFeature.CallHub.GetCallById(e.SessionId.ToString());
            if (currentCall != null && currentCall.CallState == CallState.Queued)
            {
                return;
            }

            var callId = e.SessionId.ToString();
            _telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(callId, CallState.Dialing)
                {
                    IsCallerOwner = true,
                    Direction = CallDirection.Ringback
                });
        }

        /// <summary>
        /// A new incoming call is recorded as Connecting with the ring sound, or with the
        /// call-waiting sound when another call is already Confirmed.
        /// </summary>
        private void Server_OnInviteReceived(object sender, InviteEventArgs e)
        {
            var callerStr = ExtractNumberFromSipUri(e.Caller, Account);
            var fromPresentationStr = e.CallerDisplayName;
            var state = CallState.Connecting;
            // When the caller display name starts with SIP/TRUNK in any case, the callee URI and
            // name identify the remote party instead, and the call starts as Connected rather than
            // Connecting.
            if (e.CallerDisplayName.ToUpper().StartsWith("SIP/TRUNK"))
            {
                callerStr = ExtractNumberFromSipUri(e.Callee, Account);
                fromPresentationStr = e.CalleeDisplayName;
                state = CallState.Connected;
            }

            var callId = e.SessionId.ToString();

            // This session is excluded so that the incoming call itself never counts as an
            // existing local call.
            var hasLocalCall = _telephonyFeature.Calls.Any(x => x.HostId != callId && x.CallState == CallState.Confirmed);

            if (!UseDiversionForCallName.Value)
            {
                fromPresentationStr = null;
            }

            var call = _telephonyFeature.CallHub.UpdateCall(
                new CallUpdateInfo(callId, state)
                {
                    Caller = CreateContact(new ContactInfo(
                        callerStr,
                        fromPresentationStr)),
                    IsCalledOwner = true,
                    Direction = CallDirection.Incoming,
                    Sound = hasLocalCall
                        ? Sounds.CallWaiting
                        : Sounds.Ring
                });

            // Auto-answer happens only when ServerRtpSymmetric is on and Call-Info contains
            // answer-after=0, ignoring case. The answer is sent 250 ms later from a pool thread,
            // after the call above is already in the hub.
            if (ServerRtpSymmetric.Value &&
                e.SipMessage.CallInfo != null &&
                e.SipMessage.CallInfo.IndexOf(AutoAnswerParameter, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Task.Run(async () =>
                {
                    await Task.Delay(250);
                    await _telephonyFeature.Answer(call, null);
                });
            }
        }

        #endregion

        #region Network Handlers

        /// <summary>
        /// Stores the server version and marks the device ready and available; from then on
        /// KeepAliveProc sends keep-alives.
        /// </summary>
        private void Server_OnRegisterSuccess(object sender, RegisterEventArgs e)
        {
            this.StoreRegisterInfo(e.SipMessage);

            ReadyState(true, HookState.Available);
        }

        /// <summary>
        /// The client is torn down from a pool thread and only then is the device marked in error,
        /// so the event handler returns without waiting on ClientLock.
        /// </summary>
        private void Server_OnRegisterFailure(object sender, RegisterEventArgs e)
        {
            this.StoreRegisterInfo(e.SipMessage);

            Task.Run(TerminateAfterRegisterFailure);
        }

        #endregion

        #region Private helpers

        private Task Terminate()
        {
            Logger.Trace(FallbackAddress, hkProfile, DeviceType.ToString(), 1105);

            // Uses the lock's update path because the stored client is replaced by the null that
            // TryDisposeClient returns.
            return ClientLock.UpdateObject(TryDisposeClient);
        }

        private async Task TerminateAfterRegisterFailure()
        {
            await Terminate();
            ReadyState(false, HookState.Error);
        }

        /// <summary>
        /// Builds two owner contacts: an internal one with the internal number, name, email and
        /// department, and an external one with the external number and name. TransferComplete
        /// later passes the internal contact's number to the client.
        /// </summary>
        private void UpdateOwnerInfo(SipAccount account)
        {
            OwnerContactInt = CreateContact(new ContactInfo
            {
                Tel = account.InternalTel,
                DisplayName = account.OwnerName,
                InternalInfo = new ContactInfo.InternalContactInfo
                {
                    Email = account.LoadInfo.Email,
                    Department = account.LoadInfo.Department
                }
            });
            OwnerContactExt = CreateContact(new ContactInfo(account.ExternalTel, account.OwnerName));
        }

        /// <summary>
        /// Narrows the requested codecs to those the account's codec string allows, falling back to
        /// the whole allowed set when nothing overlaps. Example: allowed A|B and requested C
        /// intersect to None, so A|B is used. The AudioInfo passed in is changed in place, and the
        /// client is set up on the UI context.
        /// </summary>
        protected static Task SetupAudioInUiThread(SipClient sipClient, AudioInfo info, string rtpCodecs)
        {
            return UiContext.ExecuteUiNonblockingAsync<bool>(() =>
            {
                if (info != null)
                {
                    // AudioCodecs.All is the ToSafeEnum fallback for the account's codec string.
                    var allowedCodecs = rtpCodecs.ToSafeEnum(AudioCodecs.All);
                    var selectedCodecs = allowedCodecs & info.Codecs;
                    if (selectedCodecs == AudioCodecs.None)
                    {
                        selectedCodecs = allowedCodecs;
                    }

                    info.Codecs = selectedCodecs;
                }

                sipClient.SetupAudio(info);
                return Task.FromResult(true);
            });
        }

        /// <summary>
        /// Returns true only when a new client was built and loaded. When a client exists and its
        /// source IP still fits, that client is kept and false is returned. The first tuple item is
        /// the result; the second is the client left in the lock.
        /// </summary>
        private Task<bool> RegisterAsync(SipAccount account)
        {
            return ClientLock.UpdateObjectForResult<bool>(async client =>
            {
                var reloaded = false;
                if (client != null)
                {
                    // A rebuild happens only when a network was set through NetworkFeature and its
                    // interface address differs from the client's source IP; the old client is
                    // detached and unloaded first.
                    if (_networkInfo != null && _networkInfo.GetIpAddressFromInterface() != client.SourceIp)
                    {
                        await TryDisposeClient(client);
                        reloaded = true;
                    }
                    else
                    {
                        return Tuple.Create(false, client);
                    }
                }

                var network = _networkInfo ?? account.NetworkInfo;
                var sourceIp = FallbackAddress;
                if (network != null && !network.IsAutoDetect)
                {
                    sourceIp = network.GetIpAddressFromInterface();
                }

                // Handlers are attached here before Load, and TryDisposeClient detaches exactly
                // this same set.
                client = new SipClient(Branding.Sip.LicenseKey19.Value);
                client.RegisterSuccess += Server_OnRegisterSuccess;
                client.RegisterFailure += Server_OnRegisterFailure;
                client.InviteIncoming += Server_OnInviteReceived;
                client.InviteTrying += Server_OnInviteTrying;
                client.InviteSessionProgress += Server_OnInviteSessionProgress;
                client.InviteRinging += Server_OnInviteRinging;
                client.InviteAnswered += Server_OnInviteAnswered;
                client.InviteFailure += Server_OnInviteFailure;
                client.InviteUpdated += Server_OnInviteUpdated;
                client.InviteConnected += Server_OnInviteConnected;
                client.InviteClosed += Server_OnInviteClosed;
                client.ReceivedSignaling += Server_OnSignalingReceived;
                client.SendingSignaling += Server_OnSignalingSending;

                // Each new client takes the next proxy in round-robin order, so a rebuild moves on
                // to the next SRV target.
                var proxy = account.NextProxy();

                // Loading runs on the UI context. Transport types missing from TransportMapper
                // fall back to UDP.
                await UiContext.ExecuteUiNonblockingAsync<bool>(() =>
                {
                    client.Load(new SipClientLoadInfo
                    {
                        Password = account.Password,
                        Domain = account.Domain,
                        DisplayName = account.OwnerName,
                        ProxyPort = proxy.Item2,
                        Proxy = proxy.Item1,
                        SourceIp = sourceIp,
                        Username = account.UserName,
                        Ext = account.Extension,
                        BlfUser = account.BlfUser,
                        TransportType = TransportMapper.GetValueOrDefault(account.TransportType, TRANSPORT_TYPE.TRANSPORT_UDP),
                        RtpSecure = account.RtpSecure,
                        RtpPortStart = account.RtpPortStart,
                        RtpPortEnd = account.RtpPortEnd
                    });
                    return Task.FromResult(true);
                });

                // Audio is applied when the account has audio info, or after a rebuild when
                // AudioFeature has set audio; the AudioFeature value is preferred whenever it is
                // set.
                if ((reloaded && _audioInfo != null) || account.AudioInfo != null)
                {
                    await SetupAudioInUiThread(client, _audioInfo ?? account.AudioInfo, account.RtpCodecs);
                }

                return Tuple.Create(true, client);
            }, null);
        }

        private void StoreRegisterInfo(SipMessage sipMessage)
        {
            this._serverVersion = sipMessage.UserAgent ?? sipMessage.Server;
        }

        /// <summary>
        /// Example: "sip:1234@host" becomes "1234". "(null)" from the SDK is replaced with the
        /// fallback address, and when the account has a dial prefix it is removed from the
        /// front.
        /// </summary>
        private static string ExtractNumberFromSipUri(string uri, SipAccount account)
        {
            // Splitting from host and getting number from SIP URI
            var ret = uri.Split(new char[] { '@' })[0].StripPrefix("sip:", StringComparison.OrdinalIgnoreCase);

            // The literal text (null) is treated as no address and replaced by FallbackAddress.
            if ("(null)" == ret)
            {
                ret = FallbackAddress;
            }

            //number extraction
            if (account.StripNonDigits)
            {
                // Stripping to digits happens before the prefix check, so the dial prefix is
                // compared against the already stripped number.
                ret = ret.DigitsOnly();
            }

            if (!ret.IsNullOrEmpty() && !account.DialPrefix.IsNullOrEmpty())
            {
                ret = ret.StripPrefix(account.DialPrefix, StringComparison.OrdinalIgnoreCase);
            }

            return ret;
        }

        /// <summary>
        /// A client that has not yet received a packet (LastPacketTime still DateTime.MinValue)
        /// skips the silence check. A throw here propagates out of KeepAliveProc, which then marks
        /// the device in error and disposes the client.
        /// </summary>
        private Task TrySendKeepAlive(SipClient client)
        {
            if (client == null)
            {
                return Task.CompletedTask;
            }

            // no packets received for too long
            if (client.LastPacketTime != DateTime.MinValue)
            {
                // LastPacketTime is compared with UtcNow. Example: with a 15000 ms timeout, 31 s
                // without a received packet exceeds the 30000 ms limit and throws.
                if ((DateTime.UtcNow - client.LastPacketTime).TotalMilliseconds >
                    2 * this.ServerRegisterTimeout.Value)
                {
                    throw new Exception("No Rx packets. It's probably that the SIP WebServer is down.");
                }
            }

            client.SendKeepAlive();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns null on every path, so when used as an update delegate it clears the stored
        /// client. A null client is passed over, and exceptions while detaching or unloading are
        /// swallowed.
        /// </summary>
        private async Task<SipClient> TryDisposeClient(SipClient client)
        {
            try
            {
                if (client == null)
                {
                    return null;
                }

                //unsubscribing events
                client.RegisterSuccess -= Server_OnRegisterSuccess;
                client.RegisterFailure -= Server_OnRegisterFailure;
                client.InviteIncoming -= Server_OnInviteReceived;
                client.InviteTrying -= Server_OnInviteTrying;
                client.InviteSessionProgress -= Server_OnInviteSessionProgress;
                client.InviteRinging -= Server_OnInviteRinging;
                client.InviteAnswered -= Server_OnInviteAnswered;
                client.InviteFailure -= Server_OnInviteFailure;
                client.InviteUpdated -= Server_OnInviteUpdated;
                client.InviteConnected -= Server_OnInviteConnected;
                client.InviteClosed -= Server_OnInviteClosed;
                client.ReceivedSignaling -= Server_OnSignalingReceived;
                client.SendingSignaling -= Server_OnSignalingSending;
                client.Unload();
            }
            catch
            {
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Disposes the telephony and peer features; the client itself is released through
        /// InnerUnload.
        /// </summary>
        public void Dispose()
        {
            this._telephonyFeature?.Dispose();
            this._peerFeature?.Dispose();
        }
    }
}
