/*
 * Defines wave audio constants: header state bits, open callback selectors, message codes and
 * output capability bits. Three of the enums are flag sets whose members combine with bitwise OR.
 */
using System;
using quameVik.Android.Wave;

namespace quameVik.Android.Wave
{
    [FlagsAttribute]
    public enum WaveHeaderFlags
    {
        BeginLoop = 0x00000004,
        Done = 0x00000001,
        EndLoop = 0x00000008,
        InQueue = 0x00000010,
        Prepared = 0x00000002
    };

    [FlagsAttribute]
    public enum WaveInOutOpenFlags
    {
        CallbackNull = 0x00000000,
        /// <summary>
        /// 0x30000 holds both the CallbackWindow (0x10000) and CallbackThread (0x20000) bits, so
        /// HasFlag on either returns true for this value.
        /// </summary>
        CallbackFunction = 0x00030000,
        CallbackEvent = 0x00050000,
        CallbackWindow = 0x00010000,
        CallbackThread = 0x00020000
    };

    public enum WaveMessage
    {
        WaveInOpen = 0x000003BE,
        WaveInClose = 0x000003BF,
        WaveInData = 0x000003C0,
        WaveOutClose = 0x000003BC,
        WaveOutDone = 0x000003BD,
        WaveOutOpen = 0x000003BB
    };

    [FlagsAttribute]
    public enum WaveOutSupport
    {
        Pitch = 0x00000001,
        PlaybackRate = 0x00000002,
        Volume = 0x00000004,
        LRVolume = 0x00000008,
        Sync = 0x00000010,
        SampleAccurate = 0x00000020
    };
}
