using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NAudio.Wave;
using Xunit;

// The audio folder is named by one environment variable for the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuitarTunerDesktop.Tests;

/// <summary>
/// A fresh folder that stands for the machine's audio endpoints, for one test.
/// </summary>
internal sealed class AudioFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("tuner-audio-").FullName;

    public AudioFolder() => Environment.SetEnvironmentVariable("GUITARTUNER_AUDIO_DIR", Path);

    public string AddInput(string name, WaveFormat format, Func<int, int, float> sample, int frames)
    {
        var file = System.IO.Path.Combine(Path, name + ".wav");
        using var writer = new WaveFileWriter(file, format);
        for (var frame = 0; frame < frames; frame++)
        {
            for (var channel = 0; channel < format.Channels; channel++)
            {
                writer.WriteSample(sample(frame, channel));
            }
        }

        return file;
    }

    /// <summary>
    /// The samples that the default output device played.
    /// </summary>
    public (float[] Samples, int Rate) Rendered()
    {
        using var reader = new WaveFileReader(Directory.GetFiles(System.IO.Path.Combine(Path, "render")).Single());
        var samples = new List<float>();
        while (reader.ReadNextSampleFrame() is { } frame)
        {
            samples.Add(frame[0]);
        }

        return (samples.ToArray(), reader.WaveFormat.SampleRate);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("GUITARTUNER_AUDIO_DIR", null);
        Directory.Delete(Path, recursive: true);
    }
}
