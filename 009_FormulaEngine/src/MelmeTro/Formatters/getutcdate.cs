/*
 * Exposes GETUTCDATE() by inheriting sysutcdatetime and overriding only Info, so evaluation is
 * sysutcdatetime.Format: no arguments, with the current UTC time returned as text.
 */
using MelmeTro;

namespace MelmeTro.Formatters {
    public class getutcdate : sysutcdatetime, RSBFormatter {
        #region RSBFormatter Members

        public override string Info() {
            string info = "<rsb:info title='GETUTCDATE()' desc='Returns the current system date and time as UTC time. It is equal to SYSUTCDATETIME.'>" + FSQLDATE
                + "<output desc='The current system date fromatted as specified.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        #endregion
    }
}
