/*
 * Converts an item into text with one "name: value" line per attribute value, in the order
 * FormatterUtil.SortArray gives, each line ending in a newline. Names that begin with an
 * underscore are skipped, and only the values pass through FormatterUtil.Escape.
 */
using System;

using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
	/// <summary>
	/// tostring() converts an item into a string with one
	/// attribute value per line.
	/// </summary>
	public class tostring : RSBItemFormatter
	{
		public string Info()
		{
            string info = "<rsb:info title='[item.* | tostring()]' desc='Converts an rsb item into a string with newlines.'>" +
                "<ns prefix=String         name=http://www.melmetro.com/formatters/string />" +
                "<output desc='Attributes of an rsb item formatted as a string with newlines.'/>" +
                "</rsb:info>";
            return info;
		}

        public string FormatItem(RSBItem item, string[] param)
        {
            string retVal = "";
            string[] lattrs = item.ListAttrs("*");
            lattrs = FormatterUtil.SortArray(lattrs);
            for (int i = 0; i < lattrs.Length; i++)
            {
                string attrname = lattrs[i];
                if (attrname.IndexOf("_") == 0) {
					continue;
				}
                // An attribute with three values yields three lines that repeat its name. An item
                // with no attributes yields the empty string.
                int count = item.GetAttrCount(attrname);
                for ( int j = 0; j < count; j++ ) 
                {
                    string val = item.GetAttr(attrname, j);
                    retVal += attrname + ": " + FormatterUtil.Escape(val) + "\n";
                }
            }
            return retVal;
        }
    }
}
