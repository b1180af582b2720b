/*
 * Compares the CRC-32 value from Crc with an expected value, throwing error 127 on a mismatch,
 * both when the footer is read and when the stream closes.
 */
namespace FormulaEngine
{
	internal sealed class Crc32Verifier : DecompressionStream
	{
		protected internal override void OnFinished()
		{
			byte[] buffer = ReadFooter(Crc32Verifier.FooterLength);
			// The mask keeps the big-endian footer value unsigned, so a stored value above
			// 0x7FFFFFFF still matches the long that Crc returns.
			long num = ReadBigEndianInt(buffer, 0, 4) & 0xffffffffL;
			int num2 = ReadBigEndianInt(buffer, 4, 4);
			bool flag = num != Crc.wM();
			bool flag2 = flag;
			if (flag2)
			{
				throw new ProcessingException(127, "The CRC-32 checksum is incorrect.");
			}
		}

		public override void CloseStream()
		{
			bool flag = base.IsClosed;
			bool flag2 = !flag;
			if (flag2)
			{
				// An expected CRC of zero skips the check.
				flag = (this.ExpectedCrc != 0U);
				bool flag3 = flag;
				if (flag3)
				{
					flag = (Crc != null);
					bool flag4 = flag;
					if (flag4)
					{
						flag = ((long)(ulong)(uint)this.ExpectedCrc != Crc.wM());
						bool flag5 = flag;
						if (flag5)
						{
							throw new ProcessingException(127, "The CRC checksum is incorrect.");
						}
					}
				}
				flag = CloseInput;
				bool flag6 = flag;
				if (flag6)
				{
					InputStream.CloseStream();
				}
				// This is set only after the checks, so a mismatch leaves the stream open and a
				// repeated call does nothing.
				base.IsClosed = true;
			}
		}

		private static readonly int FooterLength = 8;
	}
}
