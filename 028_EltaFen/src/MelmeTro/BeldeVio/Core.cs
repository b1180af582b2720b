/*
 * Keeps a cache directory in step with compiled modules and holds shared namespace-declaration and
 * file-name strings. isCacheValid treats a module's cache as fresh only while its ".info" file is
 * newer than the module's .dll or .exe. Both directories are joined to the module name by plain
 * concatenation, so each must already end with a separator.
 */
using System;
using System.IO;
using System.Web;  
using System.Web.Caching;      
using MelmeTro;
using BeldeVioClass = MelmeTro.BeldeVio;

using System.Runtime.CompilerServices;


namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Summary description for Core.
	/// </summary>
	internal sealed class Core
	{
		/// <summary>
		/// Creates the directory only when it is absent; any exception is printed to the console
		/// and swallowed, so the caller gets no sign of failure.
		/// </summary>
		internal static void createCacheDir(string dir)
		{
			try
			{
				if(!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
			}
			catch(Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		/// <summary>
		/// Returns true only when the ".info" file was written strictly later than the module; e.g.
		/// info at 10:05 and dll at 10:00 gives true, equal times give false. A missing module or
		/// any exception gives false.
		/// </summary>
		internal static bool isCacheValid(string cdir, string ldir, string modName)
		{
			try
			{
				// FileInfo reports a fixed earliest time for a missing file instead of throwing,
				// so an absent ".info" file loses the comparison and the cache counts as invalid.
				DateTime cdirTime = new FileInfo(cdir + modName + ".info").LastWriteTime;
			
				DateTime ldirTime = new DateTime();

				// The .dll is checked first, so the .exe is consulted only when no .dll exists.
				if(File.Exists(ldir + modName + ".dll"))
					ldirTime = new FileInfo(ldir + modName + ".dll").LastWriteTime;
				else if(File.Exists(ldir + modName + ".exe"))
					ldirTime = File.GetLastWriteTime(Path.Combine(ldir, modName + ".exe"));
				else
					return false;

				if(cdirTime.CompareTo(ldirTime) > 0)
					return true;
			}
			catch(Exception){}
			return false;
		}

		
		internal static string getValidInfo(RSBIInfo info)
		{
			string str = info.Info();
			return str;
		}

		internal static string RFC1123NS = "<ns prefix='rfc' name=http://www.syndication.example/ns?rfc1123/>";

		/// <summary>
		/// The rsb, info, file and feed prefixes all map to the same namespace name.
		/// </summary>
		internal static string NS = "<ns prefix='rsb' name='http://www.syndication.example/ns?BeldeVio/v2/'/>";
		internal static string NSINFO = "<ns prefix='info' name='http://www.syndication.example/ns?BeldeVio/v2/'/>";
		internal static string FILENS = "<ns prefix='file' name='http://www.syndication.example/ns?BeldeVio/v2/'/>";
		internal static string FEEDNS = "<ns prefix='feed' name='http://www.syndication.example/ns?BeldeVio/v2/'/>";

		internal static string FDATENS = "<ns prefix='date' name='http://www.syndication.example/formatters/date' />";
		internal static string FHTMLNS = "<ns prefix='html' name='http://www.syndication.example/formatters/html' />";
		internal static string FMISCNS = "<ns prefix='misc' name='http://www.syndication.example/formatters/misc' />";
		internal static string FMATHNS = "<ns prefix='math' name='http://www.syndication.example/formatters/math' />";
		internal static string FFORMATNS = "<ns prefix='format' name='http://www.syndication.example/formatters/format' />";
		internal static string FSTRINGNS = "<ns prefix='string' name='http://www.syndication.example/formatters/string' />";
		
		internal static string OPLIST = "oplist.xml";
		internal static string EVALLIST = "evallist.xml";

	}
}
