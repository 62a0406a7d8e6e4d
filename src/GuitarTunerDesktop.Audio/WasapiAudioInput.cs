/*
 * Captures audio from a WASAPI capture endpoint (the given id, or else the default multimedia
 * one), mixes each sample frame down to mono and raises FrameAvailable with overlapping windows.
 * Start opens the device and capture under the lock and hooks OnDataAvailable. Each delivered
 * buffer is converted into the growing accumulator by OnDataAvailable, and EmitWindows then slices
 * it into windows of windowSize samples that advance by hopSize. Stop swaps the fields out under
 * the lock and tears the capture down outside it.
 */
using GuitarTunerDesktop.Core;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace GuitarTunerDesktop.Audio;

public sealed class WasapiAudioInput : IAudioInput
{
    private readonly string? _deviceId;
    private readonly int _windowSize;
    private readonly int _hopSize;
    private readonly object _gate = new();

    private WasapiCapture? _capture;
    private MMDevice? _device;
    private float[] _accumulator;
    private int _accumulatorLength;
    private int _sampleRate;

    /// <summary>
    /// The accumulator starts at twice the window length and is enlarged by EnsureCapacity when a
    /// buffer would overflow it.
    /// </summary>
    public WasapiAudioInput(string? deviceId = null, int windowSize = 4096, int hopSize = 2048)
    {
        if (windowSize < 2)
        {
            throw new ArgumentOutOfRangeException(nameof(windowSize));
        }

        if (hopSize < 1 || hopSize > windowSize)
        {
            throw new ArgumentOutOfRangeException(nameof(hopSize));
        }

        _deviceId = deviceId;
        _windowSize = windowSize;
        _hopSize = hopSize;
        _accumulator = new float[windowSize * 2];
    }

    public event EventHandler<AudioFrameEventArgs>? FrameAvailable;

    public int SampleRate => _sampleRate;

    public void Start()
    {
        lock (_gate)
        {
            // A second Start while capturing does nothing.
            if (_capture is not null)
            {
                return;
            }

            // The device is kept first so that Dispose releases it even if opening capture on it
            // throws.
            var device = ResolveDevice();
            _device = device;
            var capture = new WasapiCapture(device);

            // SampleRate stays 0 until the first Start and then follows the capture's format.
            _sampleRate = capture.WaveFormat.SampleRate;
            // Leftover samples from an earlier session are dropped, so windows do not mix audio
            // from the old and new sessions.
            _accumulatorLength = 0;

            // The handler is attached before recording starts so the first buffer is not missed.
            capture.DataAvailable += OnDataAvailable;
            _capture = capture;

            capture.StartRecording();
        }
    }

    public void Stop()
    {
        WasapiCapture? captureToDispose;
        MMDevice? deviceToDispose;

        lock (_gate)
        {
            captureToDispose = _capture;
            deviceToDispose = _device;
            _capture = null;
            _device = null;
        }

        if (captureToDispose is not null)
        {
            captureToDispose.DataAvailable -= OnDataAvailable;
            // Failures from StopRecording are swallowed so that the capture and the device are
            // still disposed.
            try
            {
                captureToDispose.StopRecording();
            }
            catch
            {
            }

            captureToDispose.Dispose();
        }

        deviceToDispose?.Dispose();
    }

    public void Dispose() => Stop();

    private MMDevice ResolveDevice()
    {
        using var enumerator = new MMDeviceEnumerator();

        if (_deviceId is not null)
        {
            // An explicit id is opened directly, without checking that the device is active.
            return enumerator.GetDevice(_deviceId);
        }

        if (!enumerator.HasDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia))
        {
            throw new InvalidOperationException("No audio input device is available.");
        }

        return enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
    }

    private void OnDataAvailable(object? sender, WaveInEventArgs e)
    {
        // The format comes from the sender, because Stop may already have cleared _capture while
        // this buffer is still being delivered.
        var waveFormat = (sender as WasapiCapture)?.WaveFormat ?? throw new InvalidOperationException();

        var channels = waveFormat.Channels;
        var bytesPerSample = waveFormat.BitsPerSample / 8;
        var bytesPerFrame = bytesPerSample * channels;
        // A zero frame size would divide by zero below, so such a buffer is ignored.
        if (bytesPerFrame == 0)
        {
            return;
        }

        // A 4-byte Extensible format is read as float, so only plain 32-bit PCM reaches the Int32
        // branch.
        var isFloat =
            waveFormat.Encoding == WaveFormatEncoding.IeeeFloat ||
            (waveFormat.Encoding == WaveFormatEncoding.Extensible && bytesPerSample == 4);

        // A trailing partial frame is dropped; for example, 1000 bytes of stereo float (8 bytes
        // per frame) give 125 frames.
        var incoming = e.BytesRecorded / bytesPerFrame;
        EnsureCapacity(incoming);

        for (var frame = 0; frame < incoming; frame++)
        {
            var offset = frame * bytesPerFrame;
            double mono = 0;

            for (var channel = 0; channel < channels; channel++)
            {
                var sampleOffset = offset + channel * bytesPerSample;
                // Integers are scaled to the range -1 to 1, for example a 16-bit value of -32768
                // gives -1.
                mono += isFloat
                    ? BitConverter.ToSingle(e.Buffer, sampleOffset)
                    : bytesPerSample == 2
                        ? BitConverter.ToInt16(e.Buffer, sampleOffset) / 32768f
                        : BitConverter.ToInt32(e.Buffer, sampleOffset) / 2147483648f;
            }

            // The mono value is the plain average of the channels.
            _accumulator[_accumulatorLength++] = (float)(mono / channels);
        }

        EmitWindows();
    }

    private void EmitWindows()
    {
        // With window 4096 and hop 2048, a length of 5000 emits one window and then shifts 2952
        // samples down. The loop stops there because 2952 is below 4096.
        while (_accumulatorLength >= _windowSize)
        {
            // Each window is a new array, so a handler may keep it after the event returns.
            var frame = new float[_windowSize];
            Array.Copy(_accumulator, 0, frame, 0, _windowSize);

            FrameAvailable?.Invoke(this, new AudioFrameEventArgs(frame, _sampleRate));

            var remaining = _accumulatorLength - _hopSize;
            if (remaining > 0)
            {
                Array.Copy(_accumulator, _hopSize, _accumulator, 0, remaining);
            }

            // Since hopSize is no larger than windowSize, remaining is never negative here, and it
            // is 0 when hop equals the buffered length.
            _accumulatorLength = Math.Max(0, remaining);
        }
    }

    private void EnsureCapacity(int incomingFrames)
    {
        var required = _accumulatorLength + incomingFrames;
        if (required <= _accumulator.Length)
        {
            return;
        }

        // Capacity doubles until it fits, for example 8192 with 20000 required grows to 16384 and
        // then 32768.
        var newSize = _accumulator.Length * 2;
        while (newSize < required)
        {
            newSize *= 2;
        }

        Array.Resize(ref _accumulator, newSize);
    }
}
