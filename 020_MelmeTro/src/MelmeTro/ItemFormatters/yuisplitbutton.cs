/*
 * Renders a split-button control from an item's parallel "text" and "value" attributes. The first
 * parameter, an id, is required and prefixes every element and script variable. An optional second
 * parameter sets the initial button label. On a postback carrying the select's value, that value
 * is kept for marking options, and the button label becomes the text of the matching option. The
 * output is the resource tags from yuicore.GetScripts followed by a submit input, a multiple
 * select listing one option per entry, and a script creating a YAHOO.widget.Button of type split
 * that uses the select as its menu.
 */
namespace MelmeTro.ItemFormatters
{
    public class yuisplitbutton : RSBItemFormatter
    {

        public string Info()
        {
            string info = "<rsb:info title='[item.* | yuisplitbutton(id[, selecteditem])]' desc='Creates a splitbutton UI element.'>";
            info += "<ns prefix=HTML             name=http://www.melmetro.com/formatters/html />";
            info += "<input name=id desc='Unique id for the splitbutton element.' required='true' default=''/>";
            info += "<input name=selecteditem desc='If specified, sets the selecteditem for the splitbutton.' default=''/>";
            info += "<output desc='YUI splitbutton element.'/>";
            info += "</rsb:info>";

            return info;
        }//Info


    #region Formatting Code

        public string FormatItem(RSBItem item, string[] param)
        {
            string id = "";
            // This label stays unless a second parameter or a matching posted option replaces it.
            string selectedItem = "--Select--";
            // With no postback this stays empty, and the option loop below compares each value
            // against the empty string.
            string ssia = "";

            // The option count comes from "text" alone, and "value" is read at the same index.
            int itemCount = item.GetAttrCount("text");

            // Input validation
            if (param.Length < 1)
                throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "YuiSplitButton Formatter requires an id parameter.");

            if (param.Length > 0)
                id = param[0];
            if (param.Length > 1)
                selectedItem = param[1];


            string final = "";


            // See if it's a postback
            if (System.Web.HttpContext.Current != null
                && System.Web.HttpContext.Current.Request[id + "splitbuttonselect"] != null)
            {
                // The posted value is passed through ResolvePathOrEncode and kept here for the
                // option-marking loop further down.
                ssia = MelmeTro.Formatters.getfilesize.ResolvePathOrEncode<string>(System.Web.HttpContext.Current.Request[id + "splitbuttonselect"], 977, 955);

                // The loop does not stop at a match, so if several options match, the text of the
                // last one becomes the label.
                for (int i = 0; i < itemCount; i++)
                {
                    string text = item.GetAttr("text", i);
                    string value = item.GetAttr("value", i);

                    if (MelmeTro.Formatters.lfind.StartsWithOrEquals<string, string>(value, System.Web.HttpContext.Current.Request[id + "splitbuttonselect"], 264, 297))
                        selectedItem = text;
                }
            }


            // Add resources
            final += MelmeTro.Formatters.yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css", "css");
            final += MelmeTro.Formatters.yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/container/container_core-min.js,/build/menu/menu-min.js,/build/element/element-min.js,/build/button/button-min.js", "javascript");
            final += MelmeTro.Formatters.yuicore.GetScripts("clearBody", "clearBody");



            // Everything before this builder's text is resource markup; the two are joined only at
            // the end.
            Formattersu.TextBuilder resultSb = new Formattersu.TextBuilder();

            // Generate YUI SPLIT BUTTON
            resultSb.AppendString(string.Concat(new string[] {
                "<input type='submit' id='",
                id, "splitbutton' name='",
                id, "splitbutton' value='",
                System.Web.HttpUtility.HtmlAttributeEncode(selectedItem),
            "'>\r\n"}));

            // The select's name is id + "splitbuttonselect", the same key read from the request
            // above, which is how a submitted choice reaches the next rendering.
            resultSb.AppendString(string.Concat(new string[] { 
                "<select id='",
                id, "splitbuttonselect' name='",
                id, "splitbuttonselect' multiple>\r\n"}));


            for (int i = 0; i < itemCount; i++)
            {
                string text = item.GetAttr("text", i);
                string value = item.GetAttr("value", i);

                // The selected item gets an extra argument
                if (MelmeTro.Formatters.lfind.StartsWithOrEquals<string, string>(value, ssia, 476, 509))
                {
                    resultSb.AppendString(string.Concat(new string[] { 
                        "<option value='", System.Web.HttpUtility.HtmlAttributeEncode(value), "' selected>", System.Web.HttpUtility.HtmlEncode(text),
                    "</option>\r\n" }));
                }
                else
                {
                    resultSb.AppendString(string.Concat(new string[] { 
                        "<option value='", System.Web.HttpUtility.HtmlAttributeEncode(value), "'>", System.Web.HttpUtility.HtmlEncode(text),
                    "</option>\r\n" }));
                }//if

            }//for i

            resultSb.AppendString("</select>\r\n");

            resultSb.AppendString("<script>\r\n");
            // Script variable names are built from the id, so two buttons with different ids get
            // separate variables.
            resultSb.AppendString("    var " + id + "SplitState = 'unset';\r\n");
            resultSb.AppendString("    var " + id + "SplitSelected;\r\n");

            // The Button attaches to the input by its id and takes the select's id as its menu.
            resultSb.AppendString(string.Concat(new string[] { "    var ", id, "SplitButton = new YAHOO.widget.Button('",
                            id, "splitbutton', {\r\n" }));
            resultSb.AppendString("        type: 'split',\r\n");
            resultSb.AppendString("        menu: '" + id + "splitbuttonselect'\r\n");
            resultSb.AppendString("    });\r\n");

            resultSb.AppendString("</script>\r\n");

            // Resource tags come first, then the button, select and script.
            string final2 = final + resultSb.ToString();

            return final2;
        }//FormatItem
    #endregion
    }
}
