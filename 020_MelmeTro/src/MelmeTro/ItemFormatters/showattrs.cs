/*
 * Renders every attribute the item lists as either a two-column HTML table or plain text lines,
 * chosen by the first parameter. Info returns the descriptor markup naming the formatter, its
 * format input and its output. FormatItem takes names from ListAttrs("*"), orders them with
 * FormatterUtil.SortArray, and reads values through GetAttrCount and GetAttr.
 */
using System;

using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
	/// <summary>
	/// showattrs() renders all attributes of an item as an
	/// html table or as plain text.
	/// </summary>
	public class showattrs : RSBItemFormatter
	{
		public string Info()
		{
            string info = "<rsb:info title='[item.* | | showattrs()]' descr='Renders all attributes as text or html.'>" +
                "<ns prefix=String         name=http://www.melmetro.com/formatters/string />" +
                "<input name='format' desc='The attributes in the item can be rendered as HTML or plain text.' default='html'/>" +
                "<output desc='All attributes accessible in the item.'/>" +
                "</rsb:info>";
            return info;
		}
        
        public string FormatItem(RSBItem item, string[] param)
        {
            string retVal = "";

            int f = 0;
            // Only a first parameter equal to "text", in any letter case, switches to text mode. A
            // null or missing parameter, or any other value, leaves f at 0, which selects HTML.
            if ( param != null && param.Length > 0 && param[0] != null && param[0].ToLower() == "text")
            {
                f = 1;
            }
                       
            string[] lattrs = item.ListAttrs("*");
            lattrs = FormatterUtil.SortArray(lattrs);
            if ( f == 0) 
            {
                retVal += "<table>";
                for (int i = 0; i < lattrs.Length; i++)
                {
                    string val = "";
                    int val_count = item.GetAttrCount(lattrs[i]);
                    // An attribute with more than one value gets a nested one-column table with
                    // one row per value. A single value, or a count of zero, goes straight into
                    // the cell through the one-argument GetAttr.
                    if (val_count > 1) {
					    val = "<table>";
					    for (int j = 0; j < val_count; j++) {
						    val += "<tr><td>" + FormatterUtil.Escape(item.GetAttr(lattrs[i],j)) + "</td></tr>";
					    }
					    val += "</table>";
				    }
				    else {
					    val = FormatterUtil.Escape(item.GetAttr(lattrs[i]));
				    }
                    retVal += "<tr><td>" + FormatterUtil.Escape(lattrs[i]) + "</td><td>" + val + "</td></tr>";
                }
                retVal += "</table>";
            }
            else
            {
                for (int i = 0; i < lattrs.Length; i++)
                {
                    string val = "";
                    int val_count = item.GetAttrCount(lattrs[i]);
                    // Text mode does not pass values through Escape. Several values are joined
                    // with a comma after each, so values a and b give "a,b,". Each line is
                    // prefixed with a newline.
                    if (val_count > 1) 
					{
					    for (int j = 0; j < val_count; j++) 
						{
						    val += item.GetAttr(lattrs[i],j) + ",";
						}
					}
					else 
					{
					    val = item.GetAttr(lattrs[i]);
					}
                    retVal += "\n" + lattrs[i] + " = " + val;
                }
            }
            return retVal;
        }
    }
}
