/*
 * Reuses every ACE OLE DB mapping, changing only the reported provider name and the type
 * CreateInstance builds.
 */
namespace QuadeRix
{
	internal sealed class JetOleDbDialect : AceOleDbDialect
	{
		public const string JetProviderName = "Microsoft.Jet.OLEDB.4.0";
		public override string ProviderName()
		{
			return JetProviderName as string;
		}
		protected internal override DatabaseProvider CreateInstance()
		{
			return (DatabaseProvider)new JetOleDbDialect();
		}
	}
}
