using System;
using GuitarTunerDesktop.Core;

namespace GuitarTunerDesktop.Tests;

/// <summary>
/// Test input: sine waves at a chosen pitch and rate, and the engine's readings of them.
/// </summary>
internal static class Signals
{
    public const int Rate = 48000;
    public const int Window = 4096;

    public static double Frequency(int midi, double cents = 0, double a4 = 440.0) =>
        a4 * Math.Pow(2.0, (midi - 69 + cents / 100.0) / 12.0);

    public static float[] Sine(double hz, int length = Window, double amplitude = 0.5, int rate = Rate)
    {
        var samples = new float[length];
        for (var i = 0; i < length; i++)
        {
            samples[i] = (float)(amplitude * Math.Sin(2 * Math.PI * hz * i / rate));
        }

        return samples;
    }

    /// <summary>
    /// Feeds the same window a few times, so the reading has settled, and returns the last snapshot.
    /// </summary>
    public static TunerSnapshot Settled(TunerEngine engine, double hz, int frames = 4)
    {
        var samples = Sine(hz);
        TunerSnapshot snapshot = default;
        for (var i = 0; i < frames; i++)
        {
            snapshot = engine.Process(samples);
        }

        return snapshot;
    }
}
