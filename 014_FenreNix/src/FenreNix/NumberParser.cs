using System.Globalization;

namespace FenreNix
{
	/// <summary>
	/// A boxed int: W parses a decimal number (throwing FormatException on anything else), y
	/// gives the value held.
	/// </summary>
	internal sealed class NumberParser
	{
		private readonly int value;

		internal NumberParser(int value)
		{
			this.value = value;
		}

		internal static int W(string text)
		{
			return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		internal int y()
		{
			return value;
		}
	}
}
