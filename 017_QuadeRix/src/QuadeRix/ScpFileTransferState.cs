namespace QuadeRix
{
	/// <summary>Holds the settings ScpFileTransfer keeps in its scpState field.</summary>
	internal sealed class ScpFileTransferState
	{
		/// <summary>
		/// The remote path (o), d, the permissions of uploaded files (b), R, n, the recursive flag (v),
		/// whether an exec channel is open (y) and the access time sent with a file (u).
		/// </summary>
		internal sealed class ScpSettings
		{
			internal string o;
			internal string d;
			internal string b;
			internal bool R;
			internal bool n;
			internal bool v;
			internal bool y;
			internal int u;
		}
	}
}
