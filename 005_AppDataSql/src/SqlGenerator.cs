/*
 * Produces the SQL text for an Entity Framework command tree, and defines TRACE so the Trace calls
 * here are compiled in. GenerateCommand first asks SupportChecker whether the tree can be handled;
 * if it cannot, HandlerContext generates the SQL and the result is wrapped as a RawStatement.
 * Otherwise, query, insert, delete, update and function trees each go to their own translator, and
 * the resulting statement nodes are joined into one string. Queries that QueryExpressionVisitor
 * cannot translate fall back to a full-table load plus a MemoryQueryStatement built from
 * HandlerContext's SQL. The remaining helpers turn constants into typed tokens, raise
 * NotSupportedException for unhandled expressions, and merge two column lists by name or alias.
 */
#define TRACE

using System;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Collections.Generic;

namespace App.Data.Sql
{
    internal sealed class SqlGenerator
    {
        /// <summary>
        /// commandType starts as Text. It is overwritten on the fallback path and by the query and
        /// function translators.
        /// </summary>
        internal static string GenerateCommand(System.Data.Common.CommandTrees.DbCommandTree tree, List<Parameter> parameters, out CommandType commandType)
        {
            commandType = CommandType.Text;
            CommandNode[] nodes = null;
            bool useFallback = !new SupportChecker().IsSupported(tree);
            bool noNodes;
            if (useFallback)
            {
                // The parameter list from HandlerContext is discarded, and the parameters argument
                // is not filled on this path.
                List<DbParameter> @list = null;
                string fallbackSql = HandlerContext.GenerateSql(tree, out @list, out commandType);
                return new RawStatement(fallbackSql).ToSql();
            }
            string result;
            try
            {
                // Each type test is independent, but a tree is only one of these command tree
                // kinds, so at most one branch assigns nodes.
                DbQueryCommandTree @dbQueryCommandTree = tree as DbQueryCommandTree;
                bool isQuery = @dbQueryCommandTree != null;
                if (isQuery)
                {
                    nodes = TranslateQuery(tree, parameters, out commandType);
                }
                DbInsertCommandTree @dbInsertCommandTree = tree as DbInsertCommandTree;
                bool isInsert = @dbInsertCommandTree != null;
                if (isInsert)
                {
                    nodes = new DmlTranslator().TranslateInsert(@dbInsertCommandTree);
                }
                DbDeleteCommandTree @dbDeleteCommandTree = tree as DbDeleteCommandTree;
                bool isDelete = @dbDeleteCommandTree != null;
                if (isDelete)
                {
                    nodes = new DmlTranslator().TranslateDelete(@dbDeleteCommandTree);
                }
                DbUpdateCommandTree @dbUpdateCommandTree = tree as DbUpdateCommandTree;
                bool isUpdate = @dbUpdateCommandTree != null;
                if (isUpdate)
                {
                    nodes = new DmlTranslator().TranslateUpdate(@dbUpdateCommandTree);
                }
                DbFunctionCommandTree @dbFunctionCommandTree = tree as DbFunctionCommandTree;
                bool isFunction = @dbFunctionCommandTree != null;
                if (isFunction)
                {
                    nodes = TranslateFunction(@dbFunctionCommandTree, out commandType);
                }
                // Any other tree kind leaves nodes null and ends here.
                noNodes = (nodes == null || nodes.Length == 0);
                if (noNodes)
                {
                    throw new System.NotSupportedException("SQL Generation for " + tree + " statements not supported yet");
                }
                // All nodes, including a Returning SELECT, are combined into one command text by
                // CommandNode.JoinStatements.
                string sql = CommandNode.JoinStatements(nodes);
                Trace.WriteLine(sql);
                result = sql;
            }
            catch (System.Exception ex)
            {
                // The error is traced with the tree and the full exception text, then rethrown
                // with a bare throw, so the original stack trace is kept.
                string text = "Error generating SQL for command tree of type " + tree;
                text = text + "\r\n. Exception was: " + ex.ToString();
                Trace.WriteLine(text);
                throw;
            }
            return result;
        }

        /// <summary>
        /// Generates SQL with HandlerContext and discards its parameter list; the query fallback
        /// uses this.
        /// </summary>
        private static string GenerateFallbackSql(System.Data.Common.CommandTrees.DbCommandTree tree, out CommandType commandType)
        {
            List<DbParameter> @list = null;
            string result = HandlerContext.GenerateSql(tree, out @list, out commandType);
            return result;
        }

