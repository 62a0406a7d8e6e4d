// Stand-in for Windows audio endpoints off Windows: the default output device is a WAV file in the
// endpoints folder's render/ subfolder.
using System;
using System.IO;
using System.Threading;
using NAudio.CoreAudioApi;

namespace NAudio.Wave;

public sealed class WasapiOut : IDisposable
{
    private IWaveProvider? _source;
    private Thread? _thread;
    private volatile bool _playing;

    public void Init(IWaveProvider waveProvider) => _source = waveProvider;

    public void Play()
    {
        _playing = true;
        _thread = new Thread(Render) { IsBackground = true };
        _thread.Start();
    }

    public void Dispose()
    {
        _playing = false;
        _thread?.Join();
    }

    private void Render()
    {
        var source = _source ?? throw new InvalidOperationException("Init must come before Play.");
        var folder = Directory.CreateDirectory(Path.Combine(AudioEndpoints.Folder, "render"));
        // Audio goes to a new timestamped WAV file in the render folder on each Play, not to a
        // sound device as in NAudio.
        using var writer = new WaveFileWriter(
            Path.Combine(folder.FullName, $"{DateTime.Now:yyyyMMdd-HHmmss-fff}.wav"), source.WaveFormat);
        AudioEndpoints.Pump(
            source.WaveFormat, () => _playing, source.Read, (buffer, count) => writer.Write(buffer, 0, count));
    }
}
