namespace QuadeRix
{
	/// <summary>
	/// The input stream of a bzip2 entry: an InflateStream over a Bzip2EntryInflater, which it hands itself to, so
	/// that the decoder pulls the next chunk of compressed data (ReadNextChunk) whenever it has used what it
	/// was given.
	/// </summary>
	internal sealed class Bzip2InputStream : InflateStream
	{
		public Bzip2InputStream(StreamWrapper input, Bzip2EntryInflater inflater, int bufferSize, int expectedCrc, bool verifyCrc) : base(input, inflater, bufferSize, expectedCrc, verifyCrc)
		{
			inflater.SetCallback(this);
		}

		/// <summary>Reads the next chunk of compressed data into the inflater.</summary>
		internal void ReadNextChunk()
		{
			FillInput();
		}
	}
}