        /// <summary>
        /// Tries QueryExpressionVisitor first. If that throws for any reason, the query is rebuilt
        /// from HandlerContext's SQL and from the shape that SelectQueryAnalyzer finds.
        /// </summary>
        private static CommandNode[] TranslateQuery(System.Data.Common.CommandTrees.DbCommandTree tree, List<Parameter> parameters, out CommandType commandType)
        {
            CommandNode[] nodes = null;
            commandType = System.Data.CommandType.Text;
            QueryExpressionVisitor visitor = new QueryExpressionVisitor();
            try
            {
                nodes = visitor.TranslateToNodes(((System.Data.Common.CommandTrees.DbQueryCommandTree)tree).Query);
            }
            catch (System.Exception)
            {
                // This marker is appended to the load statement's text.
                string memoryQueryComment = " /*EntityFramework Load MemoryQuery*/";
                SelectQueryAnalyzer shape = new SelectQueryAnalyzer();
                // The analyzer supplies the table name, the predicate and whether a count
                // aggregate is present.
                shape.TraverseExpression(((System.Data.Common.CommandTrees.DbQueryCommandTree)tree).Query);
                string @text = GenerateFallbackSql(tree, out commandType);
                // The quoted '__1_true__' and '__0_false__' literals in the generated SQL are
                // replaced with 1 and 0.
                text = text.Replace("'__1_true__'", "1").Replace("'__0_false__'", "0");
                StringBuilder @stringBuilder = new StringBuilder();
                bool isAggregate = shape.hasCountAggregate;
                if (isAggregate)
                {
                    // For a count aggregate, only the text before the first FROM is kept, and that
                    // text is searched for the [GroupBy1] marker.
                    int num = @text.IndexOf("FROM");
                    string fullText = @text;
                    @text = @text.Substring(0, num);
                    int num2 = @text.IndexOf("[GroupBy1]");
                    bool hasGroupBy = num2 > 0;
                    if (hasGroupBy)
                    {
                        // The select-list term that starts at [GroupBy1] runs to the next space
                        // and is replaced by -1. For example, SELECT [GroupBy1].[A1] AS [C1]
                        // becomes SELECT -1  AS [C1] FROM [sqlite_master] LIMIT 1, which returns
                        // one row from sqlite_master instead of the entity table.
                        int num3 = @text.IndexOf(' ', num2 + 1);
                        @stringBuilder.Append(@text.Substring(0, num2));
                        @stringBuilder.Append("-1 ").Append(@text.Substring(num3));
                        @stringBuilder.Append("FROM [sqlite_master] LIMIT 1");
                        RawStatement rawStatement = new RawStatement(@stringBuilder.ToString());
                        return new CommandNode[]
                        {
                            CommandNode.FromStatement(rawStatement)
                        };
                    }
                    // Without the marker, the full text is restored and the load path below is
                    // used.
                    @text = fullText;
                }
                // The load path has two parts: a statement that reads every column of the table,
                // filtered by the analyzed predicate when there is one, and a MemoryQueryStatement
                // that carries the table name and the generated SQL.
                LoadStatement loadStatement = new LoadStatement();
                @stringBuilder.Append("SELECT * FROM [").Append(shape.tableName).Append("] ");
                bool hasCriteria = shape.predicate != null;
                if (hasCriteria)
                {
                    @stringBuilder.Append("WHERE ");
                    shape.predicate.WriteTo(@stringBuilder, NameFormatter.Default);
                }
                // For example, for table Orders with no predicate, the text is SELECT * FROM
                // [Orders]  followed by the marker comment.
                loadStatement.CommandText = @stringBuilder.ToString() + memoryQueryComment;
                MemoryQueryStatement memoryStatement = new MemoryQueryStatement(shape.tableName, @text);
                nodes = new CommandNode[]
                {
                    CommandNode.FromStatement(loadStatement),
                    CommandNode.FromStatement(memoryStatement)
                };
            }
            return nodes;
        }

        /// <summary>
        /// A non-empty CommandTextAttribute is run as text. Otherwise, the function is called as a
        /// stored procedure named by StoreFunctionNameAttribute, or by the function's own Name when
        /// that attribute is empty.
        /// </summary>
        private static CommandNode[] TranslateFunction(System.Data.Common.CommandTrees.DbFunctionCommandTree tree, out CommandType commandType)
        {
            EdmFunction @edmFunction = tree.EdmFunction;
            string text = (string)@edmFunction.MetadataProperties["CommandTextAttribute"].Value;
            string text2 = (string)@edmFunction.MetadataProperties["StoreFunctionNameAttribute"].Value;
            string text3 = "";
            bool noCommandText = string.IsNullOrEmpty(text);
            if (noCommandText)
            {
                commandType = CommandType.StoredProcedure;
                text3 = (string.IsNullOrEmpty(text2) ? @edmFunction.Name : text2);
            }
            else
            {
                commandType = CommandType.Text;
                text3 = text;
            }
            return new CommandNode[]
            {
                CommandNode.FromText(text3)
            };
        }

        /// <summary>
        /// Always throws, and the message names the expression kind; for example, a
        /// DbLikeExpression reports Like.
        /// </summary>
        internal static void ThrowUnsupported(DbExpression expression)
        {
            throw new System.NotSupportedException("SQL Generation for " + expression.ExpressionKind + " expressions is not supported at this time.");
        }

