// Stand-in for the ODBC provider's schema metadata (the resource OdbcMetaData.xml of .NET Framework's
// System.Data), which Mono's System.Data does not ship: without it every OdbcConnection.GetSchema
// fails ("Value cannot be null. Parameter name: xmlStream"). Supply hands Mono's own ODBC metadata
// factory the collections the DbOps operations ask for, Tables and Views, which the factory fills
// through the driver's SQLTables. Where the resource is there, nothing is done.
using System.IO;
using System.Reflection;
using System.Text;

namespace System.Data.Odbc
{
    internal static class OdbcMetaDataResource
    {
        private const string Xml = "<MetaData>" +
            "<MetaDataCollections><CollectionName>Tables</CollectionName><NumberOfRestrictions>3</NumberOfRestrictions><NumberOfIdentifierParts>3</NumberOfIdentifierParts><PopulationMechanism>PrepareCollection</PopulationMechanism></MetaDataCollections>" +
            "<MetaDataCollections><CollectionName>Views</CollectionName><NumberOfRestrictions>3</NumberOfRestrictions><NumberOfIdentifierParts>3</NumberOfIdentifierParts><PopulationMechanism>PrepareCollection</PopulationMechanism></MetaDataCollections>" +
            "</MetaData>";

        /// <summary>
        /// Gives an open ODBC connection's pool group a metadata factory when it has none and the
        /// framework cannot make one.
        /// </summary>
        internal static void Supply(IDbConnection connection)
        {
            OdbcConnection odbc = connection as OdbcConnection;
            Assembly data = typeof(OdbcConnection).Assembly;
            if (odbc == null || data.GetManifestResourceInfo("System.Data.Odbc.OdbcMetaData.xml") != null)
                return;
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            object group = typeof(OdbcConnection).GetProperty("PoolGroup", flags).GetValue(odbc, null);
            PropertyInfo factory = group.GetType().GetProperty("MetaDataFactory", flags);
            if (factory.GetValue(group, null) != null)
                return;
            object[] args = { new MemoryStream(Encoding.UTF8.GetBytes(Xml)), odbc.ServerVersion, odbc.ServerVersion, odbc };
            factory.SetValue(group, Activator.CreateInstance(data.GetType("System.Data.Odbc.OdbcMetaDataFactory", true), flags, null, args, null), null);
        }
    }
}
