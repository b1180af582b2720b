namespace QuadeRix
{
	/// <summary>
	/// The class SqliteCommand names as its transaction; here it holds the store state that
	/// CertificateRecord keeps its certificate store in.
	/// </summary>
	internal class CertificateRecordState
	{
		/// <summary>
		/// A certificate's store: its name, key kind (-1 none), settings, extensions,
		/// whether the record may still be edited and whether it was loaded.
		/// </summary>
		internal sealed class StoreState
		{
			internal byte[] StoreName;
			internal int KeyKind;
			internal ConnectionSettings14 Settings;
			internal ElementList Extensions;
			internal bool Editable;
			internal bool Loaded;
		}
	}
}
