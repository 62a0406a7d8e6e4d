using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using GuitarTunerDesktop.Core;
using GuitarTunerDesktop.Feedback;
using Xunit;

namespace GuitarTunerDesktop.Tests;

/// <summary>
/// Audio cues as the default output device plays them, at real time.
/// </summary>
public sealed class CueTests : IDisposable
{
    private sealed class Quiet : IAnnouncer
    {
        public void Announce(string message)
        {
        }
    }

    // One sound heard in the render: where it starts and ends, in seconds, and its pitch.
    private sealed record Sound(double Start, double End, double Hz)
    {
        public double Length => End - Start;
    }

    private readonly AudioFolder _folder = new();
    private readonly FeedbackController _feedback = new(new Quiet(), new AudioCueCoordinator(44100));
    private readonly TunerEngine _engine = new(Signals.Rate, 440, requiredStableFrames: 3);

    public CueTests() => _feedback.Settings.SpeechEnabled = false;

    public void Dispose() => _folder.Dispose();

    /// <summary>
    /// Feeds E2 played this many cents off, then lets the cues sound for a while.
    /// </summary>
    private void Play(double cents, double seconds)
    {
        _feedback.Process(Signals.Settled(_engine, Signals.Frequency(40, cents)));
        Thread.Sleep(TimeSpan.FromSeconds(seconds));
    }

    /// <summary>
    /// Closes the output and splits what it played into sounds: runs of 5 ms blocks louder than a
    /// whisper, where a dip of under 30 ms does not split a sound.
    /// </summary>
    private List<Sound> Sounds()
    {
        _feedback.Dispose();
        var (samples, rate) = _folder.Rendered();
        var block = rate / 200;
        var sounds = new List<Sound>();
        int? start = null;
        var end = 0;
        for (var at = 0; at + block <= samples.Length; at += block)
        {
            var loud = Math.Sqrt(samples.Skip(at).Take(block).Average(s => s * s)) > 0.01;
            if (loud)
            {
                start ??= at;
                end = at + block;
            }
            else if (start is int from && at - end >= rate * 0.03)
            {
                var crossings = Enumerable.Range(from + 1, end - from - 1)
                    .Count(i => Math.Sign(samples[i]) != Math.Sign(samples[i - 1]));
                sounds.Add(new Sound((double)from / rate, (double)end / rate, crossings / 2.0 * rate / (end - from)));
                start = null;
            }
        }

        return sounds;
    }

    [Fact]
    public void BeepsAreLowerForFlatAndCloserTogetherNearerToInTune()
    {
        Play(cents: -40, seconds: 1.4);
        Play(cents: 40, seconds: 1.4);
        Play(cents: 10, seconds: 0.8);

        var sounds = Sounds();
        var flat = sounds.TakeWhile(s => s.Hz < 600).ToList();
        var sharp = sounds.Skip(flat.Count).ToList();

        Assert.All(sounds, s => Assert.InRange(s.Length, 0.03, 0.1));
        Assert.True(flat.Count >= 2 && sharp.Count >= 5);
        Assert.All(sharp, s => Assert.True(s.Hz > flat.Max(f => f.Hz) * 1.5));
        // The gap shrinks from the first sharp beeps, 40 cents off, to the last, 10 cents off.
        Assert.True(sharp[^1].Start - sharp[^2].Start < (sharp[1].Start - sharp[0].Start) / 1.5);
    }

    [Fact]
    public void EachLockChimesOnce()
    {
        Play(cents: 1, seconds: 0.4);
        Play(cents: 1, seconds: 0.4);
        _feedback.Process(_engine.Process(new float[Signals.Window]));
        Thread.Sleep(300);
        Play(cents: 1, seconds: 0.5);

        var sounds = Sounds();

        Assert.Equal(2, sounds.Count);
        Assert.All(sounds, s => Assert.True(s.Length > 0.15));
    }

    [Fact]
    public void SilenceAndTurningCuesOffAreQuiet()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        Play(cents: 10, seconds: 0.4);
        _feedback.Silence();
        var silencedAt = clock.Elapsed.TotalSeconds;
        Thread.Sleep(300);
        _feedback.Settings.AudioCuesEnabled = false;
        Play(cents: 10, seconds: 0.3);
        Play(cents: 1, seconds: 0.3);

        var sounds = Sounds();

        Assert.NotEmpty(sounds);
        Assert.All(sounds, s => Assert.True(s.End < silencedAt + 0.03));
    }
}
