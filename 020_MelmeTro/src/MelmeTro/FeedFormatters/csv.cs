using System;
using System.Web;
using System.Web.Caching;
using System.Windows;
using System.Drawing.Design;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    /// <summary>
    /// The RSB formatter for CSV. This is convenient for people to import 
    /// into spreadsheets.
    /// </summary>
    public class csv : GalveMexFormatter
    {
        public string Info()
        {
            string myString = "<rsb:info desc='Formats a Feed into CSV format.'>" +
                              "<ns prefix='Feed' " +
                               "name='http://www.melmetro.com/ns?FeedFormatter/v1'/>" +
                              "</rsb:info>";
            return(myString);
        }
        /// <summary>
        /// Set once the header row has been written. From then on, attrnames stays fixed.
        /// </summary>
        internal bool gotfirstitem = false;
        
        /// <summary>
        /// Returns nothing; the column names are printed with the first item.
        /// </summary>
        public string FeedStart(RSBItem metaItem, string[] param)
        {
            
            string output = "";

            return(output);
        }
        private static string RemoveCRLF(string str)
        {
            return str.Replace("\n", "").Replace("\r", ""); 
        }
        /// <summary>
        /// Prints one item as a string: the values of each column.
        /// </summary>
        public string FormatItem(RSBItem item)
        {
            Formattersu.TextBuilder sb = new Formattersu.TextBuilder();
            // The column list is taken from the first item only. Later items are written against
            // the same columns. An attribute a later item lacks gives an empty field, and an
            // attribute only later items carry is dropped.
            if (gotfirstitem == false)
            {
                attrnames = item.ListAttrs();
                // extra end / start tags must be stripped out
                attrnames = Formattersu.FormatterUtil.FilterAttrNames(attrnames);
                gotfirstitem = true;

                for (int i = 0; i < attrnames.Length; i++)
                {
                    // Header names have only CR and LF removed before quoting.
                    sb.AppendString("\"" + RemoveCRLF(attrnames[i]) + "\"");
                    if (i < attrnames.Length - 1)
                    {
                        sb.AppendString(",");
                    }
                }

                sb.AppendString("\r\n");

            }

            // Every field is quoted, even an empty one. With columns a and b, a row reads "x",""
            // followed by CRLF.
            for (int i = 0; i < attrnames.Length; i++)
            {
                string val = item.GetAttr(attrnames[i]);
                if (val == null)
                {
                    val = "";
                }
                else
                {
                    // Line breaks are removed so each item stays on one physical line. Embedded
                    // quotes are doubled, so a"b is written as "a""b".
                    val = RemoveCRLF(val).Replace("\"", "\"\"");
                }
                sb.AppendString("\"" + val + "\"");

                if (i < attrnames.Length - 1)
                {
                    sb.AppendString(",");
                }
            }

            // Every row, the header included, ends with CRLF.
            sb.AppendString("\r\n");
            
            return sb.ToString();

        }

        internal string[] attrnames;

        /// <summary>
        /// Returns nothing; CSV output has no closing content.
        /// </summary>
        public string FeedEnd()
        {
            string output = "";

            return(output);
        }
    }

}
