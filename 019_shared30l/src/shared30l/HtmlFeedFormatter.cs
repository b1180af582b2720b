/*
 * Builds an HTML page for a feed: FeedStart opens html and body, FormatItem emits one table per
 * item, and FeedEnd closes the tags.
 */
using System;

namespace shared30l
{
	/// <summary>
	/// Formatter that
	/// formats the current item's attributes as an HTML table.
	/// </summary>
	sealed class HtmlFeedFormatter : MelmeTro.GalveMexFormatter
	{
		public string FeedEnd() {
			string  html = "</body></html>";
return html;
	}

		public string FeedStart( MelmeTro.RSBItem  item,  string[]  args ) {
			string  html = "<html><body>";

return html;
	}

		public string FormatItem( MelmeTro.RSBItem  item ) {
			string  html = "<table>";
string[] names = item.ListAttrs();

// Sorting puts the rows in alphabetical order. Each row shows only the first value, requested
// through the "#1" suffix, and both cells are HTML-encoded.
Array.Sort<string>(names);

for( int  i = 0; i < names.Length; i++ )
{
string  value = item.GetAttr( names[i] + "#1" );

html += "<tr><td>" + WebUtils.HtmlEncode( names[i] ) + "</td><td>" + WebUtils.HtmlEncode( value ) + "</td></tr>";
 }

 html += "</table>";

string  result = html;

return result;
	}

		public string Info() {
			string  info = "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";

return info;
	}
	}
}
