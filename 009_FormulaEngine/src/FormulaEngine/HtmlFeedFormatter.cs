/*
 * Renders items as HTML. FeedStart and FeedEnd wrap the output in html and body tags. FormatItem
 * emits one table per item with a row per attribute name, showing only the value read as name +
 * "#1". Names and values are escaped by encodeText, and a null value becomes an empty cell.
 */
using MelmeTro;
using System;

namespace FormulaEngine
{

    internal sealed class HtmlFeedFormatter : GalveMexFormatter
    {

        public string FeedEnd()
        {
            string feed = "</body></html>";
            return feed;
        }

        public string FeedStart(RSBItem rsbCtxt, string[] args)
        {
            String feed = "<html><body>";
            return feed;
        }

        public string FormatItem(RSBItem Ctxt)
        {

            string feed = "<table>";

            string[] attrNames = Ctxt.ListAttrs();

            // Sorting with the default string comparer makes the row order alphabetical, whatever
            // order ListAttrs returns.
            Array.Sort(attrNames);


            for (int locIndex = 0; locIndex < attrNames.Length; locIndex++)
            {
                String attrName = Ctxt.GetAttr(attrNames[locIndex] + "#1");
                string prevFeed = feed;
                feed = prevFeed + "<tr><td>" + encodeText(attrNames[locIndex]) + "</td><td>" + encodeText(attrName) + "</td></tr>";
            }

            feed = feed + "</table>";

            return feed;
        }

        public string Info()
        {

            string info = "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";

            return info;
        }

        public HtmlFeedFormatter()
        {

        }

        private static string encodeText(string text)
        {
            return (text == null) ? "" : RequestHelpers.EscapeXmlText(text);
        }
    }

}
