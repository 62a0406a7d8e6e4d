/*
 * Checks device listing and capture against a fresh AudioFolder per test, whose WAV files act as
 * the machine's inputs. Devices are read through CaptureDeviceService and frames through
 * WasapiAudioInput. Capture subscribes before Start and pulls frames from a blocking queue. Each
 * take has a five-second timeout, so a missing frame fails the test instead of hanging it.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using GuitarTunerDesktop.Audio;
using GuitarTunerDesktop.Core;
using NAudio.Wave;
using Xunit;

namespace GuitarTunerDesktop.Tests;

public sealed class CaptureTests
{
    /// <summary>
    /// Opens the device as MainWindow.StartDevice does and collects the first frames it emits.
    /// </summary>
    private static (float[][] Frames, int Rate) Capture(string? deviceId, int count)
    {
        // The queue lets the test thread wait for frames as the event handler adds them.
        var frames = new BlockingCollection<AudioFrameEventArgs>();
        using var input = new WasapiAudioInput(deviceId);
        input.FrameAvailable += (_, e) => frames.Add(e);
        input.Start();
        // ToArray runs the lazy Select at once, so every frame is taken while the input is still
        // open, before the using disposes it.
        var taken = Enumerable.Range(0, count).Select(_ =>
        {
            Assert.True(frames.TryTake(out var frame, TimeSpan.FromSeconds(5)));
            Assert.Equal(input.SampleRate, frame.SampleRate);
            return frame.Samples;
        }).ToArray();
        return (taken, input.SampleRate);
    }

    [Fact]
    public void TheDefaultInputIsCapturedAndTuned()
    {
        using var folder = new AudioFolder();
        // MIDI 40 is E2, about 82.41 Hz; 12 cents sharp gives about 82.98 Hz.
        var e2Sharp = Signals.Frequency(40, cents: 12);
        // Half a second of 16-bit stereo at 48 kHz, 24000 frames with the same sample on both
        // channels.
        var file = folder.AddInput("Guitar", new WaveFormat(48000, 16, 2),
            (frame, _) => (float)(0.5 * Math.Sin(2 * Math.PI * e2Sharp * frame / 48000)), 48000 / 2);
        var devices = new CaptureDeviceService();

        // The device ID is the file's full path and its name is the file name without the
        // extension.
        Assert.Equal([new AudioInputDeviceInfo(file, "Guitar")], devices.GetInputDevices());
        var (frames, rate) = Capture(devices.GetDefaultInputDeviceId(), 3);

        Assert.Equal(48000, rate);
        Assert.All(frames, frame => Assert.Equal(4096, frame.Length));
        // Consecutive windows share all but the hop of 2048 samples.
        Assert.Equal(frames[0][2048..], frames[1][..2048]);
        // Three overlapping windows of a steady tone; only the note and cents are checked, not the
        // state.
        var engine = new TunerEngine(rate, 440, requiredStableFrames: 3);
        var snapshot = frames.Select(frame => engine.Process(frame)).Last();
        Assert.Equal("E2", snapshot.NoteName);
        Assert.InRange(snapshot.Cents, 11, 13);
    }

    [Fact]
    public void ChannelsAreAveragedIntoMono()
    {
        using var folder = new AudioFolder();
        // Left is 0.5 and right is -0.1, so every mono sample should be their average, 0.2.
        folder.AddInput("Interface", WaveFormat.CreateIeeeFloatWaveFormat(44100, 2),
            (_, channel) => channel == 0 ? 0.5f : -0.1f, 8192);

        // A null device ID opens the default input, here the only file.
        var (frames, _) = Capture(null, 2);

        Assert.All(frames.SelectMany(frame => frame), sample => Assert.Equal(0.2f, sample, 0.0001f));
    }

    [Fact]
    public void DevicesAreListedByNameIgnoringCase()
    {
        using var folder = new AudioFolder();
        foreach (var name in new[] { "c", "B", "a" })
        {
            folder.AddInput(name, new WaveFormat(48000, 16, 1), (_, _) => 0, 10);
        }

        // Ignoring case, the order is a, B, c; an ordinal sort would put B first.
        Assert.Equal(["a", "B", "c"], new CaptureDeviceService().GetInputDevices().Select(d => d.FriendlyName));
    }

    [Fact]
    public void WithNoInputThereIsNoDefaultAndCaptureCannotStart()
    {
        using var folder = new AudioFolder();

        // With no WAV file in the folder there is no default endpoint.
        Assert.Null(new CaptureDeviceService().GetDefaultInputDeviceId());
        var error = Assert.Throws<InvalidOperationException>(() => new WasapiAudioInput().Start());
        Assert.Equal("No audio input device is available.", error.Message);
    }
}
