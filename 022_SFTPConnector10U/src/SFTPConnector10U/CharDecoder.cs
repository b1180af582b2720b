namespace SFTPConnector10U
{
	internal sealed class CharDecoder
	{
		/// <summary>
		/// The numbers of a private key spec that its base spec does not hold: J, V and G.
		/// </summary>
		internal sealed class KeySpecParts
		{
			internal BigNumber J;
			internal BigNumber V;
			internal BigNumber G;
		}
	}
}
