// Stand-in for the host client's platform layer (UC.Common.Platform): a sound card with one
// playout and one recording device, named as the engine stand-in names its own, whose playing
// sound the host can read, and a UI context that runs work on the calling thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using UC.Common.Device;

namespace UC.Common.Platform
{
    public enum PlatformCapabilityKind
    {
        Audio
    }

    public enum ActiveState
    {
        Current
    }

    public enum AudioDeviceKind
    {
        Playout,
        Recording
    }

    public interface ISound
    {
        void Play(bool loop);
        void Stop();
    }

    public interface IAudioDevice
    {
        string Name { get; }
        string EquipmentId { get; }
        ISound LoadSound(string soundFile);
    }

    public interface IAudioCapability
    {
        IEnumerable<IAudioDevice> EnumerateDevices(ActiveState state, AudioDeviceKind kind);
        string GetStandardSound(Sounds sound);
    }

    public class Platform
    {
        public static Platform Current { get; } = new Platform();

        public AudioCapability Audio { get; } = new AudioCapability();

        public object GetCapability(PlatformCapabilityKind kind)
        {
            return kind == PlatformCapabilityKind.Audio ? Audio : null;
        }
    }

    public class AudioCapability : IAudioCapability
    {
        public AudioDevice Speaker { get; } = new AudioDevice("Stand-in Speaker", "speaker-0", AudioDeviceKind.Playout);
        public AudioDevice Microphone { get; } = new AudioDevice("Stand-in Microphone", "microphone-0", AudioDeviceKind.Recording);

        public IEnumerable<IAudioDevice> EnumerateDevices(ActiveState state, AudioDeviceKind kind)
        {
            return new[] { Speaker, Microphone }.Where(d => d.Kind == kind);
        }

        public string GetStandardSound(Sounds sound)
        {
            return $"{sound}.wav";
        }
    }

    public class AudioDevice : IAudioDevice
    {
        public AudioDevice(string name, string equipmentId, AudioDeviceKind kind)
        {
            Name = name;
            EquipmentId = equipmentId;
            Kind = kind;
        }

        public string Name { get; }
        public string EquipmentId { get; }
        public AudioDeviceKind Kind { get; }

        /// <summary>
        /// The sound file this device plays now, or null when it is silent.
        /// </summary>
        public string Playing { get; internal set; }

        public ISound LoadSound(string soundFile)
        {
            return new Sound(this, soundFile);
        }

        private class Sound : ISound
        {
            private readonly AudioDevice _device;
            private readonly string _file;

            public Sound(AudioDevice device, string file)
            {
                _device = device;
                _file = file;
            }

            public void Play(bool loop)
            {
                _device.Playing = _file;
            }

            public void Stop()
            {
                if (_device.Playing == _file)
                {
                    _device.Playing = null;
                }
            }
        }
    }

    public static class UiContext
    {
        public static Task<T> ExecuteUiNonblockingAsync<T>(Func<Task<T>> func)
        {
            return func();
        }
    }
}
