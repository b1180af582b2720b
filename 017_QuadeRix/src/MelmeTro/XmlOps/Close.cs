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
            const string info = "<rsb:info desc='End read or write an XML document. '> <input name='handle' desc='The handle of the specified XML reader.' required='true' /></rsb:info>";
            return info;
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// </summary>
        public void Exec(RSBContext c)
        {
            HandleRegistry.CloseHandle((c.GetInput("handle")));
        }
    }
}
