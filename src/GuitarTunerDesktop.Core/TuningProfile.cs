/*
 * Builds the instrument tuning presets as immutable records. A TuningProfile is a named list of
 * TuningTarget entries, each pairing a string label with a note number, and a TuningGroup is a
 * named list of profiles. The helper P turns a note list into targets, numbering strings downward
 * so that the last note gets label "1". Std6 and Drop6 feed P from a root note plus fixed semitone
 * offsets. All holds the four single-profile presets, GuidedGroups holds the per-instrument
 * choices, and everything is built once in static initializers.
 */
using System.Collections.Generic;

namespace GuitarTunerDesktop.Core;

public sealed record TuningProfile(string Name, IReadOnlyList<TuningTarget> Targets)
{
    /// <summary>
    /// Replaces the record's generated ToString, which would print every member, so a profile
    /// converts to text as its name alone.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>Guided off-standard wizard: an instrument type (group) and its ordered list of selectable tunings.</summary>
public sealed record TuningGroup(string Name, IReadOnlyList<TuningProfile> Tunings)
{
    /// <summary>
    /// As with the profile override, a group converts to text as its name alone.
    /// </summary>
    public override string ToString() => Name;
}

/// <summary>Built-in instrument presets (all standard tuning). String "1" = the highest-pitched string.</summary>
public static class TuningProfiles
{
    /// <summary>
    /// Labels count down from the number of notes to 1. For example, P(name, 40, 45, 50, 55, 59,
    /// 64) yields "6"→40 first and "1"→64 last, so a label follows argument position, not pitch.
    /// </summary>
    private static TuningProfile P(string name, params int[] midisTopToBottom)
    {
        var targets = new TuningTarget[midisTopToBottom.Length];
        for (var i = 0; i < midisTopToBottom.Length; i++)
            targets[i] = new TuningTarget((midisTopToBottom.Length - i).ToString(), midisTopToBottom[i]);
        return new TuningProfile(name, targets);
    }

    // 6-string guitar families by root (low E = root): standard +5, drop root -2.
    private static TuningProfile Std6(string name, int root) => P(name, root, root + 5, root + 10, root + 15, root + 19, root + 24);
    /// <summary>
    /// From the second string on, these offsets are the standard ones shifted by 2. Root 38 gives
    /// 38, 45, 50, 55, 59, 64: standard from the fifth string up, with the lowest string two
    /// semitones lower.
    /// </summary>
    private static TuningProfile Drop6(string name, int root) => P(name, root, root + 7, root + 12, root + 17, root + 21, root + 26);

    /// <summary>
    /// Written out by hand, with the same labels and notes that Std6 with root 40 would produce.
    /// </summary>
    public static readonly TuningProfile Guitar = new("Guitar (standard)",
        new[] { new TuningTarget("6", 40), new TuningTarget("5", 45), new TuningTarget("4", 50),
                new TuningTarget("3", 55), new TuningTarget("2", 59), new TuningTarget("1", 64) });
    public static readonly TuningProfile Bass = new("Bass (standard)",
        new[] { new TuningTarget("4", 28), new TuningTarget("3", 33), new TuningTarget("2", 38), new TuningTarget("1", 43) });
    public static readonly TuningProfile Violin = new("Violin (standard)",
        new[] { new TuningTarget("4", 55), new TuningTarget("3", 62), new TuningTarget("2", 69), new TuningTarget("1", 76) });
    /// <summary>
    /// The notes are not in ascending order: string "4" is 67, above string "3" at 60, so here the
    /// label order does not track pitch.
    /// </summary>
    public static readonly TuningProfile Ukulele = new("Ukulele (standard C)",
        new[] { new TuningTarget("4", 67), new TuningTarget("3", 60), new TuningTarget("2", 64), new TuningTarget("1", 69) });

    /// <summary>
    /// Static fields initialize in textual order, so this line must stay below the four presets it
    /// lists, or it would capture nulls.
    /// </summary>
    public static readonly IReadOnlyList<TuningProfile> All = new[] { Guitar, Bass, Violin, Ukulele };

    /// <summary>
    /// Guided off-standard wizard.
    /// Each group = instrument type; its tunings are the human-friendly selectable presets. Open tunings are
    /// named "Open" plus the chord they sound. String "1" = the highest-pitched string.
    /// </summary>
    public static readonly IReadOnlyList<TuningGroup> GuidedGroups = new TuningGroup[]
    {
        new("Guitar 6-string", new[] {
            Std6("Standard (EADGBE)", 40),
            Drop6("Drop D", 38),
            Std6("Half-step down (Eb)", 39),
            Std6("Whole-step down (D)", 38),
            Drop6("Drop C#", 37),
            Drop6("Drop C", 36),
            Drop6("Drop B", 35),
            Drop6("Drop A", 33),
            P("DADGAD", 38, 45, 50, 55, 57, 62),
            P("Double Drop D", 38, 45, 50, 55, 59, 62),
            P("Open D", 38, 45, 50, 54, 57, 62),
            P("Open E", 40, 47, 52, 56, 59, 64),
            P("Open G", 38, 43, 50, 55, 59, 62),
            P("Open A", 40, 45, 52, 57, 61, 64),
            P("Open C", 36, 43, 48, 55, 60, 64)
        }),
        new("Guitar 7-string", new[] {
            P("Standard (BEADGBE)", 35, 40, 45, 50, 55, 59, 64),
            P("Half-step down", 34, 39, 44, 49, 54, 58, 63),
            P("Whole-step down", 33, 38, 43, 48, 53, 57, 62),
            P("Drop A", 33, 40, 45, 50, 55, 59, 64),
            P("Drop G#", 32, 39, 44, 49, 54, 58, 63),
            P("Drop G", 31, 38, 43, 48, 53, 57, 62)
        }),
        new("Guitar 8-string", new[] {
            P("Standard (F#BEADGBE)", 30, 35, 40, 45, 50, 55, 59, 64),
            P("Half-step down", 29, 34, 39, 44, 49, 54, 58, 63),
            P("Whole-step down", 28, 33, 38, 43, 48, 53, 57, 62),
            P("Drop E", 28, 35, 40, 45, 50, 55, 59, 64)
        }),
        new("Bass 4-string", new[] {
            P("Standard (EADG)", 28, 33, 38, 43),
            P("Half-step down (Eb)", 27, 32, 37, 42),
            P("Whole-step down (D)", 26, 31, 36, 41),
            P("Drop D", 26, 33, 38, 43),
            P("BEAD", 23, 28, 33, 38),
            P("Tenor (ADGC)", 33, 38, 43, 48)
        }),
        new("Bass 5-string", new[] {
            P("Low-B (BEADG)", 23, 28, 33, 38, 43),
            P("High-C (EADGC)", 28, 33, 38, 43, 48),
            P("Drop A", 21, 28, 33, 38, 43)
        }),
        new("Bass 6-string", new[] {
            P("Standard (BEADGC)", 23, 28, 33, 38, 43, 48)
        }),
        new("Ukulele", new[] {
            P("Standard C (reentrant high-G)", 67, 60, 64, 69),
            P("Low-G (linear)", 55, 60, 64, 69),
            P("Baritone (DGBE)", 50, 55, 59, 64)
        }),
        new("Violin", new[] {
            P("Standard (GDAE)", 55, 62, 69, 76)
        }),
        new("Viola", new[] {
            P("Standard (CGDA)", 48, 55, 62, 69)
        }),
        new("Cello", new[] {
            P("Standard (CGDA)", 36, 43, 50, 57)
        })
    };
}
