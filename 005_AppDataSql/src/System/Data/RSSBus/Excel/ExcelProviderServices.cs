/*
 * Supplies the provider services that turn Entity Framework command trees into the provider's own
 * commands. CreateDbCommandDefinition builds a command through CreateCommand, which asks
 * SqlGenerator for the text, the command type and any generated parameters. It then adds one
 * parameter per tree parameter and one per generated parameter, and the command is wrapped in a
 * definition. The manifest token and the manifest are fixed values that ignore the connection and
 * the version hint.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using App.Data.Sql;

namespace System.Data.RSSBus.Excel
{
    public class ExcelProviderServices : DbProviderServices
    {
        /// <summary>
        /// The class holds no other fields, so this shared instance carries no per-call state.
        /// </summary>
        public static readonly ExcelProviderServices Instance = new ExcelProviderServices();

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest,
                                                                         DbCommandTree commandTree)
        {
            var command = CreateCommand(manifest, commandTree);
            // The inherited helper wraps the finished command in a command definition.
            DbCommandDefinition commandDefinition = CreateCommandDefinition(command);

            return commandDefinition;
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "Excel";
        }

        protected override DbProviderManifest GetDbProviderManifest(string versionHint)
        {
            return ExcelManifests.Instance;
        }        

        private DbCommand CreateCommand(DbProviderManifest manifest, DbCommandTree commandTree)
        {
            if (manifest == null) throw new ArgumentNullException("manifest");
            if (commandTree == null) throw new ArgumentNullException("commandTree");

            ExcelCommand command = new ExcelCommand();

            List<Parameter> parameters = new List<Parameter>();
            CommandType commandType;
            // GenerateCommand returns the text, reports the command type through the out argument
            // and appends any parameters it creates to the list, which is checked below.
            command.CommandText = SqlGenerator.GenerateCommand(commandTree, parameters, out commandType);
            command.CommandType = commandType;

            // Tree parameters are added under their bare names with Input direction and
            // DBNull.Value; no argument value is bound here.
            foreach (KeyValuePair<string, TypeUsage> queryParameter in commandTree.Parameters)
            {
                ExcelParameter p = CreateSqlParameter(queryParameter.Key, queryParameter.Value,
                                                                        ParameterDirection.Input, DBNull.Value);
                command.Parameters.Add(p);
            }

            if ((parameters != null) && (0 < parameters.Count))
            {
                // Generated parameters are allowed only for insert, update and delete trees. Any
                // other tree that produced them raises InvalidOperationException.
                if (!(commandTree is DbInsertCommandTree || commandTree is DbUpdateCommandTree || commandTree is DbDeleteCommandTree))
                {
                    throw new InvalidOperationException("SQL generation not permitted for SELECT statements");   
                }
                foreach (Parameter parameter in parameters)
                {
                    ExcelParameter sqlParameter = new ExcelParameter();
                    // Generated names get an "@" prefix, unlike the tree parameters added above.
                    sqlParameter.ParameterName = "@" + parameter.Name;
                    sqlParameter.Value = parameter.Value;
                    // Size is read as a direction code: 0 gives Input, 1 gives Output and 2 gives
                    // InputOutput. Any other value leaves Direction as the new parameter had it.
                    switch(parameter.Size)
                    {
                        case 0:
                            sqlParameter.Direction= ParameterDirection.Input;
                            break;
                        case 1:
                            sqlParameter.Direction = ParameterDirection.Output;
                            break;
                        case 2:
                            sqlParameter.Direction = ParameterDirection.InputOutput;
                            break;
                    }
                    sqlParameter.DbType = TypeMapper.ToDbType(TypeMapper.ResolveType(parameter.Source));
                    command.Parameters.Add(sqlParameter);
                }
            }

            return command;
        }

        private ExcelParameter CreateSqlParameter(string name, TypeUsage type,
            ParameterDirection mode, Object value)

        {
            ExcelParameter p = new ExcelParameter();
            p.ParameterName = name;
            p.Value = value;
            p.Direction = mode;

            return p;
        }
    }
}
