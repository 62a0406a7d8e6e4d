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
    /// Moves audio at real time, in chunks of about 10 ms of whole frames, until it is told to stop
    /// or the source runs dry. One buffer serves every chunk: the sink copies what it needs.
    /// </summary>
    public static void Pump(
        WaveFormat format, Func<bool> running, Func<byte[], int, int, int> read, Action<byte[], int> write)
    {
        var buffer = new byte[Math.Max(1, format.AverageBytesPerSecond / 100 / format.BlockAlign) * format.BlockAlign];
        var clock = Stopwatch.StartNew();
        long moved = 0;
        while (running())
        {
            var count = read(buffer, 0, buffer.Length);
            if (count == 0)
            {
                break;
            }

            write(buffer, count);
            moved += count;
            // Wait until what has been moved so far has had time to sound.
            var due = TimeSpan.FromSeconds((double)moved / format.AverageBytesPerSecond) - clock.Elapsed;
            if (due > TimeSpan.Zero)
            {
                Thread.Sleep(due);
            }
        }
    }
}
