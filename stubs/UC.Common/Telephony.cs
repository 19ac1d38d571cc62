// Stand-in for the host client's call model (calls, the call hub and their events): the plug-in
// reports each call's state to the hub, and the host reads the calls from it.
using System;
using System.Collections.Generic;
using System.Linq;
using UC.Common.Contacts;
using UC.Common.Device.Features;
using UC.Common.EventArgs;

namespace UC.Common.Device
{
    public enum CallState
    {
        Dialing,
        Trying,
        Connecting,
        Connected,
        Confirmed,
        LocalHold,
        Held,
        Queued,
        Failed
    }

    public enum CallDirection
    {
        Incoming,
        Ringback
    }

    public enum Sounds
    {
        None,
        Dial,
        Ring,
        CallWaiting,
        Busy
    }

    [Flags]
    public enum CallAction
    {
        None = 0,
        Answer = 1,
        Hangup = 2,
        Reject = 4,
        Deflect = 8,
        Hold = 16,
        Transfer = 32,
        Conference = 64,
        MicrofoneOn = 128,
        MicrofoneOff = 256
    }

    /// <summary>
    /// A change to one call; only the fields that are set are applied.
    /// </summary>
    public class CallUpdateInfo
    {
        public CallUpdateInfo(string hostId, CallState? callState = null)
        {
            HostId = hostId;
            CallState = callState;
        }

        public string HostId { get; }
        public CallState? CallState { get; }
        public CallDirection? Direction { get; set; }
        public Contact Caller { get; set; }
        public Contact Called { get; set; }
        public bool? IsCallerOwner { get; set; }
        public bool? IsCalledOwner { get; set; }
        public bool? IsMuted { get; set; }
        public Sounds? Sound { get; set; }
    }

    public class Call
    {
        public Call(ITelephonyFeature telephonyFeature, CallUpdateInfo updateInfo)
        {
            Feature = telephonyFeature;
            HostId = updateInfo.HostId;
            Apply(updateInfo);
        }

        public ITelephonyFeature Feature { get; }
        public string HostId { get; }
        public CallState CallState { get; private set; }
        public CallDirection Direction { get; private set; }
        public Contact Caller { get; private set; }
        public Contact Called { get; private set; }
        public bool IsCallerOwner { get; private set; }
        public bool IsMuted { get; private set; }
        public Sounds Sound { get; private set; }

        public event EventHandler<UpdatedEventArgs> Updated;

        /// <summary>
        /// Hang-up is always offered; answer and deflect while an incoming call rings; transfer and
        /// conference once the call is live.
        /// </summary>
        public virtual CallAction Actions
        {
            get
            {
                var actions = CallAction.Hangup;
                if (CallState == CallState.Connecting)
                {
                    actions |= CallAction.Answer | CallAction.Deflect;
                }
                if (CallState == CallState.Confirmed)
                {
                    actions |= CallAction.Transfer | CallAction.Conference;
                }
                return actions;
            }
        }

        public virtual Dictionary<CallAction, string> GetCustomCallActionsNames()
        {
            return null;
        }

        internal void Update(CallUpdateInfo info)
        {
            Apply(info);
            Updated?.Invoke(this, new UpdatedEventArgs());
        }

        private void Apply(CallUpdateInfo info)
        {
            CallState = info.CallState ?? CallState;
            Direction = info.Direction ?? Direction;
            Caller = info.Caller ?? Caller;
            Called = info.Called ?? Called;
            IsCallerOwner = info.IsCallerOwner ?? IsCallerOwner;
            IsMuted = info.IsMuted ?? IsMuted;
            Sound = info.Sound ?? Sound;
        }
    }

    /// <summary>
    /// The calls of one telephony feature, by the host id the device gives them.
    /// </summary>
    public class CallHub
    {
        private readonly ITelephonyFeature _feature;
        private readonly List<Call> _calls = new List<Call>();

        public CallHub(ITelephonyFeature feature)
        {
            _feature = feature;
        }

        public bool IsDnd { get; set; }

        public Call[] Calls
        {
            get
            {
                lock (_calls)
                {
                    return _calls.ToArray();
                }
            }
        }

        public event EventHandler<CallEventArgs> CallCreated;
        public event EventHandler<CallEventArgs> CallRemoved;

        public Call GetCallById(string hostId)
        {
            return Calls.FirstOrDefault(c => c.HostId == hostId);
        }

        public Call UpdateCall(CallUpdateInfo info)
        {
            Call call;
            var created = false;
            lock (_calls)
            {
                call = _calls.FirstOrDefault(c => c.HostId == info.HostId);
                if (call == null)
                {
                    call = _feature.CreateCall(info);
                    _calls.Add(call);
                    created = true;
                }
            }

            if (created)
            {
                CallCreated?.Invoke(this, new CallEventArgs(call));
            }
            else
            {
                call.Update(info);
            }
            return call;
        }

        public void RemoveCallByHostId(string hostId)
        {
            Call call;
            lock (_calls)
            {
                call = _calls.FirstOrDefault(c => c.HostId == hostId);
                if (call == null)
                {
                    return;
                }
                _calls.Remove(call);
            }

            CallRemoved?.Invoke(this, new CallEventArgs(call));
        }
    }
}

namespace UC.Common.EventArgs
{
    using UC.Common.Device;

    public class CallEventArgs : System.EventArgs
    {
        public CallEventArgs(Call call)
        {
            Call = call;
        }

        public Call Call { get; }
    }

    public class UpdatedEventArgs : System.EventArgs
    {
    }
}

namespace UC.Common.Core
{
    /// <summary>
    /// A number as the host prepared it for dialling.
    /// </summary>
    public class PreparedNumber
    {
        public PreparedNumber(string dialString)
        {
            DialString = dialString;
        }

        public string DialString { get; }

        public static explicit operator PreparedNumber(string dialString)
        {
            return new PreparedNumber(dialString);
        }

        public override string ToString()
        {
            return DialString;
        }
    }

    public class DialingEndpoint
    {
    }
}
