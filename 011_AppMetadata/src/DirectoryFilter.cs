/*
 * Accepts a child name only when it names a directory under the parent and fits the wildcard
 * pattern case-insensitively; the default pattern "*" accepts every directory.
 */
namespace App.Metadata
{
	using MelmeTro;

	internal sealed class DirectoryFilter : IItemFilter
	{
		private string pattern = "*";

		public DirectoryFilter()
		{
		}

		public DirectoryFilter(string pattern)
		{
			this.pattern = pattern;
		}

		public bool MatchesDirectory(FileEntry2 parent, string name)
		{
			FileEntry2 entry = new FileEntry2(parent.GetPath(), name);
			bool matches = entry.IsDirectory() && WebUtils.MatchesIgnoreCase(name, pattern);
			return matches;
		}
	}
}
