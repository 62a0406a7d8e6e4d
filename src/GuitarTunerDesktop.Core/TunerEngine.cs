/*
 * Turns one block of samples into a TunerSnapshot. The block's RMS first gates out silence and
 * weak signal. Then the detector estimates a frequency, the mapper names it and the stability
 * tracker debounces the note. Without TargetMidi, cents are measured against the nearest note;
 * with it, they are measured against that fixed note, whose name is reported instead. Calls share
 * tracker state, so blocks should arrive in time order.
 */
using System;

namespace GuitarTunerDesktop.Core;

public sealed class TunerEngine
{
    private readonly YinPitchDetector _detector;
    private readonly NoteMapper _mapper;
    private readonly PitchStabilityTracker _stability;
    private double _inTuneCents = DefaultInTuneCents;

    public const double DefaultInTuneCents = 5.0;
    public const double MinInTuneCents = 1.0;
    public const double MaxInTuneCents = 25.0;

    public double InTuneCents
    {
        get => _inTuneCents;
        // Out-of-range tolerances are clamped rather than rejected: 40 becomes 25 and 0 becomes 1.
        set => _inTuneCents = Math.Clamp(value, MinInTuneCents, MaxInTuneCents);
    }

    public double ReferenceA4
    {
        get => _mapper.ReferenceA4;
        // Writes through to the shared mapper, so the next Map call and target frequency use the
        // new reference.
        set => _mapper.ReferenceA4 = value;
    }

    /// <summary>
    /// When set, readings are compared against this MIDI note instead of the nearest one. Null
    /// returns to nearest-note mode.
    /// </summary>
    public int? TargetMidi { get; set; }

    public double SilenceFloor { get; set; } = 0.005;
    public double SignalThreshold { get; set; } = 0.02;

    public TunerEngine(int sampleRate, double referenceA4 = 440.0, int requiredStableFrames = 3)
    {
        _mapper = new NoteMapper(referenceA4);
        _detector = new YinPitchDetector(sampleRate);
        _stability = new PitchStabilityTracker(requiredStableFrames);
    }

    public YinPitchDetector Detector => _detector;

    public TunerSnapshot Process(ReadOnlySpan<float> samples)
    {
        double rms = Rms(samples);

        // Below the silence floor the stability history is cleared, so the first note after
        // silence is adopted without debouncing.
        if (rms < SilenceFloor)
        {
            _stability.Reset();
            return TunerSnapshot.Silent(TunerState.Idle);
        }

        // Between the two thresholds the tracker is left untouched, so a fading note keeps its
        // stable state. A block with no detected pitch likewise leaves the tracker alone.
        if (rms < SignalThreshold)
        {
            return TunerSnapshot.Silent(TunerState.WeakSignal);
        }

        var detected = _detector.Detect(samples);
        if (detected is null)
        {
            return TunerSnapshot.Silent(TunerState.NoPitch);
        }

        var reading = _mapper.Map(detected.Value.Frequency);
        // The tracker is updated in both modes, so target mode also reports Unstable until the
        // detected note name settles.
        var stable = _stability.Update(reading);

        if (TargetMidi is int target)
        {
            return BuildTargetSnapshot(target, reading.Frequency, detected.Value.Confidence, stable.IsSettled);
        }

        bool inTune = Math.Abs(reading.Cents) <= InTuneCents;
        var direction = inTune
            ? TuningDirection.InTune
            : reading.Cents > 0 ? TuningDirection.Sharp : TuningDirection.Flat;

        // An unsettled note reports Unstable even when its pitch is in tune.
        var state = !stable.IsSettled
            ? TunerState.Unstable
            : inTune ? TunerState.Locked : TunerState.Listening;

        return new TunerSnapshot(
            state,
            reading.Name,
            reading.Letter,
            reading.Octave,
            reading.Cents,
            reading.Frequency,
            detected.Value.Confidence,
            direction,
            inTune);
    }

    private TunerSnapshot BuildTargetSnapshot(int targetMidi, double frequency, double confidence, bool isSettled)
    {
        double targetFrequency = _mapper.FrequencyForMidi(targetMidi);
        // Cents against the target are not limited to ±50. For example, 220 Hz against target A4
        // at 440 gives -1200 and reads Flat.
        double cents = 1200.0 * Math.Log2(frequency / targetFrequency);
        bool inTune = Math.Abs(cents) <= InTuneCents;

        var direction = inTune
            ? TuningDirection.InTune
            : cents > 0 ? TuningDirection.Sharp : TuningDirection.Flat;

        var state = !isSettled
            ? TunerState.Unstable
            : inTune ? TunerState.Locked : TunerState.Listening;

        var (letter, octave) = NoteMapper.NoteComponentsForMidi(targetMidi);

        return new TunerSnapshot(
            state,
            $"{letter}{octave}",
            letter,
            octave,
            cents,
            frequency,
            confidence,
            direction,
            inTune);
    }

    private static double Rms(ReadOnlySpan<float> buffer)
    {
        // An empty block yields 0, which under the default floor reads as Idle.
        if (buffer.Length == 0) return 0.0;

        double sum = 0.0;
        foreach (var v in buffer)
        {
            // Each sample is widened to double before squaring and summing.
            sum += (double)v * v;
        }

        return Math.Sqrt(sum / buffer.Length);
    }
}
