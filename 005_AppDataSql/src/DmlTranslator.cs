/*
 * Turns Entity Framework insert, update and delete command trees into statement nodes by walking
 * their expressions with the visitor pattern. Each Translate method puts a new statement object
 * into the shared statement field, visits the target scan to set the table prefix, and then adds
 * set clauses or a WHERE predicate built by a separate PredicateVisitor. Set-clause values reach
 * AddSetClause through the pendingValue field, which the null, constant and parameter visits fill
 * and AddSetClause clears. When a Returning expression is present, a second top-level SELECT over
 * the same prefix is added after the DML statement. Every other expression kind throws
 * NotSupportedException.
 */
using System;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.Linq;
using System.Runtime.CompilerServices;

namespace App.Data.Sql
{
    internal sealed class DmlTranslator : DbExpressionVisitor
    {
        /// <summary>
        /// Statement under construction. Each Translate call replaces it, and
        /// Visit(DbScanExpression), AddSetClause and Visit(DbNewInstanceExpression) all write into
        /// whichever statement it holds at that moment, so it must be assigned before the target or
        /// any clause is visited.
        /// </summary>
        private SqlParserBase statement;

        /// <summary>
        /// Value from the most recent value visit, passed from the Visit overloads to AddSetClause.
        /// AddSetClause reads it and resets it to null, so one clause's value cannot carry into the
        /// next.
        /// </summary>
        private Token pendingValue = null;

        public CommandNode[] TranslateDelete(DbDeleteCommandTree tree)
        {
            // The statement must exist before the target is visited, because the scan visit stores
            // the table prefix on it.
            this.statement = new DeleteStatement();
            tree.Target.Expression.Accept(this);
            PredicateVisitor predicateVisitor = new PredicateVisitor();
            // The predicate goes through PredicateVisitor rather than this visitor, because this
            // visitor's comparison, AND, OR and IS NULL overrides all throw.
            this.statement.WhereCriteria = tree.Predicate.Accept<SqlExpression>(predicateVisitor);
            return new CommandNode[]
            {
                CommandNode.FromStatement(this.statement)
            };
        }

        public CommandNode[] TranslateUpdate(DbUpdateCommandTree tree)
        {
            this.statement = new UpdateStatement();
            tree.Target.Expression.Accept(this);
    
            // Set clauses are added in tree order, and each one becomes one Assignment in
            // SelectItems.
            foreach (DbSetClause setClause in tree.SetClauses)
            {
                this.AddSetClause(setClause);
            }

            PredicateVisitor predicateVisitor = new PredicateVisitor();
            this.statement.WhereCriteria = tree.Predicate.Accept(predicateVisitor);
            CommandNode updateNode = CommandNode.FromStatement(this.statement);
            bool hasReturning = tree.Returning != null;
            CommandNode[] result;
            if (hasReturning)
            {
                // The returning projection is visited into a fresh top-level SELECT, and
                // Visit(DbNewInstanceExpression) adds one item per returned column. Visiting the
                // projection sets no prefix, so the prefix is copied from the update statement
                // afterwards.
                this.statement = new SelectStatement2();
                this.statement.IsTopLevel = true;
                tree.Returning.Accept(this);
                this.statement.Prefix = updateNode.Statement.Prefix;
                // The update node is placed before the SELECT node in the result.
                result = new CommandNode[]
                {
                    updateNode,
                    CommandNode.FromStatement(this.statement)
                };
            }
            else
            {
                // Without Returning, the single update node is the whole result.
                result = new CommandNode[]
                {
                    updateNode
                };
            }
            return result;
        }

        public CommandNode[] TranslateInsert(DbInsertCommandTree tree)
        {
            // Same steps as TranslateUpdate but with no WHERE clause. The target visit must come
            // before the set clauses because both write into this statement.
            this.statement = new InsertStatement();
            tree.Target.Expression.Accept(this);
            foreach (DbSetClause setClause in tree.SetClauses)
            {
                this.AddSetClause(setClause);
            }
            CommandNode insertNode = CommandNode.FromStatement(this.statement);
            bool hasReturning = tree.Returning != null;
            CommandNode[] result;
            if (hasReturning)
            {
                // Returning for inserts follows the update steps: a fresh top-level SELECT, the
                // projection visited into it, and the prefix taken from the insert statement.
                this.statement = new SelectStatement2();
                this.statement.IsTopLevel = true;
                tree.Returning.Accept(this);
                this.statement.Prefix = insertNode.Statement.Prefix;
                result = new CommandNode[]
                {
                    insertNode,
                    CommandNode.FromStatement(this.statement)
                };
            }
            else
            {
                result = new CommandNode[]
                {
                    insertNode
                };
            }
            return result;
        }

