using System;
using System.Diagnostics;
using GuitarTunerDesktop.Core;

namespace GuitarTunerDesktop.Feedback;

/// <summary>
/// The main window copies its saved settings here whenever they change.
/// </summary>
public sealed class FeedbackSettings
{
    public bool SpeechEnabled { get; set; } = true;
    public SpeechMode SpeechMode { get; set; }
    public double AnnouncementIntervalSeconds { get; set; } = 1.0;
    public bool AudioCuesEnabled { get; set; } = true;
}

/// <summary>
/// Turns each tuner snapshot into speech and audio cues. Every call comes from the UI thread.
/// </summary>
public sealed class FeedbackController : IDisposable
{
    private readonly IAnnouncer _announcer;
    private readonly AudioCueCoordinator _cues;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private TimeSpan? _lastSpokenAt;
    private string? _lastSpokenNote;
    private TuningDirection _lastSpokenDirection;
    private bool _chimed;

    public FeedbackController(IAnnouncer announcer, AudioCueCoordinator cues)
    {
        _announcer = announcer;
        _cues = cues;
    }

    public FeedbackSettings Settings { get; } = new();

    public void Process(TunerSnapshot snapshot)
    {
        UpdateCues(snapshot);
        if (Settings.SpeechEnabled)
        {
            Speak(snapshot);
        }
    }

    /// <summary>
    /// Forgets what was last spoken, so the first reading after resuming is spoken again.
    /// </summary>
    public void Silence()
    {
        _cues.Quiet();
        _chimed = false;
        _lastSpokenAt = null;
        _lastSpokenNote = null;
    }

    public void Dispose() => _cues.Dispose();

    /// <summary>
    /// The wording the screen shows and the speech repeats, e.g. "12 cents sharp" or "In tune".
    /// </summary>
    public static string DescribeOffset(TunerSnapshot snapshot)
    {
        if (snapshot.Direction == TuningDirection.InTune)
        {
            return "In tune";
        }

        var direction = snapshot.Direction == TuningDirection.Sharp ? "sharp" : "flat";
        var magnitude = Math.Abs(snapshot.Cents);
        if (magnitude > 50)
        {
            return $"Very {direction}";
        }

        return $"{(int)Math.Round(magnitude)} cents {direction}";
    }

    private void Speak(TunerSnapshot snapshot)
    {
        // Only a settled reading is spoken: Unstable is still being verified, and the states below
        // it carry no note.
        if (snapshot.State is not (TunerState.Listening or TunerState.Locked))
        {
            return;
        }

        var now = _clock.Elapsed;
        var due = Settings.SpeechMode == SpeechMode.OnlyChanges
            ? snapshot.NoteName != _lastSpokenNote || snapshot.Direction != _lastSpokenDirection
            : _lastSpokenAt is not { } last || now - last >= TimeSpan.FromSeconds(Settings.AnnouncementIntervalSeconds);
        if (!due)
        {
            return;
        }

        _lastSpokenAt = now;
        _lastSpokenNote = snapshot.NoteName;
        _lastSpokenDirection = snapshot.Direction;
        _announcer.Announce($"{snapshot.NoteName}, {DescribeOffset(snapshot).ToLowerInvariant()}");
    }

    private void UpdateCues(TunerSnapshot snapshot)
    {
        if (!Settings.AudioCuesEnabled)
        {
            _cues.Quiet();
            _chimed = false;
            return;
        }

        switch (snapshot.State)
        {
            case TunerState.Listening:
                _chimed = false;
                _cues.Beep(snapshot.Direction, snapshot.Cents);
                break;
            case TunerState.Locked:
                // One chime per lock; leaving the lock lets the next one chime again.
                if (!_chimed)
                {
                    _chimed = true;
                    _cues.Chime();
                }
                break;
            default:
                _chimed = false;
                _cues.StopBeeps();
                break;
        }
    }
}
