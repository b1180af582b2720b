/*
 * Path filter that accepts a name only when a check on an EntryInfo rebuilt from that name returns
 * true and the name matches a stored pattern. The pattern defaults to "*" unless the constructor
 * is given one.
 */
namespace EltaFen
{
	internal sealed class GlobMatcher : IPathFilter
	{
		private Utf8StringValue.ContentHolder pattern;

		public GlobMatcher()
		{
			pattern = new Utf8StringValue.ContentHolder();
			pattern.Content = "*";
		}

		public GlobMatcher(string value) : this()
		{
			pattern.Content = value;
		}

		public bool Matches(EntryInfo info, string name)
		{
			EntryInfo entry = new EntryInfo(info.Z(), name);
			return entry.nn() && ValueConverter.dJ(name, pattern.Content);
		}

		internal sealed class MatchSetting
		{
			internal string Key;
			internal int Priority;
			internal string Description;
			internal string Value;

			internal MatchSetting()
			{
			}
		}
	}
}
