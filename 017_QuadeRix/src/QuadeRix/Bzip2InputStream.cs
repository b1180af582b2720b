namespace QuadeRix
{
	/// <summary>
	/// The input stream of a bzip2 entry: an InflateStream over an Bzip2EntryInflater, which it hands itself to, so
	/// that the decoder pulls the next chunk of compressed data (NN) whenever it has used what it
	/// was given.
	/// </summary>
	internal sealed class Bzip2InputStream : InflateStream
	{
		public Bzip2InputStream(StreamWrapper m, Bzip2EntryInflater r, int v, int z, bool aa) : base(m, r, v, z, aa)
		{
			r.SetCallback(this);
		}

		/// <summary>Reads the next chunk of compressed data into the inflater.</summary>
		internal void NN()
		{
			FillInput();
		}
	}
}
