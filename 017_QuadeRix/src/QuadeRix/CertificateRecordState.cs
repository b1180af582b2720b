namespace QuadeRix
{
	/// <summary>
	/// The class SqliteCommand names as its transaction; here it holds the store state that
	/// CertificateRecord keeps its certificate store in.
	/// </summary>
	internal class CertificateRecordState
	{
		/// <summary>
		/// A certificate's store: its name (h), key kind (y, -1 none), settings (C), extensions
		/// (x), whether the record may still be edited (b) and whether it was loaded (q).
		/// </summary>
		internal sealed class StoreState
		{
			internal byte[] h;
			internal int y;
			internal ConnectionSettings14 C;
			internal ElementList x;
			internal bool b;
			internal bool q;
		}
	}
}
