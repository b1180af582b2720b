/*
 * Declares an internal helper built from a name and a value, with configure, enable and attach
 * methods; every body shown is empty, so no call changes any state.
 */
namespace App.Metadata
{
    using System.Data.Common;
    using System.Runtime.CompilerServices;
    using System.Security.Permissions;
    using MelmeTro;

    internal sealed class ConnectionHelper
    {
        public ConnectionHelper(string name, string value)
        {
        }

        public void Configure(string name, SchemaBuilder builder)
        {
        }

        public void SetEnabled(bool enabled)
        {
        }

        public void Attach(ProviderBase provider, RSBContext context)
        {
        }
    }
}
