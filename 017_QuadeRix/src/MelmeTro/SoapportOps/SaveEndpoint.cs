/*
 * Stores a Soap endpoint script as <name>.rsb in the pub folder, creating the folder if needed,
 * and reports the sanitized name back. An existing file is replaced only when Overwrite is true.
 * Otherwise its current text is returned as Content.
 */
using QuadeRix;

namespace MelmeTro.SoapportOps
{
    public class SaveEndpoint : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info title='Save Endpoint' description='Save the Soap endpoint.'>"
                 + "  <input name='PortId'    description='The port id.'  required='true'/>"
                 + "  <input name='Name'      description='The name of the endpoint.' required='true'/>"
                 + "  <input name='Content'   description='The content of the endpoint.' required='true'/>"
                 + "  <input name='Overwrite' description='Whether to overwrite the endpoint.' def='false'/>"
                 + "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            var ctx = EndpointPaths.GetPublicRoot(context);
            var name = EndpointPaths.SanitizePath(context.GetInput("Name"));
            // The check runs on the sanitized name and ignores case, so receive and RECEIVEMDN are
            // refused too.
            if (FileUtils.EqualsIgnoreCase(name, "Receive") || FileUtils.EqualsIgnoreCase(name as string, "ReceiveMDN"))
            {
                throw new RSBException("SaveEndpoint", "The endpoint name should not be Receive or ReceiveMDN.");
            }

            FileUtils.EnsureDirectory((ctx as FileInfoWrapper).GetPath());
            var file = FileUtils.CombineRelativePath(ctx.GetPath(), name as string + ".rsb");
            // An Overwrite value that is missing or does not parse counts as false.
            if (FileUtils.FileExists(file) && !FileUtils.ParseBool(context.GetInput("Overwrite"), false))
            {
                context.SetOutput("Content", FileUtils.ReadAllText(file));
            }
            else
            {
                var content = context.GetInput("Content");
                FileUtils.WriteText(context, content as string, file, false);
            }
            // Name is output in both branches so the caller sees the name actually used for the
            // file.
            context.SetOutput("Name", name as string);
            context.PushItem();
        }

        /// <summary>
        /// Returns the application's configured connection strings, and both arguments are ignored.
        /// </summary>
        internal static System.Configuration.ConnectionStringSettingsCollection S(int key1, int key2)
        {
            return System.Configuration.ConfigurationManager.ConnectionStrings;
        }
    }
}
