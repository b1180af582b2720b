/*
 * Renders a YUI push button for a page template and supplies the shared helper that emits YUI
 * stylesheet and script tags at most once per request. yuibutton.Format reads the id, label,
 * callback and href from its parameters and asks yuicore.GetScripts for the CSS, JavaScript and
 * skin-setup tags it needs. It then appends an inline script that builds the widget on DOM ready,
 * followed by the holder div the widget renders into. GetScripts keeps a comma-joined record of
 * emitted items in HttpContext.Current.Items under "MELMETRO_YUI", so several formatters on one
 * page share one copy of each include; outside a web request nothing is recorded and every call
 * emits its tags again.
 */
using System;
using System.Text;
using MelmeTro;
using System.Web;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Styles a button on a page
	/// </summary>
	public class yuibutton : RSBFormatter
	{ 
		/// <summary>
		/// Returns the formatter's self-description markup: its call syntax, the four inputs with
		/// their defaults, and the output it produces.
		/// </summary>
		public string Info()
		{
			string repl = "<rsb:info title='[rss:attr | yuibutton(id[, label][, callback][, href])]' desc='Creates a button UI element.'>" + 
                "<ns prefix=HTML \r\n"+
                "            name=http://www.melmetro.com/formatters/html />" +
                "<input name='id' desc='Unique Id for the button element.' required='true' default=''/>" +
                "<input name='label' desc='The optional label of the button.' default=''/>" +
                "<input name='callback' desc='The optional name of a JavaScript function to call on click.' default=''/>" +
                "<input name='href' desc='The optional destination of the button click event. If not specified a submit button is created.' default=''/>" +
                "<output desc='YUI button element.'/></rsb:info>";
			return repl;
		}

		/// <summary>
		/// Builds the button markup; value is not read, and param supplies id, label, callback and
		/// href by position.
		/// </summary>
		public string Format(string[] value, string[] param)
		{
			string template = "";
			string label = "";
            string id = "";
            string type = "submit";
            string href = "";
            string callback = "";

            // An empty parameter list is rejected because the id names the JavaScript variable,
            // the widget id and the holder div.
            if (param.Length < 1)
            {
                throw new RSBException(GetType().Name, "YuiSplitButton Formatter requires an Id parameter.");
            }

            if (param.Length > 0)
            {
                id = param[0];
            }

            if (param.Length > 1)
            {
                label = param[1];
            }

            // A fourth parameter switches the widget from a submit button to a link button
            // pointing at href; with three or fewer it stays a submit button, so {"save", "Save",
            // "onSave"} yields a submit button that calls onSave on click.
            if (param.Length > 3)
            {
                type = "link";
                href = param[3];
            }

            if (param.Length > 2)
            {
                callback = param[2];
            }

            // Each include goes through yuicore.GetScripts, so items already emitted earlier in
            // the same request by another formatter are left out.
            template += yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css", "css");
            template += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/container/container_core-min.js,/build/menu/menu-min.js,/build/element/element-min.js,/build/button/button-min.js", "javascript");
            // The "clearBody" item emits the script that gives the body the yui-skin-sam class,
            // which the sam skin stylesheets above are scoped under, plus a body margin reset.
            template += yuicore.GetScripts("clearBody", "clearBody");

			StringBuilder htmlout = new StringBuilder();

			htmlout.Append("</div>\r\n");

            htmlout.Append("<script>\r\n");

            // Construction waits for DOM ready because the holder div the widget renders into is
            // written after this script.
            htmlout.Append("    YAHOO.util.Event.onDOMReady(function(){\r\n");
            // The JavaScript variable is the id plus "Button", which the click registration below
            // relies on to reach the same instance.
            htmlout.Append("        var " + Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "Button = new YAHOO.widget.Button({\r\n");
            htmlout.Append("            type: '"+type+"',\r\n");
            htmlout.Append("            label: '" + Formattersu.FormatterUtil.JavaScriptEncode(label, false) + "',\r\n");
            htmlout.Append("            id: '" + Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "',\r\n");
            htmlout.Append("            name: '" + Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "',\r\n");

            // Link buttons carry the href; submit buttons instead post a value made of the id
            // followed by "value".
            if (type.ToLower() == "link")
            {
                htmlout.Append(" href: '" + Formattersu.FormatterUtil.JavaScriptEncode(href, false) + "',\r\n");
            }
            else
            {
                htmlout.Append(" value: '" + Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "value',\r\n");
            }

            // The container name must match the id + "Holder" div appended at the end of the
            // output.
            htmlout.Append("container: '" + Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "Holder'\r\n");


            htmlout.Append("});\r\n");

            // register the button on click event

            if (!String.IsNullOrEmpty(callback))
            {
                // The callback is handed to on() by name as a string, and this line is written
                // only when a callback was given.
                htmlout.Append(Formattersu.FormatterUtil.JavaScriptEncode(id, false) + "Button.on('click', '" + Formattersu.FormatterUtil.JavaScriptEncode(callback, false) + "');\r\n");
            }

            // end of button registration

            htmlout.Append("});\r\n");
            htmlout.Append("</script>\r\n");

            // Here the id is HTML-attribute encoded, whereas inside the script it goes through
            // JavaScriptEncode.
            htmlout.Append("<div id='"+HttpUtility.HtmlAttributeEncode(id)+"Holder'></div>\r\n");


            template += htmlout.ToString();

			return template;
		}

		internal static string FullNameOf<T0>(T0 info, int key, int check) where T0 : System.IO.FileSystemInfo
		{
			return info.FullName;
		}
	}
    public class yuicore
    {
        /// <summary>
        /// Splits items on commas and, for each item not yet found in the request's "MELMETRO_YUI"
        /// record, appends one tag chosen by type: a script tag or stylesheet link built from the
        /// fixed YUI host, the version and the item path for "javascript" and "css", the inline
        /// skin setup for "clearbody", or the jQuery script for "jquery". Any other type emits
        /// nothing but still records the item.
        /// </summary>
        public static string GetScripts(string items, string type)
        {
            string[] scripts = items.Split(',');
            string _return = "";

            string version = "2.8.0r4";
            int sindex = -1;
            foreach (string item in scripts)
            {
                if (HttpContext.Current == null)
                {
                    sindex = -1;
                }
                else
                    if (HttpContext.Current.Items["MELMETRO_YUI"] == null)
                {
                    sindex = -1;
                }
                else
                {
                    // The lookup is a plain substring search over the comma-joined record, so an
                    // item counts as emitted when it appears anywhere in it, including inside a
                    // longer recorded path.
                    sindex = HttpContext.Current.Items["MELMETRO_YUI"].ToString().IndexOf(item);
                }

                if (sindex < 0)
                {

                    // Lowercasing lets callers pass "clearBody" and still match "clearbody".
                    type = type.ToLower();

                    if (type == "javascript")
                    {
                        _return += "<script type='text/javascript' src='http://yui.yahooapis.com/" + version + item + "'></script>\r\n";
                    }
                    else
                        if (type == "css")
                        {
                            _return += "<link rel='stylesheet' type='text/css' href='http://yui.yahooapis.com/" + version + item + "'/>\r\n";
                        }
                        else
                            if (type == "clearbody")
                            {
                                _return += "<script>YAHOO.util.Event.onDOMReady(function(){  document.body.className = 'yui-skin-sam';});</script><style type='text/css'>   body {    margin:0;    padding:0;  }  .yui-dt table { width:100%;}</style>";
                            }
                            else
                                if (type == "jquery")
                                {
                                    _return += "<script type='text/javascript' src='http://ajax.googleapis.com/ajax/libs/jquery/1.4/jquery.min.js'></script>";

                                }



                    // Appending to a missing entry yields ",item" because string concatenation
                    // treats the null as empty; later items extend that list.
                    if (HttpContext.Current != null)
                        HttpContext.Current.Items["MELMETRO_YUI"] += "," + item;
                }
            }

            // Returns the concatenated tags, or an empty string when every item was already
            // recorded.
            return _return;


        }

    }
}
