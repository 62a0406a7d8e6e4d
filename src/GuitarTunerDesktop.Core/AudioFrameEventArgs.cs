/*
 * Event data pairing a frame of float audio samples with its sample rate, keeping the array as
 * passed.
 */
using System;

namespace GuitarTunerDesktop.Core;

public sealed class AudioFrameEventArgs : EventArgs
{
    public AudioFrameEventArgs(float[] samples, int sampleRate)
    {
        Samples = samples;
        SampleRate = sampleRate;
    }

    public float[] Samples { get; }
    public int SampleRate { get; }
}
