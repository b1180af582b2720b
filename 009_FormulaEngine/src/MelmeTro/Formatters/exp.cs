/*
 * Implements EXP(x): Format parses one argument as a double and returns e raised to that power as
 * text.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class exp : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='EXP ( float_expression )' desc='Returns the exponential value of the specified float expression. EXP(LOG(20)) is 20.'>" + FSQLMATH
                + "<input name='float_expression' desc='An expression of type float.' req=true />"
                + "<output desc='The exponent of a number.' xs:type='float'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 1)
                throw new RSBException("EXP", "Formatter accepts 1 valued parameter.");

            double[] val = new double[1];

            // A parse failure is reported through ThrowCastToFloat under the EXP name.
            if (!FormulaEngine.NumericHelper.TryParseDouble(param[0], val))
                FormulaEngine.NumericHelper.ThrowCastToFloat("EXP", param[0]);

            // Math.Pow with Math.E as the base: input 0 gives 1 and input 1 gives e, while very
            // large inputs overflow to infinity in double arithmetic.
            string result = "" + Math.Pow(Math.E, val[0]);

            return result;
        }

        #endregion
    }
}
