/*
 * Renders a feed as a KML document. FeedStart writes the document header, the feed's title and
 * description, and one shared style. FormatItem writes one placemark per item that has
 * coordinates, and FeedEnd closes the Document and kml elements. The calls must run in that order
 * so that each placemark sits inside Document and can refer to the style declared at its start.
 */
using System;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class googleearthkml : GalveMexFormatter
    {
        public string Info() {
            return "<rsb:info desc='Formats a Feed in the Google Earth KML format.'>"
                    + "<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>"
                    + "</rsb:info>";
        }

        public string FeedStart(RSBItem metaItem, string[] param)
        {
            Formattersu.TextBuilder sb = new Formattersu.TextBuilder();
            sb.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
            sb.AppendString("<kml xmlns=\"http://earth.google.com/kml/2.1\">\r\n");
            sb.AppendString("<Document>\r\n");
            // The title is attribute-encoded because it is element text. The description goes into
            // CDATA, so markup in it is carried as text.
            sb.AppendString("<name>" + Formattersu.FormatterUtil.HtmlAttributeEncode(ToString(metaItem.GetAttr( "rss:title", 1)))
                + "</name>\r\n");
            sb.AppendString("<description><![CDATA[" +  ToString(metaItem.GetAttr( "rss:description", 1))
                + "]]></description>\r\n");

            // Add default style.
            sb.AppendString("<Style id=\"defaultStyle\">\r\n");
            // The id defaultStyle on the line above is what the "#defaultStyle" styleUrl in every
            // placemark from FormatItem points to.
            sb.AppendString("  <IconStyle>\r\n");
            sb.AppendString("    <scale>1.1</scale>\r\n");
            sb.AppendString("    <Icon>\r\n");
            sb.AppendString("\t    <href>http://maps.google.com/mapfiles/kml/pushpin/ylw-pushpin.png</href>\r\n");
            sb.AppendString("    </Icon>\r\n");
            sb.AppendString("    <hotSpot x=\"20\" y=\"2\" xunits=\"pixels\" yunits=\"pixels\"/>\r\n");
            sb.AppendString("  </IconStyle>\r\n");
            sb.AppendString("</Style>\r\n");
            return sb.ToString();
        }

        public string FormatItem(RSBItem item)
        {
            // Only format for items with lat and long.

            string lat = item.GetAttr("geo:lat");
            string lon = item.GetAttr("geo:long");
            // If either coordinate is null or empty, the item is skipped by returning an empty
            // string. A feed with no geotagged items therefore yields a document with no
            // placemarks.
            if (Formattersu.FormatterUtil.IsNullOrEmpty(lat) || Formattersu.FormatterUtil.IsNullOrEmpty(lon)) {
                return "";
            }
            
            Formattersu.TextBuilder sb = new Formattersu.TextBuilder();
            sb.AppendString("<Placemark>\r\n");

            sb.AppendString("<LookAt><longitude>" + lon + "</longitude><latitude>" + lat + "</latitude></LookAt>\r\n");
            
            string title = Formattersu.FormatterUtil.HtmlAttributeEncode(ToString( item.GetAttr("rss:title")));
            sb.AppendString("<name>" + title + "</name>\r\n");
            sb.AppendString("<description><![CDATA[" + ToString(item.GetAttr("rss:description"))
                + "]]></description>\r\n");
            sb.AppendString("<styleUrl>#defaultStyle</styleUrl>\r\n");
            // KML puts longitude first. For example, lat "40.7" and lon "-74.0" give "-74.0,40.7".
            sb.AppendString("<Point><coordinates>" + lon + "," + lat + "</coordinates></Point>\r\n");
            sb.AppendString("</Placemark>\r\n");
            return sb.ToString();
        }

        public string FeedEnd()
        {
            return "</Document></kml>";
        }

        /// <summary>
        /// Turns null into an empty string and hands any other value to
        /// ExpressionParser.ToStringValue.
        /// </summary>
        private static string ToString(Object obj) {
            return obj == null ? "" : Formattersu.ExpressionParser.ToStringValue<Object>(obj, 'ς', 'Λ');
        }
    }
}
