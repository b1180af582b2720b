namespace QuadeRix
{
	/// <summary>
	/// The value a CertificateStore6.StoreEntry keeps with its time; it holds the state record of
	/// BusConnection7.
	/// </summary>
	internal sealed class NHA
	{
		/// <summary>The AtomFeed BusConnection7 wraps and the sink its events go to (null: none).</summary>
		internal sealed class ConnectionState2
		{
			internal AtomFeed Feed;
			internal IErrorSink EventSink;
		}
	}
}
