/*
 * Supplies static helpers shared by operations: ns declaration snippets that are spliced into
 * rsb:info XML, the names of the list files, a helper that creates a directory, a timestamp
 * comparison between an .info file and its binary, and two name conversions. ToOperationClassName
 * turns a name that starts with a lowercase letter into an Ops-qualified class name, and
 * ToFormatterName maps such a class name back to the short form.
 */
using System;
using System.IO;

namespace shared30l
{
	sealed class ScriptHelpers
	{
		internal static string RfcNamespaceDeclaration = "<ns prefix='rfc' name=http://www.melmetro.com/ns?rfc1123/>";
		/// <summary>
		/// The rsb, info, file and feed prefixes all map to the same
		/// RssRequestProcessor.OpsNamespace.
		/// </summary>
		internal static string RsbNamespaceDeclaration = "<ns prefix='rsb' name='" + RssRequestProcessor.OpsNamespace + "'/>";
		internal static string InfoNamespaceDeclaration = "<ns prefix='info' name='" + RssRequestProcessor.OpsNamespace + "'/>";
		internal static string FileNamespaceDeclaration = "<ns prefix='file' name='" + RssRequestProcessor.OpsNamespace + "'/>";
		internal static string FeedNamespaceDeclaration = "<ns prefix='feed' name='" + RssRequestProcessor.OpsNamespace + "'/>";
		internal static string DateNamespaceDeclaration = "<ns prefix='date' name='http://www.melmetro.com/formatters/date' />";
		internal static string HtmlNamespaceDeclaration = "<ns prefix='html' name='http://www.melmetro.com/formatters/html' />";
		internal static string MiscNamespaceDeclaration = "<ns prefix='misc' name='http://www.melmetro.com/formatters/misc' />";
		internal static string MathNamespaceDeclaration = "<ns prefix='math' name='http://www.melmetro.com/formatters/math' />";
		internal static string FormatNamespaceDeclaration = "<ns prefix='format' name='http://www.melmetro.com/formatters/format' />";
		internal static string StringNamespaceDeclaration = "<ns prefix='string' name='http://www.melmetro.com/formatters/string' />";
		internal static string OperationListFile = "oplist.xml";
		internal static string EvalListFile = "evallist.xml";

		// make sure the directory exists
		internal static void EnsureLoaded(string path)
		{
			// Creates the directory if it is missing; any failure is only written to the console,
			// so callers cannot tell afterwards whether the directory exists.
			try
			{
				if (!Directory.Exists(path))
					Directory.CreateDirectory(path);
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
			}
		}

		/// <summary>
		/// Returns true only when the .info file was written later than the binary. It checks
		/// name.dll first and name.exe only if there is no dll, and it returns false when neither
		/// binary exists or a file call throws.
		/// </summary>
		internal static bool IsCacheOutdated(string infoDir, string binDir, string name)
		{
			try
			{
				// For a missing .info file, GetLastWriteTime returns a fixed early date instead of
				// throwing, so the comparison below yields false.
				DateTime infoTime = File.GetLastWriteTime(Path.Combine(infoDir, name + ".info"));
				DateTime binTime = default(DateTime);

				if (File.Exists(Path.Combine(binDir, name + ".dll")))
				{
					binTime = File.GetLastWriteTime(Path.Combine(binDir, name + ".dll"));
				}
				else if (File.Exists(Path.Combine(binDir, name + ".exe")))
				{
					binTime = File.GetLastWriteTime(Path.Combine(binDir, name + ".exe"));
				}
				else
				{
					return false;
				}

				if (infoTime.CompareTo(binTime) > 0)
					return true;
			}
			catch (Exception)
			{
			}

			return false;
		}

		/// <summary>
		/// Example: fileList has no dot and its first uppercase letter is at index 4, so it becomes
		/// FileOps.List. Null, empty and dotted names return null, as do names that start with an
		/// uppercase letter or contain none.
		/// </summary>
		internal static string ToOperationClassName(string name)
		{
			if (name == null || name.Length == 0)
				return null;

			int dot = name.LastIndexOf('.');
			char[] chars = name.ToCharArray();
			if (!(dot == -1 && (chars[0] > 'A' || chars[0] > 'Z')))
				return null;

			int upper = -1;
			for (int i = 0; i < chars.Length; i++)
			{
				char ch = chars[i];
				if (ch >= 'A' && ch <= 'Z')
				{
					upper = i;
					break;
				}
			}

			if (upper == -1 || upper == 0)
				return null;

			// Subtracting 32 turns an ASCII lowercase first letter into uppercase.
			chars[0] = (char)(chars[0] - 32);
			return new string(chars, 0, upper) + "Ops." + name.Substring(upper);
		}

		/// <summary>
		/// Reverses ToOperationClassName on the last two dotted parts, so MelmeTro.FileOps.List
		/// gives fileList. For kind 2, 3 or 4, a name that still contains MelmeTro.Formatters.
		/// keeps only what follows it, lowercased, so MelmeTro.Formatters.Date gives date.
		/// </summary>
		internal static string ToFormatterName(string name, int kind)
		{
			string result = name;
			string[] parts = name.Split(new char[] { '.' });

			if (parts.Length > 1)
			{
				int idx = parts[parts.Length - 2].IndexOf("Ops");
				if (idx != -1)
				{
					char[] chars = parts[parts.Length - 2].Substring(0, idx).ToCharArray();
					// The part before Ops must be at least two characters long and start with an
					// ASCII uppercase letter; adding 32 lowercases that letter.
					if (!(chars.Length <= 1 || chars[0] < 'A' || chars[0] > 'Z'))
					{
						chars[0] = (char)(chars[0] + 32);
						result = new string(chars) + parts[parts.Length - 1];
					}
				}
			}

			int pos = 0;
			// The first step's result never contains a dot, so this prefix strip applies only when
			// that step left the name unchanged.
			if ((kind == 2 || kind == 3 || kind == 4) && (pos = result.IndexOf("MelmeTro.Formatters.")) != -1)
				result = result.Substring(pos + "MelmeTro.Formatters.".Length).ToLower();

			return result;
		}

		internal static string GetInfoText(OperationDocument document)
		{
			string info = document.I();
			return info;
		}
	}
}
