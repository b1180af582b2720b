using System;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Reads one character of a text for the Formattersu parsers.
	/// </summary>
	public class CharAccessor
	{
		internal static char r<T0>(T0 text, int index, char key, int check) where T0 : class
		{
			return ((string)(object)text)[index];
		}
	}
}
