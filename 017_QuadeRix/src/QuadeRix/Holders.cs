namespace QuadeRix
{
	internal partial class Holders
	{
		/// <summary>
		/// The writer that a compressor hands its output on to.
		/// </summary>
		internal sealed class WriterHolder
		{
			internal IByteWriter Writer;
		}
	}
}
