using QuadeRix;

namespace MelmeTro.ExcelportOps
{
    public class WebStart : RSBOperation
    {
        /// <summary>
        /// Shared static array, null until assigned.
        /// </summary>
        internal static char[] ScratchChars;

        public string Info()
        {
            return "<rsb:info desc='Called when the Web application is started.'>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
        }
    }
}
