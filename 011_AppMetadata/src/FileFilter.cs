/*
 * Accepts a child name only when it names a file under the parent and fits the wildcard pattern
 * case-insensitively; the default pattern "*" accepts every file.
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class FileFilter : IItemFilter
	{
		private string pattern = "*";

		public FileFilter()
		{
		}

		public FileFilter(string pattern)
		{
			this.pattern = pattern;
		}

		public bool MatchesFile(FileEntry2 parent, string name)
		{
			FileEntry2 entry = new FileEntry2(parent.GetPath(), name);
			bool matches = entry.IsFile() && WebUtils.MatchesIgnoreCase(name, pattern);
			return matches;
		}
	}
}
