/*
 * Registers the Oracle dialect under the System.Data.OracleClient name; only the reported provider
 * name and the type CreateInstance returns differ from OracleProvider.
 */
namespace QuadeRix
{
    internal sealed class OracleClientProvider : OracleProvider
    {
        public const string OracleClientAssemblyName = "System.Data.OracleClient";

        public OracleClientProvider()
        {
        }

        public override string ProviderName()
        {
            return OracleClientAssemblyName;
        }

        protected internal override DatabaseProvider CreateInstance()
        {
            return new OracleClientProvider();
        }
    }
}
