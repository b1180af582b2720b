namespace QuadeRix
{
	internal sealed class MathUtil
	{
		/// <summary>
		/// The per-entry state of a CompressedArchive: b the zero-based entry index, N the open
		/// gzip reader, F the comment or entry name, c the target or source file name and J the
		/// header timestamp.
		/// </summary>
		internal struct WorkState
		{
			internal int b;
			internal GzipReaderStream N;
			internal string F;
			internal string c;
			internal long J;
		}
	}
}
