// Stand-in for macOS (AudioUnit): this host has no audio input device.
using System;

namespace AudioUnit
{
    public class AudioUnit : IDisposable
    {
        AudioUnit() { }

        /// <summary>The default input device's id: 0 (kAudioObjectUnknown), none present.</summary>
        public static uint GetCurrentInputDevice() => 0;

        public void Dispose() { }
    }
}
