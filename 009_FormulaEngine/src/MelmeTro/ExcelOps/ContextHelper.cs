/*
 * Collects the input item's attributes named prefix:something into a dictionary keyed by the part
 * after the colon, reading each value through GetInput.
 */
using MelmeTro;
using System.Collections.Generic;

namespace MelmeTro.ExcelOps
{
    public static class ContextHelper
    {

        public static System.Collections.Generic.IDictionary<string, string> ListAttrs(RSBContext ctxt, string prefix)
        {
            string[] attrvalues = ctxt.GetInputItem().ListAttrs(prefix + ":*");
            System.Collections.Generic.IDictionary<string, string> ano = new System.Collections.Generic.Dictionary<string, string>();
            int i = 0;
            while (attrvalues != null && i < attrvalues.Length)
            {
                // With prefix "map", the attribute "map:Name" gives the key "Name". A null
                // attribute list gives an empty dictionary.
                string name = attrvalues[i].Substring((prefix.Length) + 1);
                string val = ctxt.GetInput(attrvalues[i]);
                ano.Add(name, val);
                i = i + 1;
            }
            return ano;
        }

    }

}
