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
	}
}
