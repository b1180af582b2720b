/*
 * Walks the outer shape of an Entity Framework query command tree and accumulates a single
 * SelectStatement2. The scan sets the table prefix, a projection supplies select items, a filter
 * sets the WHERE criteria through a PredicateVisitor, a limit sets MaxRows, and a sort adds order
 * items. Handlers visit their input before recording their own part, except the limit handler,
 * which records the limit and then visits its argument. TranslateToNodes runs the walk and wraps
 * the statement in one CommandNode; the statement field lives as long as the visitor, so a second
 * call on the same instance adds to the same statement.
 */
using System;
using System.Collections.Generic;
using System.Data.Common.CommandTrees.ExpressionBuilder;
using System.Data.Common.CommandTrees;

namespace App.Data.Sql
{
    internal sealed class QueryExpressionVisitor : DbExpressionVisitor
    {
        /// <summary>
        /// Always returns an array holding exactly one node.
        /// </summary>
        public CommandNode[] TranslateToNodes(DbExpression expression)
        {
            expression.Accept(this);
            CommandNode[] result;
            result = new[] { CommandNode.FromStatement(statement) };
            return result;
        }

        public override void Visit(DbProjectExpression expression)
        {
            expression.Input.Expression.Accept(this);
            expression.Projection.Accept(this);
        }

