#define TRACE
using System.Collections.Generic;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Diagnostics;
using System.Linq;
using System.Data.Common;
using SysData = System.Data;
using System;
using System.Text;

namespace SqliteCommandTrees
{
    /// <summary>
    /// This class is the core of the query translation.  It uses query trees
    /// and supplied metadata to determine the appropriate SQL for a query.
    /// </summary>
    internal sealed class SqlGenerator
    {
        /// <summary>
        /// This is the primary function for managing conversion to SQL.
        /// </summary>
        internal static string GenerateSql(DbCommandTree node, List<ProviderManifest> manifests, out SysData.CommandType commandType)
        {
            commandType = SysData.CommandType.Text;
            SqlBlock[] stmt = null;

            // This path returns before the try block, so its failures are not traced by the
            // handler below.
            if (new CommandFeatureChecker().RequiresDirectSql(node))
            {
                List<DbParameter> vars = null;
                string commandText = CommandTextBuilder.GenerateSql(node, out vars, out commandType);
                return new RawSql(commandText).ToSql();
            }

            try
            {
                // These are independent checks, not an else chain. If no tree type matches, stmt
                // stays null and the NotSupportedException below is raised.
                if (node is DbQueryCommandTree)
                    stmt = MapToSql((DbQueryCommandTree)node, manifests, out commandType);

                if (node is DbInsertCommandTree)
                    stmt = new ModificationSqlVisitor().GenerateInsert((DbInsertCommandTree)node);

                if (node is DbDeleteCommandTree)
                    stmt = new ModificationSqlVisitor().GenerateDelete((DbDeleteCommandTree)node);

                if (node is DbUpdateCommandTree)
                    stmt = new ModificationSqlVisitor().GenerateUpdate((DbUpdateCommandTree)node);

                if (node is DbFunctionCommandTree)
                    stmt = MapToSql((DbFunctionCommandTree)node, out commandType);

                if (stmt == null || stmt.Length == 0)
                    throw new NotSupportedException("SQL Generation for " + node + " statements not supported yet");

                var output = SqlBlock.ToSql(stmt);
                Trace.WriteLine(output);

                return output;
            }
            catch (Exception ex)
            {
                string message = "Error generating SQL for command tree of type " + node;
                message = message + "\r\n. Exception was: " + ex.ToString();
                Trace.WriteLine(message);
                // A bare throw keeps the original stack trace. The NotSupportedException above is
                // also traced here before it propagates.
                throw;
            }
        }

        /// <summary>
        /// Generates the command text for a command tree with the generic command text builder.
        /// </summary>
        private static string TranslateToSql(DbCommandTree node, out SysData.CommandType commandType)
        {
            List<DbParameter> vars = null;
            return CommandTextBuilder.GenerateSql(node, out vars, out commandType);
        }

