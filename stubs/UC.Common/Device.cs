// Stand-in for the host client's device framework (UC.Common.Device): the device base with its
// load and keep-alive loop, the load settings and the profile types the plug-in reads and fills.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using UC.Common.Contacts;
using UC.Common.Device.Features;
using UC.Common.Logging;

namespace UC.Common.Device
{
    public enum DeviceType
    {
        SIP
    }

    public enum DeviceClass
    {
        Own
    }

    public enum HookState
    {
        Unknown,
        Available,
        Calling,
        Dialing,
        NotDisturb,
        Offline,
        Error
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DeviceDescriptionAttribute : Attribute
    {
        public DeviceDescriptionAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
        public DeviceType DeviceType { get; set; }
        public string Author { get; set; }
    }

    /// <summary>
    /// Ends the keep-alive loop quietly; any other exception from a round makes the loop retry.
    /// </summary>
    public class TerminateKeepAliveException : Exception
    {
        public TerminateKeepAliveException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// Passed to every keep-alive round; a round sets NextIterationDelay to choose its own period.
    /// </summary>
    public class KeepAliveState
    {
        public object InitialState { get; init; }
        public bool IsFirstTime { get; set; } = true;
        public int NextIterationDelay { get; set; } = 30000;
    }

    /// <summary>
    /// The keys under which the host keeps a SIP account's extra settings in CustomData.
    /// </summary>
    public static class CustomDataKeys
    {
        public const string SipTransportType = nameof(SipTransportType);
        public const string SipClientElmevelUserAgent = nameof(SipClientElmevelUserAgent);
        public const string SipRtpSecureEnabled = nameof(SipRtpSecureEnabled);
        public const string SipCodecs = nameof(SipCodecs);
        public const string SipRtpPortStart = nameof(SipRtpPortStart);
        public const string SipRtpPortEnd = nameof(SipRtpPortEnd);
        public const string SipTransportEncryptEnabled = nameof(SipTransportEncryptEnabled);
        public const string VoicemailPennyToneText = nameof(VoicemailPennyToneText);
    }

    public class DeviceLoadInfo
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public string Domain { get; set; }
        public string Host { get; set; }
        public int? Port { get; set; }
        public string Extension { get; set; }
        public string InternalTel { get; set; }
        public string ExternalTel { get; set; }
        public string OwnerName { get; set; }
        public string Email { get; set; }
        public string Department { get; set; }
        public string UsernameWithDomain => $"{Username}@{Domain}";
        public Dictionary<string, string> CustomData { get; set; } = new Dictionary<string, string>();
        public AudioInfo AudioInfo { get; set; }
        public NetworkInfo NetworkInfo { get; set; }
    }

    [Flags]
    public enum AudioCodecs
    {
        None = 0,
        Pcmu = 1,
        Pcma = 2,
        G729 = 4,
        G722 = 8,
        Gsm = 16,
        Opus = 32,
        All = Pcmu | Pcma | G729 | G722 | Gsm | Opus
    }

    public enum NoiseReduction
    {
        None,
        Default
    }

    public enum EchoCancellation
    {
        None,
        Default
    }

    public enum AutoGain
    {
        None,
        Default
    }

    public enum VideoCodecs
    {
        None
    }

    /// <summary>
    /// Each device is a pair of the platform's equipment id (Key) and the name the engine knows it
    /// by (Value).
    /// </summary>
    public class AudioInfo
    {
        public KeyValuePair<string, string>? Ringer { get; set; }
        public KeyValuePair<string, string>? Headset { get; set; }
        public KeyValuePair<string, string>? Microphone { get; set; }
        public AudioCodecs Codecs { get; set; } = AudioCodecs.All;
        public NoiseReduction NoiseReduction { get; set; }
        public EchoCancellation EchoCancellation { get; set; }
        public AutoGain AutoGain { get; set; }
    }

    public class NetworkInfo
    {
        public bool IsAutoDetect { get; set; }
        public string InterfaceName { get; set; }

