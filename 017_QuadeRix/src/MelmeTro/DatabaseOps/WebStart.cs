/*
 * Handler for the web application's start event, and it does nothing.
 */
using QuadeRix;

namespace MelmeTro.DatabaseOps
{
    public class WebStart : RSBOperation
    {
        public virtual string Info()
        {
            return "<rsb:info desc='Called when the Web application is started.'>" +
                "</rsb:info>";
        }

        /// <summary>
        /// The body is empty, and it is virtual so subclasses can hook in startup work.
        /// </summary>
        public virtual void Exec(RSBContext context)
        {
        }
    }
}