        /// <summary>
        /// Resolves the target table into statement.Prefix in this order of preference: the Table
        /// metadata, then a DefiningQuery that is a plain SELECT, then the entity set's own Name.
        /// </summary>
        public override void Visit(DbScanExpression expression)
        {
            EntitySetBase entitySet = expression.Target;
            string tableName = EdmTypeHelper.GetMetadata<string>(entitySet, "Table");
            bool hasTableName = !string.IsNullOrEmpty(tableName);
            if (hasTableName)
            {
                this.statement.Prefix = tableName;
            }
            else
            {
                string definingQuery = EdmTypeHelper.GetMetadata<string>(entitySet, "DefiningQuery");
                bool hasDefiningQuery = !string.IsNullOrEmpty(definingQuery);
                if (hasDefiningQuery)
                {
                    try
                    {
                        // A parse error or a DefiningQuery that is not a plain SELECT ends at the
                        // NotSupportedException below. The catch is empty, and only the
                        // plain-select branch returns.
                        CommandNode parsedNode = CommandNode.Parse(definingQuery);
                        bool isSelect = parsedNode.GetSelect() != null;
                        if (isSelect)
                        {
                            SelectStatement2 select = parsedNode.GetSelect();
                            // A plain select has no WHERE, no GROUP BY and no ORDER BY, and only
                            // then is its prefix reused as the table. For example, a query with
                            // just a select list and FROM passes, but adding a WHERE clause makes
                            // it fail.
                            bool isPlainSelect = select.WhereCriteria == null && select.GroupByColumns.Count() == 0 && select.OrderByItems.Count() == 0;
                            if (isPlainSelect)
                            {
                                this.statement.Prefix = select.Prefix;
                                return;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    throw new System.NotSupportedException("Scan Expressions backed by DefiningQuery are not supported.");
                }
                // Reached only when both the Table and DefiningQuery metadata are missing or
                // empty.
                this.statement.Prefix = entitySet.Name;
            }
        }

        /// <summary>
        /// Turns one set clause into an Assignment named after the target property, with the value
        /// produced by visiting the clause's value expression.
        /// </summary>
        private void AddSetClause(DbSetClause setClause)
        {
            DbPropertyExpression property = setClause.Property as DbPropertyExpression;
            bool isNotProperty = property == null;
            if (isNotProperty)
            {
                // ThrowUnsupported always throws, so property is non-null past this point.
                SqlGenerator.ThrowUnsupported(setClause.Property);
            }
            // The value visit fills pendingValue. Only null, constant and parameter expressions do
            // so here, and any other kind throws.
            setClause.Value.Accept(this);
            Assignment assignment = new Assignment(property.Property.Name);
            assignment.Value = this.pendingValue;
            this.pendingValue = null;
            this.statement.SelectItems.Add(assignment);
        }

        /// <summary>
        /// A null value becomes the shared null token.
        /// </summary>
        public override void Visit(DbNullExpression expression)
        {
            this.pendingValue = Token.NullToken;
        }

        public override void Visit(DbConstantExpression expression)
        {
            // Constants get their text and kind from SqlGenerator.ToSqlValue. For example, an
            // Int32 constant 5 becomes a Number token with text 5.
            this.pendingValue = SqlGenerator.ToSqlValue(expression);
        }

        public override void Visit(DbParameterReferenceExpression expression)
        {
            // Parameters are written with an @ prefix, so parameter p0 becomes @p0 with kind
            // Parameter.
            this.pendingValue = new Token("@" + expression.ParameterName, SqlValueKind.Parameter);
        }

        /// <summary>
        /// Builds the returning SELECT list. Each property argument adds a column named after the
        /// property, each constant adds a Constant item from ToSqlColumn, and any other argument
        /// throws. Arguments are not visited, so pendingValue is left untouched.
        /// </summary>
        public override void Visit(DbNewInstanceExpression expression)
        {
            foreach (DbExpression argument in expression.Arguments)
            {
                DbPropertyExpression property = argument as DbPropertyExpression;
                bool isProperty = property != null;
                if (isProperty)
                {
                    this.statement.SelectItems.Add(new Assignment(property.Property.Name));
                }
                else
                {
                    DbConstantExpression constant = argument as DbConstantExpression;
                    bool isConstant = constant != null;
                    if (isConstant)
                    {
                        this.statement.SelectItems.Add(SqlGenerator.ToSqlColumn(constant));
                    }
                    else
                    {
                        SqlGenerator.ThrowUnsupported(argument);
                    }
                }
            }
        }

        /// <summary>
        /// This and the remaining overrides reject their expression kinds with
        /// NotSupportedException. WHERE clauses never reach them, because predicates are built by
        /// PredicateVisitor.
        /// </summary>
        public override void Visit(DbComparisonExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbProjectExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbFilterExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// Catch-all for expressions that have no more specific override.
        /// </summary>
        public override void Visit(DbExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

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

        public override void Visit(DbSortExpression expression)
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

        public override void Visit(DbGroupByExpression expression)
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

        public override void Visit(DbJoinExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbLikeExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbLimitExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbNotExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        public override void Visit(DbOfTypeExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// A property expression reached by visiting throws. Set-clause targets and returning
        /// columns avoid this by reading the property directly instead of visiting it.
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

        public override void Visit(DbUnionAllExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }

        /// <summary>
        /// Variable references are rejected as well. Apart from the DML trees themselves, this
        /// visitor handles only scan, null, constant, parameter and new-instance expressions.
        /// </summary>
        public override void Visit(DbVariableReferenceExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
        }
    }
}
