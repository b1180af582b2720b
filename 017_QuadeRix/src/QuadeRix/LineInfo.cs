namespace QuadeRix
{
	internal partial class LineInfo
	{
		/// <summary>
		/// The request and response state of an HTTP client: url (x), request type (e), form
		/// fields (v), headers to send (K), response headers (t), cookies (P), boundary (S) and
		/// its bytes (D), response body (F), status line (C), certificate (O, i), test file (R),
		/// verbosity (M) and whether the connection is pooled (w).
		/// </summary>
		internal sealed class RequestState
		{
			internal string C;
			internal byte[] D;
			internal byte[] F;
			internal ObjectTable K;
			internal int M;
			internal string O;
			internal ObjectTable P;
			internal string R;
			internal string S;
			internal string e;
			internal string i;
			internal byte[] j;
			internal ObjectTable t;
			internal ObjectTable v;
			internal bool w;
			internal string x;
		}
	}
}
