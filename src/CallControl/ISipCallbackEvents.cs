/*
 * Declares the engine callbacks one by one, each returning an int, for registration, call
 * progress, transfer, signaling, voice and fax message waiting, messages, presence, subscriptions
 * and raw media. SipClient implements every one explicitly. Its registration pair completes the
 * wait in its Load. Those two, the invite ones except the forwarding notice, and the two signaling
 * ones raise .NET events. All the others return 0 and do nothing else.
 */
namespace CallControl
{
    /// <summary>
    /// Receives every engine event PortSipClient forwards; each method's result is handed back to
    /// the engine as the callback's result.
    /// </summary>
    internal interface ISipCallbackEvents
    {
        /// <summary>
        /// In SipClient this completes the registration wait with 0, which Load's check passes, so
        /// Load goes on past registering.
        /// </summary>
        int onRegisterSuccess(string statusText, int statusCode, System.Text.StringBuilder sipMessage);
        /// <summary>
        /// SipClient completes the registration wait with statusCode, so Load's check throws
        /// SipException(statusCode) and releases the engine.
        /// </summary>
        int onRegisterFailure(string statusText, int statusCode, System.Text.StringBuilder sipMessage);
        /// <summary>
        /// The sessionId given here is the id the later invite callbacks carry and the one
        /// SipClient's Answer, Reject, Hangup and transfer actions take.
        /// </summary>
        int onInviteIncoming(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage);
        int onInviteTrying(int sessionId);
        /// <summary>
        /// SipClient builds the same args as the other invite events, leaves the party fields null
        /// and sets ExistsEarlyMedia from existsEarlyMedia.
        /// </summary>
        int onInviteSessionProgress(int sessionId, string audioCodecs, string videoCodecs, bool existsEarlyMedia, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage);
        int onInviteRinging(int sessionId, string statusText, int statusCode, System.Text.StringBuilder sipMessage);
        int onInviteAnswered(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, System.Text.StringBuilder sipMessage);
        /// <summary>
        /// SipClient keeps only the session, reason, code and SIP message and does not pass the
        /// party names on.
        /// </summary>
        int onInviteFailure(int sessionId, string callerDisplayName, string caller, string calleeDisplayName, string callee, string reason, int code, System.Text.StringBuilder sipMessage);
        /// <summary>
        /// SipClient does not pass existsScreen on, and the party fields of its args stay null.
        /// </summary>
        int onInviteUpdated(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo, bool existsScreen, System.Text.StringBuilder sipMessage);
        int onInviteConnected(int sessionId);
        int onInviteBeginingForward(string forwardTo);
        int onInviteClosed(int sessionId);
        int onDialogStateUpdated(string blfMonitoredUri, string blfDialogState, string blfDialogId, string blfDialogDirection);
        int onRemoteHold(int sessionId);
        int onRemoteUnHold(int sessionId, string audioCodecs, string videoCodecs, bool existsAudio, bool existsVideo);
        int onReceivedRefer(int sessionId, int referId, string to, string from, System.Text.StringBuilder referSipMessage);
        int onReferAccepted(int sessionId);
        int onReferRejected(int sessionId, string reason, int code);
        int onTransferTrying(int sessionId);
        int onTransferRinging(int sessionId);
        int onACTVTransferSuccess(int sessionId);
        int onACTVTransferFailure(int sessionId, string reason, int code);
        /// <summary>
        /// SipClient stamps LastPacketTime here, so only received signaling counts as network
        /// activity.
        /// </summary>
        int onReceivedSignaling(int sessionId, System.Text.StringBuilder signaling);
        /// <summary>
        /// Outgoing signaling raises SendingSignaling but leaves LastPacketTime unchanged.
        /// </summary>
        int onSendingSignaling(int sessionId, System.Text.StringBuilder signaling);
        int onWaitingVoiceMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        int onWaitingFaxMessage(string messageAccount, int urgentNewMessageCount, int urgentOldMessageCount, int newMessageCount, int oldMessageCount);
        int onRecvDtmfTone(int sessionId, int tone);
        int onRecvOptions(System.Text.StringBuilder optionsMessage);
        int onRecvInfo(System.Text.StringBuilder infoMessage);
        int onRecvNotifyOfSubscription(int subscribeId, System.Text.StringBuilder notifyMessage, byte[] messageData, int messageDataLength);
        int onSubscriptionFailure(int subscribeId, int statusCode);
        int onSubscriptionTerminated(int subscribeId);
        int onPresenceRecvSubscribe(int subscribeId, string fromDisplayName, string from, string subject);
        int onPresenceOnline(string fromDisplayName, string from, string stateText);
        int onPresenceOffline(string fromDisplayName, string from);
        int onRecvMessage(int sessionId, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        int onRecvOutOfDialogMessage(string fromDisplayName, string from, string toDisplayName, string to, string mimeType, string subMimeType, byte[] messageData, int messageDataLength);
        int onSendMessageSuccess(int sessionId, int messageId);
        int onSendMessageFailure(int sessionId, int messageId, string reason, int code);
        int onSendOutOfDialogMessageSuccess(int messageId, string fromDisplayName, string from, string toDisplayName, string to);
        int onSendOutOfDialogMessageFailure(int messageId, string fromDisplayName, string from, string toDisplayName, string to, string reason, int code);
        int onPlayFileFinished(int sessionId, string fileName);
        int onStatistics(int sessionId, string statistics);
        /// <summary>
        /// SipClient returns 0 for each raw media callback and ignores the buffers.
        /// </summary>
        int onRTPPacketCallback(nint callbackObject, int sessionId, int mediaType, int direction, byte[] rtpPacket, int packetSize);
        int onAudioRawCallback(nint callbackObject, int sessionId, int callbackType, byte[] data, int dataLength, int samplingFreqHz);
        int onVideoRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength);
        int onScreenRawCallback(nint callbackObject, int sessionId, int callbackType, int width, int height, byte[] data, int dataLength);
    }
}
