/*
 * Runs one SIP account on a PortSipClient engine through blocking methods and .NET events. Load
 * comes first. It builds the engine with this object as its callback target, configures transport,
 * account, media and codecs, registers, and blocks until a registration callback completes the
 * shared registration task. After Unload, or after a failed Load, the engine is released and every
 * action throws through Engine. Actions take the session ids that Call returns or that the invite
 * events carry, and turn a non-zero engine result into a SipException. Engine callbacks come back
 * through Raise, which logs a failing handler and does not rethrow.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CallControl;
using Device.Sip.Client.EventArgs;
using Device.Sip.Client.Exceptions;
using PortSIP;
using UC.Common.Logging;

namespace Device.Sip.Client
{
    /// <summary>
    /// One SIP account on the engine: Load sets the engine up and registers, the actions drive its
    /// calls by session id, and the engine's events come back as .NET events.
    /// </summary>
    public class SipClient : ISipCallbackEvents
    {
        /// <summary>
        /// Passed to CreateSession as the engine's limit on lines.
        /// </summary>
        private const int MaxCallLines = 8;
        /// <summary>
        /// How long Unload lets the engine wait for the answer to the unregister.
        /// </summary>
        private const int UnregisterWaitMilliseconds = 1000;
        /// <summary>
        /// Used both as the capacity of each builder a device name is read into and as the length
        /// passed to the engine with it.
        /// </summary>
        private const int DeviceNameLength = 256;
        /// <summary>
        /// Length of each tone that SendDtmf sends, applied to every digit.
        /// </summary>
        private const int DtmfDurationMilliseconds = 160;

        /// <summary>
        /// A digit's position here is its DTMF event code.
        /// </summary>
        private const string DtmfDigits = "0123456789*#ABCD";

        /// <summary>
        /// Handed to the engine through SetUserName during each Load.
        /// </summary>
        private readonly string _licenseKey;
        /// <summary>
        /// Null before Load and after Release; the actions reach it only through Engine, so they
        /// fail with a SipException when it is null.
        /// </summary>
        private PortSipClient _client;
        /// <summary>
        /// Replaced on every Load. The registration callbacks complete it with 0 on success or with
        /// the status code on failure.
        /// </summary>
        private TaskCompletionSource<int> _registration;
        /// <summary>
        /// Built in Load from the proxy host and port, so a host h with port 5060 gives sip:h:5060.
        /// SendKeepAlive sends its OPTIONS request here.
        /// </summary>
        private string _serverUri;

        /// <summary>
        /// Only stores the key; no engine exists until Load.
        /// </summary>
        public SipClient(string licenseKey)
        {
            _licenseKey = licenseKey;
        }

        /// <summary>
        /// Set at the start of Load and kept even when that Load fails.
        /// </summary>
        public string SourceIp { get; private set; }

        /// <summary>
        /// UTC time of the last message received from the network; MinValue before the first.
        /// </summary>
        public DateTime LastPacketTime { get; private set; } = DateTime.MinValue;

        /// <summary>
        /// Every event below is raised on the thread the engine calls back on.
        /// </summary>
        public event EventHandler<RegisterEventArgs> RegisterSuccess;
        public event EventHandler<RegisterEventArgs> RegisterFailure;
        public event EventHandler<InviteEventArgs> InviteIncoming;
        public event EventHandler<InviteTryingEventArgs> InviteTrying;
        public event EventHandler<InviteEventArgs> InviteSessionProgress;
        public event EventHandler<InviteRingingEventArgs> InviteRinging;
        public event EventHandler<InviteEventArgs> InviteAnswered;
        public event EventHandler<InviteFailureEventArgs> InviteFailure;
        public event EventHandler<InviteEventArgs> InviteUpdated;
        public event EventHandler<InviteConnectedEventArgs> InviteConnected;
        public event EventHandler<InviteClosedEventArgs> InviteClosed;
        public event EventHandler<SignalingEventArgs> ReceivedSignaling;
        public event EventHandler<SignalingEventArgs> SendingSignaling;

        /// <summary>
        /// Throws the same SipException as a failed Initialize whenever nothing is loaded.
        /// </summary>
        private PortSipClient Engine => _client ?? throw new SipException(PortSIP_Errors.ECoreSDKObjectNull);

        /// <summary>
        /// Returns once the server has answered the registration. On any failure what was set up is
        /// released before the SipException leaves.
        /// </summary>
        public void Load(SipClientLoadInfo info)
        {
            SourceIp = info.SourceIp;
            _serverUri = $"sip:{info.Proxy}:{info.ProxyPort}";
            // Created before the engine so that a registration answer can always find it. With
            // RunContinuationsAsynchronously, completing it from the engine's thread never runs
            // waiting code there.
            _registration = new TaskCompletionSource<int>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The engine is given this object, so the explicit ISipCallbackEvents methods below
            // receive its events.
            _client = new PortSipClient(this);
            try
            {
                // A failed Initialize gets the same error code as a missing engine; the catch
                // below releases what was built.
                if (!_client.Initialize())
                {
                    throw new SipException(PortSIP_Errors.ECoreSDKObjectNull);
                }
                // Each Load picks a new random local SIP port from 10000 to 59999, because
                // Random.Next excludes its upper bound.
                Check(_client.CreateSession(info.TransportType, info.SourceIp, Random.Shared.Next(10000, 60000), info.LogLevel, null, MaxCallLines, info.AgentString, 0, 0, null, null, false));

                // An engine that takes no key runs as an evaluation copy; its answer is only logged.
                var licence = _client.SetUserName(_licenseKey);
                if (licence != 0)
                {
                    Logger.Debug($"The engine answered the licence key with {licence}.", info.Username, nameof(SipClient), licence);
                }

                // An account with Username u and an empty Ext authenticates as u; with Ext 201 it
                // authenticates as 201.
                var authName = string.IsNullOrEmpty(info.Ext) ? info.Username : info.Ext;
                Check(_client.ConfigureAccount(info.Username, info.DisplayName, authName, info.Password, info.Domain, info.Proxy, info.ProxyPort, info.StunServer, info.StunServerPort, null, 0));
                Check(_client.EnableRport(info.EnableRport));
                Check(_client.EnableEarlyMedia(info.EnableEarlyMedia));
                Check(_client.SetReliableProvisional(info.EnablePrack ? 1 : 0));
                Check(_client.Enable3GppTags(info.Enable3GppTags));
                Check(_client.SetSrtpPolicy(info.RtpSecure ? SRTP_POLICY.SRTP_POLICY_FORCE : SRTP_POLICY.SRTP_POLICY_NONE, false));
                // The range is applied only when the start is positive and the end is above it.
                // Pairs such as 0..0 or 20000..20000 leave the engine's range unchanged.
                if (info.RtpPortStart > 0 && info.RtpPortEnd > info.RtpPortStart)
                {
                    Check(_client.SetRtpPortRange(info.RtpPortStart, info.RtpPortEnd));
                }

                // Calls need codecs before any audio setup chooses them.
                Check(_client.EnableAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_PCMU));
                Check(_client.EnableAudioCodec(AUDIOCODEC_TYPE.AUDIOCODEC_PCMA));
                // Switches on both signaling callbacks, so onSendingSignaling and
                // onReceivedSignaling fire; its result is not checked.
                _client.EnableCallbackSignaling(true, true);

                // This only starts the registration, and the server's answer arrives later through
                // onRegisterSuccess or onRegisterFailure.
                Check(_client.RegisterServer(info.RegisterTimer, 0));
                // Blocks the calling thread until a registration callback completes the task. A
                // failure's status code then throws SipException(statusCode).
                Check(_registration.Task.Result);

                // This runs only after registration has succeeded; if the subscription fails, the
                // catch still releases the engine and Load throws.
                if (!string.IsNullOrEmpty(info.BlfUser))
                {
                    Subscribe(info.BlfUser);
                }
            }
            catch
            {
                // Any exception, including SipExceptions from Check and from Subscribe, releases
                // the engine, and the bare throw keeps the original exception and its stack.
                Release();
                throw;
            }
        }

        /// <summary>
        /// Unregisters and releases the engine; does nothing when nothing is loaded.
        /// </summary>
        public void Unload()
        {
            // Makes Unload a no-op when repeated or when Load never succeeded, since a failed Load
            // has already released the engine.
            if (_client == null)
            {
                return;
            }
            // Unregisters first, then removes the user, then destroys the engine; the two engine
            // calls' results are not checked.
            _client.UnregisterServer(UnregisterWaitMilliseconds);
            _client.RemoveUser();
            Release();
        }

        public void SendKeepAlive()
        {
            // Sends an OPTIONS request to the proxy URI built in Load; a non-zero result throws.
            Check(Engine.SendOptions(_serverUri, null));
        }

        public int Call(string number, bool video)
        {
            // A positive result is the new session's id, which the other actions take; otherwise
            // the engine's code is thrown.
            return CheckId(Engine.Call(number, true, video));
        }

        public int FeatureCall(string number)
        {
            // Always an audio-only call, placed through Call.
            return Call(number, false);
        }

        public void Answer(int sessionId)
        {
            // Answers without video.
            Check(Engine.AnswerCall(sessionId, false));
        }

        public void Reject(int sessionId, int code)
        {
            // code is passed to the engine unchanged, for example a SIP status such as 486.
            Check(Engine.RejectCall(sessionId, code));
        }

        public void Hangup(int sessionId)
        {
            Check(Engine.HangUp(sessionId));
        }

        public void Hold(int sessionId)
        {
            Check(Engine.Hold(sessionId));
        }

        public void Unhold(int sessionId)
        {
            Check(Engine.Unhold(sessionId));
        }

        public void MuteInput(bool mute)
        {
            // Takes no session id, so it acts on the engine as a whole; the result is not checked.
            Engine.MuteMicrophone(mute);
        }

        public void Deflect(int sessionId, string number)
        {
            Check(Engine.ForwardCall(sessionId, number));
        }

        public void SendDtmf(int sessionId, string digits)
        {
            // Digits go out one at a time, so a throw partway leaves the earlier digits sent and
            // the rest unsent.
            foreach (var digit in digits)
            {
                // The index is the event code, so '5' sends 5, '*' sends 10, '#' 11 and 'A' 12.
                // Each digit is sent as a SIP INFO request.
                Check(Engine.SendDtmf(sessionId, DTMF_METHOD.DTMF_INFO, DtmfDigits.IndexOf(digit), DtmfDurationMilliseconds, true));
            }
        }

        /// <summary>
        /// Without REFER the call is redirected to the number instead.
        /// </summary>
        public void TransferBlind(int sessionId, string number, bool useRefer)
        {
            // Without REFER this is the same engine call as Deflect.
            Check(useRefer ? Engine.Refer(sessionId, number) : Engine.ForwardCall(sessionId, number));
        }

        /// <summary>
        /// Calls the number, then holds the call, so a refused consult call leaves it as it was;
        /// returns the new call's session id.
        /// </summary>
        public int TransferConsult(int sessionId, string number)
        {
            // If the consult call throws, Hold never runs and the first call keeps its state.
            var consult = Call(number, false);
            Hold(sessionId);
            return consult;
        }

        public void TransferComplete(int heldSessionId, int consultSessionId, string ownerTel)
        {
            // Takes the held id and the consult id that TransferConsult produced and joins them in
            // one attended REFER.
            Check(Engine.AttendedRefer(heldSessionId, consultSessionId, ownerTel));
        }

        /// <summary>
        /// Subscribes to the peer's dialog events; returns the subscription id.
        /// </summary>
        public int Subscribe(string peerId)
        {
            // "dialog" is the event package that Load also uses for its BlfUser subscription; a
            // positive result is the subscription id.
            return CheckId(Engine.SendSubscription(peerId, "dialog"));
        }

        public string[] EnumeratePlayoutDevices()
        {
            // Reads the count, then reads each name by its index from 0 upward.
            return ReadNames(Engine.GetNumOfPlayoutDevices(), Engine.GetPlayoutDeviceName);
        }

        public string[] EnumerateRecordingDevices()
        {
            return ReadNames(Engine.GetNumOfRecordingDevices(), Engine.GetRecordingDeviceName);
        }

        public int IndexOfPlayoutDevice(string name)
        {
            // Enumerates the devices again on every call and compares names exactly, including
            // case; an unknown name gives -1.
            return Array.IndexOf(EnumeratePlayoutDevices(), name);
        }

        public int IndexOfRecordingDevice(string name)
        {
            return Array.IndexOf(EnumerateRecordingDevices(), name);
        }

        /// <summary>
        /// The codecs replace the engine's list, in the order given.
        /// </summary>
        public void SetupAudio(int speakerId, int microId, AUDIOCODEC_TYPE[] codecs, bool noiseReduction, bool echoCancellation, bool agc)
        {
            // The engine takes the microphone id first, the reverse of this method's parameter
            // order.
            Check(Engine.SetAudioDeviceId(microId, speakerId));
            // The clear is unchecked. An empty codecs array leaves no audio codec enabled, and a
            // throw partway leaves only the earlier codecs enabled.
            Engine.ClearAudioCodec();
            foreach (var codec in codecs)
            {
                Check(Engine.EnableAudioCodec(codec));
            }
            // The three processing switches are set without checking their results.
            Engine.EnableAns(noiseReduction);
            Engine.EnableAec(echoCancellation);
            Engine.EnableAgc(agc);
        }

        private static string[] ReadNames(int count, Func<int, StringBuilder, int, int> read)
        {
            // A negative count from the engine is clamped to 0 and gives an empty array; a count
            // of 3 reads indexes 0, 1 and 2.
            return Enumerable.Range(0, Math.Max(count, 0)).Select(index =>
            {
                var name = new StringBuilder(DeviceNameLength);
                // The read's result is ignored, so the name is whatever the engine wrote into the
                // builder.
                read(index, name, DeviceNameLength);
                return name.ToString();
            }).ToArray();
        }

        private static void Check(int result)
        {
            // Zero means success; any other value becomes the exception's code.
            if (result != 0)
            {
                throw new SipException(result);
            }
        }

        /// <summary>
        /// Session and subscription ids are positive; anything else is the engine's error.
        /// </summary>
        private static int CheckId(int id)
        {
            // An id of 5 is returned; 0 or a negative value such as -3 throws SipException with
            // that value.
            if (id <= 0)
            {
                throw new SipException(id);
            }
            return id;
        }

        /// <summary>
        /// The engine ends before the dispatcher its session was created with.
        /// </summary>
        private void Release()
        {
            // _client is cleared before the engine is torn down, so Engine throws and Unload
            // returns early from then on, and a second Release finds null and does nothing.
            var client = _client;
            _client = null;
            // The session is destroyed before its dispatcher is released.
            client?.DestroySession();
            client?.ReleaseDispatcher();
        }

        /// <summary>
        /// Handlers run on the engine's thread, which must never see a managed exception.
        /// </summary>
        private void Raise<T>(EventHandler<T> handler, Func<T> args)
        {
            // The args factory runs only when someone subscribed, so an event without handlers
            // builds no args.
            if (handler == null)
            {
                return;
            }
            try
            {
                // The args are built inside the try, so an exception from building them is logged
                // as well.
                handler(this, args());
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the callback still returns 0 to the
                // engine.
                Logger.Exception(e, nameof(SipClient));
            }
        }

        /// <summary>
        /// Shared by the incoming, answered, progress and updated callbacks; progress and updated
        /// pass null for the four party fields.
        /// </summary>
        private static InviteEventArgs Invite(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            return new InviteEventArgs
            {
                SessionId = sessionId,
                SipMessage = sipMessage,
                CallerDisplayName = callerDisplayName,
                Caller = caller,
                CalleeDisplayName = calleeDisplayName,
                Callee = callee,
                AudioCodecNames = audioCodecs,
                VideoCodecNames = videoCodecs,
                ExistsAudio = existsAudio,
                ExistsVideo = existsVideo
            };
        }

        #region Engine events

        int ISipCallbackEvents.onRegisterSuccess(string statusText, int statusCode, StringBuilder sipMessage)
        {
            // Handlers run before the task completes, so Load cannot return until the
            // RegisterSuccess handlers have finished.
            Raise(RegisterSuccess, () => new RegisterEventArgs(statusText, statusCode, sipMessage));
            // TrySetResult keeps only the first answer after each Load and ignores later ones; ?.
            // covers an answer that arrives before any Load.
            _registration?.TrySetResult(0);
            return 0;
        }

        int ISipCallbackEvents.onRegisterFailure(string statusText, int statusCode, StringBuilder sipMessage)
        {
            Raise(RegisterFailure, () => new RegisterEventArgs(statusText, statusCode, sipMessage));
            // A refused registration, for example status 403, completes the task with 403, and
            // Load then throws SipException(403).
            _registration?.TrySetResult(statusCode);
            return 0;
        }

        int ISipCallbackEvents.onInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            Raise(InviteIncoming, () => Invite(sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecs, videoCodecs, existsAudio, existsVideo, sipMessage));
            return 0;
        }

        int ISipCallbackEvents.onInviteTrying(int sessionId)
        {
            Raise(InviteTrying, () => new InviteTryingEventArgs { SessionId = sessionId });
            return 0;
        }

        int ISipCallbackEvents.onInviteSessionProgress(int sessionId, string audioCodecs, string videoCodecs, bool existsEarlyMedia, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            Raise(InviteSessionProgress, () =>
            {
                // This callback carries no party details, so the args carry codecs, media flags
                // and early media only.
                var args = Invite(sessionId, null, null, null, null, audioCodecs, videoCodecs, existsAudio, existsVideo, sipMessage);
                args.ExistsEarlyMedia = existsEarlyMedia;
                return args;
            });
            return 0;
        }

        int ISipCallbackEvents.onInviteRinging(int sessionId, string statusText, int statusCode, StringBuilder sipMessage)
        {
            Raise(InviteRinging, () => new InviteRingingEventArgs { SessionId = sessionId, StatusText = statusText, StatusCode = statusCode, SipMessage = sipMessage });
            return 0;
        }

        int ISipCallbackEvents.onInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, StringBuilder sipMessage)
        {
            Raise(InviteAnswered, () => Invite(sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecs, videoCodecs, existsAudio, existsVideo, sipMessage));
            return 0;
        }

        int ISipCallbackEvents.onInviteFailure(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string reason, int code, StringBuilder sipMessage)
        {
            Raise(InviteFailure, () => new InviteFailureEventArgs { SessionId = sessionId, Reason = reason, StatusCode = code, SipMessage = sipMessage });
            return 0;
        }

        int ISipCallbackEvents.onInviteUpdated(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, bool existsScreen, StringBuilder sipMessage)
        {
            // existsScreen is dropped and the party fields stay null.
            Raise(InviteUpdated, () => Invite(sessionId, null, null, null, null, audioCodecs, videoCodecs, existsAudio, existsVideo, sipMessage));
            return 0;
        }

        int ISipCallbackEvents.onInviteConnected(int sessionId)
        {
            Raise(InviteConnected, () => new InviteConnectedEventArgs { SessionId = sessionId });
            return 0;
        }

        int ISipCallbackEvents.onInviteClosed(int sessionId)
        {
            Raise(InviteClosed, () => new InviteClosedEventArgs { SessionId = sessionId });
            return 0;
        }

        int ISipCallbackEvents.onReceivedSignaling(int sessionId, StringBuilder signaling)
        {
            // Stamped before the event and whether or not anyone subscribed, so it tracks every
            // received message.
            LastPacketTime = DateTime.UtcNow;
            // ToString hands handlers the message text as a string rather than the builder.
            Raise(ReceivedSignaling, () => new SignalingEventArgs { SessionId = sessionId, Signaling = signaling.ToString() });
            return 0;
        }

        int ISipCallbackEvents.onSendingSignaling(int sessionId, StringBuilder signaling)
        {
            Raise(SendingSignaling, () => new SignalingEventArgs { SessionId = sessionId, Signaling = signaling.ToString() });
            return 0;
        }

        /// <summary>
        /// Every callback from here to the end returns 0 and does nothing else.
        /// </summary>
        int ISipCallbackEvents.onInviteBeginingForward(string forwardTo) => 0;
        int ISipCallbackEvents.onDialogStateUpdated(string blfMonitoredUri, string blfDialogState, string blfDialogId, string blfDialogDirection) => 0;
        int ISipCallbackEvents.onRemoteHold(int sessionId) => 0;
        int ISipCallbackEvents.onRemoteUnHold(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo) => 0;
        int ISipCallbackEvents.onReceivedRefer(int sessionId, int referId, string to, string from, StringBuilder referSipMessage) => 0;
        int ISipCallbackEvents.onReferAccepted(int sessionId) => 0;
        int ISipCallbackEvents.onReferRejected(int sessionId, string reason, int code) => 0;
        int ISipCallbackEvents.onTransferTrying(int sessionId) => 0;
        int ISipCallbackEvents.onTransferRinging(int sessionId) => 0;
        int ISipCallbackEvents.onACTVTransferSuccess(int sessionId) => 0;
        int ISipCallbackEvents.onACTVTransferFailure(int sessionId, string reason, int code) => 0;
        int ISipCallbackEvents.onWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount) => 0;
        int ISipCallbackEvents.onWaitingFaxMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount) => 0;
        int ISipCallbackEvents.onRecvDtmfTone(int sessionId, int tone) => 0;
        int ISipCallbackEvents.onRecvOptions(StringBuilder optionsMessage) => 0;
        int ISipCallbackEvents.onRecvInfo(StringBuilder infoMessage) => 0;
        int ISipCallbackEvents.onRecvNotifyOfSubscription(int subscribeId, StringBuilder notifyMessage, byte[] messageData, int messageDataLength) => 0;
        int ISipCallbackEvents.onSubscriptionFailure(int subscribeId, int statusCode) => 0;
        int ISipCallbackEvents.onSubscriptionTerminated(int subscribeId) => 0;
        int ISipCallbackEvents.onPresenceRecvSubscribe(int subscribeId, string fromDisplayName, string from, string subject) => 0;
        int ISipCallbackEvents.onPresenceOnline(string fromDisplayName, string from, string stateText) => 0;
        int ISipCallbackEvents.onPresenceOffline(string fromDisplayName, string from) => 0;
        int ISipCallbackEvents.onRecvMessage(int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength) => 0;
        int ISipCallbackEvents.onRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength) => 0;
        int ISipCallbackEvents.onSendMessageSuccess(int sessionId, int messageId) => 0;
        int ISipCallbackEvents.onSendMessageFailure(int sessionId, int messageId, string reason, int code) => 0;
        int ISipCallbackEvents.onSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to) => 0;
        int ISipCallbackEvents.onSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code) => 0;
        int ISipCallbackEvents.onPlayFileFinished(int sessionId, string fileName) => 0;
        int ISipCallbackEvents.onStatistics(int sessionId, string statistics) => 0;
        int ISipCallbackEvents.onRTPPacketCallback(nint callbackObject, int sessionId, int mediaType, int direction, byte[] rtpPacket, int packetSize) => 0;
        int ISipCallbackEvents.onAudioRawCallback(nint callbackObject, int sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz) => 0;
        int ISipCallbackEvents.onVideoRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength) => 0;
        int ISipCallbackEvents.onScreenRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength) => 0;

        #endregion
    }
}
