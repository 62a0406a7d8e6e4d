/*
 * Converts a frequency into the nearest equal-tempered note relative to a configurable A4
 * reference. It reports the note's name, octave, MIDI number, cent offset and exact target
 * frequency. Map and FrequencyForMidi both read ReferenceA4, so changing it shifts every later
 * result. The static helpers name MIDI numbers without needing a reference.
 */
using System;

namespace GuitarTunerDesktop.Core;

public readonly record struct NoteReading(
    string Name,
    string Letter,
    int Octave,
    int Midi,
    double Cents,
    double Frequency,
    double TargetFrequency);

public sealed class NoteMapper
{
    private const int A4Midi = 69;
    private static readonly string[] NoteNames =
        ["C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"];

    public double ReferenceA4 { get; set; }

    public NoteMapper(double referenceA4 = 440.0)
    {
        if (referenceA4 <= 0) throw new ArgumentOutOfRangeException(nameof(referenceA4), "Reference must be positive.");
        ReferenceA4 = referenceA4;
    }

    public NoteReading Map(double frequency)
    {
        if (frequency <= 0) throw new ArgumentOutOfRangeException(nameof(frequency), "Frequency must be positive.");

        // Semitones from A4. For example, 110 Hz with A4 at 440 gives 12·log2(0.25) = -24.
        double exactSemitones = 12.0 * Math.Log2(frequency / ReferenceA4);
        // Rounding to the nearest semitone keeps cents within -50..+50. For example, 452 Hz is
        // about +0.466 semitones, which rounds to A4 and gives about +46.6 cents.
        int nearestSemitone = (int)Math.Round(exactSemitones, MidpointRounding.AwayFromZero);
        double cents = 100.0 * (exactSemitones - nearestSemitone);

        int midi = A4Midi + nearestSemitone;
        // Double modulo keeps the index in 0..11 even for negative MIDI numbers.
        int noteIndex = ((midi % 12) + 12) % 12;
        // Floor instead of truncation puts negative MIDI numbers in the lower octave. MIDI 60
        // gives octave 4, so C4.
        int octave = (int)Math.Floor(midi / 12.0) - 1;
        string letter = NoteNames[noteIndex];

        return new NoteReading(
            $"{letter}{octave}",
            letter,
            octave,
            midi,
            cents,
            frequency,
            FrequencyForMidi(midi));
    }

    public double FrequencyForMidi(int midi)
    {
        return ReferenceA4 * Math.Pow(2.0, (midi - A4Midi) / 12.0);
    }

    public static string NoteNameForMidi(int midi)
    {
        var (letter, octave) = NoteComponentsForMidi(midi);
        return $"{letter}{octave}";
    }

    public static (string Letter, int Octave) NoteComponentsForMidi(int midi)
    {
        int noteIndex = ((midi % 12) + 12) % 12;
        int octave = (int)Math.Floor(midi / 12.0) - 1;
        return (NoteNames[noteIndex], octave);
    }
}
