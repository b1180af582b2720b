/*
 * Runs a saved Soap endpoint script for an incoming request. The endpoint name comes from the
 * request, the script is the matching .rsb file under the pub folder, and the request's query
 * decides how the script is called. The current input attributes are copied onto a new item that
 * is passed along.
 */
using QuadeRix;
namespace MelmeTro.SoapportOps
{
    public class ExecuteEndpoint : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info title='Execute Endpoint' description='Excute Soap endpoint.'></rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            var ctx = EndpointPaths.GetPublicRoot(context);
            // With no pub folder, the request ends quietly with no error.
            if (!ctx.Exists())
            {
                return;
            }

            var session = GetEndpointName(context);

            // An empty name is an error here rather than a silent return.
            if (FileUtils.IsNullOrEmpty(session))
            {
                throw new RSBException("", "The endpoint name is required, the syntax of endpoint url is: {PublicURL}/endpoint.torratia/{EndpointName}[?{soap|wsdl}].");
            }

            var epname = FileUtils.CombineRelativePath(ctx.GetPath(), session as string + ".rsb");
            if (!FileUtils.FileExists(epname))
            {
                throw new RSBException("ExecuteEndpoint", "The Soap endpoint [" + session + "] does not exist.");
            }

            // An empty query falls back to @soap. A query that matches wsdl or soap gets an @
            // prefix before it is added after the script path.
            var querystring = FileUtils.DefaultIfEmpty(EdiHelpers.FormatAsString<object>(MetaQuery.q(As2Connector.GetHttpRequest(context), 41, 21), 'ɼ', 570), "@soap");
            var soapType = TransferEventsBase.EncodeValue(querystring as string, 'ɭ', 630);
            if (TextHelper2.Matches(soapType, "wsdl", 722, 746) || TextHelper2.Matches(soapType, "soap", 821, 781))
            {
                querystring = "@" + querystring;
            }

            var attrs = context.GetInputItem().ListAttrs();
            var o = context.CreateItem();
            // Attributes matching wsdl or soap are left out, so only the caller's other inputs
            // reach the script.
            foreach (string attr in attrs)
            {
                if (TextHelper2.Matches(attr, "wsdl", 714, 765) || TextHelper2.Matches(attr, "soap", 495, 472))
                {
                    continue;
                }
                o.SetAttr(attr as string, context.GetInput(attr as string));
            }

            context.Call(epname + "?" + querystring, o);
        }

        /// <summary>
        /// Unless the request value is empty or matches "/", only its first slash-separated segment
        /// is kept and then passed through Dq. Otherwise the name is null, which SanitizePath
        /// returns unchanged.
        /// </summary>
        private string GetEndpointName(RSBContext context)
        {
            string session = MelmeTro.help.mft.pg_allops_rst.k(As2Connector.GetHttpRequest(context), 569, 'ɇ');
            if (!FileUtils.IsNullOrEmpty(session) && !TextHelper2.Matches(session, "/", 545, 534))
            {
                var array = FileUtils.SplitByStringOptions(session, true, "/", true);
                if (array.Length > 0)
                {
                    session = array[0];
                }

                session = FileUtils.Dq(session);
            }
            else
            {
                session = null;
            }

            return EndpointPaths.SanitizePath(session as string);
        }

        /// <summary>
        /// Returns the URI's query part, and the two integer arguments are not used.
        /// </summary>
        internal static string I<T0>(T0 uri, int key1, int key2) where T0 : System.Uri
        {
            return uri.Query;
        }
    }
}
