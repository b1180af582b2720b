using MelmeTro;

namespace QuadeRix
{
	internal sealed class TemplateMatcher : FileFilterBase
	{
		internal sealed class TransactionOptions {
			internal FlexibleDateTime expiry;
		}
		public bool MatchesTemplate(FileInfoWrapper file)
		{
			return MatchesPattern(TransferEventsBase.EncodeValue<string>(file.GetName(), 'ϑ', 970));
		}

		public bool IsBeforeCutoff(FileInfoWrapper file, string value)
		{
			return MatchesPattern(value);
		}

		private bool MatchesPattern(string value)
		{
			return MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(value, pattern.Value, 334, 'œ');
		}

		internal TemplateMatcher(string value)
		{
			this.pattern.Value = (value as string);
		}

		private CDataMySqlProvider.ProviderInfo pattern = new CDataMySqlProvider.ProviderInfo();
	}
}
