namespace QuadeRix
{
	/// <summary>
	/// Holder of the state records MimeMessage3 keeps its message in.
	/// </summary>
	internal sealed class CharBuffer
	{
		/// <summary>
		/// A message's headers (I: each name's values; gzg: each name's spelling), the file its body
		/// is kept in (n), and the body's two lengths (Y, K; -1 while unknown).
		/// </summary>
		internal sealed class ContentStore
		{
			internal TypedTable<string, TypedList<string>> I;

			internal TypedTable<string, string> gzg;

			internal FileWrapper n;

			internal long Y;

			internal long K;
		}
	}
}
