namespace Drasaren.VectorToolsAPI
{
	/// <summary>The vector calls of the DSP code, as plain managed loops.</summary>
	public static class VectorAPI
	{
		/// <summary>destination[i] = a[i] * b[i].</summary>
		public static void vmul(float[] a, float[] b, float[] destination, int count)
		{
			for (int i = 0; i < count; i++) destination[i] = a[i] * b[i];
		}

		/// <summary>Fills count values from offset on, every stride-th.</summary>
		public static void vfill(float[] x, int stride, float value, int offset, int count)
		{
			// Writes x[offset], x[offset + stride], and so on: offset 1, stride 2, count 3 writes
			// 1, 3 and 5.
			for (int i = 0; i < count; i++) x[offset + i * stride] = value;
		}

		/// <summary>destination[i] = source[i]².</summary>
		public static void vsq(float[] source, float[] destination, int count)
		{
			for (int i = 0; i < count; i++) destination[i] = source[i] * source[i];
		}

		/// <summary>x[i] *= scale, in place.</summary>
		public static void vsmul(float[] x, float scale, int count)
		{
			for (int i = 0; i < count; i++) x[i] *= scale;
		}

		/// <summary>destination[destinationOffset + i] += source[sourceOffset + i].</summary>
		public static void VectorAdd(float[] source, int sourceOffset, float[] destination, int destinationOffset, int count)
		{
			// If source and destination are one array with overlapping ranges and
			// destinationOffset > sourceOffset, later reads see sums already written.
			for (int i = 0; i < count; i++) destination[destinationOffset + i] += source[sourceOffset + i];
		}

		/// <summary>Interleaved complex bins firstBin.. to (magnitude, phase), in place.</summary>
		public static void vpolar(float[] data, int firstBin, int count)
		{
			// Bin k is data[2k], data[2k+1]. In FFTHandle's packing, pair 0 holds DC and Nyquist,
			// not one complex bin.
			for (int k = firstBin; k < firstBin + count; k++)
			{
				float re = data[2 * k], im = data[2 * k + 1];
				data[2 * k] = (float)System.Math.Sqrt(re * re + im * im);
				// Atan2 gives a phase in (-π, π], and 0 for a zero bin.
				data[2 * k + 1] = (float)System.Math.Atan2(im, re);
			}
		}

		/// <summary>(magnitude, phase) bins firstBin.. back to interleaved complex, in place.</summary>
		public static void vrect(float[] data, int firstBin, int count)
		{
			for (int k = firstBin; k < firstBin + count; k++)
			{
				// Phase is in radians, as vpolar writes it.
				float magnitude = data[2 * k], phase = data[2 * k + 1];
				data[2 * k] = magnitude * (float)System.Math.Cos(phase);
				data[2 * k + 1] = magnitude * (float)System.Math.Sin(phase);
			}
		}
	}
}
