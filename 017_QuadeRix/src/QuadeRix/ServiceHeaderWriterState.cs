namespace QuadeRix
{
	/// <summary>Holder of the header fields ServiceHeaderWriter shares with its parse logic.</summary>
	internal sealed class ServiceHeaderWriterState
	{
		internal sealed class HeaderState
		{
			internal TextBuffer2 A, x, K, p, T, H, i, B, w;
			internal bool Y;
			/// <summary>Index of the attachment part.</summary>
			internal int N;
			/// <summary>File name of the attachment part.</summary>
			internal string Q;
		}
	}
}
