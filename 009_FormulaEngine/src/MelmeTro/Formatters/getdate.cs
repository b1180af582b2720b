/*
 * Exposes GETDATE() as a subclass of current_timestamp that replaces only Info, so evaluation
 * comes entirely from the inherited Format.
 */
using MelmeTro;

namespace MelmeTro.Formatters {
    public class getdate : current_timestamp, RSBFormatter {
        #region RSBFormatter Members

        public override string Info() {
            string info = "<rsb:info title='GETDATE()' desc='Returns the current database system timestamp as a datetime value. It is equal to CURRENT_TIMESTAMP and SYSDATETIME.'>" + FSQLDATE
                + "<output desc='Returns current system timestamp.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        #endregion
    }
}
