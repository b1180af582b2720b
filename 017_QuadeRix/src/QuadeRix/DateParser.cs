using System;
using System.Globalization;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// The last date parse of FileUtils (a mail or HTTP date whose zone is a name, or which ends in a
	/// bracketed comment) and the local file time the FTP and SFTP operations compare with the server's.
	/// </summary>
	internal partial class DateParser
	{
		/// <summary>
		/// Parses with the provider; a trailing "(comment)" is dropped and "UT"/"UTC" read as "GMT"
		/// first. Text that still does not parse throws a FormatException.
		/// </summary>
		internal static DateTime Parse(string text, IFormatProvider provider)
		{
			string value = text.Trim();
			if (value.EndsWith(")") && value.LastIndexOf('(') > 0)
			{
				value = value.Substring(0, value.LastIndexOf('(')).Trim();
			}
			if (value.EndsWith(" UT") || value.EndsWith(" UTC"))
			{
				value = value.Substring(0, value.LastIndexOf(' ')) + " GMT";
			}
			return DateTime.Parse(value, provider, DateTimeStyles.AllowWhiteSpaces);
		}

		/// <summary>The local time the file at path was last written.</summary>
		internal static DateTime GetFileTime(string path, char key1, char key2)
		{
			return File.GetLastWriteTime(path);
		}
	}
}