        /// <summary>
        /// Handles generic conversion of query on a cmodel, declared in the metadata
        /// with a query expression for how to map data
        /// </summary>
        static SqlBlock[] MapToSql(DbQueryCommandTree node, List<ProviderManifest> manifests, out SysData.CommandType commandType)
        {
            SqlBlock[] stmts = null;        //  Output of the convertor, can be more than 1 complex statement.
            commandType = SysData.CommandType.Text;  //  Query commands are always text commands.

            //////////////////////////////////////////////////////////////////////////////////
            //  Try parsing the expression tree that was supplied as a cmodel
            QueryTranslator visitor = new QueryTranslator();
            try
            {
                // Any exception from translation, not just unsupported constructs, switches to the
                // memory-table fallback below.
                stmts = visitor.Translate(node.Query);
            }
            catch (Exception)
            {
                ////////////////////////////////////////////////////////////////////////////////
                //  The expression contained a construct that can't be translated, instead we
                //  perform the following, overly costly operations:  
                //  1.  Query the entity set in it's entirety
                //  2.  Load it into a memory table
                //  3.  Generate SQL and execute on the memory table
                //  
                //  This will actually allow for the complete function of any query, though it 
                //  is generally more expensive.
                //  

                string memTable = " /*EntityFramework Load MemoryQuery*/";

                QueryInspector qd = new QueryInspector();
                qd.Inspect(node.Query);

                string commandText = TranslateToSql(node, out commandType);
                // The generic builder emits boolean placeholders. They are replaced with the
                // integers 1 and 0 before the text is reused.
                commandText = commandText.Replace("'__1_true__'", "1").Replace("'__0_false__'", "0");

                StringBuilder stmt = new StringBuilder();

                if (qd.IsCountQuery)
                {
                    //  COUNT(*)
                    var fromIndex = commandText.IndexOf("FROM");
                    var fullText = commandText;
                    commandText = commandText.Substring(0, fromIndex);

                    // Only a count whose select list refers to "[GroupBy1]" is rewritten. Position
                    // 0 cannot match because the text starts with SELECT.
                    var groupBy = commandText.IndexOf("[GroupBy1]");
                    if (groupBy > 0)
                    {
                        // The token from "[GroupBy1]" to the next space is replaced with -1. For
                        // example, "SELECT [GroupBy1].[A1] AS [C1] " becomes "SELECT -1  AS [C1]
                        // FROM [sqlite_master] LIMIT 1", which returns exactly one row.
                        var groupBySep = commandText.IndexOf(' ', groupBy + 1);

                        stmt.Append(commandText.Substring(0, groupBy));
                        stmt.Append("-1 ").Append(commandText.Substring(groupBySep));
                        stmt.Append("FROM [sqlite_master] LIMIT 1");

                        var fileSetStmt = new RawSql(stmt.ToString());
                        return new SqlBlock[] { SqlBlock.Create(fileSetStmt) };
                    }
                    // The truncated text was only needed for the count rewrite. Without a group-by
                    // alias, the full text goes to the memory-table path.
                    commandText = fullText;
                }

                SelectStatement childStmt = new SelectStatement();
                stmt.Append("SELECT * FROM [").Append(qd.TableName).Append("] ");
                if (qd.WhereBuilder != null)
                {
                    stmt.Append("WHERE ");
                    qd.WhereBuilder.ToSql(stmt, SqlFormat.Version1);
                }
                // The predicate holds a complete SELECT over the inspected table, followed by the
                // marker comment.
                childStmt.Predicate = stmt.ToString() + memTable;

                //  Second part of this expression will actually generate a select statement
                //  that loads the entity set into the memory data tables and aliases information appropriately.
                TableScanStatement tableScanStmt = new TableScanStatement(qd.TableName, commandText);
                // The memory-table load needs both blocks, in this order: the filtered child
                // select first, then the table scan that carries the translated text.
                stmts = new SqlBlock[] { SqlBlock.Create(childStmt), SqlBlock.Create(tableScanStmt) };
            }

            return stmts;
        }

        private static SqlBlock[] MapToSql(DbFunctionCommandTree node, out SysData.CommandType commandType)
        {
            System.Data.Metadata.Edm.EdmFunction function = node.EdmFunction;

            string command = (string)function.MetadataProperties["CommandTextAttribute"].Value;
            string storeFunction = (string)function.MetadataProperties["StoreFunctionNameAttribute"].Value;
            string functionName = "";

            // Command text takes precedence and is emitted as text. When it is empty, the call
            // becomes a stored procedure named by the store function name, or else by the EDM
            // function name.
            if (String.IsNullOrEmpty(command))
            {
                commandType = SysData.CommandType.StoredProcedure;
                functionName = (String.IsNullOrEmpty(storeFunction)) ? function.Name : storeFunction;
            }
            else
            {
                commandType = SysData.CommandType.Text;
                functionName = command;
            }

            SqlBlock[] s = new SqlBlock[] { SqlBlock.FromText(functionName) };
            return s;
        }

