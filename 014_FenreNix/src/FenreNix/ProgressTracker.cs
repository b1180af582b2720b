/*
 * Turns a done count into a whole percentage of a stored total and reports -1 until one is
 * computed; it also holds a key-gated hash wrapper.
 */
using System.Security.Cryptography;

namespace FenreNix
{
	internal sealed class ProgressTracker
	{
		internal long total;

		private SequenceOptionalCodec.VersionBox percent;

		public void SetTotal(long value)
		{
			total = value;
		}

		public void Reset()
		{
			total = 0L;
			percent.Value = -1;
		}

		internal int ComputePercent(long done)
		{
			// For example, total 200 and done 50 give 25; if either value is not positive, the
			// last stored percentage is returned.
			if (total > 0 && done > 0)
			{
				percent.Value = (int)(100 * done / total);
			}
			return percent.Value;
		}

		public ProgressTracker()
		{
			percent = new SequenceOptionalCodec.VersionBox();
			total = 0L;
			percent.Value = -1;
		}

		internal static byte[] ComputeHashBytes<_E0>(_E0 algorithm, byte[] data, int keyA, int keyB) where _E0 : HashAlgorithm
		{
			if ((keyA ^ keyB) - 89 != 0)
			{
				return data;
			}
			return algorithm.ComputeHash(data);
		}
	}
}
