/*
 * Wraps a native SIP and media SDK, reached through the static `SipNative` P/Invoke functions, as
 * instance methods that keep two native handles: a callback dispatcher and the SDK instance. The
 * order of calls matters. Construct the client with an `ISipCallbackEvents` sink, call
 * `Initialize` to create the dispatcher and bind the event delegates, then call `CreateSession` to
 * create the SDK instance on that dispatcher. Only after that do the configuration, call, media
 * and presence wrappers reach native code. Every wrapper first checks `sdkLib` and, with no
 * session, returns an error code, a fixed fallback value or nothing. Native events come back
 * through the private `On*` methods, which pass their arguments unchanged to the sink and return
 * its integer result to native code.
 */
namespace CallControl
{
    /// <summary>
    /// Owns both native handles. `DestroySession` frees the SDK instance and `ReleaseDispatcher`
    /// frees the dispatcher; nothing in this class calls either automatically.
    /// </summary>
    internal class PortSipClient
    {
        /// <summary>
        /// The constructor allocates no native resource, so a new client holds only managed
        /// delegates and the events sink until `Initialize` runs.
        /// </summary>
        public PortSipClient(ISipCallbackEvents callbackEvents)
        {
            // Builds every delegate before any native registration can happen, so
            // `RegisterCallbacks` and the per-session stream enablers never pass a null delegate
            // field.
            CreateCallbacks();
            // Zero is the "not created" marker that `Initialize`, `CreateSession` and every
            // wrapper test, so both handles start there.
            callbackDispatcher = System.IntPtr.Zero;
            sdkLib = System.IntPtr.Zero;
            // Each `On*` forwarder dereferences this field without a check, so the sink passed
            // here receives every event for the life of the client.
            events = callbackEvents;
        }


        /// <summary>
        /// The single receiver of all native events; it is assigned only in the constructor.
        /// </summary>
        private ISipCallbackEvents events;
        /// <summary>
        /// The delegate fields below keep each marshaled callback reachable for as long as this
        /// client lives. Interop needs that while native code may still call through the function
        /// pointers made from them. Each is filled once in `CreateCallbacks` and never reassigned.
        /// </summary>
        private SipNative.RegisterSuccessCallback registerSuccessCallback;
        private SipNative.RegisterFailureCallback registerFailureCallback;
        private SipNative.InviteIncomingCallback inviteIncomingCallback;
        private SipNative.InviteTryingCallback inviteTryingCallback;
        private SipNative.InviteSessionProgressCallback inviteSessionProgressCallback;
        private SipNative.InviteRingingCallback inviteRingingCallback;
        private SipNative.InviteAnsweredCallback inviteAnsweredCallback;
        private SipNative.InviteFailureCallback inviteFailureCallback;
        private SipNative.InviteUpdatedCallback inviteUpdatedCallback;
        private SipNative.InviteConnectedCallback inviteConnectedCallback;
        private SipNative.InviteBeginingForwardCallback inviteBeginingForwardCallback;
        private SipNative.InviteClosedCallback inviteClosedCallback;
        private SipNative.DialogStateUpdatedCallback dialogStateUpdatedCallback;
        private SipNative.RemoteHoldCallback remoteHoldCallback;
        private SipNative.RemoteUnHoldCallback remoteUnHoldCallback;
        private SipNative.ReceivedReferCallback receivedReferCallback;
        private SipNative.ReferAcceptedCallback referAcceptedCallback;
        private SipNative.ReferRejectedCallback referRejectedCallback;
        private SipNative.TransferTryingCallback transferTryingCallback;
        private SipNative.TransferRingingCallback transferRingingCallback;
        private SipNative.ActvTransferSuccessCallback actvTransferSuccessCallback;
        private SipNative.ActvTransferFailureCallback actvTransferFailureCallback;
        private SipNative.ReceivedSignalingCallback receivedSignalingCallback;
        private SipNative.SendingSignalingCallback sendingSignalingCallback;
        private SipNative.WaitingVoiceMessageCallback waitingVoiceMessageCallback;
        private SipNative.WaitingFaxMessageCallback waitingFaxMessageCallback;
        private SipNative.RecvDtmfToneCallback recvDtmfToneCallback;
        private SipNative.PresenceRecvSubscribeCallback presenceRecvSubscribeCallback;
        private SipNative.PresenceOnlineCallback presenceOnlineCallback;
        private SipNative.PresenceOfflineCallback presenceOfflineCallback;
        private SipNative.RecvOptionsCallback recvOptionsCallback;
        private SipNative.RecvInfoCallback recvInfoCallback;
        private SipNative.RecvNotifyOfSubscriptionCallback recvNotifyOfSubscriptionCallback;
        private SipNative.SubscriptionFailureCallback subscriptionFailureCallback;
        private SipNative.SubscriptionTerminatedCallback subscriptionTerminatedCallback;
        private SipNative.RecvMessageCallback recvMessageCallback;
        private SipNative.RecvOutOfDialogMessageCallback recvOutOfDialogMessageCallback;
        private SipNative.SendMessageSuccessCallback sendMessageSuccessCallback;
        private SipNative.SendMessageFailureCallback sendMessageFailureCallback;
        private SipNative.SendOutOfDialogMessageSuccessCallback sendOutOfDialogMessageSuccessCallback;
        private SipNative.SendOutOfDialogMessageFailureCallback sendOutOfDialogMessageFailureCallback;
        private SipNative.PlayFileFinishedCallback playFileFinishedCallback;
        private SipNative.StatisticsCallback statisticsCallback;
        /// <summary>
        /// These four stream and packet delegates are handed to native code with the dispatcher on
        /// each enable call, instead of once at initialization.
        /// </summary>
        private SipNative.AudioStreamCallback audioStreamCallback;
        private SipNative.VideoStreamCallback videoStreamCallback;
        private SipNative.ScreenStreamCallback screenStreamCallback;
        private SipNative.RtpCallback rtpCallback;

        /// <summary>
        /// Returns `true` only when it has just created a dispatcher and bound the event handlers.
        /// A second call while a dispatcher exists returns `false` and changes nothing, so handlers
        /// are never bound twice to a new dispatcher behind the caller's back.
        /// </summary>
        public bool Initialize()
        {
            // A non-zero handle means an earlier `Initialize` succeeded and `ReleaseDispatcher`
            // has not run since.
            if (callbackDispatcher != System.IntPtr.Zero)
            {
                return false;
            }
            // If creation fails the field is left at zero, so a later `Initialize` can try again
            // and `CreateSession` keeps refusing to run.
            if (!this.CreateDispatcher())
            {
                return false;
            }
            // Registration comes after the handle check, because every setter takes
            // `callbackDispatcher` as its target.
            this.RegisterCallbacks();
            return true;
        }

