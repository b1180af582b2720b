/*
 * Handler for the web application's end event, and it does nothing.
 */
using QuadeRix;

namespace MelmeTro.DatabaseOps
{
    public class WebEnd : RSBOperation
    {
        public virtual string Info()
        {
            return "<rsb:info desc='Called when the Web application is ended.'>" +
                "</rsb:info>";
        }

        /// <summary>
        /// The body is empty, and it is virtual so subclasses can add end-of-application work.
        /// </summary>
        public virtual void Exec(RSBContext context)
        {
        }
    }
}
