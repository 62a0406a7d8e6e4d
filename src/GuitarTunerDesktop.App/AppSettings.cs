/*
 * Holds user preferences as plain settable properties. The initializers supply the defaults for a
 * newly constructed instance, such as 440 for ReferenceA4, 5 for InTuneCents, and speech and audio
 * cues both on.
 */
using GuitarTunerDesktop.Feedback;

namespace GuitarTunerDesktop.App;

public sealed class AppSettings
{
    public AppTheme Theme { get; set; }
    public double FontSize { get; set; } = 18;
    public bool SpeechEnabled { get; set; } = true;
    public SpeechMode SpeechMode { get; set; }
    public double AnnouncementInterval { get; set; } = 1.0;
    public bool AudioCuesEnabled { get; set; } = true;
    public double InTuneCents { get; set; } = 5.0;
    public double ReferenceA4 { get; set; } = 440.0;
    public double InputThreshold { get; set; } = 0.0126;
    public string? InputDeviceId { get; set; }
    public bool GuidedTuningMode { get; set; }
    public AdvanceBehavior GuidedAdvanceBehavior { get; set; }
    public string? GuidedInstrument { get; set; }
    public string? GuidedTuning { get; set; }
    public bool HasSeenMicGuidance { get; set; }
}
