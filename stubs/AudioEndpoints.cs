// Stand-in for Windows audio endpoints off Windows: a folder of WAV files plays the machine's devices.
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using NAudio.Wave;

namespace NAudio.CoreAudioApi;

internal static class AudioEndpoints
{
    /// <summary>
    /// Each .wav file directly in this folder is one active capture endpoint; what is played is
    /// written to its render/ subfolder.
    /// </summary>
    public static string Folder =>
        Environment.GetEnvironmentVariable("GUITARTUNER_AUDIO_DIR") is { Length: > 0 } folder
            ? folder
            : Path.Combine(Path.GetTempPath(), "GuitarTunerAudio");

    /// <summary>
    /// About 10 ms of whole frames, the size of each chunk that is captured or played.
    /// </summary>
    public static int ChunkBytes(WaveFormat format) =>
        Math.Max(1, format.AverageBytesPerSecond / 100 / format.BlockAlign) * format.BlockAlign;

    /// <summary>
    /// Waits until the bytes handled so far have had time to sound, so that audio moves at real time.
    /// </summary>
    public static void Pace(Stopwatch clock, long bytes, WaveFormat format)
    {
        var due = TimeSpan.FromSeconds((double)bytes / format.AverageBytesPerSecond) - clock.Elapsed;
        if (due > TimeSpan.Zero)
        {
            Thread.Sleep(due);
        }
    }
}