        /// <summary>
        /// Chooses the prefix in this order: the entity set's "Table" metadata, then a
        /// DefiningQuery that parses to a plain select, then the entity set name.
        /// </summary>
        public override void Visit(DbScanExpression expression)
        {
            var target = expression.Target;
            // GetMetadata returns null when the property is absent, which sends control on to the
            // DefiningQuery check.
            string tableName = EdmTypeHelper.GetMetadata<string>(target, "Table");
            if (!string.IsNullOrEmpty(tableName))
                statement.Prefix = tableName;
            else
            {
                String definingQuery = EdmTypeHelper.GetMetadata<string>(target, "DefiningQuery");
                if (!string.IsNullOrEmpty(definingQuery))
                {
                    try
                    {
                        CommandNode parsed = CommandNode.Parse(definingQuery);
                        if (parsed.GetSelect() != null)
                        {
                            SelectStatement2 values = parsed.GetSelect();
                            // Only a select with no WHERE, GROUP BY or ORDER BY can be reduced to
                            // its prefix; any of those clauses would be lost.
                            if (values.WhereCriteria == null && values.GroupByColumns.CountItems() == 0 && values.OrderByItems.CountItems() == 0)
                            {
                                statement.Prefix = values.Prefix;
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // eat up parsing errors and throw not supported below
                    }
                    // Reached both when parsing throws, since that exception is caught above, and
                    // when the parsed query is not a plain select.
                    throw new NotSupportedException("Scan Expressions backed by DefiningQuery are not supported.");
                }

                // default: use the entity set name;
                statement.Prefix = target.Name;
            }
        }

        /// <summary>
        /// Pairs each row-type member with the argument at the same index. For example, new { N =
        /// x.Name } gives Assignment("Name", "N"), with the member name serving as the alias.
        /// Constants become columns through SqlGenerator.ToSqlColumn, and nested rows are rejected.
        /// </summary>
        public override void Visit(DbNewInstanceExpression expression)
        {
            System.Data.Metadata.Edm.RowType type = expression.ResultType.EdmType as System.Data.Metadata.Edm.RowType;
            if (type == null)
            {
                throw new NotSupportedException("NewInstance expressions without a rowtype are not supported.");
            }
            var memberInfo = type.Properties;
            var values = new List<Assignment>();

            for (int i = 0; i < memberInfo.Count; i++)
            {
                var argument = expression.Arguments[i];
                if (EdmTypeHelper.IsRowTypeUsage(argument.ResultType))
                {
                    throw new NotSupportedException("Nested record types or complex objects are not supported.");
                }

                var property = argument as DbPropertyExpression;
                Assignment entry = null;
                if (property != null)
                {
                    entry = new Assignment(property.Property.Name, memberInfo[i].Name);
                }
                else
                {
                    var constant = argument as DbConstantExpression;
                    if (constant != null)
                    {
                        entry = SqlGenerator.ToSqlColumn(constant);
                        entry.Alias = memberInfo[i].Name;
                    }
                    else
                    {
                        SqlGenerator.ThrowUnsupported(argument);
                    }
                }

                values.Add(entry);
            }
            // The new items are merged with any existing select items by
            // SqlGenerator.MergeColumns; both casts require the collections to be those concrete
            // list types.
            statement.SelectItems = (ListWrapper<Assignment>)SqlGenerator.MergeColumns((List<Assignment>)statement.SelectItems, values);
        }

        public override void Visit(DbFilterExpression expression)
        {
            // The input is visited first, so the scan has set the prefix before the WHERE criteria
            // are attached.
            expression.Input.Expression.Accept(this);
            PredicateVisitor visitor = new PredicateVisitor();
            // Each predicate gets a fresh PredicateVisitor, and the SqlExpression tree it returns
            // becomes the WHERE criteria.
            statement.WhereCriteria = expression.Predicate.Accept<SqlExpression>(visitor);
        }

        public override void Visit(DbLimitExpression expression)
        {
            DbConstantExpression limit = expression.Limit as DbConstantExpression;
            if (limit == null)
            {
                throw new NotSupportedException("Limit expressions are only supported with constant values.");
            }
            // Convert.ToInt32 throws OverflowException for an Int64 limit above int.MaxValue.
            statement.MaxRows = Convert.ToInt32(limit.Value);
            expression.Argument.Accept(this);
        }

        /// <summary>
        /// Every sort key must be a plain property. Its name goes through ResolveColumnName, so
        /// sorting by a projected alias uses the underlying column.
        /// </summary>
        public override void Visit(DbSortExpression expression)
        {
            expression.Input.Expression.Accept(this);
            foreach (var clause in expression.SortOrder)
            {
                SortDirection dir = clause.Ascending ? SortDirection.Ascending : SortDirection.Descending;
                DbPropertyExpression property = clause.Expression as DbPropertyExpression;
                if (property == null)
                {
                    SqlGenerator.ThrowUnsupported(clause.Expression);
                }

                string columnName = ResolveColumnName(property.Property.Name);
                statement.FromItems.Add(new OrderByItem(columnName, dir));
            }
        }

        public override void Visit(DbGroupByExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// Matches aliases without regard to case. If the select items contain Assignment("Name",
        /// "N"), then "n" resolves to "Name". A constant item yields its value text, and a name
        /// with no match is returned unchanged.
        /// </summary>
        private string ResolveColumnName(string name)
        {
            using (WrapperEnumerator<Assignment> items = statement.SelectItems.CreateEnumerator())
            {
                while (items.MoveNext())
                {
                    Assignment tuple = items.Current;
                    if (tuple.Alias.ToLower() == name.ToLower())
                    {
                        return tuple.Kind == ItemKind.Constant ? tuple.Value.Text : tuple.Name;
                    }
                }
            }
            return name;
        }

        /// <summary>
        /// The one statement that every handler writes into during a walk.
        /// </summary>
        private SelectStatement2 statement = new SelectStatement2();

        // interior, non-paramification-supported expressions.
        public override void Visit(DbExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// Predicates are translated only by PredicateVisitor inside Visit(DbFilterExpression);
        /// reaching AND here means the expression appeared outside a filter.
        /// </summary>
        public override void Visit(DbAndExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbOrExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
        public override void Visit(DbIsNullExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbApplyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbArithmeticExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbCaseExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbCastExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbComparisonExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbConstantExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbCrossJoinExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbDerefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbDistinctExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbElementExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbEntityRefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbExceptExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbFunctionExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbIntersectExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbIsEmptyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbIsOfExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbLikeExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbNotExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbNullExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbOfTypeExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbParameterReferenceExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// Projected properties are read directly by Visit(DbNewInstanceExpression) and never
        /// visited, so a property reached here is rejected.
        /// </summary>
        public override void Visit(DbPropertyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbQuantifierExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbRefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbRefKeyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbRelationshipNavigationExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbSkipExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbTreatExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbVariableReferenceExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbUnionAllExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbJoinExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
    }
}
