/*
 * Accepts a named entry of a directory only when the PathResolver Ec check on the combined path
 * passes and WildcardMatcher.xH accepts the name against the pattern, which defaults to "*". The
 * && operator skips the pattern test when Ec fails.
 */
using System;

namespace shared30E
{
	internal sealed class FileFilter : FileFilterBase
	{
		private string pattern = "*";

		public FileFilter()
		{
		}

		public FileFilter(string pattern)
		{
			this.pattern = pattern;
		}

		public bool MatchesFilter(PathResolver directory, string name)
		{
			Object entry;
			entry = new PathResolver(directory.ER(), name);
			bool matches;
			matches = (entry as PathResolver).Ec() && WildcardMatcher.xH(name, pattern);
			return matches;
		}

		internal static void CloseReader<T0>(T0 reader, char key1, short key2) where T0 : System.IO.TextReader
		{
			reader.Close();
		}

		internal static int GetChainCount(nint chain, short key1, short key2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainCount(chain);
		}
	}
}
