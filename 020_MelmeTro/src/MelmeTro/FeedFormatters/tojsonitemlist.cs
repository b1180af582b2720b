/*
 * Writes a feed as a JSON array with one object per item. FeedStart reads the space-separated
 * attrs and numeric options from the meta item and opens the array. FormatItem emits each object
 * through ItemToJason and puts a comma before every object after the first, and FeedEnd closes the
 * array. FeedStart does not reset itemCount, so one instance serves one feed.
 */
using System;
using MelmeTro;
using MelmeTro.ItemFormatters;


namespace MelmeTro.FeedFormatters
{	
	public class tojsonitemlist: GalveMexFormatter
	{
		internal string[] desiredAttrs = null;
		internal string numericAttrs = null;
		internal int itemCount = 0;
		public string Info()
		{

			string info = "<rsb:info title='[" + Formattersu.FormatterUtil.FormatterTypeName(this) + @"]' desc='Converts a feed into a JSON array of items where each item is an array of attribute values.'>" +
								"<ns prefix='JSON' " +
								"            name='http://www.melmetro.com/formatters/json' />" +
								"<input name='attrs' desc='Space separated list of attributes that should be included for each item.' def='All attributes in the item'/>" +
								"<input name='numeric' desc='Space separated list of attributes that should NOT be treated as strings in the JSON output.' def='All attributes are encoded as strings by default.'/>" +
								"</rsb:info>";

			return info;
		}

		public string FeedStart(RSBItem metaItem, string[] strings)
		{
			string attrs = metaItem.GetAttr("attrs");
			string numeric = metaItem.GetAttr("numeric");
			if (attrs != null) 
			{
				// Split keeps empty entries, so 'a  b' gives three names, one of them empty.
				desiredAttrs = attrs.Split(' ');
			}
			if (numeric != null)
			{
				numericAttrs = numeric;
			}
			string tmp = "\n[";
			return tmp;
		}

		public string FormatItem(RSBItem rsbItem)
		{
			string tmp = "";
			itemCount++;
			if (itemCount != 1)
			{
				tmp = tmp + ",";
			}
			tmp = tmp + tojsonitemlist.ItemToJason(rsbItem, desiredAttrs, numericAttrs);
			return tmp;
		}

		public string FeedEnd()
		{
			string tmp = "\n]";
			return tmp;
		}

		/// <summary>
		/// Without desiredAttrs, every attribute is written in sorted order except names starting
		/// with '_'; with it, exactly the listed names are written in the given order. The numeric
		/// flag starts true and turns false for a name found in numericAttrs by substring search,
		/// so 'pubDate' in the list also matches an attribute named 'Date'. That flag is what
		/// GetJSONValue receives.
		/// </summary>
		public static string ItemToJason(RSBItem item, string[] desiredAttrs, string numericAttrs)
		{
			string tmp = "";
			tmp = tmp + "\n\t{";
			if (desiredAttrs == null)
			{
				string[] allAttrs = item.ListAttrs("*");
				allAttrs = MelmeTro.core.Utilities.Sort(allAttrs);
				bool numeric = false;
				bool first = true;
				for (int i = 0; i < allAttrs.Length; i++)
				{
					numeric = true;
					string strAttr = allAttrs[i];
					if (!strAttr.StartsWith("_"))
					{
						if (!first)
						{
							tmp = tmp + ",";
						}
						first = false;
						if (numericAttrs != null)
						{
							if (numericAttrs.IndexOf(strAttr) != -1)
							{
								numeric = false;
							}
						}
						tmp = tmp + "\"" + strAttr + "\":";
						tmp = tmp + tojsonlist.GetJSONValue(item, strAttr, numeric);
					}
				}
			}
			else
			{
				for (int i = 0; i < desiredAttrs.Length; i++)
				{
					bool numeric = true;
					if (i != 0)
					{
						tmp = tmp + ",";
					}
					string strAttr = desiredAttrs[i];
					if (numericAttrs != null)
					{
						if (numericAttrs.IndexOf(strAttr) != -1)
						{
							numeric = false;
						}
					}
					tmp = tmp + "\"" + strAttr + "\":";
					tmp = tmp + tojsonlist.GetJSONValue(item, strAttr, numeric);
				}
			}
			tmp = tmp + "}";
			return tmp;
		}
	}
}
