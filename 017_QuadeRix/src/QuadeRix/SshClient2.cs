using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace QuadeRix
{
	/// <summary>
	/// Calls that the hash classes and the match readers make: hash initialization and the count of
	/// a match collection. The last two arguments are not used.
	/// </summary>
	internal sealed partial class SshClient2
	{
		internal static void InitializeHash<T0>(T0 algorithm, int check1, char check2)
		{
			((HashAlgorithm)(object)algorithm).Initialize();
		}

		internal static int CountMatches<T0>(T0 matches, char check1, char check2)
		{
			return ((MatchCollection)(object)matches).Count;
		}
	}
}
