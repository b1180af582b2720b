/*
 * Lists the paths an XPath selects in an XML document. The reader is resolved from the handle
 * input, and HandleRegistry returns the matching paths. Each match is pushed as its own item under
 * the xpath output, so no match pushes nothing.
 */
using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.XmlOps
{
    public class DOMSearch : RSBOperation
    {
        /// <summary>
        ///  \brief
        ///  Info
        /// </summary>
        public string Info()
        {
            return "<rsb:info desc='Loop from an XML document.'><input name='uri' desc='An XML file URI. ' /><input name='handle' desc='The handle of the specified XML reader.' /><input name='xpath' desc='The XPath of the specified segment.' required='true'/><output name='xpath' desc='The XPaths that match the specified input.' /></rsb:info>";
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// </summary>
        public void Exec(RSBContext c)
        {
            var handle = HandleRegistry.GetReader(c, (c.GetInput("handle")));
            object Items = HandleRegistry.SelectXPathList((handle as XmlReaderHandle), (c.GetInput("xpath")));
            for (int i = 0; (i < (Items as TypedList<string>).CountItems()); i = (i + 1)) {
                c.SetOutput(("xpath"), (Items as TypedList<string>).PeekAt(i));
                c.PushItem();
            }
        }
    }
}
