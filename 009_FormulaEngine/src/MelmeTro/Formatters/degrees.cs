/*
 * Implements DEGREES(x): Format parses its single argument as a double and returns, as text, the
 * NumericHelper conversion of that angle from radians to degrees.
 */
using MelmeTro;

namespace MelmeTro.Formatters {
    public class degrees : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DEGREES ( numeric_expression )' desc='Returns the corresponding angle in degrees for an angle specified in radians.'>" + FSQLMATH
                + "<input name='numeric_expression' desc='an expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' />"
                + "<output desc='The corresponding angle in degrees for an angle specified in radians.' xs:type='double'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 1)
                throw new RSBException("DEGREES", "Formatter accepts 1 valued parameter.");

            // A one-element array that TryParseDouble fills; rad[0] is read afterward as the
            // parsed value.
            double[] rad = new double[1];

            // On failure, ThrowCastToNumber is given the raw input together with the DEGREES name.
            if (!FormulaEngine.NumericHelper.TryParseDouble(param[0], rad))
                FormulaEngine.NumericHelper.ThrowCastToNumber("DEGREES", param[0]);

            // Concatenation uses the double's default string form, which follows the current
            // culture.
            string result = "" + FormulaEngine.NumericHelper.DegreesFromRadians(rad[0]);

            return result;
        }

        #endregion
    }
}
