using System;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Holds the byte append that Formattersu.TextBuilder calls.
	/// </summary>
	public class endswith
	{
		internal static void I<T0>(T0 builder, byte value, int key, char check)
		{
			((System.Text.StringBuilder)(object)builder).Append(value);
		}
	}
}
