/*
 * Translates a filter predicate from an Entity Framework command tree into a SqlExpression tree.
 * Comparisons, LIKE, IS NULL and NOT become SqlComparison nodes, and AND/OR become SqlLogical
 * nodes over their translated operands. Leaf visits for properties, constants and parameters build
 * no node of their own; they fill a side of the comparison held in current, which each
 * comparison-level visit creates first, fills by visiting its children, and then clears.
 * Comparisons of an indexof call with a constant are rewritten as LIKE patterns, and every other
 * expression kind is passed to SqlGenerator.ThrowUnsupported.
 */
using System;

using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;

namespace App.Data.Sql
{
    internal sealed class PredicateVisitor : DbExpressionVisitor<SqlExpression>
    {
        /// <summary>
        /// The comparison being assembled. Leaf visits write into it, so they require a
        /// comparison-level visit (comparison, LIKE or IS NULL) to have set it first.
        /// </summary>
        private SqlComparison current;

        /// <summary>
        /// Accepts only Byte, SByte, Int16 and Int32 constants, all of which fit in an int; Int64,
        /// decimal and non-numeric constants return false with value -1.
        /// </summary>
        internal static bool TryGetIntegerConstant(DbConstantExpression constant, out int value)
        {
            bool result = false;
            value = -1;

            PrimitiveTypeKind kind;
            if (EdmTypeHelper.TryGetPrimitiveKind(constant.ResultType, out kind))
            {
                switch (kind)
                {
                    case PrimitiveTypeKind.Byte:
                    case PrimitiveTypeKind.SByte:
                    case PrimitiveTypeKind.Int16:
                    case PrimitiveTypeKind.Int32:
                        result = true;
                        value = Convert.ToInt32(constant.Value);
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// For example, a starts-with test arrives as Equals(IndexOf("ab", Name), 1) and leaves as
        /// Name LIKE "ab%"; a contains test arrives as GreaterThan(IndexOf("ab", Name), 0) and
        /// leaves as Name LIKE "%ab%". Anything else takes the default path and maps its operator
        /// through GetOperator.
        /// </summary>
        public override SqlExpression Visit(DbComparisonExpression expression)
        {
            this.current = new SqlComparison();
            bool handled = false;

            if (expression.Left is DbFunctionExpression && expression.Right is DbConstantExpression)
            {

                // Support for startsWith which is visited as equal( indexof( y ), 1 )
                DbConstantExpression constantExpr = (DbConstantExpression)expression.Right;
                DbFunctionExpression functioExpr = (DbFunctionExpression)expression.Left;

                // The function name is compared in lower case, so the match does not depend on the
                // case of the name.
                if (functioExpr.Function.Name.ToLower().Equals("indexof"))
                {
                    int position = 0;

                    if (PredicateVisitor.TryGetIntegerConstant((DbConstantExpression)expression.Right, out position))
                    {
                        // indexof positions count from 1, so equal to 1 means the value starts the
                        // string, and greater than 0 means it occurs anywhere in it.
                        if (expression.ExpressionKind == DbExpressionKind.Equals
                            && position == 1)
                        {
                            if (functioExpr.Arguments[0] is DbConstantExpression
                                && functioExpr.Arguments[1] is DbPropertyExpression)
                            {

                                // Right is set directly from the constant's value plus the
                                // wildcard, not by visiting the constant. The property visit on
                                // the next line then fills Left.
                                this.current.Right = new Token(((DbConstantExpression)functioExpr.Arguments[0]).Value + "%", SqlValueKind.String);
                                functioExpr.Arguments[1].Accept(this);
                                this.current.Operator = "LIKE";
                                handled = true;
                            }
                        }
                        // Support for contains which is visited as greaterThan( indexof( x, y ), 0 )
                        else if (expression.ExpressionKind == DbExpressionKind.GreaterThan
                            && position == 0)
                        {
                            if (functioExpr.Arguments.Count > 0
                                && functioExpr.Arguments[0] is DbConstantExpression
                                && functioExpr.Arguments[1] is DbPropertyExpression)
                            {

                                this.current.Right = new Token("%" + ((DbConstantExpression)functioExpr.Arguments[0]).Value + "%", SqlValueKind.String);
                                functioExpr.Arguments[1].Accept(this);
                                this.current.Operator = "LIKE";
                                handled = true;
                            }
                        }
                    }
                }
            }

            // Which side a leaf fills depends on its kind, not its position: a property sets the
            // text of Left, and a constant or parameter replaces Right.
            if (!handled)
            {
                // default case
                expression.Left.Accept(this);
                expression.Right.Accept(this);
                this.current.Operator = this.GetOperator(expression.ExpressionKind);
            }

            SqlComparison result = this.current;
            // Clearing current ends this comparison; the next comparison-level visit starts a
            // fresh one.
            this.current = null;
            return result;
        }

        public override SqlExpression Visit(DbPropertyExpression expression)
        {
            // The column text is the conceptual property name, used as it stands.
            this.current.Left.Text = expression.Property.Name;
            SqlExpression result = this.current;
            return result;
        }

        public override SqlExpression Visit(DbConstantExpression expression)
        {
            // SqlGenerator.ToSqlValue turns the constant into the token that forms the right-hand
            // side.
            this.current.Right = SqlGenerator.ToSqlValue(expression);
            SqlExpression result = this.current;
            return result;
        }

        public override SqlExpression Visit(DbParameterReferenceExpression expression)
        {
            // A command parameter named p0 becomes the token "@p0" of kind Parameter.
            this.current.Right = new Token("@" + expression.ParameterName, SqlValueKind.Parameter);
            SqlExpression result = this.current;
            return result;
        }

        /// <summary>
        /// The argument, normally a property, fills Left, and the pattern, a constant or parameter,
        /// fills Right, giving Name LIKE pattern.
        /// </summary>
        public override SqlExpression Visit(DbLikeExpression expression)
        {
            this.current = new SqlComparison();
            expression.Argument.Accept(this);
            expression.Pattern.Accept(this);
            this.current.Operator = "LIKE";
            SqlComparison result = this.current;
            this.current = null;
            return result;
        }

        /// <summary>
        /// Each side is a comparison-level visit that creates and clears its own current, so the
        /// two operands come back as separate nodes; nested AND/OR recurse in the same way.
        /// </summary>
        public override SqlExpression Visit(DbAndExpression expression)
        {
            var expr = new SqlLogical();
            expr.Left = expression.Left.Accept(this);
            expr.Right = expression.Right.Accept(this);
            expr.Operator = SqlLogicalOperator.And;
            return expr;
        }

        public override SqlExpression Visit(DbOrExpression expression)
        {
            var expr = new SqlLogical();
            expr.Left = expression.Left.Accept(this);
            expr.Right = expression.Right.Accept(this);
            expr.Operator = SqlLogicalOperator.Or;
            return expr;
        }

        /// <summary>
        /// Maps the six comparison kinds to SQL operators; any other kind throws
        /// NotSupportedException.
        /// </summary>
        private string GetOperator(DbExpressionKind kind)
        {
            string result;
            switch (kind)
            {
                case DbExpressionKind.Equals:
                    result = "=";
                    break;
                case DbExpressionKind.GreaterThan:
                    result = ">";
                    break;
                case DbExpressionKind.GreaterThanOrEquals:
                    result = ">=";
                    break;
                case DbExpressionKind.LessThan:
                    result = "<";
                    break;
                case DbExpressionKind.LessThanOrEquals:
                    result = "<=";
                    break;
                case DbExpressionKind.NotEquals:
                    result = "<>";
                    break;

                default:
                    throw new NotSupportedException("Operator " + kind + " is not supported.");
            }

            return result;
        }

        /// <summary>
        /// Produces "x IS NULL". Visit(DbNotExpression) turns the IS operator into IS NOT.
        /// </summary>
        public override SqlExpression Visit(DbIsNullExpression expression)
        {
            this.current = new SqlComparison();
            expression.Argument.Accept(this);
            this.current.Operator = "IS";
            this.current.Right = Token.NullToken;
            SqlComparison result = this.current;
            this.current = null;
            return result;
        }

        /// <summary>
        /// Only a single comparison can be negated; NOT over AND or OR comes back as SqlLogical and
        /// throws.
        /// </summary>
        public override SqlExpression Visit(DbNotExpression expression)
        {
            SqlExpression op = expression.Argument.Accept(this);
            SqlComparison comparison = op as SqlComparison;
            if (comparison == null)
            {
                throw new NotSupportedException("Not Expressions on complex expressions are not supported.");
            }

            // For a boolean right side the constant is flipped instead of the operator, so NOT
            // (Active = true) becomes Active = false.
            if (comparison.Right.Kind == SqlValueKind.Boolean)
            {
                // support for true<>False and vice versa
                bool value = (bool)comparison.Right.ToValue();
                // The flipped value is written in lower case, as "true" or "false".
                comparison.Right = new Token((!value).ToString().ToLower(), SqlValueKind.Boolean);
                return comparison;
            }

            // Each operator is swapped for its opposite, e.g. "<" to ">=" and "is" to "IS NOT". An
            // operator not listed passes through lower-cased and is not negated.
            string lowerOperator = comparison.Operator.ToLower();
            switch (lowerOperator)
            {
                case "=":
                    lowerOperator = "<>";
                    break;
                case "<":
                    lowerOperator = ">=";
                    break;
                case "<=":
                    lowerOperator = ">";
                    break;
                case ">":
                    lowerOperator = "<=";
                    break;
                case ">=":
                    lowerOperator = "<";
                    break;
                case "<>":
                    lowerOperator = "=";
                    break;
                case "is":
                    lowerOperator = "IS NOT";
                    break;
                case "like":
                    lowerOperator = "NOT LIKE";
                    break;
            }

            // The operator is stored even when the switch left it unchanged.
            comparison.Operator = lowerOperator;
            return comparison;
        }

        // Unsupported operations are rejected.

        public override SqlExpression Visit(DbProjectExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbScanExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbNewInstanceExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbFilterExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbSortExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbApplyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbArithmeticExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbCaseExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbCastExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbCrossJoinExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbDerefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbDistinctExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbElementExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbEntityRefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbExceptExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        /// <summary>
        /// Function calls are rejected here; indexof is accepted only as the left operand of a
        /// comparison, where Visit(DbComparisonExpression) inspects it without visiting it.
        /// </summary>
        public override SqlExpression Visit(DbFunctionExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbGroupByExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbIntersectExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbIsEmptyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbIsOfExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbJoinExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbLimitExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        /// <summary>
        /// A null literal is not accepted as an operand; null tests arrive through
        /// Visit(DbIsNullExpression) instead.
        /// </summary>
        public override SqlExpression Visit(DbNullExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbOfTypeExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbQuantifierExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRefExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRefKeyExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbRelationshipNavigationExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbSkipExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbTreatExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbUnionAllExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }

        public override SqlExpression Visit(DbVariableReferenceExpression expression)
        {
            SqlGenerator.ThrowUnsupported(expression);
            return null;
        }
    }
}