        /// <summary>
        /// Stores the native result directly in the field, so on failure the field holds zero and
        /// the `bool` only mirrors that state.
        /// </summary>
        private bool CreateDispatcher()
        {
            callbackDispatcher = SipNative.PSCallback_createCallbackDispatcher();
            if (callbackDispatcher == System.IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Frees only the dispatcher and does not look at `sdkLib`. Whether a session created on
        /// this dispatcher has already been destroyed is left to the caller.
        /// </summary>
        public void ReleaseDispatcher()
        {
            if (callbackDispatcher == System.IntPtr.Zero)
            {
                return;
            }
            // The handle is cleared right after release, so a repeated call is a no-op and a later
            // `Initialize` can create a fresh dispatcher.
            SipNative.PSCallback_releaseCallbackDispatcher(callbackDispatcher);
            callbackDispatcher = System.IntPtr.Zero;
        }

        /// <summary>
        /// Wires each event delegate into the dispatcher. The RTP, audio, video and screen stream
        /// delegates are not set here; they are passed per session by EnableRtpCallback,
        /// EnableAudioStreamCallback, EnableVideoStreamCallback and EnableScreenStreamCallback.
        /// </summary>
        private void RegisterCallbacks()
        {
            // Each setter binds one delegate field to the dispatcher. Adding a native event means
            // adding a delegate field, creating it in `CreateCallbacks`, writing a forwarder and
            // adding a setter line here.
            SipNative.PSCallback_setRegisterSuccessHandler(callbackDispatcher, registerSuccessCallback);
            SipNative.PSCallback_setRegisterFailureHandler(callbackDispatcher, registerFailureCallback);
            SipNative.PSCallback_setInviteIncomingHandler(callbackDispatcher, inviteIncomingCallback);
            SipNative.PSCallback_setInviteTryingHandler(callbackDispatcher, inviteTryingCallback);
            SipNative.PSCallback_setInviteSessionProgressHandler(callbackDispatcher, inviteSessionProgressCallback);
            SipNative.PSCallback_setInviteRingingHandler(callbackDispatcher, inviteRingingCallback);
            SipNative.PSCallback_setInviteAnsweredHandler(callbackDispatcher, inviteAnsweredCallback);
            SipNative.PSCallback_setInviteFailureHandler(callbackDispatcher, inviteFailureCallback);
            SipNative.PSCallback_setInviteUpdatedHandler(callbackDispatcher, inviteUpdatedCallback);
            SipNative.PSCallback_setInviteConnectedHandler(callbackDispatcher, inviteConnectedCallback);
            SipNative.PSCallback_setInviteBeginingForwardHandler(callbackDispatcher, inviteBeginingForwardCallback);
            SipNative.PSCallback_setInviteClosedHandler(callbackDispatcher, inviteClosedCallback);
            SipNative.PSCallback_setDialogStateUpdatedHandler(callbackDispatcher, dialogStateUpdatedCallback);
            SipNative.PSCallback_setRemoteHoldHandler(callbackDispatcher, remoteHoldCallback);
            SipNative.PSCallback_setRemoteUnHoldHandler(callbackDispatcher, remoteUnHoldCallback);
            SipNative.PSCallback_setReceivedReferHandler(callbackDispatcher, receivedReferCallback);
            SipNative.PSCallback_setReferAcceptedHandler(callbackDispatcher, referAcceptedCallback);
            SipNative.PSCallback_setReferRejectedHandler(callbackDispatcher, referRejectedCallback);
            SipNative.PSCallback_setTransferTryingHandler(callbackDispatcher, transferTryingCallback);
            SipNative.PSCallback_setTransferRingingHandler(callbackDispatcher, transferRingingCallback);
            SipNative.PSCallback_setACTVTransferSuccessHandler(callbackDispatcher, actvTransferSuccessCallback);
            SipNative.PSCallback_setACTVTransferFailureHandler(callbackDispatcher, actvTransferFailureCallback);
            SipNative.PSCallback_setReceivedSignalingHandler(callbackDispatcher, receivedSignalingCallback);
            SipNative.PSCallback_setSendingSignalingHandler(callbackDispatcher, sendingSignalingCallback);
            SipNative.PSCallback_setWaitingVoiceMessageHandler(callbackDispatcher, waitingVoiceMessageCallback);
            SipNative.PSCallback_setWaitingFaxMessageHandler(callbackDispatcher, waitingFaxMessageCallback);
            SipNative.PSCallback_setRecvDtmfToneHandler(callbackDispatcher, recvDtmfToneCallback);
            SipNative.PSCallback_setPresenceRecvSubscribeHandler(callbackDispatcher, presenceRecvSubscribeCallback);
            SipNative.PSCallback_setPresenceOnlineHandler(callbackDispatcher, presenceOnlineCallback);
            SipNative.PSCallback_setPresenceOfflineHandler(callbackDispatcher, presenceOfflineCallback);
            SipNative.PSCallback_setRecvOptionsHandler(callbackDispatcher, recvOptionsCallback);
            SipNative.PSCallback_setRecvInfoHandler(callbackDispatcher, recvInfoCallback);
            SipNative.PSCallback_setRecvNotifyOfSubscriptionHandler(callbackDispatcher, recvNotifyOfSubscriptionCallback);
            SipNative.PSCallback_setSubscriptionFailureHandler(callbackDispatcher, subscriptionFailureCallback);
            SipNative.PSCallback_setSubscriptionTerminatedHandler(callbackDispatcher, subscriptionTerminatedCallback);
            SipNative.PSCallback_setPlayFileFinishedHandler(callbackDispatcher, playFileFinishedCallback);
            SipNative.PSCallback_sefStatisticsHandler(callbackDispatcher, statisticsCallback);
            SipNative.PSCallback_setRecvMessageHandler(callbackDispatcher, recvMessageCallback);
            SipNative.PSCallback_setRecvOutOfDialogMessageHandler(callbackDispatcher, recvOutOfDialogMessageCallback);
            SipNative.PSCallback_setSendMessageSuccessHandler(callbackDispatcher, sendMessageSuccessCallback);
            SipNative.PSCallback_setSendMessageFailureHandler(callbackDispatcher, sendMessageFailureCallback);
            SipNative.PSCallback_setSendOutOfDialogMessageSuccessHandler(callbackDispatcher, sendOutOfDialogMessageSuccessCallback);
            SipNative.PSCallback_setSendOutOfDialogMessageFailureHandler(callbackDispatcher, sendOutOfDialogMessageFailureCallback);
        }

        /// <summary>
        /// Creates the SDK instance bound to the current dispatcher and returns the native error
        /// code, not the handle. It returns `ECoreSDKObjectNull` without calling native code in two
        /// cases: before a successful `Initialize`, or while a session already exists. For example,
        /// calling it twice in a row gives the native code on the first call and
        /// `ECoreSDKObjectNull` on the second.
        /// </summary>
        public int CreateSession(PortSIP.TRANSPORT_TYPE transport, string localIp, int localSipPort, PortSIP.PORTSIP_LOG_LEVEL logLevel, string logFilePath, int maxLines, string agent, int audioDeviceLayer, int videoDeviceLayer, string certificatesFile, string privateKeyFile, bool verifyPeer)
        {
            // Refusing when `sdkLib` is already set keeps one SDK instance per client, so the old
            // handle is never overwritten and left unreleased.
            if (callbackDispatcher == System.IntPtr.Zero || sdkLib != System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            // The `out` parameter always overwrites this starting value; it exists only because
            // the variable must be declared before the call.
            int errorCode = 0;
            // The returned handle is stored whatever `errorCode` says. If native code returns
            // zero, every later wrapper still reports `ECoreSDKObjectNull`. The enum log level is
            // cast to `int` for the native signature.
            sdkLib = SipNative.PortSIP_initialize(callbackDispatcher, transport, localIp, localSipPort, (int)logLevel, logFilePath, maxLines, agent, audioDeviceLayer, videoDeviceLayer, certificatesFile, privateKeyFile, verifyPeer, out errorCode);
            return errorCode;
        }
        
        /// <summary>
        /// Frees the SDK instance and returns silently when none exists. The dispatcher and its
        /// registered handlers stay alive for a later `CreateSession`.
        /// </summary>
        public void DestroySession()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_unInitialize(sdkLib);
            // Clearing the handle makes later wrappers take their no-session branch instead of
            // passing a freed pointer to native code.
            sdkLib = System.IntPtr.Zero;
        }

        /// <summary>
        /// Needs neither handle, so it works before `Initialize` and after teardown.
        /// </summary>
        public string GetVersion()
        {
            return SipNative.PortSIP_getVersion();
        }

        /// <summary>
        /// Forwards `key` to the native license-key setter; no account or user field is set here.
        /// Account identity goes through `ConfigureAccount`.
        /// </summary>
        public int SetUserName(string key)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setLicenseKey(sdkLib, key);
        }

        /// <summary>
        /// Like `GetLocalIpAddress`, this global query needs no session.
        /// </summary>
        public int GetNicNums()
        {
            return SipNative.PortSIP_getNICNums();
        }

        /// <summary>
        /// The caller owns `buffer`; `index` and `bufferSize` go to native code unchecked, and
        /// native code writes the address text into the builder.
        /// </summary>
        public int GetLocalIpAddress(int index, System.Text.StringBuilder buffer, int bufferSize)
        {
            return SipNative.PortSIP_getLocalIpAddress(index, buffer, bufferSize);
        }

        /// <summary>
        /// Passes the account data to PortSIP_setUser. This must be called on a live session before
        /// RegisterServer, which calls PortSIP_registerServer.
        /// </summary>
        public int ConfigureAccount(string userName, string displayName, string authName, string password, string userDomain, string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundServer, int outboundServerPort)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setUser(sdkLib, userName, displayName, authName, password, userDomain, sipServer, sipServerPort, stunServer, stunServerPort, outboundServer, outboundServerPort);
        }

