namespace QuadeRix
{
    internal sealed partial class ConnectorInfo
    {
        /// <summary>The SSH client the intro page's session keeps (pg_intro.rst).</summary>
        internal sealed class Holder {
            internal SecureShellClient2 Value;
        }
    }
}