        /// <summary>
        /// Number kind covers only the integer types Byte, SByte, Int16, Int32 and Int64. Other
        /// primitives and non-primitive types keep String kind, with the value's ToString text.
        /// </summary>
        public static Token ToSqlValue(System.Data.Common.CommandTrees.DbConstantExpression constant)
        {
            SqlValueKind kind = SqlValueKind.String;
            string text = constant.Value.ToString();
            PrimitiveTypeKind primitiveTypeKind;
            bool notPrimitive = !EdmTypeHelper.TryGetPrimitiveKind(constant.ResultType, out primitiveTypeKind);
            if (!notPrimitive)
            {
                PrimitiveTypeKind primitiveTypeKind2 = primitiveTypeKind;
                switch (primitiveTypeKind2)
                {
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16:
                case PrimitiveTypeKind.Int32:
                case PrimitiveTypeKind.Int64:
                    kind = SqlValueKind.Number;
                    break;
                case PrimitiveTypeKind.Boolean:
                    kind = SqlValueKind.Boolean;
                    // Boolean text is lowercased, so True becomes true.
                    text = text.ToLower();
                    break;
                case PrimitiveTypeKind.DateTime:
                    // DateTime keeps String kind but is written as year-month-day with 24-hour
                    // time in the invariant culture, whatever the current culture is.
                    text = ((DateTime)constant.Value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                    break;
                default:
                    break;
                }
            }
            return new Token(text, kind);
        }

        /// <summary>
        /// Wraps a constant as a select item whose name and alias are both Constant. Its kind is
        /// Constant so that MergeColumns can match it by alias.
        /// </summary>
        public static Assignment ToSqlColumn(System.Data.Common.CommandTrees.DbConstantExpression constant)
        {
            Assignment column = new Assignment("Constant", "Constant");
            column.Kind = ItemKind.Constant;
            column.Value = ToSqlValue(constant);
            return column;
        }

        /// <summary>
        /// If either list is empty, the other list object is returned as it is. Otherwise, the
        /// result follows incoming order and existing is changed in place: matched items are
        /// removed from it, and existing items that no incoming item claims are left out of the
        /// result.
        /// </summary>
        public static List<Assignment> MergeColumns(List<Assignment> existing, List<Assignment> incoming)
        {
            bool existingEmpty = existing.Count == 0;
            List<Assignment> result;
            if (existingEmpty)
            {
                result = incoming;
            }
            else
            {
                bool incomingEmpty = incoming.Count == 0;
                if (incomingEmpty)
                {
                    result = existing;
                }
                else
                {
                    // Each incoming item claims the first existing item whose Alias or Name
                    // matches its Name, or a constant whose Alias matches its Alias, ignoring case.
                    // The claimed existing item takes the incoming Alias, except in the constant
                    // case, and is added to the result. An incoming item with no match is added as
                    // it is.
                    List<Assignment> @list = new List<Assignment>();
                    System.StringComparer invariantCultureIgnoreCase = System.StringComparer.InvariantCultureIgnoreCase;
                    for (int i = 0; i < incoming.Count; i++)
                    {
                        Assignment incomingItem = incoming[i];
                        bool flag = false;
                        for (int j = 0; j < existing.Count; j++)
                        {
                            Assignment existingItem = existing[j];
                            // For each existing item, Alias is checked before Name. For example,
                            // existing Name Id, Alias C1 and incoming Name c1, Alias Key match on
                            // alias, so the existing item is kept with Alias Key.
                            bool aliasMatchesName = invariantCultureIgnoreCase.Compare(existingItem.Alias, incomingItem.Name) == 0;
                            if (aliasMatchesName)
                            {
                                existingItem.Alias = incomingItem.Alias;
                                @list.Add(existingItem);
                                // Removing the claimed item stops it from matching a later
                                // incoming item. The break that follows means the index shift
                                // skips nothing.
                                existing.RemoveAt(j);
                                flag = true;
                                break;
                            }
                            bool nameMatchesName = invariantCultureIgnoreCase.Compare(existingItem.Name, incomingItem.Name) == 0;
                            if (nameMatchesName)
                            {
                                existingItem.Alias = incomingItem.Alias;
                                @list.Add(existingItem);
                                existing.RemoveAt(j);
                                flag = true;
                                break;
                            }
                            bool constantMatchesAlias = existingItem.Kind == ItemKind.Constant && invariantCultureIgnoreCase.Compare(existingItem.Alias, incomingItem.Alias) == 0;
                            if (constantMatchesAlias)
                            {
                                // A matched constant keeps its own Alias, which already equals the
                                // incoming one ignoring case.
                                @list.Add(existingItem);
                                existing.RemoveAt(j);
                                flag = true;
                                break;
                            }
                        }
                        bool notMatched = !flag;
                        if (notMatched)
                        {
                            // An incoming item with no match is added unchanged.
                            @list.Add(incomingItem);
                        }
                    }
                    result = @list;
                }
            }
            return result;
        }
    }
}
