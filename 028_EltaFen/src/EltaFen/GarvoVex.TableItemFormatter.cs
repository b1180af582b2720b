namespace EltaFen {
    using MelmeTro;
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Net;

    /// <summary>
    /// Renders every attribute of an item as a table, nesting an inner table for attributes that
    /// hold more than one value.
    /// </summary>
    internal sealed class TableItemFormatter : RSBItemFormatter {
        public string FormatItem(RSBItem item, string[] config) {
            string table = "<table>";
            FeedData procItem = ((RssBusItem)item).GetItem();
            // "*" asks for the full list of attribute names on the underlying item.
            ObjectList itemSchema = (ObjectList)procItem.yF("*", false);
            string[] attrs = new string[itemSchema.t()];
            for (int i = 0;i < itemSchema.t();i++)
                attrs[i] = (string)itemSchema.v(i);
            // Alphabetical order keeps the output stable across runs.
            System.Array.Sort(attrs);
            for (int i = 0;i < attrs.Length;i++) {
                string attrValue = "";
                ArrayList itemAttr = procItem.yw(attrs[i], false);
                // Only lists with more than one entry become nested tables; a single value falls
                // through to the plain lookup below.
                if (itemAttr is ObjectList && ((ObjectList)itemAttr).t() > 1) {
                    attrValue = attrValue + "<table>";
                    for (int j = 0; j < ((ObjectList)itemAttr).t(); j++)
                        attrValue = attrValue + "<tr><td>" + WebUtility.HtmlEncode(ValueConverter.Q((string)((ObjectList)itemAttr).v(j))) + "</td></tr>";
                    attrValue = attrValue + "</table>";
                }
                else
                    attrValue = WebUtility.HtmlEncode(ValueConverter.Q(item.GetAttr(attrs[i])));
                // The value is already encoded, so only the attribute name is encoded here;
                // encoding the value again would double-escape it.
                table = table + "<tr><td>" + WebUtility.HtmlEncode(attrs[i]) + "</td><td>" + attrValue + "</td></tr>";
            }
            table = table + "</table>";
            return table;
        }

        public string Info() {
            return "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
        }

        internal static string FormatErrorMessage(int code, char key1, char key2) {
            return nsoftware.Sys.Internal.Public.NSSystem.FormatMessage(code);
        }

        internal static ICollection GetHashKeys<T0>(T0 table, int key1, int key2) where T0 : Hashtable {
            return table.Keys;
        }

        /// <summary>
        /// Casts text to string and parses it against the given exact formats; on failure it
        /// returns false and result holds DateTime.MinValue.
        /// </summary>
        internal static bool TryParseDate<T0, T1>(T1 text, string[] formats, T0 provider, DateTimeStyles styles, ref DateTime result, int key1, char key2) where T0 : IFormatProvider where T1 : class {
            return DateTime.TryParseExact((string)(object)text, formats, provider, styles, out result);
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct TableRow {
            internal string Prefix;
            internal string Text;
            internal string Suffix;
        }
    }
}
