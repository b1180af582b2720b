/*
 * Exposes DAY(date) to the formula engine: Info returns its XML description, and Format checks for
 * exactly one argument, passes it to a shared day instance and returns that instance's result as
 * it is.
 */
using MelmeTro;

namespace MelmeTro.Formatters {
    public class Day : function, RSBFormatter {
        /// <summary>
        /// A single static day instance is shared by every Day object, so all DAY evaluations go
        /// through the same formatter.
        /// </summary>
        private static day dayFormatter = new day();

        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DAY(date)' desc='Returns an integer that represents the day of the specified date.'>" + FSQLDATE
                + "<input name='date' desc='A datetime string.' req=true/>"
                + "<output desc='An integer that represents the day of the specified date.' xs:type='int'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 1)
                throw new RSBException("DAY", "Formatter accepts 1 valued parameter.");

            string result = dayFormatter.Format(param[0]);

            return result;
        }

        #endregion
    }
}
