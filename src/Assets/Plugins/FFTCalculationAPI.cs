using System;

namespace Drasaren.FFT
{
	/// <summary>
	/// The FFT and vector calls of the salience analysis, as plain managed code (the iOS build linked them
	/// natively). rfft packs its result as [0] = DC, [1] = Nyquist, [2k], [2k+1] = Re, Im of bin k.
	/// </summary>
	public static class FFTCalculationAPI
	{
		static int size;
		static double[] re, im, cos, sin;

		public static void init(int n)
		{
			if ((n & (n - 1)) != 0) throw new ArgumentException("FFT length must be a power of two: " + n);
			size = n;
			re = new double[n];
			im = new double[n];
			// the twiddle factors, once per length
			cos = new double[n / 2];
			sin = new double[n / 2];
			for (int k = 0; k < n / 2; k++) { cos[k] = Math.Cos(-2 * Math.PI * k / n); sin[k] = Math.Sin(-2 * Math.PI * k / n); }
		}

		/// <summary>Forward real FFT of the first init(n) samples, in place.</summary>
		public static void rfft(float[] data)
		{
			int n = size;
			for (int i = 0; i < n; i++) { re[i] = data[i]; im[i] = 0; }
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1) j ^= bit;
				j ^= bit;
				if (i < j) { var t = re[i]; re[i] = re[j]; re[j] = t; }
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				int step = n / len;
				for (int i = 0; i < n; i += len)
					for (int k = 0; k < len / 2; k++)
					{
						double wr = cos[k * step], wi = sin[k * step];
						int a = i + k, b = a + len / 2;
						double xr = re[b] * wr - im[b] * wi, xi = re[b] * wi + im[b] * wr;
						re[b] = re[a] - xr; im[b] = im[a] - xi;
						re[a] += xr; im[a] += xi;
					}
			}
			data[0] = (float)re[0];
			data[1] = (float)re[n / 2];
			for (int k = 1; k < n / 2; k++) { data[2 * k] = (float)re[k]; data[2 * k + 1] = (float)im[k]; }
		}

		public static void vvsqrtf_Drasaren(float[] source, float[] destination, int count)
		{
			for (int i = 0; i < count; i++) destination[i] = (float)Math.Sqrt(source[i]);
		}

		/// <summary>TO[i] = sum over k from maxFilters*i to end[i]-1 of bandwidth[k] * max(spectrum[lowBin[k]..highBin[k]]).</summary>
		public static void calcLambdaWithIndexTables_C(float[] TO, int count, int maxFilters, int[] end, float[] spectrum, float[] bandwidth, int[] highBin, int[] lowBin)
		{
			for (int i = 0; i < count; i++)
			{
				float sum = 0f;
				for (int k = maxFilters * i; k < end[i]; k++)
				{
					float max = 0f;
					for (int b = lowBin[k]; b <= highBin[k]; b++) if (spectrum[b] > max) max = spectrum[b];
					sum += bandwidth[k] * max;
				}
				TO[i] = sum;
			}
		}
	}
}
