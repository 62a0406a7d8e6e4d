namespace GuitarTunerDesktop.Core;

/// <summary>
/// Result of a pitch detection. <see cref="Frequency"/> is in Hz; <see cref="Confidence"/> in [0, 1] is
/// <c>1 − yin[tau]</c> after CMNDF normalization, so higher = stronger periodicity at the chosen lag.
/// </summary>
public readonly record struct PitchResult(double Frequency, double Confidence);

/// <summary>
/// YIN pitch detector (de Cheveigné &amp; Kawahara, JASA 2002).
///
/// Pipeline per call: <c>Detect</c>
/// <list type="number">
/// <item><description>Difference function d(τ) = Σ_{i=0}^{N/2-1} (x[i] − x[i+τ])², τ &gt; 0.</description></item>
/// <item><description>Cumulative mean normalized difference (CMNDF): y[0] = 1, y[τ] = d(τ)·τ / Σ_{i=1..τ} d(i).</description></item>
/// <item><description>First local minimum of y[τ] that is below <see cref="Threshold"/>; skip past descent.</description></item>
/// <item><description>Parabolic interpolation around the chosen lag for sub-sample precision.</description></item>
/// </list>
///
/// Returns <c>null</c> when the buffer is too small, no sub-threshold dip is found, the resulting
/// frequency falls outside <see cref="MinFrequency"/>..<see cref="MaxFrequency"/>, or the lag is
/// non-positive. <see cref="PitchResult.Confidence"/> = 1 − y[τ̂] ∈ [0, 1] when a pitch is returned.
///
/// The buffer starts as `Array.Empty`, so the first detect call works without pre-allocation;
/// repeated calls reuse the same buffer (re-allocated only when buffer size changes).
/// </summary>
public sealed class YinPitchDetector
{
    private readonly int _sampleRate;
    private float[] _yin = System.Array.Empty<float>();

    /// <summary>Lower bound on detected fundamental frequency, in Hz (default 30).</summary>
    public double MinFrequency { get; set; } = 30.0;

    /// <summary>Upper bound on detected fundamental frequency, in Hz (default 1500).</summary>
    public double MaxFrequency { get; set; } = 1500.0;

    /// <summary>CMNDF dip floor (default 0.15). Lower values demand cleaner periodicity before accepting a pitch.</summary>
    public double Threshold { get; set; } = 0.15;

    /// <summary>
    /// Constructs a YIN detector for the given sample rate. Throws if sampleRate is not positive.
    /// </summary>
    public YinPitchDetector(int sampleRate)
    {
        if (sampleRate <= 0) throw new System.ArgumentOutOfRangeException(nameof(sampleRate));
        _sampleRate = sampleRate;
    }

    /// <summary>
    /// Runs the YIN pipeline on <paramref name="buffer"/>. Returns a <see cref="PitchResult"/> when a plausible
    /// fundamental is found, otherwise <c>null</c>. See class doc for the pipeline and rejection rules.
    /// </summary>
    public PitchResult? Detect(System.ReadOnlySpan<float> buffer)
    {
        // Only the first half of the buffer is compared, so the longest lag is buffer.Length/2 − 1
        // and the lowest detectable pitch is about sampleRate·2/buffer.Length.
        int n = buffer.Length / 2;
        if (n < 2) return null;
        // Reallocates only when the half-length changes; the detector therefore is not safe to
        // call from two threads at once.
        if (_yin.Length != n) _yin = new float[n];
        var yin = _yin;

        // Difference function d(τ) = sum_{i=0..n-1} (x[i] - x[i+τ])^2, τ in [1, n).
        yin[0] = 1f;
        for (int tau = 1; tau < n; tau++)
        {
            float sum = 0f;
            // i + tau stays below 2n, which never exceeds buffer.Length, so the index stays in
            // range even for odd lengths.
            for (int i = 0; i < n; i++)
            {
                float delta = buffer[i] - buffer[i + tau];
                sum += delta * delta;
            }
            yin[tau] = sum;
        }

        // CMNDF — y[τ] = d(τ) · τ / Σ_{i=1..τ} d(i).
        float runningSum = 0f;
        for (int tau = 1; tau < n; tau++)
        {
            runningSum += yin[tau];
            // A zero running sum means silence or a constant signal up to this lag; 1 is stored so
            // no lag qualifies as a dip.
            yin[tau] = (runningSum == 0f) ? 1f : (yin[tau] * tau) / runningSum;
        }

        // First τ where y[τ] < threshold; skip ahead while the next sample is still descending
        // (find the deeper local min on the leading edge of the dip).
        int tauEstimate = -1;
        // Starts at 2 so that ParabolicInterpolation always has a left neighbour.
        for (int tau = 2; tau < n; tau++)
        {
            if (yin[tau] < Threshold)
            {
                while (tau + 1 < n && yin[tau + 1] < yin[tau]) tau++;
                tauEstimate = tau;
                break;
            }
        }
        if (tauEstimate == -1) return null;

        // Parabolic interpolation around tauEstimate for sub-sample lag.
        double refinedTau = ParabolicInterpolation(yin, tauEstimate);

        // Example: at 48000 Hz a lag of 109.0 gives about 440 Hz.
        double f = _sampleRate / refinedTau;
        // With defaults at 48000 Hz, lags outside roughly 32–1600 samples are rejected here.
        if (f < MinFrequency || f > MaxFrequency) return null;

        // Confidence = 1 − y[τ̂] (lower CMNDF at the chosen lag ⇒ more confident). Capped to [0,1].
        double confidence = System.Math.Clamp(1.0 - yin[tauEstimate], 0.0, 1.0);

        return new PitchResult(f, confidence);
    }

    /// <summary>
    /// Standard parabolic interpolation around the discrete CMNDF minimum at index <paramref name="tau"/>.
    /// Returns the real-valued lag within [tau-1, tau+1]; collapses to <paramref name="tau"/> itself if the
    /// boundary clamped or the second-difference denominator is zero.
    /// </summary>
    private static double ParabolicInterpolation(float[] yin, int tau)
    {
        // Neighbour indices fall back to tau itself at the array edges, which switches to the edge
        // cases below.
        int x0 = tau < 1 ? tau : tau - 1;
        int x2 = tau + 1 < yin.Length ? tau + 1 : tau;
        if (x0 == tau) return yin[tau] <= yin[x2] ? tau : x2;
        if (x2 == tau) return yin[tau] <= yin[x0] ? tau : x0;

        double s0 = yin[x0];
        double s1 = yin[tau];
        double s2 = yin[x2];
        // Denominator of the vertex of the parabola through three points; zero means the three
        // points are collinear.
        double denom = 2.0 * (2.0 * s1 - s2 - s0);
        if (denom == 0) return tau;
        return tau + (s2 - s0) / denom;
    }
}
