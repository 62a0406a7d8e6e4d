/*
 * Immutable result of one processed block. Silent builds a noteless snapshot with zeroed values,
 * InTune direction and IsInTune false, for states without a pitch.
 */
namespace GuitarTunerDesktop.Core;

public readonly record struct TunerSnapshot(
    TunerState State,
    string? NoteName,
    string? Letter,
    int Octave,
    double Cents,
    double Frequency,
    double Confidence,
    TuningDirection Direction,
    bool IsInTune)
{
    public static TunerSnapshot Silent(TunerState state) =>
        new(state, null, null, 0, 0.0, 0.0, 0.0, TuningDirection.InTune, false);
}
