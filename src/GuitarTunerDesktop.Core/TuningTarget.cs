/*
 * Pairs a string label with a MIDI note; label 6 and MIDI 40 announce "String 6, E2".
 */
using System;

namespace GuitarTunerDesktop.Core;

public readonly record struct TuningTarget(string StringLabel, int Midi)
{
    public string NoteName => NoteMapper.NoteNameForMidi(Midi);
    public string Announcement => $"String {StringLabel}, {NoteName}";
}
