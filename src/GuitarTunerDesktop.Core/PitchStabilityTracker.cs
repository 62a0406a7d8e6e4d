/*
 * Debounces note readings, so the reported note changes only after a different name repeats for
 * the required number of consecutive frames. Update keeps one stable note plus a single candidate
 * with its count. A reading of the stable note, or of any third name, restarts the candidate.
 */
using System;

namespace GuitarTunerDesktop.Core;

public readonly record struct StableNoteResult(string Name, bool Switched, bool IsSettled);

public sealed class PitchStabilityTracker
{
    private readonly int _requiredStableFrames;
    private string? _stableNote;
    private string? _candidate;
    private int _candidateCount;

    public PitchStabilityTracker(int requiredStableFrames = 3)
    {
        if (requiredStableFrames < 1) throw new ArgumentOutOfRangeException(nameof(requiredStableFrames));
        _requiredStableFrames = requiredStableFrames;
    }

    public StableNoteResult Update(NoteReading reading)
    {
        bool switched = false;

        // The first reading after construction or Reset becomes stable at once and counts as a
        // switch.
        if (_stableNote is null)
        {
            _stableNote = reading.Name;
            _candidate = null;
            _candidateCount = 0;
            switched = true;
        }
        else if (reading.Name == _stableNote)
        {
            _candidate = null;
            _candidateCount = 0;
        }
        else
        {
            if (reading.Name == _candidate)
            {
                _candidateCount += 1;
            }
            else
            {
                _candidate = reading.Name;
                _candidateCount = 1;
            }

            // With the default of 3, going from stable A through readings E, E, E switches on the
            // third E. With 1, any new note switches immediately.
            if (_candidateCount >= _requiredStableFrames)
            {
                _stableNote = reading.Name;
                _candidate = null;
                _candidateCount = 0;
                switched = true;
            }
        }

        // False while a candidate is pending, meaning the reading differs from the reported stable
        // note.
        bool isSettled = reading.Name == _stableNote;
        return new StableNoteResult(_stableNote!, switched, isSettled);
    }

    public void Reset()
    {
        _stableNote = null;
        _candidate = null;
        _candidateCount = 0;
    }
}
