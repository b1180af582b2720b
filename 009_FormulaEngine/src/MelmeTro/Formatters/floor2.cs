/*
 * Implements FLOOR(x): Format parses the single argument as a double, rounds it down with
 * Math.Floor and returns the NumericHelper.ToLong conversion as text.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class floor2 : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='FLOOR ( numeric_expression )' desc='Returns the largest integer less than or equal to the specified numeric expression.'>" + FSQLMATH
                + "<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' />"
                + "<output desc='The largest integer less than or equal to the specified number.' xs:type='int'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 1)
                throw new RSBException("FLOOR", "Formatter accepts 1 valued parameter.");

            double[] val = new double[1];

            if (!FormulaEngine.NumericHelper.TryParseDouble(param[0], val))
                FormulaEngine.NumericHelper.ThrowCastToNumber("FLOOR", param[0]);

            // Math.Floor rounds toward negative infinity, so -2.5 becomes -3 and 2.5 becomes 2;
            // the value passes through ToLong before being turned into text.
            string result = "" + FormulaEngine.NumericHelper.ToLong(Math.Floor(val[0]));

            return result;
        }

        #endregion
    }
}
