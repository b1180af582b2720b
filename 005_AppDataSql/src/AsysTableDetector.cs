/*
 * Decides whether a query command tree touches any table named with the "asys_" prefix, either
 * directly through a scan's "Table" metadata or inside the text of a scan's "DefiningQuery".
 * IsAsysOnlyQuery resets the one shared flag and then lets the tree's root dispatch into the Visit
 * overrides. The relational overrides forward to their inputs until scans are reached, and the
 * scan override is the only place the flag is set. During a walk the flag is only raised, never
 * lowered, so one matching scan on any reached path makes the result true.
 */
using System;
using System.Data.Metadata.Edm;
using System.Data.SqlTypes;
using System.Linq;
using System.Runtime.Remoting;

namespace App.Data.Sql
{
    /// <summary>
    /// Walks a query tree and records whether any scanned entity set maps to a table whose name
    /// begins with "asys_". Only the relational nodes overridden below with a body are descended
    /// into. Every other node contributes nothing, so scans under skip, except, apply or
    /// distinct inputs, or inside predicates and projections, are never reached.
    /// </summary>
    internal sealed class AsysTableDetector : System.Data.Common.CommandTrees.DbExpressionVisitor
    {
        /// <summary>
        /// Returns true when at least one reached scan matches, even if other scans in the same
        /// tree do not: a join of "asys_users" with "orders" yields true. A tree that is not a
        /// query tree, such as an insert, update or delete tree, is not walked and yields false.
        /// </summary>
        public bool IsAsysOnlyQuery(System.Data.Common.CommandTrees.DbCommandTree commandTree)
        {
            // The flag lives in a field rather than a local, so it must be cleared here or it
            // would carry the result of an earlier call on this instance.
            hasAsysTable = false;
            System.Data.Common.CommandTrees.DbQueryCommandTree queryTree = commandTree as System.Data.Common.CommandTrees.DbQueryCommandTree;
            if (queryTree != null)
            {
                // Accept dispatches to the most specific Visit overload for the root node's type,
                // which starts the recursive descent.
                queryTree.Query.Accept(this);
            }
            return hasAsysTable;
        }
        public override void Visit(System.Data.Common.CommandTrees.DbScanExpression expression)
        {
            // Both checks run on the same scan and either one can set the flag, so a scan whose
            // table has no prefix but whose defining query reads from an "asys_" table still
            // counts.
            EntitySetBase entitySet = expression.Target;
            string table = EdmTypeHelper.GetMetadata<string>(entitySet, "Table");
            if (this.IsAsysTable(table))
            {
                hasAsysTable = true;
            }
            string definingQuery = EdmTypeHelper.GetMetadata<string>(entitySet, "DefiningQuery");
            if (!string.IsNullOrEmpty(definingQuery))
            {
                // Lowercasing makes the match case-insensitive, but the text must hold "from
                // asys_" with exactly one space: "SELECT * FROM Asys_Log" lowercases to "select *
                // from asys_log" and matches.
                if (definingQuery.ToLower().Contains("from asys_"))
                {
                    hasAsysTable = true;
                }
            }
        }

        /// <summary>
        /// Project, filter, sort and group-by each have a single input binding, and following its
        /// Expression moves the walk one level closer to the scans.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbProjectExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbFilterExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbSortExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbGroupByExpression expression)
        {
            expression.Input.Expression.Accept(this);
        }
        /// <summary>
        /// Every input of a cross join is walked, so a match in any one of them is enough.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbCrossJoinExpression expression)
        {
            foreach (System.Data.Common.CommandTrees.DbExpressionBinding binding in expression.Inputs)
            {
                binding.Expression.Accept(this);
            }
        }
        /// <summary>
        /// Intersect and union-all hold their operands as plain expressions, not bindings, so Left
        /// and Right are accepted directly, whereas joins hold bindings and need .Expression.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbIntersectExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbJoinExpression expression)
        {
            expression.Left.Expression.Accept(this);
            expression.Right.Expression.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbUnionAllExpression expression)
        {
            expression.Left.Accept(this);
            expression.Right.Accept(this);
        }
        /// <summary>
        /// A null or empty name is never a prefixed table. Otherwise the lowercased name is tested
        /// from its start, so "ASYS_Users" gives true and "users_asys_" gives false.
        /// </summary>
        private bool IsAsysTable(string table)
        {
            if (string.IsNullOrEmpty(table))
            {
                return false;
            }
            return table.ToLower().StartsWith("asys_");
        }
        /// <summary>
        /// The overrides from here on, but the limit's, are no-ops: leaf, scalar and predicate nodes
        /// cannot hold a scan that this walk searches.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbLimitExpression expression)
        {
            // A limit node's Argument is its input query, so the walk continues through it down to
            // the scans below.
            expression.Argument.Accept(this);
        }
        public override void Visit(System.Data.Common.CommandTrees.DbComparisonExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbPropertyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbConstantExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbParameterReferenceExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbLikeExpression expression)
        {
            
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
        public override void Visit(System.Data.Common.CommandTrees.DbNewInstanceExpression expression)
        {
            
        }
        /// <summary>
        /// A node dispatched to this general overload adds nothing to the result and ends the walk
        /// on that branch.
        /// </summary>
        public override void Visit(System.Data.Common.CommandTrees.DbExpression expression)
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
        public override void Visit(System.Data.Common.CommandTrees.DbDerefExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbDistinctExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbElementExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbEntityRefExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbExceptExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbFunctionExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbIsEmptyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbIsOfExpression expression)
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
        public override void Visit(System.Data.Common.CommandTrees.DbQuantifierExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRefExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRefKeyExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbRelationshipNavigationExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbSkipExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbTreatExpression expression)
        {
            
        }
        public override void Visit(System.Data.Common.CommandTrees.DbVariableReferenceExpression expression)
        {
            
        }
        /// <summary>
        /// Set to true only by scan visits and reset only at the start of IsAsysOnlyQuery, so
        /// between calls it holds the last result.
        /// </summary>
        private bool hasAsysTable = false;
    }
}
