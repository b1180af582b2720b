namespace QuadeRix
{
	/// <summary>Holds the state MimeDecodingStream keeps in its streamState field.</summary>
	internal sealed class MimeDecodingStreamData
	{
		/// <summary>The output stream, the decode buffer and the part's content type.</summary>
		internal sealed class State
		{
			internal StreamWrapper Output;
			internal byte[] Buffer;
			internal string ContentType;
		}
	}
}
