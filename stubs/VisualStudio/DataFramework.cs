// Stand-in for Visual Studio's data designer framework (Microsoft.VisualStudio.Data.Framework and
// .Services), which no package serves; Visual Studio itself is the host that calls a provider's
// comparer. Equals parses both connection strings into property sets and asks the provider's
// AreEquivalent, as the host does.
using System.Data.Common;

namespace Microsoft.VisualStudio.Data.Services
{
    public interface IVsDataConnectionProperties
    {
        object this[string propertyName] { get; }
    }
}

namespace Microsoft.VisualStudio.Data.Services.SupportEntities
{
}

namespace Microsoft.VisualStudio.Data.Framework
{
    using Microsoft.VisualStudio.Data.Services;

    public abstract class DataConnectionEquivalencyComparer
    {
        private class ConnectionProperties : IVsDataConnectionProperties
        {
            private readonly DbConnectionStringBuilder _builder = new DbConnectionStringBuilder();

            public ConnectionProperties(string connectionString) { _builder.ConnectionString = connectionString; }

            public object this[string propertyName]
            {
                get { object value; return _builder.TryGetValue(propertyName, out value) ? value : null; }
            }
        }

        public bool Equals(string connectionString1, string connectionString2)
        {
            return AreEquivalent(new ConnectionProperties(connectionString1), new ConnectionProperties(connectionString2));
        }

        protected abstract bool AreEquivalent(IVsDataConnectionProperties connectionProperties1, IVsDataConnectionProperties connectionProperties2);
    }
}
