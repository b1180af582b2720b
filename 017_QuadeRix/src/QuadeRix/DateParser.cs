using System;

namespace QuadeRix
{
	/// <summary>
	/// The file time and date parsing calls that the transfer sessions and file helpers make.
	/// </summary>
	internal sealed class DateParser
	{
		/// <summary>The last write time of the file at path; the keys are not used.</summary>
		internal static DateTime GetFileTime<T0>(T0 path, char key1, char key2) where T0 : class
		{
			return System.IO.File.GetLastWriteTime((string)(object)path);
		}

		internal static DateTime Parse(string text, IFormatProvider provider)
		{
			return DateTime.Parse(text, provider);
		}
	}
}
