using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// A table of names by key, such as the short distinguished name codes by object identifier.
	/// </summary>
	internal sealed class OidNameMap : Hashtable
	{
	}
}