        //  Create this method as a centralized point to report the details of the currently visited
        //   expression that is unsupported in SQL.
        internal static void ThrowNotSupported(DbExpression node)
        {
            // The message names the expression kind, so the failing construct can be identified.
            throw new NotSupportedException("SQL Generation for " + node.ExpressionKind + " expressions is not supported at this time.");
        }

        /// <summary>
        /// Determines whether the constant is of a simple type and returns a SQL literal
        /// that wraps its value.
        /// </summary>
        public static SqlLiteral CreateLiteral(DbConstantExpression node)
        {
            PrimitiveTypeKind k;
            LiteralType type = LiteralType.String;
            // Kinds not listed below, or an unresolved type, keep this text with the String
            // literal type.
            string text = node.Value.ToString();

            if (MetadataHelper.TryGetPrimitiveTypeKind(node.ResultType, out k))
            {
                switch (k)
                {
                    case PrimitiveTypeKind.Byte:
                    case PrimitiveTypeKind.SByte:
                    case PrimitiveTypeKind.Int16:
                    case PrimitiveTypeKind.Int32:
                    case PrimitiveTypeKind.Int64:
                        type = LiteralType.Integer;
                        break;
                    case PrimitiveTypeKind.DateTime:
                        // Formatting is invariant and has second precision, so fractional seconds
                        // are dropped.
                        text = ((DateTime)node.Value).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                        break;
                    case PrimitiveTypeKind.Boolean:
                        type = LiteralType.Boolean;
                        // "True" or "False" becomes "true" or "false".
                        text = text.ToLower();
                        break;
                }
            }
            return new SqlLiteral(text, type);
        }

        /// <summary>
        /// Utility to convert a DbConstantExpression into a SQL constant column.
        /// </summary>
        public static SqlColumn CreateConstantColumn(DbConstantExpression node)
        {
            SqlColumn con = new SqlColumn("Constant", "Constant");
            con.Kind = ColumnKind.Constant;
            con.Value = CreateLiteral(node);

            return con;
        }

        /// <summary>
        /// Utility to append a list of SQL columns and eliminate duplicates
        /// </summary>
        public static List<SqlColumn> MergeColumns(List<SqlColumn> l, List<SqlColumn> k)
        {
            // When either list is empty, the other list instance itself is returned, not a copy.
            if (l.Count == 0)
                return k;

            if (k.Count == 0)
                return l;

            // Result order follows k. Each matched entry is removed from l, so the caller's list
            // is changed, every l entry is used at most once, and unmatched l entries are dropped.
            List<SqlColumn> ret = new List<SqlColumn>();
            StringComparer sc = StringComparer.InvariantCultureIgnoreCase;
            // Matches are tried in this order, case-insensitively: l text against k alias, then
            // alias against alias, then equal text for constants.
            for (int i = 0; i < k.Count; i++)
            {
                SqlColumn conK = k[i];
                bool found = false;
                for (int j = 0; j < l.Count; j++)
                {
                    SqlColumn conL = l[j];

                    //  Text matches the alias
                    if (sc.Compare(conL.Text, conK.Alias) == 0)
                    {
                        // The l column keeps its alias and kind but takes k's text.
                        conL.Text = conK.Text;
                        ret.Add(conL);
                        l.RemoveAt(j);
                        found = true;
                        break;
                    }

                    //  Alias match
                    if (sc.Compare(conL.Alias, conK.Alias) == 0)
                    {
                        conL.Text = conK.Text;
                        ret.Add(conL);
                        l.RemoveAt(j);
                        found = true;
                        break;
                    }

                    //  when it is a constant and the texts are the same
                    if (conL.Kind == ColumnKind.Constant && sc.Compare(conL.Text, conK.Text) == 0)
                    {
                        // For constants, l's own text is kept.
                        ret.Add(conL);
                        l.RemoveAt(j);
                        found = true;
                        break;
                    }
                }
                if (!found)
                    ret.Add(conK);
            }
            return ret;
        }

    }
}
