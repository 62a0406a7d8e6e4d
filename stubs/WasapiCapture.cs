// Stand-in for Windows audio endpoints off Windows: capture plays back the endpoint's WAV file.
using System;
using System.Diagnostics;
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
            // One buffer serves every chunk: the handler copies what it needs before returning.
            var buffer = new byte[AudioEndpoints.ChunkBytes(WaveFormat)];
            var clock = Stopwatch.StartNew();
            long sent = 0;
            while (_recording)
            {
                var read = reader.Read(buffer, 0, buffer.Length);
                if (read == 0)
                {
                    break;
                }

                DataAvailable?.Invoke(this, new WaveInEventArgs(buffer, read));
                sent += read;
                AudioEndpoints.Pace(clock, sent, WaveFormat);
            }
        }
        catch (Exception)
        {
            // An error ends the recording, as on a real endpoint, rather than the process.
        }
    }
}
