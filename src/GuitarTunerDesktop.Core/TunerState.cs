namespace GuitarTunerDesktop.Core;

/// <summary>
/// Tuner state machine. <c>Idle</c> while not listening or no input;
/// <c>WeakSignal</c> during the attack gate; <c>NoPitch</c> when YIN rejected;
/// <c>Unstable</c> at the confirmation-gate boundary;
/// <c>Listening</c> when a pitch is detected and confident;
/// <c>Locked</c> when the cents error is within <see cref="TunerEngine.InTuneCents"/>.
/// </summary>
public enum TunerState
{
    /// <summary>
    /// Order follows increasing certainty about the pitch, from no signal to locked on target.
    /// </summary>
    Idle,
    WeakSignal,
    NoPitch,
    Unstable,
    Listening,
    /// <summary>
    /// Locked implies a confident pitch within the tolerance around the target.
    /// </summary>
    Locked
}

/// <summary><c>Flat</c> when below target, <c>InTune</c> at target (within tolerance), <c>Sharp</c> when above target.</summary>
public enum TuningDirection { Flat, InTune, Sharp }
