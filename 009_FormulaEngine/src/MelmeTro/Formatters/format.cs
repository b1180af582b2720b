/*
 * Implements FORMAT(value, format) by trying interpretations in order: first as a FlexibleDateTime
 * formatted with the pattern, then as a decimal formatted with decimal.ToString, and otherwise
 * returning value unchanged.
 */
using System;
using System.Data.OleDb;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class format : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='FORMAT(value, format)' desc='Returns a value formatted with the specified format.'>" + FSQLSTRING
                + "<input name='value' desc='String to format.' req='true' />"
                + "<input name='format' desc='The standard date for numeric format string.' req='true'/>"
                + "<output desc='The formatted string.'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            // A null array is tested before Length is read, so it gets the RSBException rather
            // than a NullReferenceException.
            if (param == null || param.Length != 2)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 2 valued parameter.");

            string value = param[0];
            string format = param[1];

            string result = null;
            bool formatted = false;
            //try datetime format
            try {
                // Any exception from parsing or from Format moves on to the numeric attempt. Text
                // that FlexibleDateTime accepts is therefore formatted as a date even if it also
                // reads as a number.
                FormulaEngine.FlexibleDateTime dt = FormulaEngine.FlexibleDateTime.Parse(value);
                result = dt.Format(format);
                formatted = true;
            } catch (Exception e) {
                formatted = false;
            }

            if (!formatted) {
                decimal decimalVal;
                // Parsing uses NumberStyles.Any with the invariant culture, but ToString(format)
                // uses the current culture. An invalid numeric format string throws
                // FormatException, which is not caught here.
                if (decimal.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out decimalVal)) {
                    result = decimalVal.ToString(format);
                } else {
                    result = value;
                }
            }

            return result;
        }

        #endregion
    }
}
