/*
 * Ends the use of an XML reader or writer: the handle input is passed to
 * HandleRegistry.CloseHandle.
 */
using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.XmlOps
{
    public class Close : RSBOperation
    {
        /// <summary>
        ///  \brief
        ///  Info
        /// </summary>
        public string Info() {
            return "<rsb:info desc='End read or write an XML document. '> <input name='handle' desc='The handle of the specified XML reader.' required='true' /></rsb:info>";
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// </summary>
        public void Exec(RSBContext c)
        {
            // The handle is the value an Open call put in its handle output.
            HandleRegistry.CloseHandle((c.GetInput("handle")));
        }
    }
}
