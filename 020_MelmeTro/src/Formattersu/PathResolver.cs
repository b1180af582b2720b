/*
 * Replaces a leading environment-folder placeholder in a path with that special folder's location.
 * The placeholder table is built once, under a lock, on the first call with a non-empty path, and
 * is shared by later calls. Matching uses a normalized copy of the path, while the remainder is
 * cut from the original. Empty, unmatched or unresolvable paths come back unchanged.
 */
using System;
namespace Formattersu
{
	public class PathResolver
	{
        /// <summary>
        /// Shared across all calls; stays null until the first non-empty path builds it.
        /// </summary>
        private static ItemList<EnvironmentFolderEntry> folders;
        private readonly static object SyncRoot = new object();
		public static string ResolvePath(string path) 
		{
			if ( FormatterUtil.IsNullOrEmpty(path) )
			{
				return path;
            }
            lock(SyncRoot)
            {
                if (folders == null)
                {
                    folders = new ItemList<EnvironmentFolderEntry>();
                    folders.Add(new EnvironmentFolderEntry("%APPDATA%", System.Environment.SpecialFolder.ApplicationData));
                    folders.Add(new EnvironmentFolderEntry("%PROGRAMFILES%",  System.Environment.SpecialFolder.ProgramFiles));
                }
            }
            string normalizedPath = (string)(Object)MelmeTro.Formatters.iftrue.NormalizeText<string>(path, 'Ƿ', 408);
            ListEnumerator<EnvironmentFolderEntry> entries = (ListEnumerator<EnvironmentFolderEntry>)folders.CreateEnumerator();
            try
            {
                while (entries.MoveNext())
                {
                    EnvironmentFolderEntry entry = (EnvironmentFolderEntry)entries.Current;
                    // Entries are tried in insertion order and the first match returns, so
                    // %APPDATA% is checked before %PROGRAMFILES%.
                    if (MelmeTro.Formatters.lfind.StartsWithOrEquals<string, string>(normalizedPath, entry.Variable, 289, 257))
                    {
                        // The remainder comes from the original path, not the normalized copy,
                        // skipping as many characters as the placeholder has.
                        string relativePath = EncodingHelper.GetToken(path, MelmeTro.Formatters.highlight.GetStringLength<string>(entry.Variable, 982, 973));

                        if (MelmeTro.Formatters.highlight.GetStringLength<string>((object)relativePath as string, 172, 183) > 0)
                        {
                            // Only one leading separator is dropped, because the join below
                            // inserts its own.
                            if (MelmeTro.Formatters.CharAccessor.r<string>(relativePath, 0, '˝', 722) == '/' || MelmeTro.Formatters.CharAccessor.r<string>(relativePath, 0, '̰', 831) == '\\') relativePath = EncodingHelper.GetToken(relativePath, 1);
                        }
                        object result;
                        object folderPath = MelmeTro.Formatters.xmldecode.Y(entry.Folder, 583, 'Ⱥ');
                        if ( FormatterUtil.IsNullOrEmpty((string)folderPath) )
                        {
                            return path;
                        }
                        // A folder ending in a separator has it trimmed first, so the join never
                        // doubles it at the seam.
                        result = TrimTrailingSeparator(folderPath as string) + FileReference.SeparatorString() + relativePath;
                        return (String)(result);
                    }
                }
            }
            finally
            {
                // Runs on every exit, including the early returns from inside the loop.
                if (entries != null)
                {
                    ((IDisposable)entries).Dispose();
                }
            }
            return path;
        }
        private static string TrimTrailingSeparator(string path)
        {
            if (MelmeTro.Formatters.islower.MatchesSuffix<string, string>(path, "/", 30, 81) || MelmeTro.Formatters.islower.MatchesSuffix<string, string>(path, "\\", 74, 5))
            {
                path = EncodingHelper.Substring(path, 0, MelmeTro.Formatters.highlight.GetStringLength<string>(path, 737, 762) - 1);
            }
            return (String)path;
        }
	}
	/// <summary>
	/// Pairs placeholder text with the special folder it expands to.
	/// </summary>
	internal sealed class EnvironmentFolderEntry
	{
		public readonly string Variable;
		public readonly System.Environment.SpecialFolder Folder;
		public EnvironmentFolderEntry(string variable,System.Environment.SpecialFolder folder) 
		{ 
			this.Variable = variable; 
			this.Folder = folder;
		}
	}

}
