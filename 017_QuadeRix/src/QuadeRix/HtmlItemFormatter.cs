using System;
using MelmeTro;

namespace QuadeRix
{
    class HtmlItemFormatter : RSBItemFormatter
    {
        public string FormatItem(RSBItem item, string[] args)
        {
            string str = "<table>";
            ChannelInfo record = ((ItemWrapper)item).GetRecord();
            UntypedList attrs = record.ListAttrs("*", false);
            string[] names = new string[attrs.CountItems()];

            for (int i = 0; i < attrs.CountItems(); i++)
                names[i] = (string)attrs.GetAt(i);

            Array.Sort(names);
  
            for (int i = 0; i < names.Length; i++)
            {
                string val = "";

                object n = record.GetValue(names[i], false);

                if (n is UntypedList && ((UntypedList)n).CountItems() > 1)
                {
                    UntypedList list = (UntypedList)n;
                    val += "<table>";
                    for (int j = 0; j < list.CountItems(); j++)
                        val += "<tr><td>" + RsbUtilities.EscapeXml((string)list.GetAt(j)) + "</td></tr>";
                    val += "</table>";
                }
                else
                    val = RsbUtilities.EscapeXml(item.GetAttr(names[i]));
                                                    
                str = str + "<tr><td>" + names[i] + "</td><td>" + val + "</td></tr>";
            }

            str = str + "</table>";

            return str;
        }

        public string Info()
        {
            return "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
        }
    }
}
