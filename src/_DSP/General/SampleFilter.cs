/*
 * Implement a second-order low-pass resonator. SetLPResonatorCoefficients builds coefficients b
 * and a and a two-value state z, and must run before FilterSample. FilterSample uses transposed
 * direct form II, carrying each sample's contributions forward in z.
 */
using UnityEngine;

public class SampleFilter {
    public float[] b, a, z;

    public SampleFilter() {}

    public void SetLPResonatorCoefficients(float normalizedCutoff, float resonanceAtMinus3dB) {
        normalizedCutoff *= Mathf.PI;
        var r = Mathf.Pow(10f, -0.05f * resonanceAtMinus3dB);
        var sin = 0.5f * r * Mathf.Sin(normalizedCutoff);
        // Worked case: cutoff 0.5 and 0 dB give r 1, sin 0.5, y 1/6, x 0 and z0 1/3, so b is {1/3,
        // 2/3, 1/3} and a is {1, 0, 1/3}; both sum to 4/3, giving unity gain at DC.
        var y = 0.5f * (1 - sin) / (1 + sin);
        var x = (0.5f + y) * Mathf.Cos(normalizedCutoff);
        var z0 = (0.5f + y - x) * 0.5f;

        b = new[] {z0, 2 * z0, z0};
        a = new[] {1f, -2 * x, 2 * y};
        if (z == null || z.Length != 2) {
            z = new float[2];
        }
    }

    public void ResetStateVector() {
        int N;
        if (b.Length > a.Length) {
            N = b.Length;
        }
        else {
            N = a.Length;
        }
        // State length is one less than the longer coefficient array, which is two for the
        // resonator.
        int shift = N - 1;
        if (z == null || z.Length != shift) {
            z = new float[shift];
        }
        for (int i = 0; i < shift; i++) {
            z[i] = 0;
        }
    }

    public float FilterSample(float xn) {
        // receive new sample and calculate filter output //
        var yn = z[0] + b[0] * xn;
        yn *= a[0];

        // shift storage //
        var stateVectorLength = z.Length - 1;
        for (var i = 0; i < stateVectorLength; i++) {
            z[i] = z[i + 1];
        }
        z[stateVectorLength] = 0;

        // consolidate new state values into state storage //
        for (var i = 1; i < b.Length; i++) {
            z[i - 1] += b[i] * xn;
        }
        for (var i = 1; i < a.Length; i++) {
            z[i - 1] -= a[i] * yn;
        }

        return yn;
    }

    public void FilterArray(float[] xn, float[] yn, int dataLen) {
        for (var i = 0; i != dataLen; i++) {
            yn[i] = FilterSample(xn[i]);
        }
    }
}
