namespace FormulaEngine
{
	/// <summary> Reads bytes eight bits at a time from a bit reader.
	/// </summary>
	internal sealed class ProgressByteReader:StreamWrapper2
	{
		private BitReader reader = null;
		private Bzip2DecompressStream decompressor = null;
		public ProgressByteReader(BitReader reader, Bzip2DecompressStream decompressor)
		{
			this.reader = reader;
			this.decompressor = decompressor;
		}
		public override int ReadNextByte()
		{
			int result;
			// Before each byte the decompressor is told to take a step when the bit reader reports
			// the condition wS checks.
			if (this.reader.wS())
			{
				decompressor.wc();
			}

			// Reads the next 8 bits from the bit reader as one byte value.
			result = this.reader.wH(8);
			return result;
		}
	}
}
