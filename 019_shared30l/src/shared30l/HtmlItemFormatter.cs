/*
 * Renders one item's attributes as a sorted two-column HTML table, reading names and values from
 * the item's ItemAttributes, so the item must be an RssItemWrapper or the cast throws.
 */
using System;

namespace shared30l
{
	/// <summary>
	/// Item formatter
	/// that formats each attribute from the item as an HTML table.
	/// </summary>
	sealed class HtmlItemFormatter : MelmeTro.RSBItemFormatter
	{
		public string FormatItem( MelmeTro.RSBItem  item,  string[]  args ) {
			string  html = "<table>";
ItemAttributes  attrs = ((RssItemWrapper) item).GetAttrSet();
StringList  nameList = attrs.ListAttrNames("*", false);
string[]  names = new string[nameList.nU()];

for( int  i = 0; i < nameList.nU(); i++ )
{
names[i] = (string) nameList.y( i );
}

// The loop above copies nameList into a plain array so it can be sorted before rows are built.
Array.Sort<string>(names);

for( int n = 0; n < names.Length; n++ )
  {
  string  value = "";
  StringList  values = attrs.GetValues( names[n], false );

  // When values is non-null and nU() is above 1, the cell holds a nested one-column table of
  // encoded values; otherwise it holds item.GetAttr for the name, encoded. The nested markup is
  // not encoded again when appended.
  if( values != null && values.nU() > 1 )
  {
  value += "<table>";

  for( int v = 0; v < values.nU(); v++ )
  {
  value += "<tr><td>" + WebUtils.HtmlEncode( (string) values.y( v ) ) + "</td></tr>";
  }

  value += "</table>";
 }
 else
 {
 value = WebUtils.HtmlEncode( item.GetAttr( names[n] ) );
 }

 html += "<tr><td>" + WebUtils.HtmlEncode( names[n] ) + "</td><td>" + value + "</td></tr>";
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
