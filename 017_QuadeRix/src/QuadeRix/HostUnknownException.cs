using System;
using System.Globalization;

namespace QuadeRix
{
	/// <summary>
	/// Thrown when a host name yields no address. It also holds the number parsing call of the
	/// cell and value readers.
	/// </summary>
	internal sealed class HostUnknownException : Exception
	{
		internal HostUnknownException() : base("Host unknown.")
		{
		}

		/// <summary>double.TryParse with the given styles and format; the last two arguments are not used.</summary>
		internal static bool TryParseDouble<T0, T1>(T0 text, NumberStyles styles, T1 provider, ref double result, int check1, int check2)
		{
			return double.TryParse((string)(object)text, styles, (IFormatProvider)(object)provider, out result);
		}
	}
}
