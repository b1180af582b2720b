/*
 * Static forwarders over Convert.ToInt32, string.Concat, StringBuilder.Append, DateTime.ParseExact
 * and Directory.Exists.
 */
using System;
using System.Text;

namespace XmlOpsu 
{
	internal sealed class StringHelpers : HttpSettingsBase 
	{
		public StringHelpers() { }
		/// <summary>
		/// Convert.ToInt32 accepts only base 2, 8, 10 or 16. ParseInt("ff", 16) gives 255, and
		/// "7fffffff" in base 16 gives int.MaxValue.
		/// </summary>
		internal static int ParseInt(string value, int fromBase, int key1, int key2) 
		{
			return System.Convert.ToInt32(value, fromBase);
		}
		internal static string Concatenate(object[] values, int key1, int key2) 
		{
			return string.Concat(values);
		}
		internal static System.Text.StringBuilder AppendLong(System.Text.StringBuilder builder, 
			long value, int key1, int key2) 
		{
			return builder.Append(value);
		}
		internal static string ConcatThree(object first, object second, object third, int key1, int key2) 
		{
			return string.Concat(first, second, third);
		}
		/// <summary>
		/// ParseExact succeeds if text matches any one of formats, and throws FormatException when
		/// none matches.
		/// </summary>
		internal static System.DateTime ParseDateExact(string text, string[] formats, 
			System.IFormatProvider provider, System.Globalization.DateTimeStyles styles, int key1, 
			int key2) 
		{
			return System.DateTime.ParseExact(text, formats, provider, styles);
		}
		/// <summary>
		/// Directory.Exists returns false rather than throwing for a null or invalid path.
		/// </summary>
		internal static bool DirectoryExists(string path, int key1, int key2) 
		{
			return System.IO.Directory.Exists(path);
		}
	}
}
