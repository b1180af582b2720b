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

			if (param.Length < 1) {
				throw new RSBException(GeneralHelper.GetTypeName(this), "YuiSplitButton Formatter requires an id parameter.");
			}
			if ((param.Length > 0)) {
				name = param[0];
			}
			if ((param.Length > 1)) {
				label = param[1];
			}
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
			mydata.Append("        var " + name + "Button = new YAHOO.widget.Button({\r\n");
			mydata.Append("            type: '" + buttonType + "',\r\n");
			mydata.Append("            label: '" + label + "',\r\n");
			mydata.Append("            id: '" + name + "',\r\n");
			mydata.Append("            name: '" + name + "',\r\n");
			if (buttonType.ToLower().Equals("link")) {
				mydata.Append(" href: '" + hrefLink + "',\r\n");
			} else 
            {
				mydata.Append(" value: '" + name + "value',\r\n");
			}
			mydata.Append("container: '" + name + "Holder'\r\n");
			mydata.Append("});\r\n");
			if (!GeneralHelper.IsNullOrEmpty(callback)) {
				mydata.Append(name + "Button.on('click', '" + callback + "');\r\n");
			}
			mydata.Append("});\r\n");
			mydata.Append("</script>\r\n");
			mydata.Append("<div id='" + name + "Holder'></div>\r\n");
			return myContent + mydata.Text();
		}
	}
}
