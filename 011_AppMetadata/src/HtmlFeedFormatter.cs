/*
 * Renders a feed as one HTML page. FeedStart and FeedEnd wrap the body, and FormatItem gives each
 * item a two-column table of its attributes sorted with the default string comparer.
 */
namespace App.Metadata
{
	using System;
	using MelmeTro;

	internal sealed class HtmlFeedFormatter : GalveMexFormatter
	{
		public string FeedEnd()
		{
			return "</body></html>";
		}

        public string FeedStart(RSBItem item, string[] parameters)
        {
            return "<html><body>";
        }

		public string FormatItem(RSBItem item)
		{
			string html = "<table>";
            string[] names = item.ListAttrs();
            Array.Sort(names);

			for (int index = 0; index < names.Length; index++)
			{
				// Only the first value is shown, through the "#1" suffix, and a null value
				// concatenates as an empty cell. Names and values are XML-escaped.
				string value = item.GetAttr(names[index] + "#1");

                html = html
                  + "<tr><td>"
                  + WebUtils.XmlEscape(names[index])
                  + "</td><td>"
                  + (value == null ? null : WebUtils.XmlEscape(value))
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
