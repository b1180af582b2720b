namespace QuadeRix
{
	internal sealed class ConnectionSettings7
	{
		/// <summary>
		/// The PPMd model of PpmdEncodeStream, and whether its header is written.
		/// </summary>
		internal struct TrustRecord
		{
			internal bool IsTrusted;
			internal NHb Payload;
		}
	}
}
