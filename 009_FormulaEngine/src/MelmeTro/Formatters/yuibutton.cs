/*
 * Emits the HTML and script for a YUI button: stylesheet and script tags from yuicore, a script
 * that builds a YAHOO.widget.Button once the DOM is ready, and the holder div that receives the
 * button. Parameters map by position to id, label, click callback and link target, and a fourth
 * parameter switches the button from submit to link. Values spliced into the script pass through
 * JavaScriptStringEncode, and the id in the div attribute passes through HtmlAttributeEncode.
 */
using System;
using System.Net.Mail;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Serialization;
using Microsoft.VisualBasic;
using FormulaEngine;
using MelmeTro;
using System.Runtime.Serialization;

namespace MelmeTro.Formatters
{
	public class yuibutton : RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | yuibutton(id[, label][, callback][, href])]' desc='Creates a button UI element.'>" + Core.FHTMLNS + "<input name='id' desc='Unique id for the button element.' required='true' default=''/><input name='label' desc='If specified, sets the label of the button.' default=''/><input name='callback' desc='Name of a javascript function to call upon click.' default=''/><input name='href' desc='If specified, assigns destination of the button click event. If not specified a submit button is created.' default=''/><output desc='YUI button element.'/></rsb:info>";
			return info;
		}
		public string Format(string[] value, string[] param)
		{
			string myContent = "";
			string label = "";
			string name = "";
			string buttonType = "submit";
			string hrefLink = "";
			string callback = "";

			// The id is required because it names the script variable, the button element and the
			// holder div.
			if (param.Length < 1) {
				throw new RSBException(GeneralHelper.GetTypeName(this), "YuiSplitButton Formatter requires an id parameter.");
			}
			if ((param.Length > 0)) {
				name = param[0];
			}
			if ((param.Length > 1)) {
				label = param[1];
			}
			// A fourth parameter, even an empty one, makes the button a link; for example {"go",
			// "Go", "", "/next"} yields type link with href /next and no click handler.
			if ((param.Length > 3)) {
				buttonType = "link";
				hrefLink = param[3];
			}
			if ((param.Length > 2)) {
				callback = param[2];
			}
			myContent += yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css", "css");
			myContent += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/container/container_core-min.js,/build/menu/menu-min.js,/build/element/element-min.js,/build/button/button-min.js", "javascript");
			myContent += yuicore.GetScripts("clearBody", "clearBody");
			TextBuilder mydata = new TextBuilder();
			mydata.Append("</div>\r\n");
			mydata.Append("<script>\r\n");
			mydata.Append("    YAHOO.util.Event.onDOMReady(function(){\r\n");
			mydata.Append("        var " + System.Web.HttpUtility.JavaScriptStringEncode(name) + "Button = new YAHOO.widget.Button({\r\n");
			mydata.Append("            type: '" + buttonType + "',\r\n");
			mydata.Append("            label: '" + System.Web.HttpUtility.JavaScriptStringEncode(label) + "',\r\n");
			mydata.Append("            id: '" + System.Web.HttpUtility.JavaScriptStringEncode(name) + "',\r\n");
			mydata.Append("            name: '" + System.Web.HttpUtility.JavaScriptStringEncode(name) + "',\r\n");
			// Link buttons get an href and submit buttons get a value made of the id plus "value",
			// so id save submits savevalue.
			if (buttonType.ToLower().Equals("link")) {
				mydata.Append(" href: '" + System.Web.HttpUtility.JavaScriptStringEncode(hrefLink) + "',\r\n");
			} else 
            {
				mydata.Append(" value: '" + System.Web.HttpUtility.JavaScriptStringEncode(name) + "value',\r\n");
			}
			// The container id matches the div written at the end; creation waits for onDOMReady,
			// so that div exists even though it follows the script.
			mydata.Append("container: '" + System.Web.HttpUtility.JavaScriptStringEncode(name) + "Holder'\r\n");
			mydata.Append("});\r\n");
			// The callback is attached by name as a string, and only when one was given.
			if (!GeneralHelper.IsNullOrEmpty(callback)) {
				mydata.Append(System.Web.HttpUtility.JavaScriptStringEncode(name) + "Button.on('click', '" + System.Web.HttpUtility.JavaScriptStringEncode(callback) + "');\r\n");
			}
			mydata.Append("});\r\n");
			mydata.Append("</script>\r\n");
			mydata.Append("<div id='" + System.Web.HttpUtility.HtmlAttributeEncode(name) + "Holder'></div>\r\n");
			return myContent + mydata.Text();
		}
	}
}
