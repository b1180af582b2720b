namespace QuadeRix
{
	/// <summary>Holds the state records of the bus connections.</summary>
	internal static class BusConnectionBase
	{
		/// <summary>The parsed URI UriWrapper answers from.</summary>
		internal sealed class UriHolder
		{
			internal System.Uri BaseUri;
		}
	}
}
