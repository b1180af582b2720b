namespace QuadeRix
{
	internal sealed class PathFilter : ICutoffChecker
	{
		private CDataMySqlProvider.ProviderInfo pattern = null;

		public PathFilter()
		{
			pattern = new CDataMySqlProvider.ProviderInfo();
			pattern.Value = "*";
		}

		public PathFilter(string mask)
		{
			pattern = new CDataMySqlProvider.ProviderInfo();
			pattern.Value = "*";
			pattern.Value = mask;
		}

		public bool IsBeforeCutoff(FileInfoWrapper file, string name)
		{
			FileInfoWrapper entry = new FileInfoWrapper(file.GetPath(), name);
			return entry.IsFile() && RsbUtilities.EqualsInvariant(name, pattern.Value);
		}
	}
}