        /// <summary>
        /// The first IPv4 address of the named interface, or null when there is no such interface.
        /// </summary>
        public string GetIpAddressFromInterface()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.Name == InterfaceName)?
                .GetIPProperties().UnicastAddresses
                .FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork)?
                .Address.ToString();
        }
    }

    /// <summary>
    /// What a sign-in provider hands the host for each device it may load.
    /// </summary>
    public class DeviceProfile
    {
        public DeviceProfile(string providerId)
        {
        }

        public DeviceClass DeviceClass { get; set; }
        public DeviceType DeviceType { get; set; }
        public string Username { get; set; }
        public string Domain { get; set; }
        public string Extension { get; set; }
        public string CountryPhoneCode { get; set; }
        public string Server { get; set; }
        public string Password { get; set; }
        public AudioInfo AudioInfo { get; set; }
        public NetworkInfo NetworkInfo { get; set; }

        public DeviceProfile WithAudioInfo()
        {
            AudioInfo = new AudioInfo();
            return this;
        }

        public DeviceProfile WithNetworkInfo()
        {
            NetworkInfo = new NetworkInfo { IsAutoDetect = true };
            return this;
        }
    }

    public enum MonitorResult
    {
        Valid,
        Detached
    }

    /// <summary>
    /// A key/value set; patches are merged in with UpdateFrom.
    /// </summary>
    public class Bundle : Dictionary<string, object>
    {
        public Bundle()
        {
        }

        public Bundle(IDictionary<string, object> values) : base(values)
        {
        }

        public void UpdateFrom(Bundle patch)
        {
            foreach (var pair in patch)
            {
                this[pair.Key] = pair.Value;
            }
        }
    }

    public class Peer
    {
        public Peer(IFeature feature, string id, Contact owner)
        {
            Feature = feature;
            Id = id;
            Owner = owner;
        }

        public IFeature Feature { get; }
        public string Id { get; }
        public Contact Owner { get; }
    }

    public class MonitoredPeer
    {
        public MonitoredPeer(Peer peer)
        {
            Peer = peer;
        }

        public Peer Peer { get; }
        public string Id => Peer.Id;
        public IReadOnlyDictionary<string, object> Info { get; } = new Bundle();
    }

    /// <summary>
    /// The host loads a device, keeps it alive with its rounds and unloads it; the device reports
    /// whether it can be used through ReadyState.
    /// </summary>
    public abstract class DeviceBase
    {
        /// <summary>
        /// How long a failed keep-alive round waits before it is run again.
        /// </summary>
        private const int RetryDelay = 1000;

        private CancellationTokenSource _keepAliveCancel;
        private Task _keepAlive = Task.CompletedTask;

        protected DeviceBase(DeviceType deviceType)
        {
            DeviceType = deviceType;
        }

        public DeviceType DeviceType { get; }
        public DeviceLoadInfo LoadInfo { get; private set; }
        public bool IsReady { get; private set; }
        public HookState HookState { get; private set; }
        public Contact OwnerContactInt { get; protected set; }
        public Contact OwnerContactExt { get; protected set; }

        /// <summary>
        /// The profile key the device logs under.
        /// </summary>
        protected string hkProfile => LoadInfo?.UsernameWithDomain;

        public event EventHandler ReadyStateChanged;

        public abstract IFeature GetFeature(FeatureType type);

        protected abstract Task<object> InnerLoad(DeviceLoadInfo cfg);

        protected abstract Task InnerUnload(bool reset);

        protected abstract Task KeepAliveProc(KeepAliveState arg);

        public async Task Load(DeviceLoadInfo info)
        {
            LoadInfo = info;
            var initialState = await InnerLoad(info);
            _keepAliveCancel = new CancellationTokenSource();
            var token = _keepAliveCancel.Token;
            _keepAlive = Task.Run(() => KeepAliveLoop(new KeepAliveState { InitialState = initialState }, token));
        }

        /// <summary>
        /// An unloaded device is not ready, and its hook state is again the one before any load.
        /// </summary>
        public async Task Unload(bool reset)
        {
            _keepAliveCancel?.Cancel();
            await _keepAlive;
            await InnerUnload(reset);
            ReadyState(false, HookState.Unknown);
        }

        public Contact CreateContact(ContactInfo info)
        {
            return new Contact(info);
        }

        protected void ReadyState(bool ready, HookState hookState)
        {
            IsReady = ready;
            HookState = hookState;
            ReadyStateChanged?.Invoke(this, System.EventArgs.Empty);
        }

        private async Task KeepAliveLoop(KeepAliveState state, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                var delay = RetryDelay;
                try
                {
                    await KeepAliveProc(state);
                    delay = state.NextIterationDelay;
                }
                catch (TerminateKeepAliveException)
                {
                    return;
                }
                catch (Exception e)
                {
                    Logger.Exception(e, DeviceType.ToString());
                }

                state.IsFirstTime = false;
                try
                {
                    await Task.Delay(delay, token);
                }
                catch (OperationCanceledException)
                {
                    return;
                }
            }
        }
    }
}
