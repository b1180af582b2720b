/*
 * Builds a gadget module that shows feed items as an HTML table with a filter form and column
 * sorting. FeedStart reads the gwg: settings from the feed's meta item into fields, creates the
 * table and script ids, and opens the module, content and scroll container. FormatItem writes the
 * filter form and header row on its first call, then one table row per item. FeedEnd closes the
 * table and attaches scripts that turn it into a sortable table. Those fields and the header flag
 * carry state between the calls, so FeedStart must run first.
 */
using System;
using MelmeTro;

namespace MelmeTro.FeedFormatters
{
    public class googlegadget : GalveMexFormatter
    {
        private const String DefaultGadgetTitle = "MelmeTro Gadget";
        /// <summary>
        /// This value is concatenated into Info's def attribute, where a C# Boolean prints as
        /// "True".
        /// </summary>
        private static Boolean DefaultIsAutoFitHeight = true;

        private int height = 200;
        private Boolean scrolling = true;
        private String gadgetTitle = DefaultGadgetTitle;
        private Boolean isAutoFitHeight = DefaultIsAutoFitHeight;

        /// <summary>
        /// When set, this list replaces each item's own attribute list as the set of columns, in
        /// the given order. When null, every attribute of each item becomes a column.
        /// </summary>
        private String[] desiredAttrs;
        /// <summary>
        /// When set, these labels fill the filter drop-down. Otherwise the drop-down uses the first
        /// item's attribute names.
        /// </summary>
        private String[] desiredLabels;
        /// <summary>
        /// tableId names the table element and tableName names the script variable holding the
        /// sortable table. Both the filter form and FeedEnd's script refer to them.
        /// </summary>
        private String tableId, tableName;
        /// <summary>
        /// Counts the items formatted so far. Data rows get the id rowIndex + 1.
        /// </summary>
        private int rowIndex;
        private const String ResetGadgetHeight = "gadgets.window.adjustHeight();";

        /// <summary>
        /// Stays true until the first item is formatted and is never reset, so the form and header
        /// are written once per instance.
        /// </summary>
        private Boolean isNeedTableHeader = true;

        public string Info()
        {
            return  "<rsb:info desc='Formats a Feed into a Google Gadget.'>"
                    + "<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>"
                    + "<input name='gwg:title' desc='The title of the Google Gadget.' def='" + DefaultGadgetTitle + "'/>"
                    + "<input name='gwg:autoHeight' desc='If true, the Gadget will auto-fit the height of content to its container.' def='" + DefaultIsAutoFitHeight + "'/>"
                    + "<input name='gwg:attrs' desc='The attributes that will be included in the Gadget output.' def='*'/>"
                    + "<output desc='A Google Gadget to display the results.'/>"
                    + "</rsb:info>";

        }

