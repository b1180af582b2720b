/*
 * Path filter that keeps a pattern defaulting to "*" and accepts a name only when nH on the
 * rebuilt entry returns true and dJ matches the name against the pattern.
 */
namespace EltaFen
{
	internal sealed class WildcardMatcher : IPathFilter
	{
		private Utf8StringValue.ContentHolder pattern;

		public WildcardMatcher()
		{
			pattern = new Utf8StringValue.ContentHolder();
			pattern.Content = "*";
		}

		public WildcardMatcher(string value) : this()
		{
			pattern.Content = value;
		}

		public bool Matches(EntryInfo info, string name)
		{
			EntryInfo entry = new EntryInfo(info.Z(), name);
			return entry.nH() && ValueConverter.dJ(name, pattern.Content);
		}
	}
}
