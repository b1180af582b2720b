using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;

namespace App.Data.Sql
{
    /// <summary>
    /// The generic command-tree SQL generator: hands the tree to the SQL generator of the
    /// framework's Entity Framework (System.Data.Entity, the SqlClient provider services with its
    /// SQL Server 2008 manifest), and returns its command text, parameters and command type.
    /// </summary>
    internal static class HandlerContext
    {
        internal static string GenerateSql(DbCommandTree tree, out List<DbParameter> parameters, out CommandType commandType)
        {
            DbProviderServices services = DbProviderServices.GetProviderServices(System.Data.SqlClient.SqlClientFactory.Instance.CreateConnection());
            DbCommand command = services.CreateCommandDefinition(services.GetProviderManifest("2008"), tree).CreateCommand();
            parameters = new List<DbParameter>();
            foreach (DbParameter parameter in command.Parameters)
                parameters.Add(parameter);
            commandType = command.CommandType;
            return command.CommandText;
        }
    }
}
