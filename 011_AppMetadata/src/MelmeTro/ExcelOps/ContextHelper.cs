/*
 * Collects every input attribute named prefix:key into a dictionary from key to input value, as an
 * extension method on RSBContext.
 */
using System;
using System.Collections.Generic;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Helper class for reading prefixed input attributes of a context.
    /// </summary>
    public static class ContextHelper
    {
        public static IDictionary<String, String> ListAttrs(this RSBContext ctxt, String prefix)
        {
            string[] atts = ctxt.GetInputItem().ListAttrs(prefix + ":*");
            IDictionary<String, String> ret = new Dictionary<String, String>();

            // Get the parameters

            if (atts != null)
            {
                for (int i = 0; i < atts.Length; ++i)
                {
                    // Drops the prefix and its colon, e.g. prefix map and attribute map:Name give
                    // key Name; Dictionary.Add throws if a key repeats.
                    String key = atts[i].Substring(prefix.Length + 1);
                    string origin = ctxt.GetInput(atts[i]);

                    ret.Add(key, origin);
                }
            }

            return ret;
        }
    }

}
