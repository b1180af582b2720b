namespace QuadeRix
{
	/// <summary>Holds the values ItemRecord keeps in its values field.</summary>
	internal sealed class CallStatement
	{
		/// <summary>Title (k), brand (M), description (ksr), url (S), page size (P), enabled (u) and price (n).</summary>
		internal sealed class ValueHolder
		{
			internal TextBuffer2 k;
			internal TextBuffer2 M;
			internal TextBuffer2 ksr;
			internal TextBuffer2 S;
			internal int P;
			internal bool u;
			internal long n;
		}
	}
}
