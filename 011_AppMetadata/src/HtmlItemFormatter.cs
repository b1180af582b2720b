/*
 * Renders one item as an HTML table with one row per attribute name in sorted order. It reads the
 * underlying RsbItem so that multi-valued attributes can be shown in full, so item must be an
 * ItemWrapper.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class HtmlItemFormatter : RSBItemFormatter
	{
		public string FormatItem(RSBItem item, string[] parameters)
		{
			string html = "<table>";
            RsbItem data = ((ItemWrapper)item).GetItemData();
            ObjectList attributeNames = data.GetMatchingNames("*", false);
            string[] names = new string[attributeNames.GetCount()];

			int index = 0;
			for (index = 0; index < attributeNames.GetCount(); index++)
			{
				names[index] = (string)attributeNames.GetAt(index);
			}

			Array.Sort(names);
			for (int nameIndex = 0; nameIndex < names.Length; nameIndex++)
			{
                string cell = "";
                ObjectList values = data.GetValues(names[nameIndex], false);
                // An attribute with several values gets a nested table with one escaped row per
                // value. For example, values a and b give
                // <table><tr><td>a</td></tr><tr><td>b</td></tr></table>. Otherwise the single
                // value comes from GetAttr, and a null value leaves the cell empty.
                bool multiple = values != null && values.GetCount() > 1;
                if (multiple == true)
				{
                    cell += "<table>";
					for (int valueIndex = 0; valueIndex < values.GetCount(); valueIndex++)
					{
						cell = cell + "<tr><td>" + WebUtils.XmlEscape((string)values.GetAt(valueIndex)) + "</td></tr>";
					}

					cell += "</table>";
				}
				else
				{
					cell = item.GetAttr(names[nameIndex]);
					if (cell != null)
					{
						cell = WebUtils.XmlEscape(cell);
					}
				}

				html = html
                     + "<tr><td>"
				     + WebUtils.XmlEscape(names[nameIndex])
				     + "</td><td>"
                     + cell
				     + "</td></tr>";
			}

			html += "</table>";
			return html;
		}

		public string Info()
		{
			return "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
		}
	}
}
