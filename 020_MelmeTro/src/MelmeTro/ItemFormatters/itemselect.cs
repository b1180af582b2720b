/*
 * Renders an item's paired value and text attributes as HTML checkboxes or, for type single, radio
 * buttons, one per non-empty value, each followed by its text and a line break. FormatItem takes
 * the form name, selector type and an optional comma-separated preselection from its parameters. A
 * query-string value under that name in the current HTTP request replaces the preselection. Name,
 * value and text are HTML-encoded before going into the markup.
 */
#define CODE


using System;

using System.Web;
using MelmeTro;
using Formattersu;

namespace MelmeTro.ItemFormatters
{
    /** - internal use only -
        Helper to display a selectable list of items. */
    public class itemselect : RSBItemFormatter
    {
        public string Info()
        {
            string info = "<rsb:info title='[item.* | itemselect(name[, type][, selected])]' " +
              "desc='Creates an item selector UI element.'>" +
                "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />" +
                "<input name='name' desc='Form parameter name for the item selector element.' required='true' default=''/>" +
                "<input name='type' desc='If specified, sets the type of selector element to create.(Possible values: multiple,single)' default='multiple'/>" +
                "<input name='selected' desc='Comma separated values of selected items.' default=''/>" +
                "<output desc='Item selector element.'/>" +
                "</rsb:info>";
            return info;
        }
        public string FormatItem(RSBItem item, string[] param)
        {
            string pname = "";
            string type = "multiple";
            string result = "";
            string[] selected = null;

            // Both counts must be at least one; the loop runs over the value count and reads text
            // at the same index.
            int valCount = item.GetAttrCount("value"), textCount = item.GetAttrCount("text");

            if (textCount < 1 || valCount < 1)
                throw new RSBException(FormatterUtil.GetFormatterName(this), "ItemSelect Formatter requires at least one text attribute and at least one value attribute.");
            // The name parameter is required; parameters after the third are ignored.
            if (param.Length < 1)
                throw new RSBException(FormatterUtil.GetFormatterName(this), "ItemSelect Formatter requires an id parameter.");
            if (param.Length > 0)
                pname = param[0];
            if (param.Length > 1)
                type = param[1];

            if (param.Length > 2)
                selected = FormatterUtil.Split(param[2], true, ",");

            // Check if it's the pick list
            HttpContext hc = HttpContext.Current;
            // The query string wins over the third parameter, so a request with ?colors=red,blue
            // and name colors checks red and blue whatever was passed in.
            if (hc != null && hc.Request.QueryString[pname] != null)
            {
                selected = hc.Request.QueryString[pname].Split(',');
            }

            for (int i = 0; i < valCount; i++)
            {
                string sel = "";
                string value = item.GetAttr("value", i);
                string text = item.GetAttr("text", i);
                // An entry with an empty value produces no element, even if its text is set.
                if (!value.Equals(""))
                {
                    if (selected != null)
                    {
                        for (int j = 0; j < selected.Length; j++)
                        {
                            // Matching is exact and case-sensitive; a value listed twice in
                            // selected just sets sel again.
                            if (value.Equals(selected[j]))
                            {
                                sel = "checked";
                            }
                        }
                    }

                    string htmlName = HttpUtility.HtmlEncode(pname);
                    string htmlValue = HttpUtility.HtmlEncode(value);
                    string htmlText = HttpUtility.HtmlEncode(text);

                    // The type check ignores case, and any type other than single yields
                    // checkboxes.
                    if (type.ToLower().Equals("single"))
                    {
                        result += "<input type='radio' name='" + htmlName + "' value='" + htmlValue + "'" + sel + "> " + htmlText + "<br>";
                    }
                    else
                    {
                        result += "<input type='checkbox' name='" + htmlName + "' value='" + htmlValue + "' " + sel + "> " + htmlText + "<br>";
                    }
                }
            }
            return result;
        }
    }
}
