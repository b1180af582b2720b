using System;
using MelmeTro;

namespace QuadeRix
{
    class HtmlFeedFormatter : GalveMexFormatter
    {
        public string FormatItem(RSBItem item)
        {
            string str = "<table>";
            string[] names = item.ListAttrs();

            Array.Sort(names);

            for (int i = 0; i < names.Length; i++)
            {
                string val = RsbUtilities.EscapeXml(item.GetAttr(names[i]));
                str = str + "<tr><td>" + names[i] + "</td><td>" + val + "</td></tr>";
            }
            str = str + "</table>";

            return str;
        }

        public string FeedStart(RSBItem item, string[] args)
        {
            return "<html><body>";
        }

        public string FeedEnd()
        {
            return "</body></html>";
        }

        public string Info()
        {
            return "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
        }
    }
}
