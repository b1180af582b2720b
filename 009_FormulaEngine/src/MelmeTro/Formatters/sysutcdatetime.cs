/*
 * Implements SYSUTCDATETIME(): Format accepts no arguments and returns the current UTC time as
 * text, and Info is virtual so getutcdate can supply its own description.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class sysutcdatetime : function, RSBFormatter {
        #region RSBFormatter Members

        public virtual string Info() {
            string info = "<rsb:info title='SYSUTCDATETIME()' desc='Returns the current system date and time as UTC time. It is equal to GETUTCDATE.'>" + FSQLDATE
                + "<output desc='The current system date fromatted as specified.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 0)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter has no arguments.");

            // DateTime.ToString() with no format uses the current culture's general pattern, which
            // leaves out fractional seconds.
            string result = System.DateTime.UtcNow.ToString();

            return result;
        }

        #endregion
    }
}
