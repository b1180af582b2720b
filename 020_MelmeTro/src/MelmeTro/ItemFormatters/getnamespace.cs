/*
 * Item formatter that either returns the namespace bound to one prefix or, with no parameter,
 * renders an HTML table of prefix and namespace pairs built from the item's attribute names.
 */
using System;
using System.Linq;
using System.Data;
using MelmeTro;

namespace MelmeTro.ItemFormatters
{
	public class getnamespace : RSBItemFormatter
	{
		public string Info()
		{
			string v_result = "";
			v_result = v_result +" <rsb:info title='[item.* | getnamespace([prefix])]' desc='Gets all the namspaces of an item.  Optionally, a prefix can be passed to return that specific prefix\'s namespace.'>" +
				"<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />"+
				"<input name='prefix' desc='To set the prefix return that specific prefix\'s namespace.'/>"+
				"<output desc='The namespaces of an item.'/>" +
				"</rsb:info>";
			return v_result;
		}

		public string FormatItem(RSBItem item, string[] param)
		{
			string result ="";
                    // Only the first parameter is read, and its namespace is returned unchanged.
                    if (param.Length>0)
                        result = item.GetNamespace (param[0]);
                    else
                    {
                        string[] attrs = item.ListAttrs("*");
                        attrs = attrs.OrderBy(value => value, StringComparer.OrdinalIgnoreCase).ToArray();//Sort Case-insensitive
                        result = "<table class=\"tostringTable\">";
                        for (int i=0 ; i < attrs.Length; i++)
                        {
                            int pos=0;
                            // Attributes without a colon have no prefix and produce no row. Each
                            // of the others gives its own row, so rss:title and rss:link give two
                            // identical rss rows.
                            if ((pos = attrs[i].IndexOf (":")) != -1)
                            {
                                string prefix = attrs[i].Substring (0, pos);
                                string ns = item.GetNamespace (prefix);
                                result = result + "<tr>";
			                    result = result + "<td>" + prefix + "</td>";
			                    // A prefix whose namespace is null or empty is shown as
			                    // "undefined".
			                    result = result + "<td>" + ((ns==null||ns == "")?"undefined":ns) + "</td>";
                                result = result + "</tr>";
                            }
                        }
                        // An item with no prefixed attributes still yields an empty table element.
                        result=result + "</table>";
                    }
                        return result;
		}

		// The text behind id is hidden in the shipped program and is not decoded here.
		internal static string Ⴍ(int id)
		{
			throw new NotSupportedException("Hidden string " + id + " is not decoded.");
		}
	}
}
