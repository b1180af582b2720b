/*
 * Item formatter that returns, as a decimal string, how many of an item's attributes match a
 * prefix or namespace pattern.
 */
using System;
using System.Net.Mail;

using MelmeTro;

namespace MelmeTro.ItemFormatters
{
	public class attrcount : RSBItemFormatter
	{
		public string Info()
		{
			string v_result = "";
			v_result = v_result +"<rsb:info title='[item.* | attrcount([namespace])]' desc='Counts the number of attributes in an item based on the specified prefix. If prefix is not specified all attributes within the item are counted.'>" +
				"<ns prefix=Miscellaneous    name=http://www.melmetro.com/formatters/misc />"+
				"<input name='prefix' desc='The prefix can be of the form file:* (to count based on prefix) or @http://www.melmetro.com/ns?FileOps/1.0 to count based on namespace.'/>"+
				"<output desc='The number of attributes in the item.'/>" +
				"</rsb:info>";
			return v_result;
		}
		public string FormatItem(RSBItem item , string[] param) 
		{
			// With no parameter the pattern "*" is used, so every attribute is counted; only the
			// first parameter is ever read.
			string result = "*";
			if (param.Length > 0)
				result = param[0];
			return Convert.ToString(item.ListAttrs(result).Length);
		}
	}
}