        public string FeedStart(RSBItem metaItem, string[] param) {
            // using metaItem, we can set input param

            String title = metaItem.GetAttr("gwg:title");
            String autoHeight = metaItem.GetAttr("gwg:autoHeight");
            String height = metaItem.GetAttr("gwg:height");
            String scrolling = metaItem.GetAttr("gwg:scrolling");
            String attrs = metaItem.GetAttr("gwg:attrs");
            String labels = metaItem.GetAttr("gwg:labels");
 
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(title)) {
                this.gadgetTitle = title;
            }
            // Only the literal "false", in any letter case, turns auto-fit off; any other value
            // keeps the default. Scrolling below follows the same rule.
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(autoHeight) && "false".Equals(autoHeight, StringComparison.CurrentCultureIgnoreCase))
            {
                this.isAutoFitHeight = false;
            }
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(height))
            {
                this.height = Formattersu.FormatterUtil.ParseInt(height, 0);
            }
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(scrolling) && "false".Equals(scrolling, StringComparison.CurrentCultureIgnoreCase))
            {
                this.scrolling = false;
            }

            if (!Formattersu.FormatterUtil.IsNullOrEmpty(attrs)) {
                // Splitting on spaces, commas and tabs and dropping empty entries turns "title,
                // link\tdate" into three names.
                desiredAttrs = attrs.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }
            if (!Formattersu.FormatterUtil.IsNullOrEmpty(labels)) {
                desiredLabels = labels.Split(new char[] { ' ', ',', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            }

            // Each id is "tb" plus a GUID with its hyphens removed. It therefore starts with a
            // letter and holds only letters and digits, so it works both as an element id and as a
            // script variable name.
            tableId = GetUniqueTableId();
            tableName = GetUniqueTableId();
            rowIndex = 0;

            // Here height is the local gwg:height string, not the field, so the height attribute
            // appears only when that setting was given; its value comes from the parsed field.
            // With auto-fit on, only horizontal overflow scrolls and the dynamic-height feature is
            // required.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>"
                        + "<Module><ModulePrefs title=\"" + Formattersu.FormatterUtil.HtmlAttributeEncode(gadgetTitle) + "\"" 
                            + (Formattersu.FormatterUtil.IsNullOrEmpty(height) ? "" : (" height=\"" + this.height + "\""))
                            + (this.scrolling ? " scrolling=\"true\"" : "")
                            + ">"
                        + (isAutoFitHeight ? "<Require feature=\"dynamic-height\" />" : "")
                        + "</ModulePrefs>"
                        + "<Content type=\"html\">" 
                        + "<![CDATA[<div style=\"width:100%; "	
                        + (isAutoFitHeight ? "overflow-x" : "overflow") + ":scroll;\">";
        }

        public string FormatItem(RSBItem item)
        {
            String s = "";
            if (isNeedTableHeader)
            {
                // On submit, the form calls filter on the script variable that FeedEnd creates,
                // readjusts the height when auto-fit is on, and returns false so the page does not
                // submit.
                s += "<div class=\"tableFilter\"><form id=\"tableFilter\" style=\"margin-bottom:0px;\" onsubmit=\"" + tableName + ".filter(this.id);" +
                            (isAutoFitHeight ? ResetGadgetHeight : "") +
                            "return false;\">Filter:<select id=\"column\">";
    
                String[] labels = item.ListAttrs();
                if (desiredLabels != null) {
                    labels = desiredLabels;
                }
                for (int i = 0; i < labels.Length; i++) {
                    // Option values are column indexes 0, 1, 2 and so on, so labels are matched to
                    // columns by position.
                    s += "<option value=\"" + i + "\">" + Formattersu.FormatterUtil.HtmlAttributeEncode(labels[i]) + "</option>";
                }
                // The reset handler defers adjustHeight with a zero timeout so it runs after the
                // form has cleared.
                s +=  "</select><input type=\"text\" id=\"keyword\" /><input type=\"submit\" value=\"Submit\" /><input type=\"reset\" value=\"Clear\"" + (isAutoFitHeight ? "onclick=\"setTimeout(function(){gadgets.window.adjustHeight();},0);\"" : "") + " /></form></div>"
                    + "<table id=\"" + tableId + "\" cellpadding=\"0\" cellpadding=\"0\">";

                s += "<thead>";
                // The header row is built from the first item. That item's values also decide
                // whether each column's axis is number or string.
                s += GenerateTd(item, true, rowIndex);
                s += "</thead><tbody>";

                isNeedTableHeader = false;
            }
            s += GenerateTd(item, false, rowIndex);
            rowIndex++;
            return s;
        }


        public string FeedEnd()
        {
            // The scripts here build the sortable table and assign it to tableName, which the
            // filter form calls. With auto-fit on, the height is adjusted once the table exists.
            return "</tbody></table>"
            + "</div>"
            + "<hr/>"
            + "<link href=\"http://www.phatfusion.net/sortabletable/sortableTable.css\" rel=\"stylesheet\" type=\"text/css\" />"
            + "<script type=\"text/javascript\" src=\"http://www.phatfusion.net/_common/js/mootools.js\"></script>"
            + "<script type=\"text/javascript\" src=\"http://www.phatfusion.net/sortabletable/sortableTable.js\"></script>"
            + "<script type=\"text/javascript\">"
            + "var " + tableName + " = new sortableTable('" + tableId + "', {overCls: 'over'});"
            + (isAutoFitHeight ? ResetGadgetHeight : "")
            + "</script>"
            + "]]></Content></Module>";
        }
  
        private static String GetUniqueTableId() {
            return "tb" + Guid.NewGuid().ToString().Replace("-", "");
        }

        private string GenerateTd(RSBItem item, Boolean isTH, int rowIndex) {
            String s = "";
            // Header rows get no id. Data row ids start at 1, so the third item (rowIndex 2) gets
            // id "3".
            s += "<tr" + (isTH ? "" : (" id=\"" + (rowIndex + 1) + "\"")) + ">";
            String[] attrNames = item.ListAttrs();
            
            if (desiredAttrs != null) {
                attrNames = desiredAttrs;
            }
            for (int j = 0; j < attrNames.Length; j++)
            {
                // Any exception while reading or writing one attribute is caught here, and only
                // that cell is left out of the row.
                try
                {
                    String val = item.GetAttr(attrNames[j], 0);
                    Boolean isNumber = false;
                    try
                    {
                        // A value counts as numeric when ParseDouble returns without throwing; the
                        // parsed result itself is discarded.
                        Formattersu.FormatterUtil.ParseDouble(val, 0d);
                        isNumber = true;
                    }
                    catch (Exception)
                    {
                        // not a number
                    }

                    s += (isTH ? ("<th axis=\"" + (isNumber ? "number" : "string") + "\">") : "<td>");
                    s += isTH ? Formattersu.FormatterUtil.HtmlAttributeEncode(attrNames[j]) : Formattersu.FormatterUtil.HtmlAttributeEncode(val ?? "");
                    s += isTH ? "</th>" : "</td>";
                }
                catch (Exception)
                {
                        
                }
            }
            return s;
        }

    }
}
