namespace GuitarTunerDesktop.Feedback;

/// <summary>
/// The speech channel: the main window speaks each message through the screen reader, so no speech
/// engine of its own is needed.
/// </summary>
public interface IAnnouncer
{
    void Announce(string message);
}
