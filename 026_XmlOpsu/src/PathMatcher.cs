/*
 * Holds a location, label, base path and target. It tests whether a given string names this entry
 * by comparing it to Target, to Location, or to BasePath joined with Location.
 */
namespace XmlOpsu
{
	internal sealed class PathMatcher
	{
		public string Location;

		public string Label;

		public string BasePath;

		public string Target;

		public PathMatcher()
		{
			this.Location = "";
			this.Label = "";
			this.BasePath = "";
			this.Target = "";
		}

		public PathMatcher(string location)
		{
			this.Location = location;
			this.Label = "";
			this.BasePath = "";
			// The one-argument form makes Target equal to Location, so both comparisons match the
			// same value.
			this.Target = location;
		}

		public PathMatcher(string label, string location, string basePath, string target)
		{
			this.Location = location;
			this.Label = label;
			this.BasePath = basePath;
			this.Target = target;
		}

		public string BuildFullPath()
		{
			string path = this.Location;
			// No separator is added when BasePath is empty or when MatchSuffixOrContains reports a
			// match against "/".
			bool skipSeparator = CryptoProvider.GetStringLength(this.BasePath, 427, 456) <= 0 || StringMatchHelper.MatchSuffixOrContains(this.BasePath, "/", 476, 425);
			if (!skipSeparator)
			{
				path = ErrorFormatter.Concat("/", path, 881, 856);
			}
			path = this.BasePath + path;

			return path;
		}

		public bool Matches(string value)
		{
			bool matches = ArrayHelper.TextEquals(this.Target, value) || ArrayHelper.TextEquals(this.Location, value) || ArrayHelper.TextEquals(value, this.BuildFullPath());
			return matches;
		}
	}
}
