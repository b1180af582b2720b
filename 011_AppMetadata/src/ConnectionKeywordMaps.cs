/*
 * Three static tables map strings to integers and are shared across the assembly; nothing in this
 * class fills them.
 */
using System.Collections.Generic;

namespace App.Metadata
{
	internal sealed class ConnectionKeywordMaps
	{
		internal static Dictionary<string, int> ConnectionKeywords;
		internal static Dictionary<string, int> ProviderKeywords;
		internal static Dictionary<string, int> ValueKeywords;
	}
}
