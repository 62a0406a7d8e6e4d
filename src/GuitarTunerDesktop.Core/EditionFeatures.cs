/*
 * Feature flags per edition: Full turns on guided tuning and reference tones, and Free turns on
 * neither.
 */
namespace GuitarTunerDesktop.Core;

public sealed record EditionFeatures(bool GuidedTuning, bool ReferenceTones)
{
    public static readonly EditionFeatures Full = new(true, true);
    public static readonly EditionFeatures Free = new(false, false);
}
