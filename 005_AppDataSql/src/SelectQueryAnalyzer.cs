/*
 * Walks a query command tree to pull out three facts: the table name, the filter predicate as
 * translated by PredicateVisitor, and whether a grouping uses a count aggregate.
 * TraverseExpression hands the root to Accept, and the relational overrides descend to their
 * inputs. The scan, filter and group-by overrides then write into public fields that callers read
 * afterwards. Intersect, union-all, relationship navigation and any node reaching the general
 * overload are passed to SqlGenerator.ThrowUnsupported instead of being walked. When more than one
 * scan or filter is reached, the last write wins.
 */
using System;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Remoting;

namespace App.Data.Sql
{
    internal sealed class SelectQueryAnalyzer : System.Data.Common.CommandTrees.DbExpressionVisitor
    {
        public void TraverseExpression(System.Data.Common.CommandTrees.DbExpression expression)
        {
            expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbProjectExpression expression)
        {
            // The input is walked before the projection, so the table name is set first. A
            // new-instance row or a property in the projection then lands on an empty override.
            expression.Input.Expression.Accept(this);
            expression.Projection.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbScanExpression expression)
        {
            // The table name comes from the first source that is present, in this order: "Table"
            // metadata, then a simple defining query, then the entity set's own Name. A non-empty
            // "Table" value skips the defining query entirely.
            EntitySetBase entitySet = expression.Target;
            string table = EdmTypeHelper.GetMetadata<string>(entitySet, "Table");
            if (string.IsNullOrEmpty(table)==false)
            {
                this.tableName = table;
            }
            else
            {
                string definingQuery = EdmTypeHelper.GetMetadata<string>(entitySet, "DefiningQuery");
                if (string.IsNullOrEmpty(definingQuery)==false)
                {
                    try
                    {
                        // A defining query is accepted only when it parses to a SELECT with no
                        // WHERE, GROUP BY or ORDER BY. In that case the select's Prefix becomes
                        // the table name and the early return skips the throw below.
                        CommandNode node = CommandNode.Parse(definingQuery);
                        if (node.GetSelect() != null)
                        {
                            SelectStatement2 select = node.GetSelect();
                            if (select.WhereCriteria == null && select.GroupByColumns.CountItems() == 0 && select.OrderByItems.CountItems() == 0)
                            {
                                this.tableName = select.Prefix;
                                return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Reached when parsing threw, when there was no SELECT, or when the SELECT had
                    // a WHERE, GROUP BY or ORDER BY. Because exceptions are swallowed above, every
                    // rejected defining query ends in this same exception.
                    throw new NotSupportedException("Scan Expressions backed by DefiningQuery are not supported.");
                }
                else
                {
                    // With neither metadata value set, an empty Name leaves tableName as it was,
                    // which is "" if no other scan set it.
                    if (string.IsNullOrEmpty(entitySet.Name) == false)
                    {
                        this.tableName = entitySet.Name;
                    }
                }
            }
        }
        public override void Visit(System.Data.Common.CommandTrees.DbNewInstanceExpression expression)
        {

        }
        public override void Visit(System.Data.Common.CommandTrees.DbFilterExpression expression)
        {
            // The input is visited before the predicate is stored. For Filter(Filter(scan, p1),
            // p2), the inner visit stores p1 and the outer one then overwrites it with p2, so only
            // the outermost filter's predicate remains.
            expression.Input.Expression.Accept(this);
            PredicateVisitor visitor = new PredicateVisitor();
            this.predicate = expression.Predicate.Accept<SqlExpression>(visitor);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbLimitExpression expression)
        {
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbSortExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbGroupByExpression expression)
        {
            expression.Input.Expression.Accept(this);
            // Only DbFunctionAggregate entries are checked, and the name is compared in lowercase,
            // so "Count" and "COUNT" both set the flag while other aggregates leave it unchanged.
            foreach (var aggregate in expression.Aggregates)
            {
                var dbFunctionAggregate = aggregate as DbFunctionAggregate;
                if (dbFunctionAggregate != null)
                {
                    if (dbFunctionAggregate.Function.Name.ToLower() == "count")
                    {
                        this.hasCountAggregate = true;
                    }
                }
            }
        }
        /// <summary>
        /// Any node without a specific override is routed to SqlGenerator.ThrowUnsupported.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbAndExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbOrExpression expression)
        {

        }
        public override void Visit(System.Data.Common.CommandTrees.DbIsNullExpression expression)
        {

        }
        public override void Visit(System.Data.Common.CommandTrees.DbApplyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbArithmeticExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbCaseExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbCastExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbComparisonExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbConstantExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbCrossJoinExpression expression)
        {
            // The inputs are walked in order and each scan overwrites tableName, so the last
            // input's table is the one kept.
            foreach (var binding in expression.Inputs)
            {
                binding.Expression.Accept(this);
            }
        }
        public override void Visit(System.Data.Common.CommandTrees.DbDerefExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbDistinctExpression expression)
        {
            // Distinct, is-empty, quantifier, skip and the ref nodes wrap a single input, and the
            // walk continues through it to reach the scan.
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbElementExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbEntityRefExpression expression)
        {
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbExceptExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbFunctionExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbIntersectExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbIsEmptyExpression expression)
        {
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbIsOfExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbLikeExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbNotExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbNullExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbOfTypeExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbParameterReferenceExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbPropertyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbQuantifierExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRefExpression expression)
        {
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRefKeyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRelationshipNavigationExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbSkipExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbTreatExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbVariableReferenceExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbUnionAllExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// The left side is walked before the right, so a join of two scanned tables leaves
        /// tableName holding the right-hand table.
        /// </summary>
        public override void Visit(DbJoinExpression expression)
        {
            expression.Left.Expression.Accept(this);
            expression.Right.Expression.Accept(this);
        }

        /// <summary>
        /// These are the results read after TraverseExpression. This class never clears them, so a
        /// second traversal on the same instance keeps earlier values unless they are overwritten;
        /// an empty name means no scan supplied one.
        /// </summary>
        public string tableName = "";
        /// <summary>
        /// Stays null when no filter node is reached.
        /// </summary>
        public SqlExpression predicate = null;
        public bool hasCountAggregate = false;
    }
}
