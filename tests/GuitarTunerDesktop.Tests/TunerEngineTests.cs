/*
 * Checks TunerEngine readings of Signals sine windows and NoteMapper's note names. Settled feeds
 * four identical windows, one more than requiredStableFrames, so each reading has passed the
 * stability count. The tests cover the chromatic reading, a target string, a changed reference,
 * the in-tune limit, the stability count and where octaves turn.
 */
using System;
using GuitarTunerDesktop.Core;
using Xunit;

namespace GuitarTunerDesktop.Tests;

public sealed class TunerEngineTests
{
    // Built as MainWindow.StartDevice builds it.
    private static TunerEngine Engine() => new(Signals.Rate, 440, requiredStableFrames: 3);

    [Fact]
    public void ChromaticTuningReadsTheNearestNoteAndItsOffset()
    {
        // About 12 cents sharp is outside the default tolerance, so the state is Listening, not
        // Locked.
        var snapshot = Signals.Settled(Engine(), Signals.Frequency(40, cents: 12));

        Assert.Equal("E2", snapshot.NoteName);
        Assert.Equal(TunerState.Listening, snapshot.State);
        Assert.Equal(TuningDirection.Sharp, snapshot.Direction);
        Assert.InRange(snapshot.Cents, 11, 13);
    }

    [Fact]
    public void SilenceAndAQuietNoteHaveTheirOwnStates()
    {
        var engine = Engine();

        // An all-zero window reads as Idle.
        Assert.Equal(TunerState.Idle, engine.Process(new float[Signals.Window]).State);
        // An RMS of about 0.007 lies between the silence floor and the signal threshold.
        var quiet = engine.Process(Signals.Sine(Signals.Frequency(40), amplitude: 0.01));
        Assert.Equal(TunerState.WeakSignal, quiet.State);
        Assert.Null(quiet.NoteName);
    }

    [Fact]
    public void ATargetStringMeasuresFromThatString()
    {
        var engine = Engine();
        engine.TargetMidi = 41;

        var snapshot = Signals.Settled(engine, Signals.Frequency(40, cents: 12));

        // E2 + 12 cents is about 88 cents under F2, past the ±50 of chromatic readings.
        Assert.Equal("F2", snapshot.NoteName);
        Assert.Equal(TuningDirection.Flat, snapshot.Direction);
        // The expected offset is -88 cents, give or take one.
        Assert.InRange(snapshot.Cents, -89, -87);
    }

    [Fact]
    public void AChangedReferenceMovesTheNotes()
    {
        var engine = Engine();
        engine.ReferenceA4 = 432;

        // With A4 at 432, a 432 Hz tone is A4 at 0 cents, so it locks.
        var snapshot = Signals.Settled(engine, 432);

        Assert.Equal("A4", snapshot.NoteName);
        Assert.Equal(TunerState.Locked, snapshot.State);
        Assert.InRange(snapshot.Cents, -1, 1);
    }

    [Fact]
    public void TheInTuneToleranceIncludesItsLimit()
    {
        var hz = Signals.Frequency(40, cents: 12);
        var measured = Signals.Settled(Engine(), hz).Cents;

        var atLimit = Engine();
        // A tolerance equal to the measured offset still locks, so the comparison includes its
        // limit.
        atLimit.InTuneCents = Math.Abs(measured);
        var justOutside = Engine();
        // Only 0.01 cents less and the same tone is merely Listening.
        justOutside.InTuneCents = Math.Abs(measured) - 0.01;

        Assert.Equal(TunerState.Locked, Signals.Settled(atLimit, hz).State);
        Assert.Equal(TunerState.Listening, Signals.Settled(justOutside, hz).State);
    }

    [Fact]
    public void ANewNoteIsUnstableUntilItHasBeenHeardEnoughFramesInARow()
    {
        var engine = Engine();
        Signals.Settled(engine, Signals.Frequency(40));
        var f2 = Signals.Sine(Signals.Frequency(41));

        // The first F2 frame counts as one of three in a row.
        Assert.Equal(TunerState.Unstable, engine.Process(f2).State);
        Assert.Equal(TunerState.Unstable, engine.Process(f2).State);
        // An E2 frame in between restarts the count.
        engine.Process(Signals.Sine(Signals.Frequency(40)));
        // The count starts again after the E2 frame: here one, then two, and the third locks.
        Assert.Equal(TunerState.Unstable, engine.Process(f2).State);
        Assert.Equal(TunerState.Unstable, engine.Process(f2).State);
        // An exact F2 is within tolerance, so it locks rather than listens.
        Assert.Equal(TunerState.Locked, engine.Process(f2).State);
    }

    /// <summary>
    /// The octave number goes up at C: 246.94 Hz is B3 but 261.63 Hz is C4. 16.0 Hz lies about 38
    /// cents under C0's 16.35 Hz and still reads C0. 7.72 Hz shows octaves going below zero.
    /// </summary>
    [Theory]
    [InlineData(246.94, "B3", 3)]
    [InlineData(261.63, "C4", 4)]
    [InlineData(16.0, "C0", 0)]
    [InlineData(7.72, "B-2", -2)]
    public void NotesAndOctavesTurnAtC(double hz, string name, int octave)
    {
        var reading = new NoteMapper().Map(hz);

        Assert.Equal(name, reading.Name);
        Assert.Equal(octave, reading.Octave);
        Assert.InRange(reading.Cents, -50, 50);
    }
}
