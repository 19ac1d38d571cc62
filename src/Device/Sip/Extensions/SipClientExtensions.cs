/*
 * Applies an AudioInfo to a SipClient: the headset and microphone become device indexes, the
 * selected codec flags become SDK codec types, and each enhancement setting becomes an on/off
 * switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Device.Sip.Client;
using PortSIP;
using UC.Common;
using UC.Common.Device;

namespace Device.Sip.Extensions;

public static class SipClientExtensions
{
    private static readonly Dictionary<AudioCodecs, AUDIOCODEC_TYPE> CodecsMapper = new()
    {
        { AudioCodecs.Pcmu, AUDIOCODEC_TYPE.AUDIOCODEC_PCMU },
        { AudioCodecs.Pcma, AUDIOCODEC_TYPE.AUDIOCODEC_PCMA },
        { AudioCodecs.G729, AUDIOCODEC_TYPE.AUDIOCODEC_G729 },
        { AudioCodecs.G722, AUDIOCODEC_TYPE.AUDIOCODEC_G722 },
        { AudioCodecs.Gsm, AUDIOCODEC_TYPE.AUDIOCODEC_GSM },
        { AudioCodecs.Opus, AUDIOCODEC_TYPE.AUDIOCODEC_OPUS }
    };

    public static void SetupAudio(
        this SipClient client,
        AudioInfo info)
    {
        var speakerId = client.IndexOfPlayoutDevice(info.Headset?.Value);
        // A negative index means no matching device was found, and index 0 is used instead only
        // when some playout device exists, so the index stays negative on a machine without any.
        if (speakerId < 0 && client.EnumeratePlayoutDevices().Any())
            speakerId = 0;
        
        var microId = client.IndexOfRecordingDevice(info.Microphone?.Value);
        if (microId < 0 && client.EnumerateRecordingDevices().Any())
            microId = 0;
        
        // None and All are skipped because HasFlag(None) is always true and All combines the other
        // flags, so Pcmu|Opus yields the PCMU and OPUS types.
        var codecs = Enum.GetValues(typeof(AudioCodecs)).Cast<AudioCodecs>()
            .Where(it => it is not AudioCodecs.None and not AudioCodecs.All && info.Codecs.HasFlag(it))
            .Select(it => CodecsMapper[it])
            .ToArray();
        
        client.SetupAudio(speakerId, microId, codecs,
            noiseReduction: info.NoiseReduction != NoiseReduction.None,
            echoCancellation: info.EchoCancellation != EchoCancellation.None,
            agc: info.AutoGain != AutoGain.None);
    }
}
