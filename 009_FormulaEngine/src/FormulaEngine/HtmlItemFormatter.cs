/*
 * Builds an HTML table of every attribute of one item. It reads the underlying AttributeItem
 * through FeedItem2 so that attributes holding several values can be shown as nested tables. Names
 * come from ListAttributeNames("*", false) and are sorted. Every name and value is escaped through
 * encodeText.
 */
using MelmeTro;
using System;

namespace FormulaEngine
{

    internal sealed class HtmlItemFormatter : RSBItemFormatter
    {

        public string FormatItem(RSBItem Ctxt, string[] args)
        {

            string feed = "<table>";

            AttributeItem context = ((FeedItem2)Ctxt).GetItemData();

            ObjectList3 names = context.ListAttributeNames("*", false);

            // The names are copied into a string array so Array.Sort can order them.
            string[] compNames = new string[names.CountItems()];

            int i2 = 0;
            while (i2 < names.CountItems())
            {
                compNames[i2] = (string)names.GetObject(i2);
                i2++;
            }

            Array.Sort(compNames);

            for (int locIndex = 0; locIndex < compNames.Length; locIndex++)
            {

                string attrValue = "";

                // Check and see if there's more than one value with the same name
                ObjectList3 attrSubComps = context.FindValues(compNames[locIndex], false);

                // An attribute with values "a" and "b" gets a cell holding a two-row inner table.
                // One value or none falls back to Ctxt.GetAttr, and null shows as an empty cell.
                if (attrSubComps != null && attrSubComps.CountItems() > 1)
                {
                    attrValue += "<table>";
                    for (int subIndex = 0; subIndex < attrSubComps.CountItems(); subIndex++)
                    {
                        attrValue += "<tr><td>" + encodeText((string)attrSubComps.GetObject(subIndex)) + "</td></tr>";
                    }
                    attrValue += "</table>";
                }
                else
                {
                    attrValue = encodeText(Ctxt.GetAttr(compNames[locIndex]));
                }

                string prevFeed = feed;
                feed = prevFeed + "<tr><td>" + encodeText(compNames[locIndex]) + "</td><td>" + attrValue + "</td></tr>";
            }

            feed = feed + "</table>";

            return feed;
        }

        public string Info()
        {

            string info = "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";

            return info;
        }

        public HtmlItemFormatter()
        {

        }

        /// <summary>
        /// A null value becomes an empty string. Other text is escaped with
        /// RequestHelpers.EscapeXmlText.
        /// </summary>
        private static string encodeText(string text)
        {
            return (text == null) ? "" : RequestHelpers.EscapeXmlText(text);
        }
    }

}
