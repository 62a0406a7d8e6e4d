/*
 * Drives FeedbackController with engine snapshots and records each announcement in a list. Cues
 * are off, so every Process only quiets the cues and never opens an output. Play feeds one window
 * to an engine shared within the test, so each snapshot's state depends on the windows fed before
 * it.
 */
using System.Collections.Generic;
using System.Threading;
using GuitarTunerDesktop.Core;
using GuitarTunerDesktop.Feedback;
using Xunit;

namespace GuitarTunerDesktop.Tests;

public sealed class SpeechTests
{
    private sealed class Announcer : IAnnouncer
    {
        public List<string> Spoken { get; } = new();
        public void Announce(string message) => Spoken.Add(message);
    }

    private readonly Announcer _announcer = new();
    private readonly FeedbackController _feedback;
    private readonly TunerEngine _engine = new(Signals.Rate, 440, requiredStableFrames: 3);

    public SpeechTests()
    {
        _feedback = new FeedbackController(_announcer, new AudioCueCoordinator(44100));
        _feedback.Settings.AudioCuesEnabled = false;
    }

    private TunerSnapshot Play(double hz) => _engine.Process(Signals.Sine(hz));

    [Fact]
    public void ContinuousSpeaksTheHeldNoteOncePerInterval()
    {
        _feedback.Settings.AnnouncementIntervalSeconds = 0.3;
        var sharp = Play(Signals.Frequency(40, cents: 12));

        _feedback.Process(sharp);
        // The second call comes well within 0.3 s, so continuous mode does not repeat it.
        _feedback.Process(sharp);
        Assert.Equal(["E2, 12 cents sharp"], _announcer.Spoken);

        // 350 ms passes the 0.3 s interval, so the same reading is due again.
        Thread.Sleep(350);
        _feedback.Process(sharp);
        Assert.Equal(2, _announcer.Spoken.Count);
    }

    [Fact]
    public void OnlyChangesSpeaksANewVerdictAndSilenceForgetsTheLastOne()
    {
        _feedback.Settings.SpeechMode = SpeechMode.OnlyChanges;
        // Only note and direction decide what is due in this mode; the interval is ignored.
        _feedback.Settings.AnnouncementIntervalSeconds = 0;
        var sharp = Play(Signals.Frequency(40, cents: 12));
        var inTune = Play(Signals.Frequency(40, cents: 1));

        _feedback.Process(sharp);
        _feedback.Process(sharp);
        // The direction changes from Sharp to InTune, so this is spoken; the repeat below it is
        // not.
        _feedback.Process(inTune);
        _feedback.Process(inTune);
        Assert.Equal(["E2, 12 cents sharp", "E2, in tune"], _announcer.Spoken);

        // Silence clears the last spoken note, so the unchanged in-tune reading is spoken once
        // more.
        _feedback.Silence();
        _feedback.Process(inTune);
        Assert.Equal(3, _announcer.Spoken.Count);
    }

    [Fact]
    public void OnlySettledReadingsAreSpoken()
    {
        _feedback.Settings.AnnouncementIntervalSeconds = 0;
        Play(Signals.Frequency(40));
        // After settled E2, one window of A2 (MIDI 45) is a new note not yet verified.
        var unstable = Play(Signals.Frequency(45));
        Assert.Equal(TunerState.Unstable, unstable.State);

        _feedback.Process(unstable);
        // A silent window gives a state with no note, which Speak also skips.
        _feedback.Process(_engine.Process(new float[Signals.Window]));
        Assert.Empty(_announcer.Spoken);
    }
}
