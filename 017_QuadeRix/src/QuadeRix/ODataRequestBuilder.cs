/*
 * Adds OData request details as attributes on the context's top item. These are the decoded path
 * and query, an optional wsdl marker, a posted Atom or JSON body, a request link built from the
 * scheme, host and path, and every query parameter whose name starts with "$". Body and link
 * handling needs a file accessor with a live request. An IOException in that part is ignored, and
 * the parameter loop still runs afterwards.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
    internal sealed class ODataRequestBuilder
    {
        /// <summary>
        /// This value and the JSON one below are compared with the request's Content-Type to decide
        /// which postdata attribute the body is stored under.
        /// </summary>
        private static string AtomContentType = "application/atom+xml";
        private static string JsonContentType = "application/json";

        /// <summary>
        /// The item is changed in place. Attributes are added in order: wsdl marker, path and
        /// query, then body and link, then "$" parameters.
        /// </summary>
        public ChannelInfo BuildODataElements(ScriptContext context, IFileInfoReader request, bool detectWsdl)
        {
            string path = request.GetRequestPath();
            string query = request.GetRequestUri();
            ChannelInfo item = context.PeekTopItem() as ChannelInfo;
            // When wsdl detection is requested and the header check succeeds, the "_input" item
            // gets an "@wsdl" attribute and the top item gets "odata:wsdl" set to "true".
            if (detectWsdl && context.PeekPrimaryItem().GetHeaderValue2("") != null)
            {
                context.LookupItem("_input").AddAttribute("@wsdl", null);
                item.AddAttribute("odata:wsdl", "true");
                context.Format.G = "";
            }
            // The path and query are stored form-decoded, not as raw text.
            item.AddAttribute("odata:path", RsbUtilities.DecodeFormValue(path));
            item.AddAttribute("odata:query", RsbUtilities.DecodeFormValue(query));
            IFileAccessor accessor = ContextFactory.CreateWrapper() as IFileAccessor;
            // Without an accessor or a request, the body, scheme and link attributes are skipped
            // entirely.
            if (accessor != null && accessor.CreateRequest() != null)
            {
                string contentType = accessor.CreateRequest().GetFormValue("Content-Type");
                try
                {
                    if (contentType != null)
                    {
                        // An Atom body is stored under both "odata:postdata" and "atom:postdata".
                        // A null or empty body adds neither.
                        if (Extensions.MatchesValue<string, string>(contentType, AtomContentType, 965, 978))
                        {
                            string body = accessor.CreateRequest().ReadBodyText();
                            if (!RsbUtilities.IsNullOrEmpty(body))
                            {
                                item.AddAttribute("odata:postdata", body);
                                item.AddAttribute("atom:postdata", body);
                            }
                        }
                        else
                        {
                            // A JSON body goes only to "json:postdata". Any other content type
                            // stores no body.
                            if (Extensions.MatchesValue<string, string>(contentType, JsonContentType, 690, 677))
                            {
                                string body = accessor.CreateRequest().ReadBodyText();
                                if (!RsbUtilities.IsNullOrEmpty(body))
                                {
                                    item.AddAttribute("json:postdata", body);
                                }
                            }
                        }
                    }
                    // The scheme defaults to http and switches to https only when the HTTPS header
                    // value, after EncodeValue, matches "on".
                    string scheme = "http";
                    if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(accessor.CreateRequest().GetHeaderValue2("HTTPS"), ' ', 59), "on", 983, 992))
                    {
                        scheme = "https";
                    }
                    // The link is the scheme, "://", the HTTP_HOST header, and then the file path
                    // followed by the path info.
                    string link = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(scheme, "://", accessor.CreateRequest().GetHeaderValue2("HTTP_HOST"), accessor.CreateRequest().GetFilePath() + accessor.CreateRequest().GetPathInfo(), 'õ', 209);
                    string requestQuery = accessor.CreateRequest().GetRequestUri();
                    if (!RsbUtilities.IsNullOrEmpty(requestQuery))
                    {
                        // When a query string is present, it is combined into the link through
                        // ReplaceText together with "?". An empty query leaves the link as only
                        // the scheme, host and path.
                        link = TransferPump.ReplaceText<string, string, string>(link, "?", requestQuery, 'Û', 'Ð');
                    }
                    item.AddAttribute("odata:link", link);
                }
                catch (IOException)
                {
                }
            }
            string[] names = request.GetAllParameterNames();
            for (int index = 0; index < names.Length; index++)
            {
                string name = names[index];
                // Only non-empty names whose first character is '$' are copied. For example,
                // "$filter" gives a key joined from "odata:" and the name's tail from index 1.
                if (!RsbUtilities.IsNullOrEmpty(name) && DotStuffedReader.CharAt<string>(name, 0, 'Ǫ', 506) == '$')
                {
                    string[] values = request.GetParameterValues(name);
                    string key = PathAndCryptoSupport.JoinPaths<string, string>("odata:", TextCodec.TailOfString(name, 1), 877, 842);
                    // A "$" parameter that has no values is still recorded, with an empty value.
                    if (values.Length == 0)
                    {
                        item.TrySetAttribute(key, "");
                    }
                    else
                    {
                        // The first value is stored under the key itself. Each later value is
                        // stored under the key joined with "#".
                        for (int valueIndex = 0; valueIndex < values.Length; valueIndex++)
                        {
                            if (valueIndex == 0)
                            {
                                item.TrySetAttribute(key, values[valueIndex]);
                            }
                            else
                            {
                                item.TrySetAttribute(PathAndCryptoSupport.JoinPaths<string, string>(key, "#", 988, 1019), values[valueIndex]);
                            }
                        }
                    }
                }
            }
            return null;
        }
    }
}
