/*
 * Tracks the line state of monitored peers from SIP dialog-info notifications. Monitoring a peer
 * subscribes to its URI, unless a BLF user is configured, and maps its user part back to the peer
 * id. Outgoing SUBSCRIBE requests record their target so that a plain dialog-info NOTIFY is
 * applied only when it comes from such a URI. Those bodies update a monitored peer's hook state
 * and caller and skip older versions. Dialog-info found in message extras takes the BLF path,
 * which also builds the peer entries that FetchPeers lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Device.Sip.Client;
using Device.Sip.Client.Extras;
using UC.Common;
using UC.Common.Contacts;
using UC.Common.Device;
using UC.Common.Device.Features;
using UC.Common.Extensions;
using UC.Common.Misc;

namespace Device.Sip
{
    partial class SipDevice
    {
        /// <summary>
        /// Monitors peer line states
        /// </summary>
        private class SipPeerFeature : PeerFeature<SipDevice>
        {
            /// <summary>
            /// Peers learned from BLF notifications, keyed case-insensitively by the local URI
            /// without sip:, each with the last state patch sent to it.
            /// </summary>
            private readonly ConcurrentDictionary<string, MonitoredPeerState> _dialogState =
                new ConcurrentDictionary<string, MonitoredPeerState>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Maps a user part (the text before @) to the full monitored peer id; HandleDialoginfo
            /// drops notifications whose user part is not here.
            /// </summary>
            private readonly ConcurrentDictionary<string, string> _nativeToPeerId =
                new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Highest dialog-info version seen per user part; it is reset to 0 each time the peer
            /// is monitored.
            /// </summary>
            private readonly ConcurrentDictionary<string, int> _dialogVersion =
                new ConcurrentDictionary<string, int>(StringComparer.OrdinalIgnoreCase);

            /// <summary>
            /// Filled from a callback thread while other threads read it, so it is a concurrent
            /// map like the three above; only its keys are used.
            /// </summary>
            private readonly ConcurrentDictionary<string, bool> subscribedNumbers = new ConcurrentDictionary<string, bool>();

            public SipPeerFeature(SipDevice device) : base(device)
            {
            }

            #region PeerFeature members

            /// <summary>
            /// A peer monitored after BLF state has already arrived starts from that state instead
            /// of waiting for the next notification.
            /// </summary>
            protected override MonitoredPeer CreateMonitoredPeer(Peer peer)
            {
                var monitored = base.CreateMonitoredPeer(peer);
                var state = _dialogState.GetValueOrDefault(peer.Id, null);

                if (state?.PeerBundle != null)
                {
                    ((Bundle)monitored.Info).UpdateFrom(state.PeerBundle);
                }

                return monitored;
            }

            /// <summary>
            /// Without a client the result is Detached. With a BLF user configured, no SUBSCRIBE is
            /// sent and the peer is still reported Valid, its state then coming only from BLF
            /// extras.
            /// </summary>
            protected override Task<MonitorResult> InnerMonitorPeer(Peer peer)
            {
                return Device.ClientLock.ReaderLockForResult<MonitorResult>(client =>
                {
                    if (client == null)
                    {
                        return Task.FromResult(MonitorResult.Detached);
                    }

                    if (Device.Account.BlfUser.IsNullOrEmpty())
                    {
                        client.Subscribe(peer.Id);
                        // Example: peer id 201@pbx is stored under 201.
                        var nativeId = peer.Id.SplitLeft("@");
                        _dialogVersion[nativeId] = 0;
                        //store valid natives only
                        _nativeToPeerId[nativeId] = peer.Id;
                    }

                    return Task.FromResult(MonitorResult.Valid);
                }, false);
            }

            /// <summary>
            /// Only the two user-part maps are cleared; subscribedNumbers and _dialogState keep
            /// their entries.
            /// </summary>
            protected override Task InnerUnmonitorPeer(Peer peer)
            {
                _nativeToPeerId.TryRemove(peer.Id.SplitLeft("@"), out _);
                _dialogVersion.TryRemove(peer.Id.SplitLeft("@"), out _);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Lists only peers found through BLF notifications, not those monitored by
            /// subscription.
            /// </summary>
            public override Task<UC.Common.Device.Peer[]> FetchPeers()
            {
                return Task.FromResult(_dialogState.Values.Select(k => k.Peer).ToArray());
            }

            public override Task<Peer> FetchPeerById(string id)
            {
                return Task.FromResult(_dialogState.GetValueOrDefault(id, null)?.Peer);
            }

            #endregion

            #region Incoming messages handling

            /// <summary>
            /// Fed outgoing SUBSCRIBE requests; records the URI each one subscribes to.
            /// </summary>
            public void OnSubscribeNotify(SipMessage message)
            {
                var targetUri = message.ToContact.Address;
                subscribedNumbers.TryAdd(targetUri, true);
            }

            /// <summary>
            /// Bodies that start with the content prefix are ignored. A plain dialog-info body is
            /// handled only when its notifier's From URI was subscribed to earlier; otherwise
            /// dialog-info parts in the extras are handled through the BLF path.
            /// </summary>
            public void OnNotifyBody(SipMessage message)
            {
                var content = message.Body;
                if (content.StartsWith(PortSipSettings.ContentPrefix))
                {
                    return;
                }

                if (content.TryDeserialize(out dialoginfo parsed))
                {
                    var nativeId = message.FromContact.Address;
                    // The From address must equal a recorded SUBSCRIBE target exactly; this map
                    // uses the default comparer, which is case-sensitive, unlike the maps above.
                    if (!subscribedNumbers.ContainsKey(nativeId))
                    {
                        return;
                    }

                    HandleDialoginfo(parsed);
                }
                else
                {
                    foreach (var extra in message.Extras.Select(k => k.Content).OfType<dialoginfo>())
                    {
                        HandleBLFXml(extra);
                    }
                }
            }

            private void HandleDialoginfo(dialoginfo info)
            {
                if (info == null)
                {
                    return;
                }

                // Example: entity sip:201@pbx becomes 201, the key used when subscribing.
                var nativeId = info.entity;

                nativeId = nativeId
                    .StripPrefix("sip:", StringComparison.OrdinalIgnoreCase)
                    .SplitLeft("@");

                if (!_nativeToPeerId.TryGetValue(nativeId, out var monitoredPeer))
                {
                    // deliberately sent without subscription
                    return;
                }

                //prevent delayed monitoring
                var pastVersion = _dialogVersion.GetValueOrDefault(nativeId, 0);
                // Only strictly older versions are dropped. Example: after version 5, version 4 is
                // skipped while 5 or 6 is applied.
                if (info.version < pastVersion)
                {
                    return;
                }
                else
                {
                    _dialogVersion[nativeId] = (int)info.version;
                }

                var monitored = GetMonitoredPeerById(monitoredPeer);
                if (monitored == null)
                {
                    return;
                }

                // A notification without a dialog means the line is idle, so the state becomes
                // Available and the caller is cleared.
                if (info.dialog == null)
                {
                    var patch = new Bundle(new Dictionary<string, object>
                    {
                        {"hookState", HookState.Available},
                        {"caller", null}
                    });

                    ((Bundle)monitored.Info).UpdateFrom(patch);
                    return;
                }

                // recipient marks a call coming in to the peer; a missing direction counts as
                // outgoing.
                var isIncomingCall = info.dialog.direction?.ToLower().Equals("recipient") ?? false;

                // Example: early with direction recipient gives Calling, while early with
                // initiator gives Dialing; any state not listed gives Offline.
                var hs = info.dialog.state.ToLower() switch
                {
                    "confirmed" => HookState.Calling,
                    "terminated" => HookState.Available,
                    "early" => isIncomingCall ? HookState.Calling : HookState.Dialing,
                    "proceeding" => isIncomingCall ? HookState.Calling : HookState.Dialing,
                    "trying" => HookState.Dialing,
                    _ => HookState.Offline
                };

                Contact caller = null;

                if (info.dialog.remote != null)
                {
                    // The remote identity's user part becomes the caller number.
                    var name = info.dialog.remote.identity?.Value?.Split('@')[0].StripPrefix("sip:",
                        StringComparison.OrdinalIgnoreCase);
                    var presentationName = info.dialog.remote.identity?.display;

                    // a `Private` peer is shown as do-not-disturb
                    if (presentationName == "Private")
                    {
                        hs = HookState.NotDisturb;
                    }
                    else
                    {
                        if (!Device.UseDiversionForCallName.Value)
                        {
                            presentationName = null;
                        }

                        caller = Device.CreateContact(new ContactInfo(name, presentationName));
                    }
                }

                // When the monitored peer is this device's own account, its do-not-disturb state
                // is mirrored onto the call hub.
                if (monitored.Id == Device.LoadInfo.UsernameWithDomain)
                {
                    Device.TelephonyFeature().Cast<SipTelephonyFeature>().CallHub.IsDnd = hs == HookState.NotDisturb;
                }

                var targetPatch = new Bundle(new Dictionary<string, object>
                    {{"hookState", hs}, {"caller", caller}});
                ((Bundle)monitored.Info).UpdateFrom(targetPatch);
            }

            /// <summary>
            /// Expects at least two local entries: the first holds the peer URI and name, the
            /// second holds "num=...;did=..." details. States map to hook states as in
            /// HandleDialoginfo.
            /// </summary>
            private void HandleBLFXml(dialoginfo dialog)
            {
                var mynum = dialog.dialog.local[0].Value;
                mynum = mynum.StripPrefix("sip:", StringComparison.OrdinalIgnoreCase);
                var mydis = dialog.dialog.local[0].display;
                // Example: a second local value num=300;did=4000 gives a read number of 300 and a
                // DDI of 4000.
                var myOriginal = dialog.dialog.local[1].Value.Split(';');
                var myread = myOriginal[0].StripPrefix("num=", StringComparison.OrdinalIgnoreCase);
                var myddi = myOriginal.Optional(1)?.StripPrefix("did=", StringComparison.OrdinalIgnoreCase);

                var isIncomingCall = dialog.dialog.direction?.ToLower().Equals("recipient") ?? false;

                var hs = dialog.dialog.state.ToLower() switch
                {
                    "confirmed" => HookState.Calling,
                    "terminated" => HookState.Available,
                    "early" => isIncomingCall ? HookState.Calling : HookState.Dialing,
                    "proceeding" => isIncomingCall ? HookState.Calling : HookState.Dialing,
                    "trying" => HookState.Dialing,
                    _ => HookState.Offline
                };
                Contact myCaller = null;

                if (dialog.dialog.remote != null)
                {
                    var num = dialog.dialog.remote.identity?.Value?.Split('@')[0].StripPrefix("sip:",
                        StringComparison.OrdinalIgnoreCase);
                    var dis = dialog.dialog.remote.identity?.display;
                    if (!Device.UseDiversionForCallName.Value)
                    {
                        dis = null;
                    }

                    myCaller = Device.CreateContact(new ContactInfo(num, dis));
                }

                // The monitored peer is looked up by the local URI without sip:, host included,
                // whereas HandleDialoginfo looks up by the user part alone.
                var targetMonitoredPeer = GetMonitoredPeerById(mynum);
                var myChange = new Bundle(new Dictionary<string, object>
                {
                    {"hookState", hs},
                    {"caller", myCaller}
                });
                if (targetMonitoredPeer != null)
                {
                    ((Bundle)targetMonitoredPeer.Info).UpdateFrom(myChange);
                }

                if (!Device.UseDiversionForCallName.Value)
                {
                    mydis = null;
                }

                // The peer entry is created once per URI, with the DDI as its number and the read
                // number as its internal DDI; later notifications only replace the stored patch.
                _dialogState.GetOrAdd(mynum, key =>
                {
                    var owner = Device.CreateContact(new ContactInfo(myddi, mydis)
                    {
                        InternalInfo = new ContactInfo.InternalContactInfo()
                        {
                            Ddi = myread,
                        }
                    });

                    return new MonitoredPeerState
                    {
                        Peer = new Peer(this, key, owner)
                    };
                }).PeerBundle = myChange;
            }

            #endregion

            #region MonitoredPeerState

            /// <summary>
            /// Pairs a BLF-discovered peer with the last state patch sent to it.
            /// </summary>
            private class MonitoredPeerState
            {
                public Peer Peer { get; set; }
                public Bundle PeerBundle { get; set; }
            }

            #endregion
        }
    }
}
