/*
 * Item matcher that accepts an entry only when the path formed from the parent's path and the
 * entry name is a directory and the name matches the glob pattern. The pattern is "*" unless the
 * constructor sets one. ClearList empties an ArrayList.
 */
using System.Collections;
using MelmeTro;
using MelmeTro.FeedOps.Union;

namespace shared30l
{
	internal sealed class FolderFilter: IItemMatcher
    {
        private string pattern = "*";
        public bool Matches(IndexFinder parent, string name)
        {
            IndexFinder entry = new IndexFinder(parent.GetPath(), name);
            return entry.IsDirectory() && GlobMatcher.IsMatch(name, this.pattern);
        }
        public FolderFilter(string pattern)
        {
            this.pattern = pattern;
        }

        public FolderFilter()
        {
        }

        internal static void ClearList(ArrayList list, int a, int b)
        {
            list.Clear();
        }
    }
}
