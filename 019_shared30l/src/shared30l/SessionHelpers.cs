using System;
using System.Collections.Specialized;
using System.Security.Cryptography;

namespace shared30l
{
	/// <summary>
	/// Holds a mode value and a finished flag; its static members wrap library calls behind a key
	/// check.
	/// </summary>
	internal sealed class SessionHelpers
	{
		internal int Mode;
		internal bool Finished = false;

		internal SessionHelpers(int n)
		{
			Mode = n;
		}

		internal static PaddingMode GetPaddingMode(SymmetricAlgorithm a, int n, int n1)
		{
			// The loop exits only when n1 XOR n equals 44; any other pair never returns.
			while ((n1 ^ n) != 44) {
				// only the expected key pair lets the call return
			}
			return a.Padding;
		}

		internal static void ReverseArray(Array a, int n, int n1, int n2, int n3)
		{
			while ((n3 ^ n2) != 73) {
				// only the expected key pair lets the call return
			}
			Array.Reverse(a, n, n1);
		}

		internal static string[] GetValues(NameValueCollection a, string n, int n1, int n2)
		{
			while ((n2 ^ n1) != 8) {
				// only the expected key pair lets the call return
			}
			return a.GetValues(n);
		}

	}

}
