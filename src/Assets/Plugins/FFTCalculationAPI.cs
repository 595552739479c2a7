using System;

namespace Drasaren.FFT
{
	/// <summary>
	/// A real FFT of one power-of-two length, in place, packed as [0] = DC, [1] = Nyquist, [2k], [2k+1] = Re, Im of
	/// bin k; the inverse takes that packing back to the samples.
	/// </summary>
	public class FFTHandle
	{
		readonly int size;
		readonly double[] re, im, cos, sin;

		FFTHandle(int n)
		{
			// A power of two has one bit set, so n & (n - 1) clears it: 8 & 7 = 0, but 12 & 11 =
			// 8.
			if ((n & (n - 1)) != 0) throw new ArgumentException("FFT length must be a power of two: " + n);
			size = n;
			re = new double[n];
			im = new double[n];
			// the twiddle factors, once per length
			cos = new double[n / 2];
			sin = new double[n / 2];
			for (int k = 0; k < n / 2; k++) { cos[k] = Math.Cos(-2 * Math.PI * k / n); sin[k] = Math.Sin(-2 * Math.PI * k / n); }
		}

		public static FFTHandle Create(int n)
		{
			return new FFTHandle(n);
		}

		/// <summary>Forward real FFT, in place.</summary>
		public void Forward(float[] data)
		{
			for (int i = 0; i < size; i++) { re[i] = data[i]; im[i] = 0; }
			Transform(1);
			data[0] = (float)re[0];
			// For real input the DC and Nyquist bins have no imaginary part, so Nyquist's real
			// part goes into slot 1.
			data[1] = (float)re[size / 2];
			for (int k = 1; k < size / 2; k++) { data[2 * k] = (float)re[k]; data[2 * k + 1] = (float)im[k]; }
		}

		/// <summary>Inverse real FFT of the packed spectrum, in place: Forward then Inverse gives the samples back.</summary>
		public void Inverse(float[] data)
		{
			re[0] = data[0]; im[0] = 0;
			re[size / 2] = data[1]; im[size / 2] = 0;
			for (int k = 1; k < size / 2; k++)
			{
				re[k] = data[2 * k]; im[k] = data[2 * k + 1];
				// A real signal's spectrum is conjugate-symmetric, so bin n - k is the conjugate
				// of bin k; this rebuilds the upper half from the packed lower half.
				re[size - k] = data[2 * k]; im[size - k] = -data[2 * k + 1];
			}
			Transform(-1);
			// Transform(-1) is unscaled, so the division by size completes the inverse.
			for (int i = 0; i < size; i++) data[i] = (float)(re[i] / size);
		}

		// Radix-2 FFT of re/im in place; sign -1 runs the inverse (unscaled).
		void Transform(int sign)
		{
			int n = size;
			// Bit-reversal permutation: j counts up with its bits reversed. For n = 8, i = 1 gives
			// j = 4 and i = 3 gives j = 6.
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1) j ^= bit;
				j ^= bit;
				// Swapping only when i < j moves each pair once; the second swap would undo the
				// first.
				if (i < j) { var t = re[i]; re[i] = re[j]; re[j] = t; t = im[i]; im[i] = im[j]; im[j] = t; }
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				// step maps the twiddle index of a len-point stage onto the n-point table: for n =
				// 8 and len = 4, k = 1 reads cos[2].
				int step = n / len;
				for (int i = 0; i < n; i += len)
					for (int k = 0; k < len / 2; k++)
					{
						// The sign flips the sine, which conjugates the twiddles for the inverse.
						double wr = cos[k * step], wi = sign * sin[k * step];
						int a = i + k, b = a + len / 2;
						double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
						re[b] = re[a] - xr; im[b] = im[a] - xi;
						re[a] += xr; im[a] += xi;
					}
			}
		}
	}

	/// <summary>
	/// The FFT and vector calls of the salience analysis, as plain managed code (the iOS build linked them
	/// natively). rfft packs its result as FFTHandle does.
	/// </summary>
	public static class FFTCalculationAPI
	{
		/// <summary>
		/// Null until init, so rfft before init throws. init replaces the handle for every caller.
		/// </summary>
		static FFTHandle handle;

		public static void init(int n)
		{
			handle = FFTHandle.Create(n);
		}

		/// <summary>Forward real FFT of the first init(n) samples, in place.</summary>
		public static void rfft(float[] data)
		{
			handle.Forward(data);
		}

		public static void vvsqrtf_Drasaren(float[] source, float[] destination, int count)
		{
			for (int i = 0; i < count; i++) destination[i] = (float)Math.Sqrt(source[i]);
		}

		/// <summary>TO[i] = sum over k from maxFilters*i to end[i]-1 of bandwidth[k] * max(spectrum[lowBin[k]..highBin[k]]),
		/// the bins past the spectrum's end left out.</summary>
		public static void calcLambdaWithIndexTables_C(float[] TO, int count, int maxFilters, int[] end, float[] spectrum, float[] bandwidth, int[] highBin, int[] lowBin)
		{
			for (int i = 0; i < count; i++)
			{
				float sum = 0f;
				// Row i's filters start at maxFilters * i and end before end[i]; if end[i] is not
				// past that start, TO[i] is 0.
				for (int k = maxFilters * i; k < end[i]; k++)
				{
					// max starts at 0, so a band with no bins in range, or only negative values,
					// adds nothing.
					float max = 0f;
					for (int b = lowBin[k]; b <= highBin[k] && b < spectrum.Length; b++) if (spectrum[b] > max) max = spectrum[b];
					sum += bandwidth[k] * max;
				}
				TO[i] = sum;
			}
		}
	}
}
