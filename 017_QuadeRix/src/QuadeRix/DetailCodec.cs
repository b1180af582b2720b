namespace QuadeRix
{
	/// <summary>Holder of the OAuth connection ConnectionWrapper wraps.</summary>
	internal sealed class DetailCodec
	{
		internal sealed class ConnectionHolder
		{
			internal OAuthConnection Connection;
		}
	}
}
