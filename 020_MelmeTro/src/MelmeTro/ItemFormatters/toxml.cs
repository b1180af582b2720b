/*
 * Converts an item into an <Item> element holding one child element per attribute value.
 * Parameters are read in pairs that can reshape chosen attributes into custom elements. The names
 * of attributes a pair consumes go into steelist, so the general pass after it does not write them
 * again. Info documents the pair inputs.
 */
using System;
using System.Collections;

using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
	/// <summary>
	/// toxml() converts an item into valid xml.
	/// </summary>
	public class toxml : RSBItemFormatter
	{
		public string Info()
		{
            string info = "<rsb:info title='[item.* | toxml(,[attrelementname,attrvaluename])]' desc='Converts an rsb item into valid xml. Optionally takes a pair of element/value names to form specific elements.'>" +
                "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
                "<input name=attrelementname desc='The name of an enum attribute to be used as an element name. These will appear as <element>value1</element><element>value2</element>...'/>" +
                "<input name=attrvaluename desc='The name of an enum attribute to be used as a list of values. These will appear as <element>value1</element><element>value2</element>...'/>" +
                "<output desc='Attributes of an item formatted as an xml.'/>" +
                "</rsb:info>";
            return info;
		}

        public string FormatItem(RSBItem item, string[] param)
        {
            string retVal = "<Item>";
		
			ArrayList steelist = new ArrayList();
			// Parameters are taken two at a time as (element name, value name), and an unpaired
			// last parameter is ignored. Each side is resolved with ListAttrs to find which item
			// attributes it matches.
			for (int i=0; i < param.Length; i += 2)
			{
				if ( i + 1 < param.Length )
				{
					string[] names = item.ListAttrs(param[i]);
					string[] values = item.ListAttrs(param[i+1]);
					// When only the element side matches one attribute, each of its values becomes
					// an element name and the literal value-side parameter is the content. For
					// example, values a and b with parameter v give <a>v</a><b>v</b> before
					// escaping.
					if ( values.Length == 0 && names.Length == 1 ) 
					{
						int count = item.GetAttrCount(names[0]);
						for ( int j = 0; j < count; j++ ) 
						{
							retVal += "<" + FormatterUtil.EscapeElement(item.GetAttr(names[0],j)) + ">" + FormatterUtil.EscapeXml(param[i+1]) + "</" + FormatterUtil.EscapeElement(item.GetAttr(names[0],j)) + ">";
						}
						steelist.Add(names[0]);
					}
					else if ( names.Length == 0 && values.Length == 1 ) 
					{
						int count = item.GetAttrCount(values[0]);
						for ( int j = 0; j < count; j++ ) 
						{
							retVal += "<" + FormatterUtil.EscapeElement(param[i]) + ">" + FormatterUtil.EscapeXml(item.GetAttr(values[0],j)) + "</" + FormatterUtil.EscapeElement(param[i]) + ">";
						}
						steelist.Add(values[0]);
					}
					else 
					{
						// When both sides match exactly one attribute, values are paired by index:
						// names a and b with values 1 and 2 give <a>1</a><b>2</b>. If the counts
						// differ, nothing is written and neither attribute is marked, so both fall
						// to the general pass. Any other match counts write nothing for the pair.
						if (names.Length == values.Length && values.Length == 1) 
						{
							int count = item.GetAttrCount(values[0]);
							if (count == item.GetAttrCount(names[0])) 
							{
								for ( int j = 0; j < count; j++ ) 
								{
									retVal += "<" + FormatterUtil.EscapeElement(item.GetAttr(names[0],j)) + ">" + FormatterUtil.EscapeXml(item.GetAttr(values[0],j)) + "</" + FormatterUtil.EscapeElement(item.GetAttr(names[0],j)) + ">";
								}
								steelist.Add(names[0]);
								steelist.Add(values[0]);
							}
						}
					}
				}
			}
	
			string[] lattrs = item.ListAttrs("*");
			lattrs = FormatterUtil.SortArray(lattrs);
            for (int i = 0; i < lattrs.Length; i++)
            {
                string attrname = lattrs[i];
				if (attrname.IndexOf("_") == 0) {
					continue;
				}
				if (!steelist.Contains(attrname)) 
				{
					int count = item.GetAttrCount(attrname);
					for ( int j = 0; j < count; j++ ) 
					{
						string val = item.GetAttr(attrname, j);
						retVal += "<" + FormatterUtil.EscapeElement(attrname) + ">" + FormatterUtil.EscapeXml(val) + "</" + FormatterUtil.EscapeElement(attrname) + ">";
					}
				}
            }
            retVal += "</Item>";
            return retVal;
        }

		internal static bool IsLowerOrSpace(char c, int key, char check)
		{
			return char.IsWhiteSpace(c);
		}
    }
}
