/*
 * Reads the text of a saved Soap endpoint script from the pub folder by its sanitized name and
 * outputs it as Content in one item.
 */
using QuadeRix;

namespace MelmeTro.SoapportOps
{
    public class GetEndpoint : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info title='Get Endpoint' description='Get the Soap endpoint.'>"
                 + "  <input name='Name'         description='The name of the endpoint.' required='true'/>"
                 + "  <output name='Content'     description='The content of the endpoint.'/>"
                 + "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            var ctx = EndpointPaths.GetPublicRoot(context);
            // A missing pub folder or endpoint file gives no item and no error, whereas
            // ExecuteEndpoint throws for a missing file.
            if (!ctx.Exists())
            {
                return;
            }

            var epname = FileUtils.CombineRelativePath(ctx.GetPath(), EndpointPaths.SanitizePath(context.GetInput("Name")) + ".rsb");
            if (!FileUtils.FileExists(epname))
            {
                return;
            }

            context.SetOutput("Content", FileUtils.ReadAllText(epname));
            context.PushItem();
        }
    }
}
