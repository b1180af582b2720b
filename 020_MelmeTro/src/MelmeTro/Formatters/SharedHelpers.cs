using System;
using System.Text;

namespace MelmeTro.Formatters
{
	// The helpers that the Formattersu classes call on formatters whose other members stand in
	// 009_FormulaEngine (stringformatters.cs, utcnow.cs, urldecode.cs) and 006_App (fileexists.cs).
	// Each class is partial: those files hold its other part.

	public partial class tofiletime
	{
		internal static void I<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int key, char check)
		{
			Array.Copy((Array)(object)source, sourceIndex, (Array)(object)destination, destinationIndex, length);
		}
	}

	public partial class rsubstring
	{
		internal static void V<T0>(T0 builder, char value, int key, int check)
		{
			((StringBuilder)(object)builder).Append(value);
		}
	}

	public partial class s3link
	{
		internal static bool u<T0>(T0 path, int key, int check) where T0 : class
		{
			return System.IO.Directory.Exists((string)(object)path);
		}
	}

	public partial class utcnow
	{
		internal static string V<T0>(T0 version, char key, int check)
		{
			return version.ToString();
		}
	}

	public partial class urldecode
	{
		internal static string t<T0, T1>(T0 first, T1 second, char key, int check)
		{
			return string.Concat(first, second);
		}
	}

	public partial class fileexists
	{
		internal static bool o<T0>(T0 info, int key, int check) where T0 : System.IO.FileSystemInfo
		{
			return info.Exists;
		}
	}
}