        /// <summary>
        /// This `void` method discards any native result, so the caller gets no report of whether a
        /// user was removed or of a missing session.
        /// </summary>
        public void RemoveUser()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_removeUser(sdkLib);
        }

        /// <summary>
        /// The int-returning wrappers that follow share one shape: `ECoreSDKObjectNull` with no
        /// session, otherwise the native return value passed through unchanged.
        /// </summary>
        public int SetDisplayName(string displayName)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setDisplayName(sdkLib, displayName);
        }

        public int SetInstanceId(string instanceId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setInstanceId(sdkLib, instanceId);
        }

        /// <summary>
        /// Works only on a session where `ConfigureAccount` has been called. The outcome of the
        /// registration is reported through `OnRegisterSuccess` or `OnRegisterFailure` rather than
        /// only through this return value.
        /// </summary>
        public int RegisterServer(int expires, int retryTimes)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_registerServer(sdkLib, expires, retryTimes);
        }

        /// <summary>
        /// `waitMilliseconds` is handed through as is; this wrapper adds no waiting of its own.
        /// </summary>
        public int UnregisterServer(int waitMilliseconds)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_unRegisterServer(sdkLib, waitMilliseconds);
        }

        /// <summary>
        /// The transport and signaling switches from here to `Enable3GppTags` each pass a flag or
        /// mode to one native setter on the current session.
        /// </summary>
        public int EnableRport(bool enable)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableRport(sdkLib, enable);
        }

        public int EnableEarlyMedia(bool enable)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableEarlyMedia(sdkLib, enable);
        }

        public int SetReliableProvisional(int mode)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setReliableProvisional(sdkLib, mode);
        }

        public int Enable3GppTags(bool enable)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enable3GppTags(sdkLib, enable);
        }

        /// <summary>
        /// Being `void`, this gives no sign when there is no session and nothing is set.
        /// </summary>
        public void EnableCallbackSignaling(bool enableSendingSignaling, bool enableReceivedSignaling)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableCallbackSignaling(sdkLib, enableSendingSignaling, enableReceivedSignaling);
        }

        /// <summary>
        /// Registers `rtpCallback` with the dispatcher for one session. Packets then arrive in
        /// `OnRtpPacketCallback` with this `sessionId`, and `mediaType` and `mode` pass through as
        /// plain integers.
        /// </summary>
        public int EnableRtpCallback(int sessionId, int mediaType, int mode)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableRtpCallback(sdkLib, sessionId, mediaType, mode, callbackDispatcher, rtpCallback);
        }

        /// <summary>
        /// Named "Enable" but it calls the native add function. The enum is cast to `int`, so enum
        /// values must match the native codec numbering.
        /// </summary>
        public int EnableAudioCodec(PortSIP.AUDIOCODEC_TYPE codecType)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_addAudioCodec(sdkLib, (int)codecType);
        }

        public int EnableVideoCodec(PortSIP.VIDEOCODEC_TYPE codecType)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_addVideoCodec(sdkLib, (int)codecType);
        }

        /// <summary>
        /// Returns `true` when there is no session, so "no session" and "no audio codecs" give the
        /// same answer to the caller.
        /// </summary>
        public bool IsAudioCodecEmpty()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return true;
            }
            return SipNative.PortSIP_isAudioCodecEmpty(sdkLib);
        }

        public bool IsVideoCodecEmpty()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return true;
            }
            return SipNative.PortSIP_isVideoCodecEmpty(sdkLib);
        }

        /// <summary>
        /// Sets the payload number used for one codec; neither value is range-checked here.
        /// </summary>
        public int SetAudioCodecPayload(PortSIP.AUDIOCODEC_TYPE codecType, int payloadType)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioCodecPayloadType(sdkLib, (int)codecType, payloadType);
        }

        public int SetVideoCodecPayload(PortSIP.VIDEOCODEC_TYPE codecType, int payloadType)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoCodecPayloadType(sdkLib, (int)codecType, payloadType);
        }

        /// <summary>
        /// Silent when no session exists, like the other `void` wrappers.
        /// </summary>
        public void ClearAudioCodec()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_clearAudioCodec(sdkLib);
        }

        public void ClearVideoCodec()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_clearVideoCodec(sdkLib);
        }

        /// <summary>
        /// `parameter` is an opaque string for the native codec setter.
        /// </summary>
        public int SetAudioCodecParameter(PortSIP.AUDIOCODEC_TYPE codecType, string parameter)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioCodecParameter(sdkLib, (int)codecType, parameter);
        }

        /// <summary>
        /// Same pattern as `SetAudioCodecParameter`, for video codec types.
        /// </summary>
        public int SetVideoCodecParameter(PortSIP.VIDEOCODEC_TYPE codecType, string parameter)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoCodecParameter(sdkLib, (int)codecType, parameter);
        }

        /// <summary>
        /// The policy enum is cast to `int`; the `bool` is passed straight through.
        /// </summary>
        public int SetSrtpPolicy(PortSIP.SRTP_POLICY policy, bool allowSrtpOverUnsecureTransport)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setSrtpPolicy(sdkLib, (int)policy, allowSrtpOverUnsecureTransport);
        }

        /// <summary>
        /// No check that the minimum is below the maximum; native code receives both values as
        /// given.
        /// </summary>
        public int SetRtpPortRange(int minimumRtpPort, int maximumRtpPort)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setRtpPortRange(sdkLib, minimumRtpPort, maximumRtpPort);
        }

        /// <summary>
        /// `forBusyOnly` and the target address go straight to native code. `DisableCallForward`
        /// turns forwarding off again.
        /// </summary>
        public int EnableCallForward(bool forBusyOnly, string forwardTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableCallForward(sdkLib, forBusyOnly, forwardTo);
        }

        public int DisableCallForward()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_disableCallForward(sdkLib);
        }

        /// <summary>
        /// The refresh mode enum is cast to `int`; `DisableSessionTimer` clears the setting.
        /// </summary>
        public int EnableSessionTimer(int timerSeconds, PortSIP.SESSION_REFRESH_MODE refreshMode)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableSessionTimer(sdkLib, timerSeconds, (int)refreshMode);
        }

        public int DisableSessionTimer()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_disableSessionTimer(sdkLib);
        }

        /// <summary>
        /// Being `void`, it gives no sign when there is no session.
        /// </summary>
        public void SetDoNotDisturb(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_setDoNotDisturb(sdkLib, state);
        }

        /// <summary>
        /// Passes the flag to the native MWI auto-check setter. Voice and fax counts come through
        /// `OnWaitingVoiceMessage` and `OnWaitingFaxMessage`.
        /// </summary>
        public int EnableAutoCheckMwi(bool enable)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableAutoCheckMwi(sdkLib, enable);
        }

        /// <summary>
        /// The flag, payload type and interval pass through unchanged.
        /// </summary>
        public int SetRtpKeepAlive(bool enable, int keepAlivePayloadType, int deltaTransmitTimeMs)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setRtpKeepAlive(sdkLib, enable, keepAlivePayloadType, deltaTransmitTimeMs);
        }

        /// <summary>
        /// A single native setter whose result is returned as is.
        /// </summary>
        public int SetKeepAliveTime(int keepAliveTime)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setKeepAliveTime(sdkLib, keepAliveTime);
        }

        /// <summary>
        /// Native code writes the value of `headerName` found in `sipMessage` into the caller's
        /// `headerValue` builder, bounded by `headerValueLength`. The message text can come from
        /// the `sipMessage` builders that callbacks deliver.
        /// </summary>
        public int GetSipMessageHeaderValue(string sipMessage, string headerName, System.Text.StringBuilder headerValue, int headerValueLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getSipMessageHeaderValue(sdkLib, sipMessage, headerName, headerValue, headerValueLength);
        }

        /// <summary>
        /// Adds a header to outgoing messages. The returned id is what RemoveAddedSipMessageHeader
        /// needs to remove it again.
        /// </summary>
        public int AddSipMessageHeader(int sessionId, string methodName, int messageType, string headerName, string headerValue)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_addSipMessageHeader(sdkLib, sessionId, methodName, messageType, headerName, headerValue);
        }

        /// <summary>
        /// Removes one added header, identified by the id AddSipMessageHeader returned.
        /// </summary>
        public int RemoveAddedSipMessageHeader(int addedSipMessageId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_removeAddedSipMessageHeader(sdkLib, addedSipMessageId);
        }

        /// <summary>
        /// Drops every added header at once, so no ids from `AddSipMessageHeader` are needed.
        /// </summary>
        public int ClearAddedSipMessageHeaders()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_clearAddedSipMessageHeaders(sdkLib);
        }

        /// <summary>
        /// Modifies a header in outgoing messages. The returned id is what
        /// RemoveModifiedSipMessageHeader needs to undo it.
        /// </summary>
        public int ModifySipMessageHeader(int sessionId, string methodName, int messageType, string headerName, string headerValue)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_modifySipMessageHeader(sdkLib, sessionId, methodName, messageType, headerName, headerValue);
        }

        /// <summary>
        /// Undoes one modification, identified by the id ModifySipMessageHeader returned.
        /// </summary>
        public int RemoveModifiedSipMessageHeader(int modifiedSipMessageId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_removeModifiedSipMessageHeader(sdkLib, modifiedSipMessageId);
        }

        /// <summary>
        /// Undoes all header modifications at once, with no ids needed.
        /// </summary>
        public int ClearModifiedSipMessageHeaders()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_clearModifiedSipMessageHeaders(sdkLib);
        }

        /// <summary>
        /// The three strings are passed to native code as separate values.
        /// </summary>
        public int AddSupportedMimeType(string methodName, string mimeType, string subMimeType)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_addSupportedMimeType(sdkLib, methodName, mimeType, subMimeType);
        }

        /// <summary>
        /// Both sample counts go to native code unchecked.
        /// </summary>
        public int SetAudioSamples(int samples, int maxSamples)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioSamples(sdkLib, samples, maxSamples);
        }

        /// <summary>
        /// The device ids are indexes in the same spaces that `GetRecordingDeviceName` and
        /// `GetPlayoutDeviceName` enumerate.
        /// </summary>
        public int SetAudioDeviceId(int recordingDeviceId, int playoutDeviceId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioDeviceId(sdkLib, recordingDeviceId, playoutDeviceId);
        }

        /// <summary>
        /// The rotation value is passed through without checking.
        /// </summary>
        public int SetVideoOrientation(int rotation)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoOrientation(sdkLib, rotation);
        }

        /// <summary>
        /// `deviceId` is not range-checked here; `GetNumOfVideoCaptureDevices` returns the device
        /// count.
        /// </summary>
        public int SetVideoDeviceId(int deviceId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoDeviceId(sdkLib, deviceId);
        }

        /// <summary>
        /// Width and height reach native code without validation.
        /// </summary>
        public int SetVideoResolution(int width, int height)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoResolution(sdkLib, width, height);
        }

        /// <summary>
        /// Sets a per-session, per-codec audio bitrate in kbps. The session id is not checked
        /// against live calls.
        /// </summary>
        public int SetAudioBitrate(int sessionId, PortSIP.AUDIOCODEC_TYPE codecType, int bitrateKbps)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioBitrate(sdkLib, sessionId, (int)codecType, bitrateKbps);
        }

        public int SetVideoBitrate(int sessionId, int bitrateKbps)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoBitrate(sdkLib, sessionId, bitrateKbps);
        }

        public int SetVideoFrameRate(int sessionId, int frameRate)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoFrameRate(sdkLib, sessionId, frameRate);
        }

        /// <summary>
        /// Starts or stops video sending for one session.
        /// </summary>
        public int SendVideo(int sessionId, bool sendState)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendVideo(sdkLib, sessionId, sendState);
        }

        /// <summary>
        /// Global mute for the local microphone; `MuteSession` is the per-session, per-direction
        /// form.
        /// </summary>
        public void MuteMicrophone(bool mute)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_muteMicrophone(sdkLib, mute);
        }

        public void MuteSpeaker(bool mute)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_muteSpeaker(sdkLib, mute);
        }

        /// <summary>
        /// Per-session volume scaling, returning nothing; it is skipped silently with no session.
        /// </summary>
        public void SetChannelOutputVolumeScaling(int sessionId, int scaling)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_setChannelOutputVolumeScaling(sdkLib, sessionId, scaling);
        }

        public void SetChannelInputVolumeScaling(int sessionId, int scaling)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_setChannelInputVolumeScaling(sdkLib, sessionId, scaling);
        }

        /// <summary>
        /// `nint` carries a platform window handle, which native code renders into. The caller
        /// keeps the window alive.
        /// </summary>
        public int SetRemoteVideoWindow(int sessionId, nint remoteVideoWindow)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setRemoteVideoWindow(sdkLib, sessionId, remoteVideoWindow);
        }

        /// <summary>
        /// One call both toggles the local preview and chooses mirroring and the target window.
        /// </summary>
        public int DisplayLocalVideo(bool state, bool mirror, nint localVideoWindow)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_displayLocalVideo(sdkLib, state, mirror, localVideoWindow);
        }

        /// <summary>
        /// Passes the NACK state flag to native code.
        /// </summary>
        public int SetVideoNackStatus(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoNackStatus(sdkLib, state);
        }

        /// <summary>
        /// Returns a session id rather than a status code, so the no-session branch returns
        /// `INVALID_SESSION_ID`. That lets callers test one sentinel whether or not a session
        /// exists. The same id is what the `Invite*` callbacks later report.
        /// </summary>
        public int Call(string callee, bool sendSdp, bool videoCall)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.INVALID_SESSION_ID;
            }
            return SipNative.PortSIP_call(sdkLib, callee, sendSdp, videoCall);
        }

        /// <summary>
        /// `code` is the SIP response status sent for the rejected incoming call, passed unchecked.
        /// </summary>
        public int RejectCall(int sessionId, int code)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_rejectCall(sdkLib, sessionId, code);
        }

        /// <summary>
        /// Ends an established session; the closing is reported through `OnInviteClosed`.
        /// </summary>
        public int HangUp(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_hangUp(sdkLib, sessionId);
        }

        /// <summary>
        /// The session id normally comes from `OnInviteIncoming`.
        /// </summary>
        public int AnswerCall(int sessionId, bool videoCall)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_answerCall(sdkLib, sessionId, videoCall);
        }

        /// <summary>
        /// Each media kind is switched on or off separately for a session that already exists.
        /// </summary>
        public int UpdateCall(int sessionId, bool enableAudio, bool enableVideo, bool enableScreen)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_updateCall(sdkLib, sessionId, enableAudio, enableVideo, enableScreen);
        }

        /// <summary>
        /// `Unhold` reverses this on the same session id.
        /// </summary>
        public int Hold(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_hold(sdkLib, sessionId);
        }

        public int Unhold(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_unHold(sdkLib, sessionId);
        }

        /// <summary>
        /// Four separate flags allow, for example, muting outgoing audio only while video still
        /// flows.
        /// </summary>
        public int MuteSession(int sessionId, bool muteIncomingAudio, bool muteOutgoingAudio, bool muteIncomingVideo, bool muteOutgoingVideo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_muteSession(sdkLib, sessionId, muteIncomingAudio, muteOutgoingAudio, muteIncomingVideo, muteOutgoingVideo);
        }

        /// <summary>
        /// Forwards one session to `forwardTo`. `OnInviteBeginingForward` receives a forward target
        /// as a string.
        /// </summary>
        public int ForwardCall(int sessionId, string forwardTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_forwardCall(sdkLib, sessionId, forwardTo);
        }

        /// <summary>
        /// `replaceDialogId` is the kind of dialog id that `OnDialogStateUpdated` delivers as
        /// `blfDialogId`.
        /// </summary>
        public int PickupBlfCall(string replaceDialogId, bool videoCall)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_pickupBLFCall(sdkLib, replaceDialogId, videoCall);
        }

        /// <summary>
        /// The DTMF method enum is cast to `int`. `code`, `durationMs` and the local-playback flag
        /// pass through unchanged.
        /// </summary>
        public int SendDtmf(int sessionId, PortSIP.DTMF_METHOD dtmfMethod, int code, int durationMs, bool playDtmfTone)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendDtmf(sdkLib, sessionId, (int)dtmfMethod, code, durationMs, playDtmfTone);
        }

        /// <summary>
        /// Sends a transfer request on the session. Progress arrives through the refer and transfer
        /// callbacks.
        /// </summary>
        public int Refer(int sessionId, string referTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_refer(sdkLib, sessionId, referTo);
        }

        /// <summary>
        /// `replaceSessionId` names the second, already established session to be replaced at the
        /// transfer target.
        /// </summary>
        public int AttendedRefer(int sessionId, int replaceSessionId, string referTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_attendedRefer(sdkLib, sessionId, replaceSessionId, referTo);
        }

        /// <summary>
        /// Sends the session ids, method name, target and refer address to the native
        /// attended-refer call.
        /// </summary>
        public int AttendedRefer2(nint handle, int sessionId, int replaceSessionId, string methodName, string target, string referTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_attendedRefer2(sdkLib,sessionId,replaceSessionId,methodName,target,referTo);
        }

        /// <summary>
        /// No current session id is sent: only the session to replace, its method and the two
        /// addresses.
        /// </summary>
        public int OutOfDialogRefer(int replaceSessionId, string replaceMethod, string target, string referTo)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_outOfDialogRefer(sdkLib, replaceSessionId, replaceMethod, target, referTo);
        }

        /// <summary>
        /// Takes the `referId` and message text that `OnReceivedRefer` delivered; `originalMessage`
        /// is that message as a string.
        /// </summary>
        public int AcceptRefer(int referId, string originalMessage)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_acceptRefer(sdkLib, referId, originalMessage);
        }

        /// <summary>
        /// `referId` identifies the pending request from `OnReceivedRefer`.
        /// </summary>
        public int RejectRefer(int referId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_rejectRefer(sdkLib, referId);
        }

        /// <summary>
        /// Turns PCM sending for the session on or off; SendPcmStreamToRemote then supplies the data.
        /// </summary>
        public int EnableSendPcmStreamToRemote(int sessionId, bool state, int streamSamplesPerSec)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableSendPcmStreamToRemote(sdkLib, sessionId, state, streamSamplesPerSec);
        }

        /// <summary>
        /// `dataLength` is passed separately from `data` and is not compared with the array length
        /// here.
        /// </summary>
        public int SendPcmStreamToRemote(int sessionId, byte[] data, int dataLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendPcmStreamToRemote(sdkLib, sessionId, data, dataLength);
        }

        /// <summary>
        /// Turns video stream sending on or off; SendVideoStreamToRemote then supplies the frames.
        /// </summary>
        public int EnableSendVideoStreamToRemote(int sessionId, bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableSendVideoStreamToRemote(sdkLib, sessionId, state);
        }

        /// <summary>
        /// Frame bytes go with `width` and `height`; this wrapper checks none of them against each
        /// other.
        /// </summary>
        public int SendVideoStreamToRemote(int sessionId, byte[] data, int dataLength, int width, int height)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendVideoStreamToRemote(sdkLib, sessionId, data, dataLength, width, height);
        }

        /// <summary>
        /// Only the on/off switch; no screen frame-sending wrapper appears in this class.
        /// </summary>
        public int EnableSendScreenStreamToRemote(int sessionId, bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableSendScreenStreamToRemote(sdkLib, sessionId, state);
        }

        /// <summary>
        /// The only stream enabler with an `enable` flag. The direction enum is cast to `int`, and
        /// the dispatcher and `audioStreamCallback` go with each call.
        /// </summary>
        public int EnableAudioStreamCallback(int sessionId, bool enable, PortSIP.DIRECTION_MODE direction)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableAudioStreamCallback(sdkLib, sessionId, enable, (int)direction, callbackDispatcher, audioStreamCallback);
        }

        /// <summary>
        /// No enable flag here: each call passes `videoStreamCallback` with the given direction.
        /// </summary>
        public int EnableVideoStreamCallback(int sessionId, PortSIP.DIRECTION_MODE direction)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableVideoStreamCallback(sdkLib, sessionId, (int)direction, callbackDispatcher, videoStreamCallback);
        }

        /// <summary>
        /// Same shape as the video form, with `screenStreamCallback` receiving frames.
        /// </summary>
        public int EnableScreenStreamCallback(int sessionId, PortSIP.DIRECTION_MODE direction)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableScreenStreamCallback(sdkLib, sessionId, (int)direction, callbackDispatcher, screenStreamCallback);
        }

        /// <summary>
        /// All four enums are cast to `int`, and the audio and video record modes are chosen
        /// independently.
        /// </summary>
        public int StartRecording(int sessionId, string recordFilePath, string recordFileName, bool appendTimestamp, PortSIP.AUDIO_RECORDING_FILEFORMAT audioFileFormat, PortSIP.RECORD_MODE audioRecordMode, PortSIP.VIDEOCODEC_TYPE videoFileCodecType, PortSIP.RECORD_MODE videoRecordMode)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_startRecord(sdkLib, sessionId, recordFilePath, recordFileName, appendTimestamp, (int)audioFileFormat, (int)audioRecordMode, (int)videoFileCodecType, (int)videoRecordMode);
        }

        /// <summary>
        /// Stops the recording started for the same session id.
        /// </summary>
        public int StopRecording(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_stopRecord(sdkLib, sessionId);
        }

        /// <summary>
        /// `playAudio` is an `int`, not a `bool`, and is passed through unchanged.
        /// `OnPlayFileFinished` reports the session and file when playback ends.
        /// </summary>
        public int StartPlayingFileToRemote(int sessionId, string fileName, bool loop, int playAudio)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_startPlayingFileToRemote(sdkLib, sessionId, fileName, loop, playAudio);
        }

        /// <summary>
        /// Stops playback on the given session.
        /// </summary>
        public int StopPlayingFileToRemote(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_stopPlayingFileToRemote(sdkLib, sessionId);
        }

        /// <summary>
        /// Local playback is tied to no session; `playVideoWindow` is the native window handle for
        /// any video.
        /// </summary>
        public int StartPlayingFileLocally(string fileName, bool loop, nint playVideoWindow)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_startPlayingFileLocally(sdkLib, fileName, loop,playVideoWindow);
        }

        public int StopPlayingFileLocally()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_stopPlayingFileLocally(sdkLib);
        }

        /// <summary>
        /// The SDK instance holds one conference; sessions join it through `JoinToConference`.
        /// </summary>
        public int CreateAudioConference()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_createAudioConference(sdkLib);
        }

        /// <summary>
        /// `layout` and the size are passed through unchecked, and the window handle is rendered
        /// into by native code.
        /// </summary>
        public int CreateVideoConference(nint conferenceVideoWindow, int width, int height, int layout)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_createVideoConference(sdkLib,conferenceVideoWindow,width,height,layout);
        }

        /// <summary>
        /// Discards the native result, so the caller cannot tell whether a conference existed.
        /// </summary>
        public void DestroyConference()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_destroyConference(sdkLib);
        }

        /// <summary>
        /// Lets the conference output move to another window without being recreated.
        /// </summary>
        public int SetConferenceVideoWindow(nint videoWindow)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setConferenceVideoWindow(sdkLib,videoWindow);
        }

        /// <summary>
        /// `RemoveFromConference` reverses this for the same session id.
        /// </summary>
        public int JoinToConference(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_joinToConference(sdkLib, sessionId);
        }

        public int RemoveFromConference(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_removeFromConference(sdkLib, sessionId);
        }

        /// <summary>
        /// All three bitrate values are passed through as given.
        /// </summary>
        public int SetAudioRtcpBandwidth(int sessionId, int bitrateKbps, int senderBitrate, int receiverBitrate)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setAudioRtcpBandwidth(sdkLib,sessionId,bitrateKbps,senderBitrate,receiverBitrate);
        }

        public int SetVideoRtcpBandwidth(int sessionId, int bitrateKbps, int senderBitrate, int receiverBitrate)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoRtcpBandwidth(sdkLib,sessionId,bitrateKbps,senderBitrate,receiverBitrate);
        }

        /// <summary>
        /// The returned `int` is the native status. `OnStatistics` is the registered handler that
        /// receives statistics text with a session id.
        /// </summary>
        public int GetStatistics(int sessionId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getStatistics(sdkLib, sessionId);
        }

        /// <summary>
        /// The audio processing switches from here to `EnableAns` are `void` and discard any native
        /// status.
        /// </summary>
        public void EnableVad(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableVAD(sdkLib, state);
        }

        public void EnableAec(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableAEC(sdkLib, state);
        }

        public void EnableCng(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableCNG(sdkLib, state);
        }

        public void EnableAgc(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableAGC(sdkLib, state);
        }

        public void EnableAns(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_enableANS(sdkLib, state);
        }

        /// <summary>
        /// Unlike those switches, the QoS setters return the native status.
        /// </summary>
        public int EnableAudioQos(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableAudioQos(sdkLib, state);
        }

        public int EnableVideoQos(bool state)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_enableVideoQos(sdkLib, state);
        }

        /// <summary>
        /// The MTU value is not range-checked here.
        /// </summary>
        public int SetVideoMtu(int mtu)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setVideoMTU(sdkLib, mtu);
        }

        /// <summary>
        /// Replies arrive as message text through `OnRecvOptions`.
        /// </summary>
        public int SendOptions(string to, string sdp)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendOptions(sdkLib, to, sdp);
        }

        /// <summary>
        /// The content type is split into `mimeType` and `subMimeType`, and the body is a string.
        /// </summary>
        public int SendInfo(int sessionId, string mimeType, string subMimeType, string infoContents)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendInfo(sdkLib,sessionId,mimeType,subMimeType,infoContents);
        }

        /// <summary>
        /// The returned value is used as the subscription id that `TerminateSubscription` and the
        /// subscription callbacks refer to.
        /// </summary>
        public int SendSubscription(string to, string eventName)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendSubscription(sdkLib,to,eventName);
        }

        /// <summary>
        /// Ends one subscription by the id received from `SendSubscription` or a callback.
        /// </summary>
        public int TerminateSubscription(int subscribeId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_terminateSubscription(sdkLib, subscribeId);
        }

        /// <summary>
        /// The body is raw bytes with an explicit length. Success or failure comes back through
        /// `OnSendMessageSuccess` or `OnSendMessageFailure`.
        /// </summary>
        public int SendMessage(int sessionId, string mimeType, string subMimeType, byte[] message, int messageLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendMessage(sdkLib,sessionId,mimeType,subMimeType,message,messageLength);
        }

        /// <summary>
        /// Needs no session; `isSms` and the byte body go through unchanged.
        /// </summary>
        public int SendOutOfDialogMessage(string to, string mimeType, string subMimeType, bool isSms, byte[] message, int messageLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_sendOutOfDialogMessage(sdkLib,to,mimeType,subMimeType,isSms,message,messageLength);
        }

        /// <summary>
        /// Seconds pass through unchecked, as does the publication time below.
        /// </summary>
        public int SetDefaultSubscriptionTime(int seconds)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setDefaultSubscriptionTime(sdkLib, seconds);
        }

        public int SetDefaultPublicationTime(int seconds)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setDefaultPublicationTime(sdkLib, seconds);
        }

        /// <summary>
        /// `mode` is a plain integer; this class applies no meaning to it.
        /// </summary>
        public int SetPresenceMode(int mode)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setPresenceMode(sdkLib, mode);
        }

        /// <summary>
        /// Incoming presence changes for the contact arrive through `OnPresenceOnline` and
        /// `OnPresenceOffline`.
        /// </summary>
        public int PresenceSubscribe(string contact, string subject)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_presenceSubscribe(sdkLib, contact, subject);
        }

        public int PresenceTerminateSubscribe(int subscribeId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_presenceTerminateSubscribe(sdkLib, subscribeId);
        }

        /// <summary>
        /// `subscribeId` comes from `OnPresenceRecvSubscribe`; `PresenceAcceptSubscribe` is the
        /// accepting counterpart.
        /// </summary>
        public int PresenceRejectSubscribe(int subscribeId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_presenceRejectSubscribe(sdkLib, subscribeId);
        }

        public int PresenceAcceptSubscribe(int subscribeId)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_presenceAcceptSubscribe(sdkLib, subscribeId);
        }

        /// <summary>
        /// Sends `statusText` on the given subscription.
        /// </summary>
        public int SetPresenceStatus(int subscribeId, string statusText)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setPresenceStatus(sdkLib, subscribeId, statusText);
        }

        /// <summary>
        /// Returns the recording device count. Use it as the upper bound for deviceIndex in
        /// GetRecordingDeviceName.
        /// </summary>
        public int GetNumOfRecordingDevices()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getNumOfRecordingDevices(sdkLib);
        }

        /// <summary>
        /// Returns the playout device count. Use it as the upper bound for deviceIndex in
        /// GetPlayoutDeviceName.
        /// </summary>
        public int GetNumOfPlayoutDevices()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getNumOfPlayoutDevices(sdkLib);
        }

        /// <summary>
        /// Native code writes the name into the caller's builder, bounded by `nameUtf8Length`.
        /// </summary>
        public int GetRecordingDeviceName(int deviceIndex, System.Text.StringBuilder nameUtf8, int nameUtf8Length)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getRecordingDeviceName(sdkLib, deviceIndex, nameUtf8, nameUtf8Length);
        }

        /// <summary>
        /// Same contract as `GetRecordingDeviceName`, for playout devices.
        /// </summary>
        public int GetPlayoutDeviceName(int deviceIndex, System.Text.StringBuilder nameUtf8, int nameUtf8Length)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getPlayoutDeviceName(sdkLib, deviceIndex, nameUtf8, nameUtf8Length);
        }

        /// <summary>
        /// The volume level is not range-checked here.
        /// </summary>
        public int SetSpeakerVolume(int volume)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setSpeakerVolume(sdkLib, volume);
        }

        public int GetSpeakerVolume()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getSpeakerVolume(sdkLib);
        }

        public int SetMicVolume(int volume)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setMicVolume(sdkLib, volume);
        }

        /// <summary>
        /// With no session this returns `ECoreSDKObjectNull`, which shares the integer space of a
        /// real volume reading.
        /// </summary>
        public int GetMicVolume()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getMicVolume(sdkLib);
        }

        /// <summary>
        /// Returns the screen source count, which bounds sourceIndex in GetScreenSourceTitle and
        /// SelectScreenSource.
        /// </summary>
        public int GetScreenSourceCount()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_GetScreenSourceCount(sdkLib);
        }

        /// <summary>
        /// Native code writes the title into `title`, bounded by `titleLength`.
        /// </summary>
        public int GetScreenSourceTitle(int sourceIndex, System.Text.StringBuilder title, int titleLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_GetScreenSourceTitle(sdkLib, sourceIndex, title, titleLength);
        }

        /// <summary>
        /// `sourceIndex` is not bounds-checked here.
        /// </summary>
        public int SelectScreenSource(int sourceIndex)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_SelectScreenSource(sdkLib, sourceIndex);
        }

        public int SetScreenFrameRate(int frameRate)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_SetScreenFrameRate(sdkLib, frameRate);
        }

        /// <summary>
        /// Screen-share output for a session goes to this window handle, separate from
        /// `SetRemoteVideoWindow`.
        /// </summary>
        public int SetRemoteScreenWindow(int sessionId, nint screenWindow)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_setRemoteScreenWindow(sdkLib, sessionId, screenWindow);
        }

        /// <summary>
        /// A `void` switch that is silent with no session.
        /// </summary>
        public void AudioPlayLoopbackTest(bool enable)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return;
            }
            SipNative.PortSIP_audioPlayLoopbackTest(sdkLib, enable);
        }

        /// <summary>
        /// This count bounds `deviceIndex` in `GetVideoCaptureDeviceName` and `SetVideoDeviceId`.
        /// </summary>
        public int GetNumOfVideoCaptureDevices()
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getNumOfVideoCaptureDevices(sdkLib);
        }

        /// <summary>
        /// Fills two caller-owned builders: a unique id, which `ShowVideoCaptureSettingsDialogBox`
        /// takes, and a display name.
        /// </summary>
        public int GetVideoCaptureDeviceName(int deviceIndex, System.Text.StringBuilder uniqueId, int uniqueIdLength, System.Text.StringBuilder deviceName, int deviceNameLength)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_getVideoCaptureDeviceName(sdkLib, deviceIndex, uniqueId, uniqueIdLength, deviceName, deviceNameLength);
        }

        /// <summary>
        /// `uniqueId` and its length are passed separately. The window handle and `x`, `y` position
        /// the native dialog.
        /// </summary>
        public int ShowVideoCaptureSettingsDialogBox(string uniqueId, int uniqueIdLength, string dialogTitle, nint parentWindow, int x, int y)
        {
            if (sdkLib == System.IntPtr.Zero)
            {
                return PortSIP.PortSIP_Errors.ECoreSDKObjectNull;
            }
            return SipNative.PortSIP_showVideoCaptureSettingsDialogBox(sdkLib, uniqueId, uniqueIdLength, dialogTitle, parentWindow, x, y);
        }

        /// <summary>
        /// Wraps each private `On*` method in its `SipNative` delegate type. This must run before
        /// `Initialize`, because `RegisterCallbacks` reads these fields.
        /// </summary>
        private void CreateCallbacks()
        {
            // The four stream and packet delegates are created here as well, although they are
            // bound later by the per-session enablers.
            audioStreamCallback = new SipNative.AudioStreamCallback(OnAudioRawCallback);
            videoStreamCallback = new SipNative.VideoStreamCallback(OnVideoRawCallback);
            rtpCallback = new SipNative.RtpCallback(OnRtpPacketCallback);
            screenStreamCallback = new SipNative.ScreenStreamCallback(this.OnScreenRawCallback);
            playFileFinishedCallback = new SipNative.PlayFileFinishedCallback(this.OnPlayFileFinished);
            statisticsCallback = new SipNative.StatisticsCallback(OnStatistics);
            registerSuccessCallback = new SipNative.RegisterSuccessCallback(OnRegisterSuccess);
            registerFailureCallback = new SipNative.RegisterFailureCallback(this.OnRegisterFailure);
            inviteIncomingCallback = new SipNative.InviteIncomingCallback(OnInviteIncoming);
            inviteTryingCallback = new SipNative.InviteTryingCallback(OnInviteTrying);
            inviteSessionProgressCallback = new SipNative.InviteSessionProgressCallback(OnInviteSessionProgress);
            inviteRingingCallback = new SipNative.InviteRingingCallback(OnInviteRinging);
            inviteAnsweredCallback = new SipNative.InviteAnsweredCallback(this.OnInviteAnswered);
            inviteFailureCallback = new SipNative.InviteFailureCallback(OnInviteFailure);
            inviteUpdatedCallback = new SipNative.InviteUpdatedCallback(this.OnInviteUpdated);
            inviteConnectedCallback = new SipNative.InviteConnectedCallback(OnInviteConnected);
            inviteBeginingForwardCallback = new SipNative.InviteBeginingForwardCallback(this.OnInviteBeginingForward);
            inviteClosedCallback = new SipNative.InviteClosedCallback(OnInviteClosed);
            dialogStateUpdatedCallback = new SipNative.DialogStateUpdatedCallback(OnDialogStateUpdated);
            remoteHoldCallback = new SipNative.RemoteHoldCallback(OnRemoteHold);
            remoteUnHoldCallback = new SipNative.RemoteUnHoldCallback(OnRemoteUnHold);
            receivedReferCallback = new SipNative.ReceivedReferCallback(OnReceivedRefer);
            referAcceptedCallback = new SipNative.ReferAcceptedCallback(OnReferAccepted);
            referRejectedCallback = new SipNative.ReferRejectedCallback(OnReferRejected);
            transferTryingCallback = new SipNative.TransferTryingCallback(OnTransferTrying);
            transferRingingCallback = new SipNative.TransferRingingCallback(OnTransferRinging);
            actvTransferSuccessCallback = new SipNative.ActvTransferSuccessCallback(OnActvTransferSuccess);
            actvTransferFailureCallback = new SipNative.ActvTransferFailureCallback(this.OnActvTransferFailure);
            receivedSignalingCallback = new SipNative.ReceivedSignalingCallback(OnReceivedSignaling);
            sendingSignalingCallback = new SipNative.SendingSignalingCallback(this.OnSendingSignaling);
            waitingVoiceMessageCallback = new SipNative.WaitingVoiceMessageCallback(OnWaitingVoiceMessage);
            waitingFaxMessageCallback = new SipNative.WaitingFaxMessageCallback(this.OnWaitingFaxMessage);
            recvDtmfToneCallback = new SipNative.RecvDtmfToneCallback(OnRecvDtmfTone);
            presenceRecvSubscribeCallback = new SipNative.PresenceRecvSubscribeCallback(this.OnPresenceRecvSubscribe);
            presenceOnlineCallback = new SipNative.PresenceOnlineCallback(this.OnPresenceOnline);
            presenceOfflineCallback = new SipNative.PresenceOfflineCallback(this.OnPresenceOffline);
            recvOptionsCallback = new SipNative.RecvOptionsCallback(OnRecvOptions);
            recvInfoCallback = new SipNative.RecvInfoCallback(this.OnRecvInfo);
            recvNotifyOfSubscriptionCallback = new SipNative.RecvNotifyOfSubscriptionCallback(OnRecvNotifyOfSubscription);
            subscriptionFailureCallback = new SipNative.SubscriptionFailureCallback(OnSubscriptionFailure);
            subscriptionTerminatedCallback = new SipNative.SubscriptionTerminatedCallback(OnSubscriptionTerminated);
            recvMessageCallback = new SipNative.RecvMessageCallback(this.OnRecvMessage);
            recvOutOfDialogMessageCallback = new SipNative.RecvOutOfDialogMessageCallback(OnRecvOutOfDialogMessage);
            sendMessageSuccessCallback = new SipNative.SendMessageSuccessCallback(OnSendMessageSuccess);
            sendMessageFailureCallback = new SipNative.SendMessageFailureCallback(OnSendMessageFailure);
            sendOutOfDialogMessageSuccessCallback = new SipNative.SendOutOfDialogMessageSuccessCallback(OnSendOutOfDialogMessageSuccess);
            sendOutOfDialogMessageFailureCallback = new SipNative.SendOutOfDialogMessageFailureCallback(OnSendOutOfDialogMessageFailure);
        }

        /// <summary>
        /// Every forwarder below passes its arguments to the matching sink method in the same order
        /// and returns the sink's `int` to native code unchanged.
        /// </summary>
        private int OnRegisterSuccess(string statusText, int statusCode, System.Text.StringBuilder sipMessage)
        {
            return events.onRegisterSuccess(statusText, statusCode, sipMessage);
        }

        private int OnRegisterFailure(string statusText, int statusCode, System.Text.StringBuilder sipMessage)
        {
            return events.onRegisterFailure(statusText, statusCode, sipMessage);
        }

        /// <summary>
        /// The `sessionId` here is what `AnswerCall`, `RejectCall` and `ForwardCall` take to act on
        /// this incoming call.
        /// </summary>
        private int OnInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteIncoming(sessionId,callerDisplayName,caller,calleeDisplayName,callee,audioCodecs,videoCodecs,existsAudio,existsVideo,sipMessage);
        }

        private int OnInviteTrying(int sessionId)
        {
            return events.onInviteTrying(sessionId);
        }

        private int OnInviteSessionProgress(int sessionId, string audioCodecs, string videoCodecs, bool existsEarlyMedia, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteSessionProgress(sessionId,audioCodecs,videoCodecs,existsEarlyMedia,existsAudio,existsVideo,sipMessage);
        }

        private int OnInviteRinging(int sessionId, string statusText, int statusCode, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteRinging(sessionId,statusText,statusCode,sipMessage);
        }

        private int OnInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteAnswered(sessionId, callerDisplayName, caller, calleeDisplayName, callee, audioCodecs, videoCodecs, existsAudio, existsVideo, sipMessage);
        }

        /// <summary>
        /// Carries the failure `reason` and status `code` together with both parties' display names
        /// and URIs.
        /// </summary>
        private int OnInviteFailure(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string reason, int code, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteFailure(sessionId,callerDisplayName,caller,calleeDisplayName,callee,reason,code,sipMessage);
        }

        private int OnInviteUpdated(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, bool existsScreen, System.Text.StringBuilder sipMessage)
        {
            return events.onInviteUpdated(sessionId,audioCodecs,videoCodecs,existsAudio,existsVideo,existsScreen,sipMessage);
        }

        private int OnInviteConnected(int sessionId)
        {
            return events.onInviteConnected(sessionId);
        }

        /// <summary>
        /// The only invite event without a session id; it reports just the forward target.
        /// </summary>
        private int OnInviteBeginingForward(string forwardTo)
        {
            return events.onInviteBeginingForward(forwardTo);
        }

        private int OnInviteClosed(int sessionId)
        {
            return events.onInviteClosed(sessionId);
        }

        /// <summary>
        /// Supplies the `blfDialogId` that `PickupBlfCall` accepts as `replaceDialogId`.
        /// </summary>
        private int OnDialogStateUpdated(string blfMonitoredUri, string blfDialogState, string blfDialogId, string blfDialogDirection)
        {
            return events.onDialogStateUpdated(blfMonitoredUri,blfDialogState,blfDialogId,blfDialogDirection);
        }

        private int OnRemoteHold(int sessionId)
        {
            return events.onRemoteHold(sessionId);
        }

        private int OnRemoteUnHold(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo)
        {
            return events.onRemoteUnHold(sessionId,audioCodecs,videoCodecs,existsAudio,existsVideo);
        }

        /// <summary>
        /// `referId` and the message text are what `AcceptRefer` and `RejectRefer` take.
        /// </summary>
        private int OnReceivedRefer(int sessionId, int referId, string to, string from, System.Text.StringBuilder referSipMessage)
        {
            return events.onReceivedRefer(sessionId,referId,to,from,referSipMessage);
        }

        private int OnReferAccepted(int sessionId)
        {
            return events.onReferAccepted(sessionId);
        }

        private int OnReferRejected(int sessionId, string reason, int code)
        {
            return events.onReferRejected(sessionId,reason,code);
        }

        private int OnTransferTrying(int sessionId)
        {
            return events.onTransferTrying(sessionId);
        }

        private int OnTransferRinging(int sessionId)
        {
            return events.onTransferRinging(sessionId);
        }

        private int OnActvTransferSuccess(int sessionId)
        {
            return events.onACTVTransferSuccess(sessionId);
        }

        private int OnActvTransferFailure(int sessionId, string reason, int code)
        {
            return events.onACTVTransferFailure(sessionId,reason,code);
        }

        /// <summary>
        /// The `StringBuilder` carries the raw signaling text and is passed to the sink by
        /// reference, not copied.
        /// </summary>
        private int OnReceivedSignaling(int sessionId, System.Text.StringBuilder signaling)
        {
            return events.onReceivedSignaling(sessionId, signaling);
        }

        private int OnSendingSignaling(int sessionId, System.Text.StringBuilder signaling)
        {
            return events.onSendingSignaling(sessionId, signaling);
        }

        /// <summary>
        /// Four separate counts for urgent and normal, new and old messages, passed on unchanged.
        /// </summary>
        private int OnWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return events.onWaitingVoiceMessage(messageAccount,urgentNewMessageCount,urgentOldMessageCount,newMessageCount,oldMessageCount);
        }

        private int OnWaitingFaxMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount)
        {
            return events.onWaitingFaxMessage(messageAccount,urgentNewMessageCount,urgentOldMessageCount,newMessageCount,oldMessageCount);
        }

        private int OnRecvDtmfTone(int sessionId, int tone)
        {
            return events.onRecvDtmfTone(sessionId, tone);
        }

        /// <summary>
        /// The OPTIONS and INFO handlers receive only the whole message text.
        /// </summary>
        private int OnRecvOptions(System.Text.StringBuilder optionsMessage)
        {
            return events.onRecvOptions(optionsMessage);
        }

        private int OnRecvInfo(System.Text.StringBuilder infoMessage)
        {
            return events.onRecvInfo(infoMessage);
        }

        /// <summary>
        /// The NOTIFY text is a builder, and the body comes as bytes with an explicit length.
        /// </summary>
        private int OnRecvNotifyOfSubscription(int subscribeId, System.Text.StringBuilder notifyMessage, byte[] messageData, int messageDataLength)
        {
            return events.onRecvNotifyOfSubscription(subscribeId,notifyMessage,messageData,messageDataLength);
        }

        private int OnSubscriptionFailure(int subscribeId, int statusCode)
        {
            return events.onSubscriptionFailure(subscribeId,statusCode);
        }

        private int OnSubscriptionTerminated(int subscribeId)
        {
            return events.onSubscriptionTerminated(subscribeId);
        }

        private int OnPresenceRecvSubscribe(int subscribeId, string fromDisplayName, string from, string subject)
        {
            return events.onPresenceRecvSubscribe(subscribeId,fromDisplayName,from,subject);
        }

        private int OnPresenceOnline(string fromDisplayName, string from, string stateText)
        {
            return events.onPresenceOnline(fromDisplayName,from,stateText);
        }

        private int OnPresenceOffline(string fromDisplayName, string from)
        {
            return events.onPresenceOffline(fromDisplayName,from);
        }

        /// <summary>
        /// Message bodies arrive as bytes with a separate length, matching what `SendMessage`
        /// sends.
        /// </summary>
        private int OnRecvMessage(int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            return events.onRecvMessage(sessionId,mimeType,subMimeType,messageData,messageDataLength);
        }

        private int OnRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength)
        {
            return events.onRecvOutOfDialogMessage(fromDisplayName,from,toDisplayName,to,mimeType,subMimeType,messageData,messageDataLength);
        }

        private int OnSendMessageSuccess(int sessionId, int messageId)
        {
            return events.onSendMessageSuccess(sessionId,messageId);
        }

        private int OnSendMessageFailure(int sessionId, int messageId, string reason, int code)
        {
            return events.onSendMessageFailure(sessionId,messageId,reason,code);
        }

        private int OnSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to)
        {
            return events.onSendOutOfDialogMessageSuccess(messageId,fromDisplayName,from,toDisplayName,to);
        }

        private int OnSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code)
        {
            return events.onSendOutOfDialogMessageFailure(messageId,fromDisplayName,from,toDisplayName,to,reason,code);
        }

        /// <summary>
        /// Reports the end of file playback with the session id and file name.
        /// </summary>
        private int OnPlayFileFinished(int sessionId, string fileName)
        {
            return events.onPlayFileFinished(sessionId,fileName);
        }

        private int OnStatistics(int sessionId, string statistics)
        {
            return events.onStatistics(sessionId,statistics);
        }

        /// <summary>
        /// `SizeParamIndex` 5 points at `packetSize`, so the marshaler sizes `rtpPacket` from it: a
        /// `packetSize` of 172 gives a 172-byte array. Unlike the video and screen handlers, no
        /// `Out` attribute is given.
        /// </summary>
        private int OnRtpPacketCallback(nint callbackObject, int sessionId, int mediaType, int direction, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 5)] byte[] rtpPacket, int packetSize)
        {
            return events.onRTPPacketCallback(callbackObject,sessionId,mediaType,direction,rtpPacket,packetSize);
        }

        /// <summary>
        /// `SizeParamIndex` 4 is `dataLength`, the fifth parameter counting from zero.
        /// `samplingFreqHz` follows the data and has no effect on the array size.
        /// </summary>
        private int OnAudioRawCallback(nint callbackObject, int sessionId, int callbackType, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] data, int dataLength, int samplingFreqHz)
        {
            return events.onAudioRawCallback(callbackObject,sessionId,callbackType,data,dataLength,samplingFreqHz);
        }

        /// <summary>
        /// `SizeParamIndex` 6 selects `dataLength`, after the width and height. `In` and `Out` ask
        /// the marshaler to copy the sink's changes to `data` back to the native buffer.
        /// </summary>
        private int OnVideoRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, int dataLength)
        {
            return events.onVideoRawCallback(callbackObject,sessionId,callbackType,width,height,data,dataLength);
        }

        /// <summary>
        /// Same layout and marshaling as the video handler, for screen frames.
        /// </summary>
        private int OnScreenRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.Out] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, int dataLength)
        {
            return events.onScreenRawCallback(callbackObject,sessionId,callbackType,width,height,data,dataLength);
        }
        /// <summary>
        /// Zero means no dispatcher. Initialize sets it; ReleaseDispatcher clears it.
        /// </summary>
        private System.IntPtr callbackDispatcher;
        /// <summary>
        /// Zero means no SDK instance. `CreateSession` sets it, `DestroySession` clears it, and
        /// every wrapper tests it before calling native code.
        /// </summary>
        private System.IntPtr sdkLib;
    }
}
