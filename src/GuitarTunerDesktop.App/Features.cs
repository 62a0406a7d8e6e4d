/*
 * Compile-time edition switches, set for the free edition with guided tuning and reference tones
 * off.
 */
using GuitarTunerDesktop.Core;

namespace GuitarTunerDesktop.App;

public static class Features
{
    public const bool GuidedTuning = false;
    public const bool ReferenceTones = false;
    public const string EditionName = "Free";
    public const bool IsFreeEdition = true;

    public static EditionFeatures Active => EditionFeatures.Free;
}
