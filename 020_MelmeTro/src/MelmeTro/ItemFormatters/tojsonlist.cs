/*
 * Turns an item into a JSON array of quoted strings, one element per attribute. FormatItem uses
 * either the list of names in the first parameter or all listed attributes. GetJSONValue renders
 * each one through JSONEscape. Only values appear in the array; attribute names are not written.
 */
using System;

using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
	/// <summary>
	/// tojsonlist() returns a corresponding JSON string from an item.
	/// </summary>
	public class tojsonlist : RSBItemFormatter
	{
		public string Info()
		{
            string info = "<rsb:info title='[item.* | tojsonlist ]' desc='Converts an item into a JSON array.'>" +
                "<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />" +
                "<input name='attrlist' desc='Space separated list of attributes that should be included in the JSON list.' def='All attributes in the item'/>" +
                "<output desc='The JSON array.'/>" +
                "</rsb:info>";
            return info;
		}

		public string FormatItem(RSBItem item, string[] param)
		{
            string retVal;
            string[] lattrs = item.ListAttrs("*");
			string[] attrs = null;
            retVal = "[";
            lattrs = FormatterUtil.SortArray(lattrs);
			// attrs stays null when there are no parameters, and also when FormatterUtil.Split
			// returns null. Both cases route to the all-attributes branch below.
			if (param != null && param.Length > 0) {
				attrs = FormatterUtil.Split(param[0], true, " ");
			}
			if (attrs == null) {
				for (int i = 0; i < lattrs.Length; i++)
				{
					string attrname = lattrs[i];
					if (attrname.IndexOf("_") == 0) {
						continue;
					}
					// retVal starts as "[", so a length above 1 means an element is already
					// written and a comma must come first. This holds even when underscore names
					// are skipped before the first kept one.
					if (retVal.Length > 1) {
						retVal += ",";
					}
					retVal += GetJSONValue(item, attrname, true);
				}
			}
			else {
				// Named attributes are written in the given order, without the underscore filter.
				// Each name yields exactly one element, which is "" when GetAttrCount reports no
				// values.
				for (int i = 0; i < attrs.Length; i++)
				{
					if (i != 0) {
						retVal += ",";
					}
					string attrname = attrs[i];
					retVal += GetJSONValue(item, attrname, true);
				}
			}
            retVal += "]";
            return retVal;
        }

		public static string JSONEscape(string value)
		{
			string retVal = "";
			// Replaces quote, backslash, slash, newline, return, tab, backspace and form feed with
			// their JSON backslash forms. Every other character is copied unchanged.
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '"')
				{
					retVal += "\\\"";
				}
				else if (c == '\n')
				{
					retVal += "\\n";
				}
				else if (c == '\r')
				{
					retVal += "\\r";
				}
				else if (c == '\t')
				{
					retVal += "\\t";
				}
				else if (c == '\b')
				{
					retVal += "\\b";
				}
				else if (c == '\f')
				{
					retVal += "\\f";
				}
				else if (c == '/')
				{
					retVal += "\\/";
				}
				else if (c == '\\')
				{
					retVal += "\\\\";
				}
				else
				{
					retVal += c;
				}
			}
			return retVal;
		}

		public static string GetJSONValue(RSBItem item, string attr, bool quote)
		{
			string retVal = "";
			int val_count = item.GetAttrCount(attr);
			if (quote) {
				retVal += "\"";
			}
			// Multiple values are joined by single spaces inside one string, so values x and y
			// give "x y" when quote is true.
			for (int j = 0; j < val_count; j++) 
			{
				if (j != 0) {
					retVal += " ";
				}
				string attrvalue = item.GetAttr(attr,j);
				retVal += JSONEscape(attrvalue);
			}
			if (quote) {
				retVal += "\"";
			}
			return retVal;
		}

		internal static string SliceFromIndex<T0>(T0 text, int start, int key, int check) where T0 : class
		{
			return ((string)(object)text).Substring(start);
		}

		internal static object GetListItem<T0>(T0 list, int index, int key, int check) where T0 : System.Collections.ArrayList
		{
			return list[index];
		}
	}
}
