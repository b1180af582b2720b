namespace QuadeRix
{
	/// <summary>
	/// What CryptoStoreClient holds: the security encoder it wraps (Source) and the sink its
	/// events go to (Target).
	/// </summary>
	internal sealed class AckEndpointPair
	{
		internal SoapSecurityEncoder Source;
		internal IDiagnosticsSink Target;
	}
}
