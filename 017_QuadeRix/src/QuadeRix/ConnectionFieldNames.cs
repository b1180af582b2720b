namespace QuadeRix
{
	/// <summary>The names of the request inputs and item attributes that carry a caller's auth token.</summary>
	internal static class ConnectionFieldNames
	{
		internal const string AuthTokenField = "authtoken";

		internal const string AuthTokenFromUrlField = "authtokenfromurl";
	}
}
