// Stand-in for Windows audio endpoints off Windows: capture plays back the endpoint's WAV file.
using System;
using System.Threading;
using NAudio.Wave;

namespace NAudio.CoreAudioApi;

public sealed class WasapiCapture : IDisposable
{
    private readonly string _path;
    private Thread? _thread;
    private volatile bool _recording;

    public WasapiCapture(MMDevice captureDevice)
    {
        _path = captureDevice.ID;
        using var reader = new WaveFileReader(_path);
        WaveFormat = reader.WaveFormat;
    }

    public WaveFormat WaveFormat { get; }

    public event EventHandler<WaveInEventArgs>? DataAvailable;

    public void StartRecording()
    {
        _recording = true;
        _thread = new Thread(Record) { IsBackground = true };
        _thread.Start();
    }

    public void StopRecording()
    {
        _recording = false;
        _thread?.Join();
    }

    public void Dispose() => StopRecording();

    private void Record()
    {
        try
        {
            using var reader = new WaveFileReader(_path);
            AudioEndpoints.Pump(WaveFormat, () => _recording, reader.Read,
                (buffer, count) => DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, count)));
        }
        catch (Exception)
        {
            // An error ends the recording, as on a real endpoint, rather than the process.
        }
    }
}
