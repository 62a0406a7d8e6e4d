namespace GuitarTunerDesktop.Feedback;

/// <summary>
/// The speech channel: the main window speaks each message through the screen reader, so no speech
/// engine of its own is needed.
/// </summary>
public interface IAnnouncer
{
    void Announce(string message);
}

/// <summary>
/// Member names must match the speech style ComboBox tags, which are parsed with Enum.TryParse;
/// Continuous comes first, so it is what a new install starts with.
/// </summary>
public enum SpeechMode
{
    Continuous,
    OnlyChanges,
}
