namespace EltaFen {
    using System.Net;
    using System.Text;
    using MelmeTro;

    /// <summary>
    /// Wraps a feed in a bare HTML page and renders each item as a two-column table of attribute
    /// name and value.
    /// </summary>
    internal sealed class HtmlFeedFormatter : GalveMexFormatter {
        public string FeedEnd() {
            StringBuilder sb = new StringBuilder();

            sb.Append("</body></html>");
            return sb.ToString();
        }

        public string FeedStart(RSBItem feed, string[] config) {
            return "<html><body>";
        }

        public string FormatItem(RSBItem item) {
            string table = "<table>";
            string[] attrs = item.ListAttrs() as string[];
            // Sorting gives a stable, alphabetical row order regardless of how the item stores its
            // attributes.
            System.Array.Sort(attrs);
            for (int i = 0;i < attrs.Length;i++) {
                // The "#1" suffix takes only the first value, so multi-valued attributes show just
                // their first entry.
                string attrValue = item.GetAttr(attrs[i] + "#1") as string;
                // Names and values are both HTML-encoded so attribute text cannot inject markup
                // into the page.
                table = table + "<tr><td>" + WebUtility.HtmlEncode(attrs[i]) + "</td><td>" + WebUtility.HtmlEncode(attrValue) + "</td></tr>";
            }
            table = table + "</table>";
            return table;
        }

        public string Info() {
            return "<rsb:info title='[item.*]' descr='Formats the attributes of an item as a HTML table.'/>";
        }

        internal static int ComputeHash<T0>(T0 value, int key1, char key2) {
            return ((object)value).GetHashCode();
        }
    }
}
