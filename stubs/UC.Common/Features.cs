// Stand-in for the host client's device features (UC.Common.Device.Features): the bases the
// plug-in's telephony and peer features build on, and the interfaces of the others.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using UC.Common.Core;
using UC.Common.EventArgs;
using UC.Common.Graphics.Primitives;

namespace UC.Common.Device.Features
{
    public enum FeatureType
    {
        Telephony,
        Audio,
        Peer,
        Video,
        Network
    }

    public interface IFeature
    {
    }

    public abstract class Feature<TDevice> : IFeature where TDevice : DeviceBase
    {
        protected Feature(TDevice device)
        {
            Device = device;
        }

        public TDevice Device { get; }
    }

    public interface ITelephonyFeature : IFeature
    {
        CallHub CallHub { get; }

        Call CreateCall(CallUpdateInfo info);
    }

    /// <summary>
    /// The host calls the public members; the device supplies the Inner ones and the rest.
    /// </summary>
    public abstract class TelephonyFeature<TDevice> : Feature<TDevice>, ITelephonyFeature where TDevice : DeviceBase
    {
        protected TelephonyFeature(TDevice device) : base(device)
        {
            CallHub = new CallHub(this);
        }

        public CallHub CallHub { get; }

        public Call[] Calls => CallHub.Calls;

        public abstract Call CreateCall(CallUpdateInfo info);

        public Task<Call> MakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null)
        {
            return InnerMakeCallAsync(destination, dialingEndpoint, origin);
        }

        public Task Answer(Call call, DialingEndpoint dialingEndpoint)
        {
            return InnerAnswer(call, dialingEndpoint);
        }

        public Task Unhold(Call call)
        {
            return InnerUnhold(call);
        }

        /// <summary>
        /// Without a transfer of its own, a device transfers blind by consulting the destination and
        /// completing once the consult call rings or is answered: before that its dialog cannot be
        /// taken over. A consult call that fails or goes away completes nothing.
        /// </summary>
        public virtual async Task TransferBlind(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint)
        {
            var consult = await TransferConsult(call, destination, dialingEndpoint);
            var reached = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Check()
            {
                if (CallHub.GetCallById(consult.HostId) != consult || consult.CallState == CallState.Failed)
                {
                    reached.TrySetResult(false);
                }
                else if (consult.CallState is CallState.Trying or CallState.Confirmed)
                {
                    reached.TrySetResult(true);
                }
            }
            EventHandler<UpdatedEventArgs> updated = (_, _) => Check();
            EventHandler<CallEventArgs> removed = (_, _) => Check();
            consult.Updated += updated;
            CallHub.CallRemoved += removed;
            try
            {
                Check();
                if (await reached.Task)
                {
                    await TransferComplete(call, consult);
                }
            }
            finally
            {
                consult.Updated -= updated;
                CallHub.CallRemoved -= removed;
            }
        }

        protected abstract Task<Call> InnerMakeCallAsync(PreparedNumber destination, DialingEndpoint dialingEndpoint, string origin = null);

        protected abstract Task InnerAnswer(Call call, DialingEndpoint dialingEndpoint);

        protected abstract Task InnerUnhold(Call call);

        public abstract Task<Call> FeatureCall(PreparedNumber destination, DialingEndpoint dialingEndpoint);

        public abstract Task<Call> PickupCall(PreparedNumber destination, DialingEndpoint dialingEndpoint);

        public abstract Task Hangup(Call call);

        public abstract Task Hold(Call call);

        public abstract Task Mute(Call call);

        public abstract Task Unmute(Call call);

        public abstract Task Deflect(Call call, PreparedNumber destination);

        public abstract Task SendDigits(Call call, string digits);

        public abstract Task<Call> TransferConsult(Call call, PreparedNumber destination, DialingEndpoint dialingEndpoint);

        public abstract Task TransferComplete(Call heldcall, Call call);
    }

    /// <summary>
    /// Keeps the peers the host monitors; the device reports their line states into each one's Info.
    /// </summary>
    public abstract class PeerFeature<TDevice> : Feature<TDevice> where TDevice : DeviceBase
    {
        private readonly ConcurrentDictionary<string, MonitoredPeer> _monitored =
            new ConcurrentDictionary<string, MonitoredPeer>(StringComparer.OrdinalIgnoreCase);

        protected PeerFeature(TDevice device) : base(device)
        {
        }

        public async Task<MonitorResult> MonitorPeer(Peer peer)
        {
            _monitored[peer.Id] = CreateMonitoredPeer(peer);
            return await InnerMonitorPeer(peer);
        }

        public async Task UnmonitorPeer(Peer peer)
        {
            _monitored.TryRemove(peer.Id, out _);
            await InnerUnmonitorPeer(peer);
        }

        public MonitoredPeer GetMonitoredPeerById(string id)
        {
            return _monitored.TryGetValue(id, out var monitored) ? monitored : null;
        }

        /// <summary>
        /// Forgets every monitored peer when the device goes away.
        /// </summary>
        public void Dispose()
        {
            _monitored.Clear();
        }

        protected virtual MonitoredPeer CreateMonitoredPeer(Peer peer)
        {
            return new MonitoredPeer(peer);
        }

        protected abstract Task<MonitorResult> InnerMonitorPeer(Peer peer);

        protected abstract Task InnerUnmonitorPeer(Peer peer);

        public abstract Task<Peer[]> FetchPeers();

        public abstract Task<Peer> FetchPeerById(string id);
    }

    public interface IAudioFeature : IFeature
    {
        Task Setup(AudioInfo info);
    }

    public interface INetworkFeature : IFeature
    {
        void Setup(NetworkInfo info);
    }

    public interface IVideoFeature : IFeature
    {
        void Setup(string cameraId, VideoCodecs codecs, UcSizeF resolution);
        void AcceptRemoteVideo(Call call, IntPtr hWnd);
        void ChangeRemoteVideoBitrate(Call call, int bitrateKbps);
        void StartLocalVideo(IntPtr local);
        void StopLocalVideo();
        void SendVideo(Call call);
        void StopVideo(Call call);
    }
}

namespace UC.Common.Graphics.Primitives
{
    public struct UcSizeF
    {
    }
}
