using System.Collections;
using System.Collections.Generic;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Context helper to make life easier  
    /// </summary>
    public static class ContextHelper
    {
        /// <summary>
        /// get the map of the named prefix (like map: or array:)
        /// </summary>
        /// <param name="ctxt">RSB context</param>
        /// <param name="prefix">particular prefix, i.e. map or array</param>
        public static IDictionary<string, string> ListAttrs(RSBContext ctxt, 
                                                            string prefix)
        {
            // Each "prefix:name" attribute is stored under "name". For example, "map:sheet" gives
            // the key "sheet".
            string[] names = ctxt.GetInputItem().ListAttrs(prefix + ":*");
            IDictionary<string, string> values = new Dictionary<string, string>();

            for (int index = 0; names != null && index < names.Length; index++)
            {
                string key = names[index].Substring(prefix.Length + 1);
                string value = ctxt.GetInput(names[index]);

                // Dictionary.Add throws on a repeated key. When no attributes match, the
                // dictionary is returned empty.
                values.Add(key, value);
            }

            return values;
        }
    }
}
