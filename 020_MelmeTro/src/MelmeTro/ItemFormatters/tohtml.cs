/*
 * Builds an HTML table of an item's attributes with one name/value row per value. The first
 * parameter, when non-empty, adds a title row spanning both columns. Info describes that optional
 * title input for the formatter listing.
 */
using System;

using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
	/// <summary>
	/// tohtml() takes an item and converts it into an
	/// html table.
	/// </summary>
	public class tohtml : RSBItemFormatter
	{
		public string Info()
		{
            string info = "<rsb:info title='[item.* | tohtml([title])]' desc='Converts an rsb item into an html table.'>" +
                "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
                "<input name=title desc='If specified it is used as the title of the table.' default=''/>" +
                "<output desc='Attributes of an item formatted as an html table.'/>" +
                "</rsb:info>";
            return info;
		}

        public string FormatItem(RSBItem item, string[] param)
        {
            string retVal = "<table>";
            
            if (param != null && param.Length > 0 && param[0] != null && param[0] != "")
            {
                retVal += "<tr><th colspan=\"2\">" + FormatterUtil.Escape(param[0]) + "</th></tr>";
            }
            
            string[] lattrs = item.ListAttrs("*");
            lattrs = FormatterUtil.SortArray(lattrs);
            for (int i = 0; i < lattrs.Length; i++)
            {
                string attrname = lattrs[i];
                // Attribute names that begin with an underscore are left out of the table.
                if (attrname.IndexOf("_") == 0) {
					continue;
				}
                int count = item.GetAttrCount(attrname);
                // Each value gets its own row, so an attribute holding two values fills two rows
                // that repeat its name. An attribute whose count is zero adds no row.
                for ( int j = 0; j < count; j++ ) 
                {
                    string val = item.GetAttr(attrname, j);
                    retVal += "<tr><td>" + FormatterUtil.Escape(attrname) + "</td><td>" + FormatterUtil.Escape(val) + "</td></tr>";
                }
            }
            retVal += "</table>";
            
            return retVal;
        }
    }
}
