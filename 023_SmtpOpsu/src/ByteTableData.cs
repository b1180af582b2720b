namespace SmtpOpsu
{
	// Progress of one transfer direction (0 send, 1 receive): the percent done of the expected length.
	internal sealed class ByteTableData
	{
		// Shared state table read by the state loops (BlockCipherCore2); null until assigned.
		internal static byte[] F;

		internal long ExpectedLength;

		// The percent done at the given position; 0 while the length is not known.
		internal int Update(long position)
		{
			if (this.ExpectedLength <= 0)
			{
				return 0;
			}
			long percent = position * 100 / this.ExpectedLength;
			return percent > 100 ? 100 : (int)percent;
		}
	}
}
