/*
 * Opens an XML document and outputs a handle that later operations use with HandleRegistry. A uri
 * input takes priority over text. For a uri, the mode input chooses between two open codes, while
 * text always uses a third. ConfigureRequest sets a web request's content type from its argument.
 */
using System.Net;
using MelmeTro.includes;
using QuadeRix;

namespace MelmeTro.XmlOps
{
    public class Open : RSBOperation
    {
        public string Info() {
            object info = (("<rsb:info desc='Begin read or write an XML document. '> <input name='uri' desc='An XML file URI. ' /><input name='text' desc='XML text. ' /><input name='mode' desc='Indicates whether the file can be read or written.' values='READ,WRITE' default='READ' required='true' /><output name='handle' desc='The handle of the specified XML reader or writer.' /><output name='warning#' desc='The warnings of the specified XML reader or writer.' /></rsb:info>"));
            return (info as string);
        }

        public void Exec(RSBContext c)
        {
            object _info = c.GetInput(("uri"));
            object text = c.GetInput(("text"));
            object _handle = null;
            // With neither uri nor text, the call fails here before any handle is made.
            if ((FileUtils.IsNullOrEmpty((_info as string)) && FileUtils.IsNullOrEmpty((text as string)))) {
                throw new RSBException(("Open"), ("URI or Text must be supplied."));
            }

            if (!FileUtils.IsNullOrEmpty((_info as string))) {
                // The code is 1 when the mode input matches READ and 2 otherwise, including a
                // missing mode. The schemafile input is passed along as well.
                _handle = HandleRegistry.GetHandleValue((!TextHelper2.Matches((c.GetInput(("mode")) as string), ("READ"), 22, 33) ? 2 : 1), (c.GetInput(("uri")) as string), (c.GetInput(("schemafile")) as string), c);
            } else {
                if (!FileUtils.IsNullOrEmpty((text as string))) {
                    // Text input uses open code 3 and is reached only when uri is empty.
                    _handle = HandleRegistry.GetHandleValue(3, (text as string), (c.GetInput(("schemafile")) as string), c);
                }
            }

            // If GetHandleValue returns something that is not a string, the handle output is null.
            c.SetOutput(("handle"), (_handle as string));
            c.PushItem();
        }

        internal static void ConfigureRequest<T0, T1>(T1 request, T0 contentType, char c, int d) where T0 : class where T1 : WebRequest
        {
            // A contentType that is not a string sets ContentType to null.
            request.ContentType = (contentType as string);
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct HandleHolder
        {
            internal IPublicChunkSink Handle;
        }
    }
}
