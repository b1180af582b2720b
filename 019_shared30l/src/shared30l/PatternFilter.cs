/*
 * Item matcher that accepts an entry only when the path built from the parent's path and the name
 * is a file and the name matches the glob pattern, which is "*" by default. Three static helpers
 * each wrap a single member access: the current extension of an X509 enumerator, a response's
 * status description, and an exception's details.
 */
using System.Web;
using System.Security.Cryptography.X509Certificates;
using MelmeTro;

namespace shared30l
{
	internal sealed class PatternFilter: IItemMatcher
	{
		private string pattern = "*";
		public bool Matches(IndexFinder parent, string name)
		{
			IndexFinder entry = new IndexFinder(parent.GetPath(), name);
			return entry.IsFile() && GlobMatcher.IsMatch(name, this.pattern);
		}
		public PatternFilter(string pattern)
		{
			this.pattern = pattern;
		}

		public PatternFilter()
		{}

		internal static X509Extension GetCurrentExtension(X509ExtensionEnumerator enumerator, int a, int b)
		{
			return enumerator.Current;
		}

		internal static void SetStatusDescription(HttpResponse response, string description, int a, int b)
		{
			response.StatusDescription = description;
		}

		internal static void SetExceptionDetails(RSBException exception, string details, int a, int b)
		{
			exception.SetDetails(details);
		}
	}
}
