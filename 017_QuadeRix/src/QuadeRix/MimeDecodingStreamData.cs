namespace QuadeRix
{
	/// <summary>Holds the state MimeDecodingStream keeps in its streamState field.</summary>
	internal sealed class MimeDecodingStreamData
	{
		/// <summary>The output stream (aww), the decode buffer (P) and the part's content type (Q).</summary>
		internal sealed class State
		{
			internal StreamWrapper aww;
			internal byte[] P;
			internal string Q;
		}
	}
}
