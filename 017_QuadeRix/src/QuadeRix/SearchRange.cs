using System;

namespace QuadeRix
{
	/// <summary>
	/// Splits a text at any of the given characters; an instance is the index range of a binary
	/// search, from 0 to an inclusive high bound.
	/// </summary>
	internal sealed class SearchRange
	{
		private int low;
		private int high;

		internal SearchRange(int high)
		{
			this.high = high;
		}

		/// <summary>The middle index, or -1 once the range is empty.</summary>
		internal int Middle()
		{
			return high < low ? -1 : (low + high) / 2;
		}

		internal int GetLow()
		{
			return low;
		}

		internal int GetHigh()
		{
			return high;
		}

		/// <summary>Frees a certificate context the native store handed out.</summary>
		internal static void FreeCertificate(IntPtr certContext, int key1, int key2)
		{
			nsoftware.Sys.Internal.Public.WinSSL.CertFreeCertificateContext(certContext);
		}

		/// <summary>Below keeps the part left of index, else the part right of it.</summary>
		internal void Narrow(int index, bool below)
		{
			if (below)
				high = index - 1;
			else
				low = index + 1;
		}

		internal static string[] SplitText<T0>(T0 text, char[] separators, StringSplitOptions options, int key1, int key2) where T0 : class
		{
			return (text as string).Split(separators, options);
		}
	}
}
