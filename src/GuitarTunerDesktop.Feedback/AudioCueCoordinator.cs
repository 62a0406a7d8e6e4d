using System;
using GuitarTunerDesktop.Core;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;

namespace GuitarTunerDesktop.Feedback;

/// <summary>
/// Synthesises the audio cues and plays them on the default output device: beeps, lower for flat
/// and higher for sharp, closer together as the note nears the target, and a chime when it locks.
/// The output opens at the first sound, then plays on, silence included, until disposed.
/// </summary>
public sealed class AudioCueCoordinator : ISampleProvider, IDisposable
{
    private const double FlatBeepHz = 440.0;
    private const double SharpBeepHz = 880.0;
    private const double BeepSeconds = 0.08;
    // The gap after each beep, from nearly in tune to 50 cents or more off.
    private const double ShortestGapSeconds = 0.06;
    private const double LongestGapSeconds = 0.6;
    private const double ChimeSeconds = 0.6;
    private static readonly double[] ChimeHz = [1046.5, 1568.0];
    private const double Level = 0.3;

    private readonly object _gate = new();
    private readonly int _sampleRate;
    private readonly int _beepLength;
    private readonly int _chimeLength;
    private WasapiOut? _output;
    // Read runs on the output's thread, so these are only touched under _gate.
    private double _beepHz;
    // The pitch of the beep now sounding, taken from _beepHz as it starts.
    private double _soundingHz;
    private int _beepPeriod;
    private int _beepPosition;
    private int _chimePosition;

    public AudioCueCoordinator(int sampleRate)
    {
        _sampleRate = sampleRate;
        _beepLength = (int)(BeepSeconds * sampleRate);
        _chimeLength = (int)(ChimeSeconds * sampleRate);
        _chimePosition = _chimeLength;
        WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sampleRate, 1);
    }

    public WaveFormat WaveFormat { get; }

    /// <summary>
    /// Starts or updates the beeps; a beep already sounding carries on, only the gap changes.
    /// </summary>
    public void Beep(TuningDirection direction, double cents)
    {
        var offset = Math.Min(Math.Abs(cents), 50.0) / 50.0;
        var gap = ShortestGapSeconds + offset * (LongestGapSeconds - ShortestGapSeconds);
        lock (_gate)
        {
            _beepHz = direction == TuningDirection.Sharp ? SharpBeepHz : FlatBeepHz;
            _beepPeriod = _beepLength + (int)(gap * _sampleRate);
            if (_beepPosition >= _beepPeriod)
            {
                _beepPosition = 0;
            }
        }

        EnsureOutput();
    }

    public void Chime()
    {
        StopBeeps();
        lock (_gate)
        {
            _chimePosition = 0;
        }

        EnsureOutput();
    }

    /// <summary>
    /// Ends the beeps but lets a chime ring out.
    /// </summary>
    public void StopBeeps()
    {
        lock (_gate)
        {
            _beepHz = 0;
            _beepPosition = 0;
        }
    }

    /// <summary>
    /// Ends every sound at once.
    /// </summary>
    public void Quiet()
    {
        StopBeeps();
        lock (_gate)
        {
            _chimePosition = _chimeLength;
        }
    }

    public void Dispose()
    {
        _output?.Dispose();
        _output = null;
    }

    public int Read(float[] buffer, int offset, int count)
    {
        lock (_gate)
        {
            for (var i = 0; i < count; i++)
            {
                double sample = 0;
                if (_beepHz > 0)
                {
                    if (_beepPosition == 0)
                    {
                        _soundingHz = _beepHz;
                    }

                    if (_beepPosition < _beepLength)
                    {
                        // A Hann window fades each beep in and out, so it starts and stops without
                        // a click.
                        var window = 0.5 - 0.5 * Math.Cos(2 * Math.PI * _beepPosition / _beepLength);
                        sample += window * Math.Sin(2 * Math.PI * _soundingHz * _beepPosition / _sampleRate);
                    }

                    _beepPosition = (_beepPosition + 1) % _beepPeriod;
                }

                if (_chimePosition < _chimeLength)
                {
                    // Two bell-like partials that die away.
                    var t = (double)_chimePosition / _sampleRate;
                    var chime = 0.0;
                    foreach (var hz in ChimeHz)
                    {
                        chime += Math.Sin(2 * Math.PI * hz * t);
                    }

                    sample += Math.Exp(-8 * t) * chime / ChimeHz.Length;
                    _chimePosition++;
                }

                buffer[offset + i] = (float)(sample * Level);
            }
        }

        // The stream never ends, so the output keeps playing between cues.
        return count;
    }

    private void EnsureOutput()
    {
        if (_output is not null)
        {
            return;
        }

        // Shared mode on the default output device.
        _output = new WasapiOut();
        _output.Init(new SampleToWaveProvider(this));
        _output.Play();
    }
}
