/*
 * Contract for a disposable audio source with a sample rate, frame event, Start and Stop.
 */
namespace GuitarTunerDesktop.Core;

public interface IAudioInput : System.IDisposable
{
    int SampleRate { get; }
    event System.EventHandler<AudioFrameEventArgs>? FrameAvailable;
    void Start();
    void Stop();
}
