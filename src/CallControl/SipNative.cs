/*
 * Declares the managed entry points into the native portsip_sdk.dll. Every member is either an
 * extern function bound by name with the Cdecl convention, or a Cdecl delegate type that describes
 * a function native code calls back. Events flow through a dispatcher handle:
 * PSCallback_createCallbackDispatcher returns it, each PSCallback_set…Handler attaches one
 * delegate to it, and PortSIP_initialize takes it and returns the SDK object handle. Nearly every
 * PortSIP_ call then takes that SDK handle as its first argument. The class keeps no state, so
 * both handles and every delegate passed to native code belong to the caller, who must keep them
 * alive.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using PortSIP;
namespace CallControl
{
    /// <summary>
    /// Has only static extern bindings and nested delegate types, with no instance members. All
    /// native resources are therefore tracked through the two IntPtr handles the caller holds. No
    /// CharSet is set anywhere, so every string crosses with the default ANSI marshalling.
    /// </summary>
    internal class SipNative
    {
        /// <summary>
        /// Returns an opaque handle that the handler setters attach delegates to and that
        /// PortSIP_initialize consumes. It has no managed meaning and must be passed back
        /// unchanged. Each handle obtained here needs one matching
        /// PSCallback_releaseCallbackDispatcher.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PSCallback_createCallbackDispatcher();

        /// <summary>
        /// Frees the dispatcher handle. Releasing it after PortSIP_unInitialize keeps the
        /// dispatcher valid for as long as the SDK object built from it exists.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_releaseCallbackDispatcher(IntPtr psCallbackDispatcher);

        /// <summary>
        /// Each event uses the same two-part shape: a Cdecl delegate type giving the callback's
        /// native signature, then a PSCallback_set…Handler that stores an instance of it on the
        /// dispatcher. String parameters are copied from native char* into managed strings, so they
        /// stay usable after the handler returns. The SIP message arrives as a StringBuilder and is
        /// read with ToString(). The int the handler returns goes back to native code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RegisterSuccessCallback(string statusText, int statusCode, StringBuilder sipMessage);
        /// <summary>
        /// The marshaller turns the delegate into a native function pointer that is valid only
        /// while the delegate object is reachable. A lambda or method group passed here without
        /// also being stored in a field can be reclaimed by the garbage collector, and a later
        /// event would then call into freed code. The same rule holds for every setter in this
        /// class that takes a delegate.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRegisterSuccessHandler(IntPtr psCallbackDispatcher, RegisterSuccessCallback onRegisterSuccess);

        /// <summary>
        /// Has the same parameter list as the success callback but is a distinct delegate type. A
        /// single method matching both signatures therefore still needs a separate delegate
        /// instance, kept referenced, for each setter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RegisterFailureCallback(string statusText, int statusCode, StringBuilder sipMessage);
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRegisterFailureHandler(IntPtr psCallbackDispatcher, RegisterFailureCallback onRegisterFailure);

        /// <summary>
        /// The two flags are marked UnmanagedType.I1, so they cross as single bytes. Without the
        /// attribute the marshaller would treat them as four-byte BOOL values. Codec names arrive
        /// as plain strings next to the existsAudio and existsVideo flags, in that fixed positional
        /// order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteIncomingCallback(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, [MarshalAs(UnmanagedType.I1)] bool existsAudio, [MarshalAs(UnmanagedType.I1)] bool existsVideo, StringBuilder sipMessage);

        /// <summary>
        /// The sessionId delivered by this event is an int of the same kind that
        /// PortSIP_answerCall, PortSIP_rejectCall and PortSIP_hangUp take further down.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteIncomingHandler(IntPtr psCallbackDispatcher, InviteIncomingCallback onInviteIncoming);

        /// <summary>
        /// Carries only the session id. Handlers for the bare-id events (trying, connected, closed,
        /// remote hold, refer accepted and the transfer ones) get nothing else from native code.
        /// Any call details must come from state the caller recorded when the session started.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteTryingCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteTryingHandler(IntPtr psCallbackDispatcher, InviteTryingCallback onInviteTrying);

        /// <summary>
        /// Has three one-byte flags, and existsEarlyMedia comes before existsAudio and existsVideo.
        /// Marshalling is purely positional, so a handler must declare them in exactly this order,
        /// which differs from InviteIncomingCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteSessionProgressCallback(int sessionId, string audioCodecNames, string videoCodecNames, [MarshalAs(UnmanagedType.I1)] bool existsEarlyMedia, [MarshalAs(UnmanagedType.I1)] bool existsAudio, [MarshalAs(UnmanagedType.I1)] bool existsVideo, StringBuilder sipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteSessionProgressHandler(IntPtr psCallbackDispatcher, InviteSessionProgressCallback onInviteSessionProgress);

        /// <summary>
        /// Unlike the incoming and answered callbacks, this one carries a status text and code
        /// instead of party names and codecs, plus the raw SIP message.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteRingingCallback(int sessionId, string statusText, int statusCode, StringBuilder sipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteRingingHandler(IntPtr psCallbackDispatcher, InviteRingingCallback onRinging);

        /// <summary>
        /// Has exactly the parameter list of InviteIncomingCallback but is a separate delegate
        /// type. A shared handler method still needs its own delegate instance for this setter, and
        /// that instance must be kept alive separately.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteAnsweredCallback(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecNames, string videoCodecNames, [MarshalAs(UnmanagedType.I1)] bool existsAudio, [MarshalAs(UnmanagedType.I1)] bool existsVideo, StringBuilder sipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteAnsweredHandler(IntPtr psCallbackDispatcher, InviteAnsweredCallback onInviteAnswered);

        /// <summary>
        /// Reports the outcome as a reason string and a plain int code next to the four party
        /// strings. The code is not mapped to any enum at this boundary.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteFailureCallback(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string reason, int code, StringBuilder sipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteFailureHandler(IntPtr psCallbackDispatcher, InviteFailureCallback onInviteFailure);

        /// <summary>
        /// Adds a third one-byte flag, existsScreen, after audio and video. No other callback here
        /// carries a screen flag. Screen-sharing state therefore appears only through this event
        /// and the matching enableScreenSharing argument of PortSIP_updateCall.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteUpdatedCallback(int sessionId, string audioCodecNames, string videoCodecNames, [MarshalAs(UnmanagedType.I1)] bool existsAudio, [MarshalAs(UnmanagedType.I1)] bool existsVideo, [MarshalAs(UnmanagedType.I1)] bool existsScreen, StringBuilder sipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteUpdatedHandler(IntPtr psCallbackDispatcher, InviteUpdatedCallback onInviteUpdated);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteConnectedCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteConnectedHandler(IntPtr psCallbackDispatcher, InviteConnectedCallback onInviteConnected);

        /// <summary>
        /// Takes no session id, only the forward target, so a handler cannot tie this event to a
        /// particular session from its arguments alone. PortSIP_enableCallForward and
        /// PortSIP_forwardCall are the calls in this class that supply a forward target.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteBeginingForwardCallback(string forwardTo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteBeginingForwardHandler(IntPtr psCallbackDispatcher, InviteBeginingForwardCallback onInviteBeginingForward);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int InviteClosedCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setInviteClosedHandler(IntPtr psCallbackDispatcher, InviteClosedCallback onInviteClosed);

        /// <summary>
        /// All four values, including state and direction, arrive as strings. Nothing is converted
        /// to an enum here, so any comparison a handler makes is on the raw text.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int DialogStateUpdatedCallback(string monitoredUri, string dialogState, string dialogId, string dialogDirection);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setDialogStateUpdatedHandler(IntPtr psCallbackDispatcher, DialogStateUpdatedCallback onDialogStateUpdated);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RemoteHoldCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRemoteHoldHandler(IntPtr psCallbackDispatcher, RemoteHoldCallback onRemoteHold);

        /// <summary>
        /// Repeats the codec names and media flags, while the hold callback gives only the id.
        /// There is no SIP message parameter on either.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RemoteUnHoldCallback(int sessionId, string audioCodecNames, string videoCodecNames, [MarshalAs(UnmanagedType.I1)] bool existsAudio, [MarshalAs(UnmanagedType.I1)] bool existsVideo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRemoteUnHoldHandler(IntPtr psCallbackDispatcher, RemoteUnHoldCallback onRemoteUnHold);

        /// <summary>
        /// The referId is separate from sessionId. PortSIP_acceptRefer and PortSIP_rejectRefer take
        /// a referId, and acceptRefer also takes a referSipMessage string, which is what this
        /// StringBuilder yields through ToString().
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReceivedReferCallback(int sessionId, int referId, string to, string from, StringBuilder referSipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setReceivedReferHandler(IntPtr psCallbackDispatcher, ReceivedReferCallback onReceivedRefer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReferAcceptedCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setReferAcceptedHandler(IntPtr psCallbackDispatcher, ReferAcceptedCallback onReferAccepted);

        /// <summary>
        /// The reason-and-code pair has the same shape as ActvTransferFailureCallback below. Both
        /// are distinct delegate types despite identical parameters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReferRejectedCallback(int sessionId, string reason, int code);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setReferRejectedHandler(IntPtr psCallbackDispatcher, ReferRejectedCallback onReferRejected);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int TransferTryingCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setTransferTryingHandler(IntPtr psCallbackDispatcher, TransferTryingCallback onTransferTrying);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int TransferRingingCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setTransferRingingHandler(IntPtr psCallbackDispatcher, TransferRingingCallback onTransferRinging);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ActvTransferSuccessCallback(int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setACTVTransferSuccessHandler(IntPtr psCallbackDispatcher, ActvTransferSuccessCallback onActvTransferSuccess);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ActvTransferFailureCallback(int sessionId, string reason, int code);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setACTVTransferFailureHandler(IntPtr psCallbackDispatcher, ActvTransferFailureCallback onActvTransferFailure);

        /// <summary>
        /// Together with SendingSignalingCallback below, it hands over a whole SIP message tied to
        /// a session id. The two types have identical parameters but are distinct, so received and
        /// sent traffic each need their own kept-alive instance.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReceivedSignalingCallback(int sessionId, StringBuilder message);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setReceivedSignalingHandler(IntPtr psCallbackDispatcher, ReceivedSignalingCallback onReceivedSignaling);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SendingSignalingCallback(int sessionId, StringBuilder message);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSendingSignalingHandler(IntPtr psCallbackDispatcher, SendingSignalingCallback onSendingSignaling);
        /// <summary>
        /// The four counts arrive as separate ints in the order urgent-new, urgent-old, new, old.
        /// Marshalling is by position, so swapping parameters in a handler compiles but mislabels
        /// the counts. The fax callback below has the identical layout.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int WaitingVoiceMessageCallback(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setWaitingVoiceMessageHandler(IntPtr psCallbackDispatcher, WaitingVoiceMessageCallback onWaitingVoiceMessage);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int WaitingFaxMessageCallback(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setWaitingFaxMessageHandler(IntPtr psCallbackDispatcher, WaitingFaxMessageCallback onWaitingFaxMessage);

        /// <summary>
        /// The tone arrives as a plain int, and this class declares no mapping from it to a key.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvDtmfToneCallback(int sessionId, int tone);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvDtmfToneHandler(IntPtr psCallbackDispatcher, RecvDtmfToneCallback onRecvDtmfTone);

        /// <summary>
        /// The subscribeId delivered here is the kind of value that
        /// PortSIP_presenceAcceptSubscribe, PortSIP_presenceRejectSubscribe and
        /// PortSIP_setPresenceStatus take near the end of the class.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PresenceRecvSubscribeCallback(int subscribeId, string fromDisplayName, string from, string subject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setPresenceRecvSubscribeHandler(IntPtr psCallbackDispatcher, PresenceRecvSubscribeCallback onPresenceRecvSubscribe);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PresenceOnlineCallback(string fromDisplayName, string from, string stateText);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setPresenceOnlineHandler(IntPtr psCallbackDispatcher, PresenceOnlineCallback onPresenceOnline);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PresenceOfflineCallback(string fromDisplayName, string from);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setPresenceOfflineHandler(IntPtr psCallbackDispatcher, PresenceOfflineCallback onPresenceOffline);

        /// <summary>
        /// OPTIONS and INFO arrive with no session id or sender fields, only the message text. Any
        /// routing has to come from parsing that text, for example with
        /// PortSIP_getSipMessageHeaderValue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvOptionsCallback(StringBuilder optionsMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvOptionsHandler(IntPtr psCallbackDispatcher, RecvOptionsCallback onRecvOptions);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvInfoCallback(StringBuilder infoMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvInfoHandler(IntPtr psCallbackDispatcher, RecvInfoCallback onRecvInfo);

        /// <summary>
        /// SizeParamIndex is zero-based, so 3 selects messageDataLength, the fourth parameter. If
        /// native code passes 128, the marshaller builds a 128-element byte[] from the native
        /// buffer before the handler runs. With 0 the array is empty. Without the attribute the
        /// marshaller would not know how many bytes to copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvNotifyOfSubscriptionCallback(int subscribeId, StringBuilder notifyMessage, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] messageData, int messageDataLength);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvNotifyOfSubscriptionHandler(IntPtr psCallbackDispatcher, RecvNotifyOfSubscriptionCallback onRecvNotifyOfSubscription);

        /// <summary>
        /// Failure and termination carry only the subscription id, plus a status code on failure.
        /// The caller needs its own map from subscribeId to target to know which subscription
        /// ended.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SubscriptionFailureCallback(int subscribeId, int statusCode);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSubscriptionFailureHandler(IntPtr psCallbackDispatcher, SubscriptionFailureCallback onSubscriptionFailure);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SubscriptionTerminatedCallback(int subscribeId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSubscriptionTerminatedHandler(IntPtr psCallbackDispatcher, SubscriptionTerminatedCallback onSubscriptionTerminated);

        /// <summary>
        /// Delivers the session and file name. PortSIP_startPlayingFileToRemote takes the same pair
        /// of session id and file path.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PlayFileFinishedCallback(int sessionId, string fileName);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setPlayFileFinishedHandler(IntPtr psCallbackDispatcher, PlayFileFinishedCallback onPlayFileFinished);

        /// <summary>
        /// Statistics arrive as a single string per session. Any structure inside it is left to the
        /// handler to parse.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int StatisticsCallback(int sessionId, string statistics);

        /// <summary>
        /// No EntryPoint is given, so this exact method name is the export looked up in
        /// portsip_sdk.dll. Renaming it, even to match the other setters' spelling, makes the first
        /// call fail with EntryPointNotFoundException.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_sefStatisticsHandler(IntPtr psCallbackDispatcher, StatisticsCallback onStatistics);

        /// <summary>
        /// SizeParamIndex 4 selects messageDataLength (sessionId 0, mimeType 1, subMimeType 2,
        /// messageData 3). The payload comes as bytes, not a string, so decoding it according to
        /// mimeType and subMimeType is up to the handler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvMessageCallback(int sessionId, string mimeType, string subMimeType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] messageData, int messageDataLength);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvMessageHandler(IntPtr psCallbackDispatcher, RecvMessageCallback onRecvMessage);

        /// <summary>
        /// Here the length sits at index 7: the four address strings take 0 to 3, the MIME pair
        /// takes 4 and 5, and the data takes 6. Adding or removing a parameter before messageData
        /// means SizeParamIndex must change to keep pointing at messageDataLength.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RecvOutOfDialogMessageCallback(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 7)] byte[] messageData, int messageDataLength);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setRecvOutOfDialogMessageHandler(IntPtr psCallbackDispatcher, RecvOutOfDialogMessageCallback onRecvOutOfDialogMessage);

        /// <summary>
        /// The success callback here and the failure callback below both carry sessionId and
        /// messageId, so outstanding sends can be tracked by that pair. The failure variant adds a
        /// reason and code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SendMessageSuccessCallback(int sessionId, int messageId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSendMessageSuccessHandler(IntPtr psCallbackDispatcher, SendMessageSuccessCallback onSendMessageSuccess);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SendMessageFailureCallback(int sessionId, int messageId, string reason, int code);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSendMessageFailureHandler(IntPtr psCallbackDispatcher, SendMessageFailureCallback onSendMessageFailure);

        /// <summary>
        /// Out-of-dialog results carry no session id. The messageId and the two address pairs are
        /// all that identify the message.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SendOutOfDialogMessageSuccessCallback(int messageId, string fromDisplayName, string from, string toDisplayName, string to);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSendOutOfDialogMessageSuccessHandler(IntPtr psCallbackDispatcher, SendOutOfDialogMessageSuccessCallback onSendOutOfDialogMessageSuccess);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SendOutOfDialogMessageFailureCallback(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PSCallback_setSendOutOfDialogMessageFailureHandler(IntPtr psCallbackDispatcher, SendOutOfDialogMessageFailureCallback onSendOutOfDialogMessageFailure);

        /// <summary>
        /// Operates on the SDK object handle returned by PortSIP_initialize, not on the dispatcher
        /// handle.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_delCallbackParameters(IntPtr psSDKObject);

        /// <summary>
        /// Builds the SDK object from the dispatcher and returns its handle, which every later call
        /// taking psSDKObject expects. The result code comes back separately through out errorCode,
        /// so both the returned IntPtr and errorCode need checking before use. TRANSPORT_TYPE
        /// crosses as its underlying integer. Each string is copied to a native ANSI buffer that
        /// lives only for the duration of the call.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr PortSIP_initialize(IntPtr psCallbackDispatcher, TRANSPORT_TYPE transportType, string localIp, int localSipPort, int logLevel, string logPath, int maxCallLines, string sipAgent, int audioDeviceLayer, int videoDeviceLayer, string tlsCertificatesRootPath, string tlsCipherList, bool verifyServer, out int errorCode);

        /// <summary>
        /// Ends the SDK object's life, and its handle must not be passed to any other call
        /// afterwards. Keeping the registered delegates referenced at least until this returns
        /// means no callback can reach a collected delegate during shutdown.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_unInitialize(IntPtr psSDKObject);

        /// <summary>
        /// The key goes out as an ANSI string, and the int result is the call's only feedback.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setLicenseKey(IntPtr psSDKObject, string key);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getNICNums();

        /// <summary>
        /// Fills a caller-supplied buffer. The StringBuilder's capacity must be at least ipSize,
        /// because native code is told it may write that many characters. For example, new
        /// StringBuilder(64) with ipSize 64 gives matching sizes; the marshaller allocates the
        /// native buffer and copies the text back into ip after the call.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getLocalIpAddress(int index, StringBuilder ip, int ipSize);

        /// <summary>
        /// Takes eleven positional arguments after the handle, so order matters. userName,
        /// displayName, authName and password come first, then userDomain, then each server as a
        /// host string followed by its own int port.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setUser(IntPtr psSDKObject, string userName, string displayName, string authName, string password, string userDomain, string sipServer, int sipServerPort, string stunServer, int stunServerPort, string outboundProxyServer, int outboundServerPort);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_removeUser(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setInstanceId(IntPtr psSDKObject, string instanceId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setDisplayName(IntPtr psSDKObject, string displayName);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_refreshRegistration(IntPtr psSDKObject, int secs);

        /// <summary>
        /// Registration timing is given in seconds, and this call also takes a retry count.
        /// RegisterSuccessCallback and RegisterFailureCallback are the callback types in this class
        /// for registration results.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_registerServer(IntPtr psSDKObject, int secs, int retryTimes);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_unRegisterServer(IntPtr psSDKObject, int secs);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern string PortSIP_getVersion();

        /// <summary>
        /// Bool flags on exports are marked UnmanagedType.I1 so they cross as a single byte. The
        /// callback delegates apply the same attribute to their flags in the other direction.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableRport(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableEarlyMedia(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setReliableProvisional(IntPtr psSDKObject, int mode);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enable3GppTags(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Returns nothing, so unlike most setters there is no result code to check. The two flags
        /// are independent positional bytes.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableCallbackSignaling(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enableSendingKeepAlive, [MarshalAs(UnmanagedType.I1)] bool enableCheckKeepAlive);

        /// <summary>
        /// Has the same parameters as VideoStreamCallback but is a separate type, because
        /// PortSIP_enableScreenStreamCallback requires this one. SizeParamIndex 6 selects
        /// dataLength. With [In, Out], the frame bytes are copied into a managed array before the
        /// handler runs and copied back afterwards, so edits to data reach the native frame.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ScreenStreamCallback(IntPtr psVideoCallbackDispatcher, int sessionId, int callbackMethod, int width, int height, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, int dataLength);
        /// <summary>
        /// SizeParamIndex 5 selects dataLength (dispatcher 0, sessionId 1, mediaType 2, direction
        /// 3, data 4). Without [Out] on the array the handler works on an inbound copy, so changing
        /// its bytes does not alter the native packet.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RtpCallback(IntPtr psRtpCallbackDispatcher, int sessionId, int mediaType, int direction, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 5)] byte[] data, int dataLength);
        /// <summary>
        /// Takes a caller-chosen dispatcher IntPtr along with the delegate. RtpCallback's first
        /// parameter has the same name and type. As with the event setters, the delegate must stay
        /// referenced while RTP callbacks are enabled.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableRtpCallback(IntPtr psSDKObject, int modes, int callbackMethod, int complexity, IntPtr psRtpCallbackDispatcher, RtpCallback onSendingRtpCallback);

        /// <summary>
        /// Codec values are plain ints. Audio and video each have an add, an empty check and a
        /// clear call, and these all act on the SDK object.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_addAudioCodec(IntPtr psSDKObject, int codecs);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_addVideoCodec(IntPtr psSDKObject, int codec);

        /// <summary>
        /// The return is also marked I1, so the one-byte native result is read correctly. Without
        /// it the marshaller would read a four-byte BOOL.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PortSIP_isAudioCodecEmpty(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool PortSIP_isVideoCodecEmpty(IntPtr psSDKObject);

        /// <summary>
        /// Codec and payload type travel as two adjacent ints, so swapping them still compiles.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioCodecPayloadType(IntPtr psSDKObject, int codecs, int payloadType);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoCodecPayloadType(IntPtr psSDKObject, int codec, int payloadType);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_clearAudioCodec(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_clearVideoCodec(IntPtr psSDKObject);

        /// <summary>
        /// The parameter is a free-form string per codec, and nothing checks it on the managed
        /// side.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioCodecParameter(IntPtr psSDKObject, int codecs, string parameter);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoCodecParameter(IntPtr psSDKObject, int codec, string parameter);

        /// <summary>
        /// securityType is a raw int, and sdpOnly crosses as a one-byte flag.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setSrtpPolicy(IntPtr psSDKObject, int securityType, [MarshalAs(UnmanagedType.I1)] bool sdpOnly);

        /// <summary>
        /// The minimum comes before the maximum. Both are plain ints with no managed check that min
        /// ≤ max, so passing 20000 and 10000 reaches native code unchanged.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setRtpPortRange(IntPtr psSDKObject, int minimumRtpAudioPort, int maximumRtpAudioPort);

        /// <summary>
        /// Enabling forwarding takes a busy-only flag and the target. PortSIP_disableCallForward
        /// takes only the handle.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableCallForward(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool forBusyOnly, string forwardTo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_disableCallForward(IntPtr psSDKObject);

        /// <summary>
        /// timerSeconds and refresherMode are positional ints, and PortSIP_disableSessionTimer is
        /// the matching off switch.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableSessionTimer(IntPtr psSDKObject, int timerSeconds, int refresherMode);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_disableSessionTimer(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_setDoNotDisturb(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool state);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableAutoCheckMwi(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool state);

        /// <summary>
        /// This interval is named in milliseconds, while PortSIP_setKeepAliveTime below takes
        /// seconds, so units differ between the two keep-alive calls.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setRtpKeepAlive(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool state, int keepAlivePayloadType, int deltaTransmitTimeMS);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setKeepAliveTime(IntPtr psSDKObject, int second);

        /// <summary>
        /// Reads one header from a message string into a caller buffer whose capacity must be at
        /// least headerValueSize. For example, new StringBuilder(512) with 512, then ToString()
        /// after the call. The message argument can be the ToString() of a StringBuilder delivered
        /// by a callback.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getSipMessageHeaderValue(IntPtr psSDKObject, string message, string headerName, StringBuilder headerValue, int headerValueSize);

        /// <summary>
        /// Headers are added or modified by int method type plus name and value strings. Removal
        /// goes by int index, and the two clear calls drop all added or all modified headers at
        /// once.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_addSipMessageHeader(IntPtr psSDKObject, int methodType, string name, int nameType, string value, string valueType);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_removeAddedSipMessageHeader(IntPtr psSDKObject, int index);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_modifySipMessageHeader(IntPtr psSDKObject, int methodType, string name, int hdrInstance, string newValue, string valueType);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_removeModifiedSipMessageHeader(IntPtr psSDKObject, int index);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_clearAddedSipMessageHeaders(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_clearModifiedSipMessageHeaders(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_addSupportedMimeType(IntPtr psSDKObject, string method, string mimeType, string subMimeType);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioSamples(IntPtr psSDKObject, int maxPtime, int ptime);

        /// <summary>
        /// The recording device id comes before the playout device id, both as ints.
        /// PortSIP_getNumOfRecordingDevices and PortSIP_getNumOfPlayoutDevices count the devices on
        /// each side.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioDeviceId(IntPtr psSDKObject, int recordingDeviceId, int playoutDeviceId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoDeviceId(IntPtr psSDKObject, int deviceId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoResolution(IntPtr psSDKObject, int width, int height);

        /// <summary>
        /// Audio bitrate is set per session and per send codec. PortSIP_setVideoBitrate below takes
        /// no session id, so video bitrate applies to the SDK object as a whole.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioBitrate(IntPtr psSDKObject, int sessionId, int sendCodec, int bitrateKbps);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoBitrate(IntPtr psSDKObject, int sendBitrateKbps, int maxBitrateKbps);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoFrameRate(IntPtr psSDKObject, int sendFrameRate, int maxFrameRate);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoOrientation(IntPtr psSDKObject, int rotation);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendVideo(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool sendState);

        /// <summary>
        /// Microphone and speaker muting return nothing and act on the SDK object.
        /// PortSIP_muteSession is the per-session form, with four separate flags.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_muteMicrophone(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool mute);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_muteSpeaker(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool mute);

        /// <summary>
        /// Volume scaling is per session and per direction, with output and input as separate calls
        /// each taking one int.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_setChannelOutputVolumeScaling(IntPtr psSDKObject, int sessionId, int scaling);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_setChannelInputVolumeScaling(IntPtr psSDKObject, int sessionId, int scaling);

        /// <summary>
        /// The window is passed as a raw IntPtr. The marshalling keeps no reference to any managed
        /// object that owns it, so keeping that window alive is the caller's job.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setRemoteVideoWindow(IntPtr psSDKObject, int sessionId, IntPtr remoteVideoWindow);

        /// <summary>
        /// The arguments are positional: state, then mirror, then the window handle, with mirror
        /// sitting between the two.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_displayLocalVideo(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool state, [MarshalAs(UnmanagedType.I1)] bool mirror, IntPtr localVideoWindow);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoNackStatus(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Starts a call from a callee string and returns an int. The session calls that follow all
        /// take an int sessionId.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_call(IntPtr psSDKObject, string callee, [MarshalAs(UnmanagedType.I1)] bool sendSdp, [MarshalAs(UnmanagedType.I1)] bool videoCall);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_rejectCall(IntPtr psSDKObject, int sessionId, int code);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_hangUp(IntPtr psSDKObject, int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_answerCall(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool videoCall);

        /// <summary>
        /// Three one-byte flags select audio, video and screen sharing for the session. Their order
        /// matches existsAudio, existsVideo and existsScreen in InviteUpdatedCallback.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_updateCall(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool enableAudio, [MarshalAs(UnmanagedType.I1)] bool enableVideo, [MarshalAs(UnmanagedType.I1)] bool enableScreenSharing);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_hold(IntPtr psSDKObject, int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_unHold(IntPtr psSDKObject, int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_refer(IntPtr psSDKObject, int sessionId, string referTo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_attendedRefer(IntPtr psSDKObject, int sessionId, int replaceSessionId, string referTo);

        /// <summary>
        /// This variant adds an explicit replaceDialogId and a raw referSipMessage to the attended
        /// form. PortSIP_outOfDialogRefer below also takes a message string. All strings are
        /// marshalled only for the duration of the call.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_attendedRefer2(IntPtr psSDKObject, int sessionId, int replaceSessionId, string replaceDialogId, string referTo, string referSipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_outOfDialogRefer(IntPtr psSDKObject, int sessionId, string from, string referTo, string referSipMessage);

        /// <summary>
        /// Takes a referId and message string, which match the values ReceivedReferCallback
        /// delivers. PortSIP_rejectRefer needs only the referId.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_acceptRefer(IntPtr psSDKObject, int referId, string referSipMessage);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_rejectRefer(IntPtr psSDKObject, int referId);

        /// <summary>
        /// The four flags are in fixed order: incoming audio, outgoing audio, incoming video,
        /// outgoing video. All cross as single bytes, and because they are positional a swapped
        /// pair still compiles.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_muteSession(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool muteIncomingAudio, [MarshalAs(UnmanagedType.I1)] bool muteOutgoingAudio, [MarshalAs(UnmanagedType.I1)] bool muteIncomingVideo, [MarshalAs(UnmanagedType.I1)] bool muteOutgoingVideo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_forwardCall(IntPtr psSDKObject, int sessionId, string forwardTo);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_pickupBLFCall(IntPtr psSDKObject, string target, [MarshalAs(UnmanagedType.I1)] bool callMainDevice);

        /// <summary>
        /// dtmfMethod, code and dtmfDuration are three adjacent ints, so argument order is the only
        /// guard against mixing them up. playDtmfTone crosses as one byte.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendDtmf(IntPtr psSDKObject, int sessionId, int dtmfMethod, int code, int dtmfDuration, [MarshalAs(UnmanagedType.I1)] bool playDtmfTone);

        /// <summary>
        /// The sampling frequency is given when enabling. PortSIP_sendPcmStreamToRemote has no rate
        /// parameter, so this is the only rate stated for the data sent later.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableSendPcmStreamToRemote(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool enable, int samplingFreqHz);
        /// <summary>
        /// The byte[] is pinned for the call and read as a native buffer. dataLength must not
        /// exceed data.Length, for example a 640-byte array sent with 640, because the marshaller
        /// does not compare the two.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendPcmStreamToRemote(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableSendVideoStreamToRemote(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Width and height are given separately from dataLength, and all three must describe the
        /// same frame buffer.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendVideoStreamToRemote(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.LPArray)] byte[] data, int dataLength, int width, int height);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableSendScreenStreamToRemote(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// SizeParamIndex 4 selects dataLength (dispatcher 0, sessionId 1, callbackType 2, data 3),
        /// and the sampling rate follows it. The array has no [Out], so the handler reads a copy
        /// and its changes stay managed-side.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int AudioStreamCallback(IntPtr psAudioCallbackDispatcher, int sessionId, int callbackType, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 4)] byte[] data, int dataLength, int samplingFreqHz);

        /// <summary>
        /// Enables raw audio delivery for one session. The dispatcher pointer and delegate follow
        /// the enable flag and callback method, and the delegate must stay referenced while
        /// delivery is enabled.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableAudioStreamCallback(IntPtr psSDKObject, int sessionId, [MarshalAs(UnmanagedType.I1)] bool enable, int callbackMethod, IntPtr psAudioCallbackDispatcher, AudioStreamCallback onAudioRawCallback);

        /// <summary>
        /// Width and height come before the buffer. SizeParamIndex 6 selects dataLength, and [In,
        /// Out] copies the bytes back after the handler, so it can alter frames in place.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int VideoStreamCallback(IntPtr psVideoCallbackDispatcher, int sessionId, int callbackMethod, int width, int height, [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 6)] byte[] data, int dataLength);

        /// <summary>
        /// The video and screen stream setters differ only in delegate type. Neither has an enable
        /// flag, unlike the audio stream setter.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableVideoStreamCallback(IntPtr psSDKObject, int sessionId, int callbackMethod, IntPtr psVideoCallbackDispatcher, VideoStreamCallback onVideoRawCallback);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableScreenStreamCallback(IntPtr psSDKObject, int sessionId, int callbackMethod, IntPtr psVideoCallbackDispatcher, ScreenStreamCallback onScreenRawCallback);

        /// <summary>
        /// The path and file name are separate strings, followed by appendTimestamp, the audio and
        /// video record modes, and the frame size. PortSIP_stopRecord takes only the session.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_startRecord(IntPtr psSDKObject, int sessionId, string recordFilePath, string recordFileName, [MarshalAs(UnmanagedType.I1)] bool appendTimestamp, int audioRecordMode, int videoRecordMode, int width, int height);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_stopRecord(IntPtr psSDKObject, int sessionId);

        /// <summary>
        /// Plays a file into a session with a loop flag and an int direction.
        /// PlayFileFinishedCallback carries a session id and file name of the same kinds.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_startPlayingFileToRemote(IntPtr psSDKObject, int sessionId, string filePath, [MarshalAs(UnmanagedType.I1)] bool loop, int direction);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_stopPlayingFileToRemote(IntPtr psSDKObject, int sessionId);

        /// <summary>
        /// The local-playback callback is a raw IntPtr, not a delegate type. The caller must
        /// produce the pointer itself, for example with Marshal.GetFunctionPointerForDelegate, and
        /// keep that delegate referenced while playback runs.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_startPlayingFileLocally(IntPtr psSDKObject, string filePath, [MarshalAs(UnmanagedType.I1)] bool loop, IntPtr onPlayLocalFileCallback);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_stopPlayingFileLocally(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_createAudioConference(IntPtr psSDKObject);

        /// <summary>
        /// The video variant adds a window handle, frame size and an int layout to the audio-only
        /// create. Sessions are added with PortSIP_joinToConference and removed with
        /// PortSIP_removeFromConference. PortSIP_destroyConference returns nothing.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_createVideoConference(IntPtr psSDKObject, IntPtr videoWindow, int videoWidth, int videoHeight, int displayLayout);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_destroyConference(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_joinToConference(IntPtr psSDKObject, int sessionId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setConferenceVideoWindow(IntPtr psSDKObject, IntPtr videoWindow);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_removeFromConference(IntPtr psSDKObject, int sessionId);

        /// <summary>
        /// Takes three bandwidth ints per session, and the audio and video versions have the same
        /// shape.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setAudioRtcpBandwidth(IntPtr psSDKObject, int sessionId, int rtcpCTCPSbwKbps, int senderRTCPSsbwKbps, int receiverTCPRsbwKbps);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoRtcpBandwidth(IntPtr psSDKObject, int sessionId, int rtcpCTCPSbwKbps, int senderRTCPSsbwKbps, int receiverTCPRsbwKbps);

        /// <summary>
        /// Returns only an int. Within this class, statistics text is delivered by
        /// StatisticsCallback, registered through PSCallback_sefStatisticsHandler.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getStatistics(IntPtr psSDKObject, int sessionId);

        /// <summary>
        /// These audio processing toggles return nothing and act on the whole SDK object, so there
        /// is no per-session form and no result to check. The QoS toggles below do return an int.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableAEC(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableVAD(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableCNG(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableAGC(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_enableANS(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableAudioQos(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_enableVideoQos(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool enable);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setVideoMTU(IntPtr psSDKObject, int mtu);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendOptions(IntPtr psSDKObject, string to, string sdp);

        /// <summary>
        /// INFO contents go as a string with a MIME pair, whereas PortSIP_sendMessage and
        /// PortSIP_sendOutOfDialogMessage take bytes plus a length.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendInfo(IntPtr psSDKObject, int sessionId, string mimeType, string subMimeType, string infoContents);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendSubscription(IntPtr psSDKObject, string to, string eventName);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_terminateSubscription(IntPtr psSDKObject, int subscribeId);

        /// <summary>
        /// The message is raw bytes with an explicit length, so text must be encoded by the caller.
        /// For example, Encoding.UTF8.GetBytes("hi") yields 2 bytes, sent with messageLength 2.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendMessage(IntPtr psSDKObject, int sessionId, string mimeType, string subMimeType, [MarshalAs(UnmanagedType.LPArray)] byte[] message, int messageLength);

        /// <summary>
        /// Uses the same byte-and-length layout as in-dialog sending, with isSMS as a one-byte flag
        /// placed before the data.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_sendOutOfDialogMessage(IntPtr psSDKObject, string to, string mimeType, string subMimeType, [MarshalAs(UnmanagedType.I1)] bool isSMS, [MarshalAs(UnmanagedType.LPArray)] byte[] message, int messageLength);

        /// <summary>
        /// Default subscription and publication lifetimes are both given in seconds.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setDefaultSubscriptionTime(IntPtr psSDKObject, int secs);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setDefaultPublicationTime(IntPtr psSDKObject, int secs);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setPresenceMode(IntPtr psSDKObject, int mode);

        /// <summary>
        /// Subscribing takes a target and subject. The terminate, reject, accept and status calls
        /// all work on an int subscribeId.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_presenceSubscribe(IntPtr psSDKObject, string to, string subject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_presenceTerminateSubscribe(IntPtr psSDKObject, int subscribeId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_presenceRejectSubscribe(IntPtr psSDKObject, int subscribeId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_presenceAcceptSubscribe(IntPtr psSDKObject, int subscribeId);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setPresenceStatus(IntPtr psSDKObject, int subscribeId, string stateText);

        /// <summary>
        /// The count calls return ints. The name calls fill a StringBuilder whose capacity must be
        /// at least nameLength, for example new StringBuilder(256) with 256.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getNumOfRecordingDevices(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getNumOfPlayoutDevices(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getRecordingDeviceName(IntPtr psSDKObject, int device, StringBuilder name, int nameLength);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getPlayoutDeviceName(IntPtr psSDKObject, int device, StringBuilder name, int nameLength);

        /// <summary>
        /// Speaker and microphone volume are each set and read as a plain int through separate
        /// calls.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setSpeakerVolume(IntPtr psSDKObject, int volume);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getSpeakerVolume(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setMicVolume(IntPtr psSDKObject, int volume);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getMicVolume(IntPtr psSDKObject);

        /// <summary>
        /// The single flag, bOne, crosses as one byte, and the call returns nothing.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void PortSIP_audioPlayLoopbackTest(IntPtr psSDKObject, [MarshalAs(UnmanagedType.I1)] bool bOne);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getNumOfVideoCaptureDevices(IntPtr psSDKObject);

        /// <summary>
        /// Fills two buffers: name up to nameLength and uniqueId up to uniqueIdLength. Each
        /// StringBuilder needs a capacity of at least its paired length.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_getVideoCaptureDeviceName(IntPtr psSDKObject, int device, StringBuilder name, int nameLength, StringBuilder uniqueId, int uniqueIdLength);

        /// <summary>
        /// deviceName goes in as an ANSI string with its length passed separately in
        /// uiDeviceNameLength. The title, parent window handle and x, y position follow in fixed
        /// order.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_showVideoCaptureSettingsDialogBox(IntPtr psSDKObject, string deviceName, int uiDeviceNameLength, string title, IntPtr parentWindow, int x, int y);

        /// <summary>
        /// Screen sources are listed by count and title. PortSIP_GetScreenSourceTitle takes nIndex
        /// and fills title up to titleLen, while PortSIP_SelectScreenSource takes nID, and these
        /// signatures do not link nID to the index.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_GetScreenSourceCount(IntPtr psSDKObject);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_GetScreenSourceTitle(IntPtr psSDKObject, int nIndex, StringBuilder title, int titleLen);

        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_SelectScreenSource(IntPtr psSDKObject, int nID);

        /// <summary>
        /// Screen capture frame rate is a single int, separate from the send and max values of
        /// PortSIP_setVideoFrameRate.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_SetScreenFrameRate(IntPtr psSDKObject, int frameRate);

        /// <summary>
        /// Remote screen content gets its own window handle per session, separate from
        /// PortSIP_setRemoteVideoWindow. As there, the IntPtr keeps no owning object alive.
        /// </summary>
        [DllImport("portsip_sdk.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern int PortSIP_setRemoteScreenWindow(IntPtr psSDKObject, int sessionId, IntPtr remoteScreenWindow);
    }
}
