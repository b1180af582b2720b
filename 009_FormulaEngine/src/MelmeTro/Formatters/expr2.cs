/*
 * Implements EXPR(expression, args...): Format compiles the first argument with
 * Expression.Compile, caches the compiled Expression under its text, and evaluates it with the
 * remaining arguments, wrapping compile and evaluation errors in RSBException.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class expr2 : function, RSBFormatter {
        /// <summary>
        /// A per-instance cache keyed by the exact expression text. An entry is added only after a
        /// compile succeeds, so an expression that fails to compile is compiled again on every
        /// call.
        /// </summary>
        private FormulaEngine.GenericTable<String, FormulaEngine.Expression> expressionCache = new FormulaEngine.GenericTable<String, FormulaEngine.Expression>();

        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='EXPR ( expression )' desc='Evaluates the expression.'>" + FSQLMATH
                + "<input name='expression' desc='An expression of the numeric data type. Operators allowed are +, -, *, /, ==, !=, >, <, >=, and <=.' required='true' />"
                + "<output desc='The value of the specified expression.' xs:type='string'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length < 1)
                throw new RSBException("EXPR", "Formatter accepts 1 valued parameter.");

            string expr = param[0];
            FormulaEngine.Expression comp = null;

            if (expressionCache.ContainsKey(expr))
                comp = expressionCache.Lookup(expr);
            else {
                try {
                    comp = FormulaEngine.Expression.Compile(expr);
                    expressionCache.Exchange(expr, comp);
                } catch (Exception e) {
                    throw new RSBException("EXPR", FormulaEngine.GeneralHelper.GetExceptionMessage(e));
                }
            }

            // Everything after the expression becomes Evaluate's argument array: for EXPR(e, '5',
            // '6'), param2 is ['5', '6'], and with one argument it is empty.
            string[] param2 = new string[param.Length - 1];
            FormulaEngine.TimeUtility.CopyArray(param, 1, param2, 0, param.Length - 1);

            string result;
            try {
                result = comp.Evaluate(param2);
            } catch (FormulaEngine.ExpressionException e) {
                throw new RSBException("EXPR", FormulaEngine.GeneralHelper.GetExceptionMessage(e));
            }

            return result;
        }

        #endregion
    }
}
