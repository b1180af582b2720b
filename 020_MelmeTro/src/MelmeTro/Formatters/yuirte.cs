/*
 * Builds, as one string, the HTML, CSS and inline script for a browser rich text editor, using up
 * to eight positional parameters. Format fills defaults, overrides them from param and from any
 * posted request value named by the id, then joins dependency tags, a style block, a textarea and
 * a script that creates the editor and a toggle between rich view and raw HTML view. The id chosen
 * first flows into the script variable name, the CSS class names, the code-view button value, the
 * click event name and the textarea name, so all of these must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Caching;
using System.Windows;
using System.Drawing;
using System.Drawing.Design;
using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Keeps no fields of its own, so each Format call builds its output afresh from its arguments
	/// and the current request.
	/// </summary>
	public class yuirte : RSBFormatter
	{

	    /// <summary>
	    /// Returns a fixed markup string naming the eight inputs Format reads, in the same order as
	    /// param indexes 0 to 7.
	    /// </summary>
	    public string Info()
	    {
			string myString = "<rsb:info title='[rss:attr | yuirte([id][, type][, content][, integer_height][, integer_width][, editor][, title][, imgpath])]' desc='Creates a Rich Text Editor (RTE) UI element.'>" +
							  "<ns prefix=HTML " +
							  "            name=http://www.melmetro.com/formatters/html />" +
							  "<input name=id desc='The optional unique Id for the RTE element. Default is &apos;editor&apos;.' default='editor'/>" + 
							  "<input name=type desc='The optional type of RTE to create. Specify either simple or advanced.' default=''/>" + 
							  "<input name=content desc='The optional starting content to be rendered inside the RTE.' default=''/>" + 
							  "<input name=height desc='The optional height of the RTE. Default is 300.' default='300'/>" + 
							  "<input name=width desc='The optional width of the RTE. Default is 600.' default='600'/>" + 
							  "<input name=editor desc='The optional boolean value specifying whether the RTE should have a code view.' default=''/>" +
							  "<input name=title desc='The optional title of the RTE.' default=''/>" +
                              "<input name='imgpath' desc='The optional image path of the RTE. Default is &apos;.&apos;.' default='.'/>"+
							  "<output desc='YUI splitbutton element.'/>" +
							  "</rsb:info>";
		    return(myString);
	    }
        /// <summary>
        /// Reads param by position: an entry that is missing or that IsEmpty rejects keeps its
        /// default; imgpath is the exception and is taken whenever it is present. Returns
        /// dependency tags, then the style block, then the markup and script.
        /// </summary>
        public string Format(string[] value, string[] param)
        {
            string outputstr = "";

			//defaults
			string id = "editor";
			// Only the words simple and advanced, in any case, are tested later; any other text
			// picks the simple toolbar but the full editor class.
			string type = "simple";
			string cont = "";
			// Height and width are copied verbatim into the script config, so a caller value of
			// 400 replaces 300px with no unit added.
			string ht = "300px";
			string wd = "600px";
			// Only the text true, in any case, adds the code-view button; false or any other text
			// leaves it out.
			string ed = "true";
			string title = "";
			string varname = "";
			// With this default the button icon path becomes ./html_editor.gif.
			string imgpath = ".";

			//params
			if (param.Length > 0 && !Formattersu.FormatterUtil.IsEmpty(param[0]))
			{
			    // From here the id is used in the textarea id and name, CSS selectors, the state
			    // variable, the button value and the event name.
			    id = (string)param[0];
            }

			// Built only after the id is settled so it follows a caller id: id body gives jsbody,
			// the page-level editor variable and the prefix of its config object.
			varname = String.Concat("js",id);

			if (param.Length > 1 && !Formattersu.FormatterUtil.IsEmpty(param[1]))
			{
			    type = (string)param[1];
			}
			
			if (param.Length > 2 && !Formattersu.FormatterUtil.IsEmpty(param[2]))
			{
			    // Starting text for the textarea; it is replaced just below when the request
			    // carries a value under the same id.
			    cont = (string)param[2];
			}

			// Outside a web request HttpContext.Current is null and the posted-value lookup is
			// skipped.
			if (HttpContext.Current != null)
			{
				// The textarea is named with the id, so after a form post its submitted text
				// arrives under this key and replaces the param content, HTML-encoded before it is
				// placed between the textarea tags.
				if (HttpContext.Current.Request[id] != null)
				{
					cont = HttpUtility.HtmlEncode(HttpContext.Current.Request[id]);
				}
			}
			if (param.Length > 3 && !Formattersu.FormatterUtil.IsEmpty(param[3]))
			{
			    ht = (string)param[3];
			}
			if (param.Length > 4 && !Formattersu.FormatterUtil.IsEmpty(param[4]))
			{
			    wd = (string)param[4];
			}
			if (param.Length > 5 && !Formattersu.FormatterUtil.IsEmpty(param[5]))
			{
			    ed = (string)param[5];
			}
			if (param.Length > 6 && !Formattersu.FormatterUtil.IsEmpty(param[6]))
			{
			    // Encoded because the title is placed inside a single-quoted string in both
			    // toolbar literals.
			    title = Formattersu.FormatterUtil.JavaScriptEncode((string)param[6], false);
			}
            if (param.Length > 7)
            {
                // Unlike the others, an empty entry is taken as is, so an empty imgpath yields the
                // icon path /html_editor.gif.
                imgpath = (string)param[7];
            }
            //our dependencies
            outputstr = String.Concat(outputstr, yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css,/build/fonts/fonts-min.css,/build/container/assets/skins/sam/container.css,/build/editor/assets/skins/sam/editor.css","css"));
            // The style sheet list goes first and the script list second; both results are placed
            // ahead of the inline script, which refers to YAHOO objects.
            outputstr = String.Concat(outputstr, yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/element/element-min.js,/build/container/container-min.js,/build/menu/menu-min.js,/build/button/button-min.js,/build/editor/editor-min.js", "javascript"));

            // the simple toolbar
            Formattersu.TextBuilder ToolbarSimple = new Formattersu.TextBuilder();
            // These lines are object members without outer braces; they are pasted inside the
            // toolbar braces of the config, so they must stay valid members. Both toolbars are
            // built on every call, though only one is used.
            ToolbarSimple.AppendString("collapse: true,\r\n");
            // The encoded title goes inside quotes here, the same way as in the advanced toolbar.
            ToolbarSimple.AppendString("titlebar: '"+title+"',\r\n");
            ToolbarSimple.AppendString("draggable: false,\r\n");
            ToolbarSimple.AppendString("buttons: [\r\n");
            ToolbarSimple.AppendString("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
            ToolbarSimple.AppendString("        buttons: [\r\n");
            ToolbarSimple.AppendString("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
            ToolbarSimple.AppendString("                menu: [\r\n");
            ToolbarSimple.AppendString("                    { text: 'Arial', checked: true },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Arial Black' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Comic Sans MS' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Courier New' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Lucida Console' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Tahoma' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Times New Roman' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Trebuchet MS' },\r\n");
            ToolbarSimple.AppendString("                    { text: 'Verdana' }\r\n");
            ToolbarSimple.AppendString("                ]\r\n");
            ToolbarSimple.AppendString("            },\r\n");
            ToolbarSimple.AppendString("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
            ToolbarSimple.AppendString("        ]\r\n");
            ToolbarSimple.AppendString("    },\r\n");
            ToolbarSimple.AppendString("    { type: 'separator' },\r\n");
            ToolbarSimple.AppendString("    { group: 'textstyle', label: 'Font Style',\r\n");
            ToolbarSimple.AppendString("        buttons: [\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
            ToolbarSimple.AppendString("            { type: 'separator' },\r\n");
            ToolbarSimple.AppendString("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
            ToolbarSimple.AppendString("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true }\r\n");
            ToolbarSimple.AppendString("        ]\r\n");
            ToolbarSimple.AppendString("    },\r\n");
            ToolbarSimple.AppendString("    { type: 'separator' },\r\n");
            ToolbarSimple.AppendString("    { group: 'indentlist', label: 'Lists',\r\n");
            ToolbarSimple.AppendString("        buttons: [\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
            ToolbarSimple.AppendString("        ]\r\n");
            ToolbarSimple.AppendString("    },\r\n");
            ToolbarSimple.AppendString("    { type: 'separator' },\r\n");
            // The insertitem group is where the code-view button is added later, so both toolbars
            // must keep a group with this name.
            ToolbarSimple.AppendString("    { group: 'insertitem', label: 'Insert Item',\r\n");
            ToolbarSimple.AppendString("        buttons: [\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
            ToolbarSimple.AppendString("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
            ToolbarSimple.AppendString("        ]\r\n");
            ToolbarSimple.AppendString("    }\r\n");
            ToolbarSimple.AppendString("]\r\n");
            
            // the advanced toolbar
            Formattersu.TextBuilder ToolbarAdvanced = new Formattersu.TextBuilder();
            // Holds the same members as the simple toolbar, plus buttonType advanced and extra
            // groups for alignment, paragraph style and indent.
            ToolbarAdvanced.AppendString("collapse: true,\r\n");
            ToolbarAdvanced.AppendString("titlebar: '" + title + "',\r\n");
            ToolbarAdvanced.AppendString("draggable: false,\r\n");
            ToolbarAdvanced.AppendString("buttonType: 'advanced',\r\n");
            ToolbarAdvanced.AppendString("buttons: [\r\n");
            ToolbarAdvanced.AppendString("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
            ToolbarAdvanced.AppendString("                menu: [\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Arial', checked: true },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Arial Black' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Comic Sans MS' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Courier New' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Lucida Console' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Tahoma' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Times New Roman' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Trebuchet MS' },\r\n");
            ToolbarAdvanced.AppendString("                    { text: 'Verdana' }\r\n");
            ToolbarAdvanced.AppendString("                ]\r\n");
            ToolbarAdvanced.AppendString("            },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    },\r\n");
            ToolbarAdvanced.AppendString("    { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("    { group: 'textstyle', label: 'Font Style',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Subscript', value: 'subscript', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Superscript', value: 'superscript', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Remove Formatting', value: 'removeformat', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Show/Hide Hidden Elements', value: 'hiddenelements' }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    },\r\n");
            ToolbarAdvanced.AppendString("    { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("    { group: 'alignment', label: 'Alignment',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Align Left CTRL + SHIFT + [', value: 'justifyleft' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Align Center CTRL + SHIFT + |', value: 'justifycenter' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Align Right CTRL + SHIFT + ]', value: 'justifyright' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Justify', value: 'justifyfull' }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    },\r\n");
            ToolbarAdvanced.AppendString("    { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("    { group: 'parastyle', label: 'Paragraph Style',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("        { type: 'select', label: 'Normal', value: 'heading', disabled: true,\r\n");
            ToolbarAdvanced.AppendString("            menu: [\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Normal', value: 'none', checked: true },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 1', value: 'h1' },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 2', value: 'h2' },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 3', value: 'h3' },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 4', value: 'h4' },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 5', value: 'h5' },\r\n");
            ToolbarAdvanced.AppendString("                { text: 'Header 6', value: 'h6' }\r\n");
            ToolbarAdvanced.AppendString("            ]\r\n");
            ToolbarAdvanced.AppendString("        }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    },\r\n");
            ToolbarAdvanced.AppendString("    { type: 'separator' },\r\n");
            ToolbarAdvanced.AppendString("    { group: 'indentlist', label: 'Indent',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Indent', value: 'indent', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Outdent', value: 'outdent', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    },\r\n");
            ToolbarAdvanced.AppendString("    { type: 'separator' },\r\n");
            // Kept as the last group with the same name as in the simple toolbar, so the code-view
            // button lands here too.
            ToolbarAdvanced.AppendString("    { group: 'insertitem', label: 'Insert Item',\r\n");
            ToolbarAdvanced.AppendString("        buttons: [\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
            ToolbarAdvanced.AppendString("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
            ToolbarAdvanced.AppendString("        ]\r\n");
            ToolbarAdvanced.AppendString("    }\r\n");
            ToolbarAdvanced.AppendString("]\r\n");

            // Joins the image folder and the icon file name: folder images gives
            // images/html_editor.gif, used by both icon rules below.
            string htmlbtn = String.Concat(imgpath, "/html_editor.gif");
            Formattersu.TextBuilder codebtn = new Formattersu.TextBuilder();

            //styles for the code view button
            codebtn.AppendString("<style type='text/css'>\r\n");
            // The selector contains the id followed by code, which is the value given to the
            // code-view button in the script; with id editor it reads yui-toolbar-editorcode.
            codebtn.AppendString(".yui-skin-sam .yui-toolbar-container .yui-toolbar-" + id + "code span.yui-toolbar-icon {\r\n");
            codebtn.AppendString("    background-image: url( " + htmlbtn + " );\r\n");
            codebtn.AppendString("    background-position: 0 1px;\r\n");
            codebtn.AppendString("    left: 5px;\r\n");
            codebtn.AppendString("}\r\n");
            // Gives the button the same icon while it is selected, which happens while code view
            // is on.
            codebtn.AppendString(".yui-skin-sam .yui-toolbar-container .yui-button-" + id + "code-selected span.yui-toolbar-icon {\r\n");
            codebtn.AppendString("    background-image: url( " + htmlbtn + " );\r\n");
            codebtn.AppendString("    background-position: 0 1px;\r\n");
            codebtn.AppendString("    left: 5px;\r\n");
            codebtn.AppendString("}\r\n");
            // Moves an element off screen and hides it; the click handler and afterRender add and
            // remove this class to swap the textarea and the editor frame.
            codebtn.AppendString("." + id + "-hidden {\r\n");
            codebtn.AppendString("        visibility: hidden;\r\n");
            codebtn.AppendString("        top: -9999px;\r\n");
            codebtn.AppendString("        left: -9999px;\r\n");
            codebtn.AppendString("        position: absolute;\r\n");
            codebtn.AppendString("    }\r\n");
            // This rule has no scope, so it removes border, margin and padding from every textarea
            // on the page, not only this one.
            codebtn.AppendString("textarea {\r\n");
            codebtn.AppendString("        border: 0;\r\n");
            codebtn.AppendString("        margin: 0;\r\n");
            codebtn.AppendString("        padding: 0;\r\n");
            codebtn.AppendString("    }\r\n");
            codebtn.AppendString("</style>\r\n");

			Formattersu.TextBuilder sb = new Formattersu.TextBuilder();

			// The wrapper class is the prefix that the icon selectors above begin with.
			sb.AppendString("<div class='yui-skin-sam'>\r\n");
			
			// Id and name are both the id, which is what lets the posted text be read back under
			// that key on the next request.
			sb.AppendString("<textarea id='" + id + "' name='" + id + "' rows='20' cols='75'>\r\n" + cont + "\r\n</textarea>\r\n");
			
			sb.AppendString("</div>\r\n");
			
			sb.AppendString("<script>\r\n");
			// Declared outside the function wrapper so the editor instance stays reachable as a
			// page-level variable after the wrapper runs; it is assigned inside.
			sb.AppendString("var " + varname + " = '';\r\n");
			sb.AppendString("(function() {\r\n");
			sb.AppendString("    var Dom = YAHOO.util.Dom,\r\n");
			sb.AppendString("        Event = YAHOO.util.Event;\r\n");
			// Tracks the view inside the wrapper: on while the raw HTML textarea is shown, off
			// while the rich view is shown, starting off.
			sb.AppendString("var " + id + "state = 'off';\r\n");
			sb.AppendString("    var " + varname + "Config = {\r\n");
			// Height and width are inserted as given, inside quotes.
			sb.AppendString("        height: '" + ht + "',\r\n");
			sb.AppendString("        width: '" + wd + "',\r\n");
			sb.AppendString("        animate: true,\r\n");
			sb.AppendString("        dompath: true,\r\n");
			sb.AppendString("        focusAtStart: true,\r\n");
			sb.AppendString("        autoHeight: true,\r\n");
			sb.AppendString("toolbar: {\r\n");
			// if the param was simple or an unrecognized don't use toolbar advanced
			if (type.ToLower() == "advanced")
			{
				// The type is lowercased first, so Advanced also matches; every other value falls
				// to the simple toolbar.
				sb.AppendBuilder(ToolbarAdvanced);
			}
			else
				sb.AppendBuilder(ToolbarSimple);
			
			// Closes the toolbar object and then the config object that the constructor below
			// receives.
			sb.AppendString("}\r\n");
			sb.AppendString("};\r\n");
			// if the param was simple, use the simple editor, else use the full editor
			if (type.ToLower() == "simple")
			{
				// Only type simple builds SimpleEditor; advanced or any other value builds the
				// full Editor, so type full gives the full editor with the simple toolbar.
				sb.AppendString(varname + " = new YAHOO.widget.SimpleEditor('" + id + "'," + varname + "Config);\r\n");
			}
			else
				sb.AppendString(varname + " = new YAHOO.widget.Editor('" + id + "', " + varname + "Config);\r\n");
			// Runs after construction for either editor class, whatever type was chosen.
			sb.AppendString(varname + "._defaultToolbar.buttonType = 'advanced';\r\n");
			// The remaining handlers are attached inside toolbarLoaded; the closing arguments pass
			// the editor variable and true, so this inside the handlers is the editor.
			sb.AppendString(varname + ".on('toolbarLoaded', function() {\r\n");
			sb.AppendString("    var codeConfig = {\r\n");
			// The click handler below listens for this value followed by Click, and the icon CSS
			// selectors use the same value, so the three must match.
			sb.AppendString("        type: 'push', label: 'Edit HTML Code', value: '" + id + "code'\r\n");
			sb.AppendString("    };\r\n");
			// if the param was true use the code edit button
			if (ed.ToLower() == "true")
			{
				// Only the button is conditional; the click handler below is attached either way.
				sb.AppendString("this.toolbar.addButtonToGroup(codeConfig, 'insertitem');\r\n");
			}
    		// Toggles between the rich view and the raw HTML textarea using the state variable.
    		sb.AppendString("this.toolbar.on('" + id + "codeClick', function() {\r\n");
			sb.AppendString("            var ta = this.get('element'),\r\n");
			sb.AppendString("                iframe = this.get('iframe').get('element');\r\n");
			// Leaving code view: re-enables the toolbar and loads the textarea text back into the
			// editor before showing it.
			sb.AppendString("            if (" + id + "state == 'on') {\r\n");
			sb.AppendString("                " + id + "state = 'off';\r\n");
			sb.AppendString("                this.toolbar.set('disabled', false);\r\n");
			sb.AppendString("                this.setEditorHTML(ta.value);\r\n");
			// Design mode is switched back on for every browser except IE.
			sb.AppendString("                if (!this.browser.ie) {\r\n");
			sb.AppendString("                    this._setDesignMode('on');\r\n");
			sb.AppendString("                }\r\n");
			sb.AppendString("                Dom.removeClass(iframe, '" + id + "-hidden');\r\n");
			sb.AppendString("                Dom.addClass(ta, '" + id + "-hidden');\r\n");
			sb.AppendString("                this.show();\r\n");
			sb.AppendString("                this._focusWindow();\r\n");
			sb.AppendString("            } else {\r\n");
			// Entering code view: cleanHTML is called before the textarea is shown, and the
			// cleanHTML handler below writes its html into the textarea, so the textarea holds the
			// current content.
			sb.AppendString("                " + id + "state = 'on';\r\n");
			sb.AppendString("                this.cleanHTML();\r\n");
			sb.AppendString("                Dom.addClass(iframe, '" + id + "-hidden');\r\n");
			sb.AppendString("                Dom.removeClass(ta, '" + id + "-hidden');\r\n");
			// The whole toolbar is disabled, then only the code button is re-enabled and selected
			// so it stays the way back to the rich view.
			sb.AppendString("                this.toolbar.set('disabled', true);\r\n");
			sb.AppendString("                this.toolbar.getButtonByValue('" + id + "code').set('disabled', false);\r\n");
			sb.AppendString("                this.toolbar.selectButton('" + id + "code');\r\n");
			sb.AppendString("                this.dompath.innerHTML = 'Editing HTML Code';\r\n");
			sb.AppendString("                this.hide();\r\n");
			sb.AppendString("            }\r\n");
			// The handler returns false after either branch.
			sb.AppendString("            return false;\r\n");
			sb.AppendString("        }, this, true);\r\n");
			// Copies the cleaned HTML into the textarea element whenever the editor fires
			// cleanHTML.
			sb.AppendString("        this.on('cleanHTML', function(ev) {\r\n");
			sb.AppendString("            this.get('element').value = ev.html;\r\n");
			sb.AppendString("        }, this, true);\r\n");
			// After rendering, the textarea is moved into the editor wrapper and its inline size
			// and position styles are reset so it fills the wrapper.
			sb.AppendString("        this.on('afterRender', function() {\r\n");
			sb.AppendString("            var wrapper = this.get('editor_wrapper');\r\n");
			sb.AppendString("            wrapper.appendChild(this.get('element'));\r\n");
			sb.AppendString("            this.setStyle('width', '100%');\r\n");
			sb.AppendString("            this.setStyle('height', '100%');\r\n");
			sb.AppendString("            this.setStyle('visibility', '');\r\n");
			sb.AppendString("            this.setStyle('top', '');\r\n");
			sb.AppendString("            this.setStyle('left', '');\r\n");
			sb.AppendString("            this.setStyle('position', '');\r\n");
			// Then it is hidden with the id class, so the rich view shows first, matching the
			// initial state off.
			sb.AppendString("            this.addClass('" + id + "-hidden');\r\n");
			sb.AppendString("        }, this, true);\r\n");
			sb.AppendString("    }, " + varname + ", true);\r\n");
			// Render is called last, after the toolbarLoaded handler has been attached.
			sb.AppendString("   " + varname + ".render();\r\n");
			sb.AppendString("})();\r\n");
			sb.AppendString("</script>\r\n");
			
			// Final order: dependency tags, then the style block, then the markup and script.
			outputstr = outputstr + codebtn.ToString() + sb.ToString();

            return (outputstr);
        }

    }
}
