namespace GuitarTunerDesktop.Feedback;

/// <summary>
/// Member names must match the speech style ComboBox tags, which are parsed with Enum.TryParse;
/// Continuous comes first, so it is what a new install starts with.
/// </summary>
public enum SpeechMode
{
    Continuous,
    OnlyChanges,
}
