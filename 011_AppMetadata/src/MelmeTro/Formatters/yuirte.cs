/*
 * Renders a YUI 2 rich text editor as one HTML fragment. Format reads up to eight positional
 * parameters and validates the id. It escapes each other value for the context it lands in, then
 * joins the YUI stylesheet and script includes, a style block, a textarea holding the starting
 * content, and a script that builds and renders the editor. Info returns the parameter description
 * as markup. Three private encoders (HTML text, JavaScript string, CSS url) and an identifier
 * check back Format. The id is inserted without encoding, so it must pass the check before
 * anything is built.
 */
using MelmeTro;
using App.Metadata;
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace MelmeTro.Formatters
{
///^usage:rss:attr | yuirte([id][, type][, content][, height][, width][, editor][, title][, imgpath])
///<category>YUI</category>
///<rsb:info title="[rss:attr | yuirte([id][, type][, content][, height][, width][, editor][, title][, imgpath])]" desc="Creates a Rich Text Editor UI element.">
///<input name="id" desc="Unique id for the rte element." default="editor"/>
///<input name="type" desc="Type of rte to create. Specify either simple or advanced." default=""/>
///<input name="content" desc="Starting content to be rendered inside the rte." default=""/>
///<input name="height" desc="The height of the rte." default="300"/>
///<input name="width" desc="The width of the rte" default="600"/>
///<input name="editor" desc="Should the rte have a code view? Specify true or false." default=""/>
///<input name="title" desc="Title of the rte." default=""/>
///<input name="imgpath" desc="The image path of the Rich Text Editor." default="."/>
///<output desc="YUI splitbutton element."/>
///</rsb:info>
public class yuirte : RSBFormatter
{
    /// <summary>
    /// Returns the formatter's self-description as an rsb:info element, with Core.HtmlNamespace
    /// spliced in right after the opening tag. It lists empty defaults for type and editor, while
    /// Format falls back to simple and true.
    /// </summary>
    public string Info()
    {
       string info = "<rsb:info title='[rss:attr | yuirte([id][, type][, content][, height][, width][, editor][, title][, imgpath])]' desc='Creates a Rich Text Editor UI element.'>" + Core.HtmlNamespace +
                        "<input name='id' desc='Unique id for the rte element.' default='editor'/>" +
                        "<input name='type' desc='Type of rte to create. Specify either simple or advanced.' default=''/>" +
                        "<input name='content' desc='Starting content to be rendered inside the rte.' default=''/>" +
                        "<input name='height' desc='The height of the rte.' default='300'/>" +
                        "<input name='width' desc='The width of the rte' default='600'/>" +
                        "<input name='editor' desc='Should the rte have a code view? Specify true or false.' default=''/>" +
                        "<input name='title' desc='Title of the rte.' default=''/>" +
                        "<input name='imgpath' desc='The image path of the Rich Text Editor.' default='.'/>" +
                         "<output desc='YUI splitbutton element.'/>"+
                    "</rsb:info>";

       return info;
    }

    /// <summary>
    /// value is not read; every setting comes from param by position, and a missing or empty entry
    /// keeps the default set below. For example, param = {"notes", "advanced", "", "400px"} yields
    /// id notes, an advanced editor, no starting content, height 400px and width 600px.
    /// </summary>
    public string Format(string[] value, string[] param)
    {
        string result = "";
        // Height and width defaults carry px units, but a caller-supplied height such as 300 is
        // used as given, without px.
        string id = "editor";
        string type = "simple";
        string content = "";
        string height = "300px";
        string width = "600px";
        string editor = "true";
        string title = "";
        string jsid = ""; 
        string imgPath = ".";
        // Only the id is validated, and an empty value keeps the default id, since IsIdentifier
        // would accept the empty string. The id is spliced raw into CSS selectors, element
        // attributes and script variable names, so the identifier check is what keeps that output
        // well-formed.
        if ((param.Length > 0) && (!Utility.IsNullOrEmpty(param[0])))
        {
            id = param[0];
        }
        if (!IsIdentifier(id))
        {
            throw new ArgumentException("The rte id may only contain letters, digits, '_' and '$', and may not start with a digit.", "id");
        }
        // jsid names the page-level variable holding the widget, and jsid + Config names the local
        // config object; for id editor these are jseditor and jseditorConfig.
        jsid = "js" + id;
        if ((param.Length > 1) && (!Utility.IsNullOrEmpty(param[1])))
        {
            type = param[1];
        }
        if ((param.Length > 2) && (!Utility.IsNullOrEmpty(param[2])))
        {
            content = param[2];
        }
        if ((param.Length > 3) && (!Utility.IsNullOrEmpty(param[3])))
        {
            height = param[3];
        }
        if ((param.Length > 4) && (!Utility.IsNullOrEmpty(param[4])))
        {
            width = param[4];
        }
        if ((param.Length > 5) && (!Utility.IsNullOrEmpty(param[5])))
        {
            editor = param[5];
        }
        if ((param.Length > 6) && (!Utility.IsNullOrEmpty(param[6])))
        {
            title = param[6];
        }
        // Unlike the other parameters, imgpath is taken even when empty or null, and both give the
        // icon url /html_editor.gif rather than ./html_editor.gif.
        if (param.Length > 7)
        {
            imgPath = param[7];
        }
        string jsTitle = EncodeJs(title);
        string jsHeight = EncodeJs(height);
        string jsWidth = EncodeJs(width);
        // Stylesheets and scripts for the menu, button, container and editor modules go first in
        // the result, ahead of the markup and of the script that uses the YAHOO namespace.
        result += yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css,/build/fonts/fonts-min.css,/build/container/assets/skins/sam/container.css,/build/editor/assets/skins/sam/editor.css", "css");
        result += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/element/element-min.js,/build/container/container-min.js,/build/menu/menu-min.js,/build/button/button-min.js,/build/editor/editor-min.js", "javascript");


        // basicStr and advStr each hold the body of the toolbar object literal; both are built on
        // every call and only one is appended. The basic toolbar has font, style, list and insert
        // groups.
        StringBuilder basicStr = new StringBuilder();
        basicStr.Append("collapse: true,\r\n");
        basicStr.Append("titlebar: '" + jsTitle + "',\r\n");
        basicStr.Append("draggable: false,\r\n");
        basicStr.Append("buttons: [\r\n");
        basicStr.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        basicStr.Append("        buttons: [\r\n");
        basicStr.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        basicStr.Append("                menu: [\r\n");
        basicStr.Append("                    { text: 'Arial', checked: true },\r\n");
        basicStr.Append("                    { text: 'Arial Black' },\r\n");
        basicStr.Append("                    { text: 'Comic Sans MS' },\r\n");       
        basicStr.Append("                    { text: 'Courier New' },\r\n");
        basicStr.Append("                    { text: 'Lucida Console' },\r\n");
        basicStr.Append("                    { text: 'Tahoma' },\r\n");
        basicStr.Append("                    { text: 'Times New Roman' },\r\n");
        basicStr.Append("                    { text: 'Trebuchet MS' },\r\n");
        basicStr.Append("                    { text: 'Verdana' }\r\n");
        basicStr.Append("                ]\r\n");
        basicStr.Append("            },\r\n");
        basicStr.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        basicStr.Append("        ]\r\n");
        basicStr.Append("    },\r\n");
        basicStr.Append("    { type: 'separator' },\r\n");
        basicStr.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
        basicStr.Append("        buttons: [\r\n");
        basicStr.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        basicStr.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        basicStr.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        basicStr.Append("            { type: 'separator' },\r\n");
        basicStr.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        basicStr.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true }\r\n");
        basicStr.Append("        ]\r\n");
        basicStr.Append("    },\r\n");
        basicStr.Append("    { type: 'separator' },\r\n");
        basicStr.Append("    { group: 'indentlist', label: 'Lists',\r\n");
        basicStr.Append("        buttons: [\r\n");
        basicStr.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        basicStr.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        basicStr.Append("        ]\r\n");
        basicStr.Append("    },\r\n");
        basicStr.Append("    { type: 'separator' },\r\n");
        basicStr.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
        basicStr.Append("        buttons: [\r\n");
        basicStr.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        basicStr.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        basicStr.Append("        ]\r\n");
        basicStr.Append("    }\r\n");
        basicStr.Append("]\r\n");
        // The advanced set adds buttonType advanced, sub/superscript, remove-formatting,
        // hidden-elements, alignment, paragraph heading and indent buttons. Its insertitem group
        // has the same name as the basic one, because the code-view button is later added to that
        // group by name.
        StringBuilder advStr = new StringBuilder();

        advStr.Append("collapse: true,\r\n");
        advStr.Append("titlebar: '" + jsTitle + "',\r\n");
        advStr.Append("draggable: false,\r\n");
        advStr.Append("buttonType: 'advanced',\r\n");
        advStr.Append("buttons: [\r\n");
        advStr.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
        advStr.Append("                menu: [\r\n");
        advStr.Append("                    { text: 'Arial', checked: true },\r\n");
        advStr.Append("                    { text: 'Arial Black' },\r\n");
        advStr.Append("                    { text: 'Comic Sans MS' },\r\n");
        advStr.Append("                    { text: 'Courier New' },\r\n");
        advStr.Append("                    { text: 'Lucida Console' },\r\n");
        advStr.Append("                    { text: 'Tahoma' },\r\n");
        advStr.Append("                    { text: 'Times New Roman' },\r\n");
        advStr.Append("                    { text: 'Trebuchet MS' },\r\n");
        advStr.Append("                    { text: 'Verdana' }\r\n");
        advStr.Append("                ]\r\n");
        advStr.Append("            },\r\n");
        advStr.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
        advStr.Append("        ]\r\n");
        advStr.Append("    },\r\n");
        advStr.Append("    { type: 'separator' },\r\n");
        advStr.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
        advStr.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
        advStr.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
        advStr.Append("            { type: 'separator' },\r\n");
        advStr.Append("            { type: 'push', label: 'Subscript', value: 'subscript', disabled: true },\r\n");
        advStr.Append("            { type: 'push', label: 'Superscript', value: 'superscript', disabled: true },\r\n");
        advStr.Append("            { type: 'separator' },\r\n");
        advStr.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
        advStr.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true },\r\n");
        advStr.Append("            { type: 'separator' },\r\n");
        advStr.Append("            { type: 'push', label: 'Remove Formatting', value: 'removeformat', disabled: true },\r\n");
        advStr.Append("            { type: 'push', label: 'Show/Hide Hidden Elements', value: 'hiddenelements' }\r\n");
        advStr.Append("        ]\r\n");
        advStr.Append("    },\r\n");
        advStr.Append("    { type: 'separator' },\r\n");
        advStr.Append("    { group: 'alignment', label: 'Alignment',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("            { type: 'push', label: 'Align Left CTRL + SHIFT + [', value: 'justifyleft' },\r\n");
        advStr.Append("            { type: 'push', label: 'Align Center CTRL + SHIFT + |', value: 'justifycenter' },\r\n");
        advStr.Append("            { type: 'push', label: 'Align Right CTRL + SHIFT + ]', value: 'justifyright' },\r\n");
        advStr.Append("            { type: 'push', label: 'Justify', value: 'justifyfull' }\r\n");
        advStr.Append("        ]\r\n");
        advStr.Append("    },\r\n");
        advStr.Append("    { type: 'separator' },\r\n");
        advStr.Append("    { group: 'parastyle', label: 'Paragraph Style',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("        { type: 'select', label: 'Normal', value: 'heading', disabled: true,\r\n");
        advStr.Append("            menu: [\r\n");
        advStr.Append("                { text: 'Normal', value: 'none', checked: true },\r\n");
        advStr.Append("                { text: 'Header 1', value: 'h1' },\r\n");
        advStr.Append("                { text: 'Header 2', value: 'h2' },\r\n");
        advStr.Append("                { text: 'Header 3', value: 'h3' },\r\n");
        advStr.Append("                { text: 'Header 4', value: 'h4' },\r\n");
        advStr.Append("                { text: 'Header 5', value: 'h5' },\r\n");
        advStr.Append("                { text: 'Header 6', value: 'h6' }\r\n");
        advStr.Append("            ]\r\n");
        advStr.Append("        }\r\n");
        advStr.Append("        ]\r\n");     
        advStr.Append("    },\r\n");
        advStr.Append("    { type: 'separator' },\r\n");
        advStr.Append("    { group: 'indentlist', label: 'Indent',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("            { type: 'push', label: 'Indent', value: 'indent', disabled: true },\r\n");
        advStr.Append("            { type: 'push', label: 'Outdent', value: 'outdent', disabled: true },\r\n");
        advStr.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
        advStr.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
        advStr.Append("        ]\r\n");
        advStr.Append("    },\r\n");
        advStr.Append("    { type: 'separator' },\r\n");
        advStr.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
        advStr.Append("        buttons: [\r\n");
        advStr.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
        advStr.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
        advStr.Append("        ]\r\n");
        advStr.Append("    }\r\n");
        advStr.Append("]\r\n");

        // The icon path is CSS-escaped and single-quoted, so an imgpath of my icons becomes 'my\20
        // icons/html_editor.gif'.
        string img = "'" + EncodeCssUrl(imgPath + @"/html_editor.gif") + "'";
        StringBuilder str = new StringBuilder();
        str.Append("<style type='text/css'>\r\n");
        // These selectors target the toolbar button whose value is id + code, which is the value
        // given to the code-view button in the script below. Renaming one side without the other
        // drops the icon.
        str.Append(".yui-skin-sam .yui-toolbar-container .yui-toolbar-" + id + "code span.yui-toolbar-icon {\r\n");
        str.Append("    background-image: url( " + img + " );\r\n");
        str.Append("    background-position: 0 1px;\r\n");
        str.Append("    left: 5px;\r\n");
        str.Append("}\r\n");
        str.Append(".yui-skin-sam .yui-toolbar-container .yui-button-" + id + "code-selected span.yui-toolbar-icon {\r\n");
        str.Append("    background-image: url( " + img + " );\r\n");
        str.Append("    background-position: 0 1px;\r\n");
        str.Append("    left: 5px;\r\n");
        str.Append("}\r\n");
        // The id-hidden class moves an element off-screen rather than removing it from layout; the
        // script toggles it between the iframe and the textarea when switching views.
        str.Append("." + id + "-hidden {\r\n");
        str.Append("        visibility: hidden;\r\n");
        str.Append("        top: -9999px;\r\n");
        str.Append("        left: -9999px;\r\n");
        str.Append("        position: absolute;\r\n");
        str.Append("    }\r\n");
        // This textarea rule has no id or skin prefix, so it applies to every textarea on the
        // page, not just the editor's.
        str.Append("textarea {\r\n");
        str.Append("        border: 0;\r\n");
        str.Append("        margin: 0;\r\n");
        str.Append("        padding: 0;\r\n");
        str.Append("    }\r\n");
        str.Append("</style>\r\n");
        str.Append("<div class='yui-skin-sam'>\r\n");
        // The id serves as both id and name, inserted raw as IsIdentifier allows. Content is
        // HTML-encoded so a </textarea> inside it cannot end the element early, while the text the
        // editor receives is the decoded original.
        str.Append("<textarea id='" + id + "' name='" + id + "' rows='20' cols='75'>\r\n");
        str.Append(EncodeHtml(content) +"\r\n");
        str.Append("</textarea>\r\n");
        str.Append("</div>\r\n");
        str.Append("<script>\r\n");
        // The widget variable is declared outside the closure, so it stays reachable at page level
        // after the function returns.
        str.Append("var " + jsid + " = '';\r\n");
        str.Append("(function() {\r\n");
        str.Append("    var Dom = YAHOO.util.Dom,\r\n");
        str.Append("        Event = YAHOO.util.Event;\r\n");
        // The state flag, local to the closure, starts at off, meaning the rich view is shown; the
        // code-view click handler flips it between off and on.
        str.Append("var " + id + "state = 'off';\r\n");
        str.Append("    var " + jsid + "Config = {\r\n");
        str.Append("        height: '" + jsHeight + "',\r\n");
        str.Append("        width: '" + jsWidth + "',\r\n");
        str.Append("        animate: true,\r\n");
        str.Append("        dompath: true,\r\n");
        str.Append("        focusAtStart: true,\r\n");
        str.Append("        autoHeight: true,\r\n");
        str.Append("toolbar: {\r\n");

        if (type.ToLower().Equals("advanced"))
            str.Append(advStr);
        else
            str.Append(basicStr);

        
        str.Append("}\r\n");
        str.Append("};\r\n");
      
        // The toolbar choice tests for advanced but the widget choice tests for simple, both
        // ignoring case. A type such as full therefore gets the basic toolbar inside the full
        // Editor widget, advanced gets the Editor, and simple the SimpleEditor.
        if (type.ToLower().Equals("simple"))
        {
            str.Append(jsid + " = new YAHOO.widget.SimpleEditor('" + id + "'," + jsid + "Config);\r\n");
        }
        else
        {
            str.Append(jsid + " = new YAHOO.widget.Editor('" + id + "', " + jsid + "Config);\r\n");
           
        }

        // Set on either widget kind, after construction and before render.
        str.Append(jsid + "._defaultToolbar.buttonType = 'advanced';\r\n");

        // All code-view wiring runs inside the toolbarLoaded handler. Passing jsid with true as
        // the last arguments makes this inside the handler refer to the widget.
        str.Append(jsid + ".on('toolbarLoaded', function() {\r\n");
        str.Append("    var codeConfig = {\r\n");
        str.Append("        type: 'push', label: 'Edit HTML Code', value: '" + id + "code'\r\n");
        str.Append("    };\r\n");
        // editor must equal true, ignoring case, for the button to be added; yes or false leave it
        // out, though the click handler and cleanHTML hook are still attached.
        if (editor.ToLower().Equals("true"))
        {
            str.Append("this.toolbar.addButtonToGroup(codeConfig, 'insertitem');\r\n");
        }
        // When state is on, a click copies the textarea back into the editor, re-enables the
        // toolbar and hides the textarea. Otherwise it calls cleanHTML, whose event handler below
        // copies the HTML into the textarea, then hides the iframe and disables every toolbar
        // button except the code button.
        str.Append("this.toolbar.on('" + id + "codeClick', function() {\r\n");
        str.Append("            var ta = this.get('element'),\r\n");
        str.Append("                iframe = this.get('iframe').get('element');\r\n");
        str.Append("            if (" + id + "state == 'on') {\r\n");
        str.Append("                " + id + "state = 'off';\r\n");
        str.Append("                this.toolbar.set('disabled', false);\r\n");
        str.Append("                this.setEditorHTML(ta.value);\r\n");
        str.Append("                if (!this.browser.ie) {\r\n");
        str.Append("                    this._setDesignMode('on');\r\n");
        str.Append("                }\r\n");
        str.Append("                Dom.removeClass(iframe, '" + id + "-hidden');\r\n");
        str.Append("                Dom.addClass(ta, '" + id + "-hidden');\r\n");
        str.Append("                this.show();\r\n");
        str.Append("                this._focusWindow();\r\n");
        str.Append("            } else {\r\n");
        str.Append("                " + id + "state = 'on';\r\n");
        str.Append("                this.cleanHTML();\r\n");
        str.Append("                Dom.addClass(iframe, '" + id + "-hidden');\r\n");
        str.Append("                Dom.removeClass(ta, '" + id + "-hidden');\r\n");
        str.Append("                this.toolbar.set('disabled', true);\r\n");
        str.Append("                this.toolbar.getButtonByValue('" + id + "code').set('disabled', false);\r\n");
        str.Append("                this.toolbar.selectButton('" + id + "code');\r\n");
        str.Append("                this.dompath.innerHTML = 'Editing HTML Code';\r\n");
        str.Append("                this.hide();\r\n");
        str.Append("            }\r\n");
        str.Append("            return false;\r\n");
        str.Append("        }, this, true);\r\n");
        str.Append("        this.on('cleanHTML', function(ev) {\r\n");
        str.Append("            this.get('element').value = ev.html;\r\n");
        str.Append("        }, this, true);\r\n");
        // After render, the original textarea is moved into the editor wrapper and its inline
        // off-screen styles are cleared. It then gets the -hidden class, so only the iframe shows
        // until code view is chosen.
        str.Append("        this.on('afterRender', function() {\r\n");
        str.Append("            var wrapper = this.get('editor_wrapper');\r\n");
        str.Append("            wrapper.appendChild(this.get('element'));\r\n");
        str.Append("            this.setStyle('width', '100%');\r\n");
        str.Append("            this.setStyle('height', '100%');\r\n");
        str.Append("            this.setStyle('visibility', '');\r\n");
        str.Append("            this.setStyle('top', '');\r\n");
        str.Append("            this.setStyle('left', '');\r\n");
        str.Append("            this.setStyle('position', '');\r\n");
        str.Append("            this.addClass('" + id + "-hidden');\r\n");
        str.Append("        }, this, true);\r\n");
        str.Append("    }, " + jsid + ", true);\r\n");
         // render() is called last, after the toolbarLoaded subscription, so that handler is
         // already registered when rendering starts.
         str.Append("   " + jsid + ".render();\r\n");
        str.Append("})();\r\n");
        str.Append("</script>\r\n");
        result += str.ToString();

        return result;
    }

    /// <summary>
    /// Accepts ASCII letters, '_' and '$' anywhere, and digits after the first character. rte2 and
    /// $x pass, while 2rte, my-rte and é fail, so non-ASCII letters are rejected even where
    /// JavaScript would allow them.
    /// </summary>
    private static bool IsIdentifier(string s)
    {
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            bool letter = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || c == '_' || c == '$';
            bool digit = c >= '0' && c <= '9';
            if (!letter && !(digit && i > 0))
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Replaces the five HTML-significant characters with entities and copies every other
    /// character; a&lt;b &amp; "c" becomes a&amp;lt;b &amp;amp; &amp;quot;c&amp;quot;, and an empty
    /// string stays empty.
    /// </summary>
    private static string EncodeHtml(string s)
    {
        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            switch (c)
            {
                case '&': sb.Append("&amp;"); break;
                case '<': sb.Append("&lt;"); break;
                case '>': sb.Append("&gt;"); break;
                case '"': sb.Append("&quot;"); break;
                case '\'': sb.Append("&#39;"); break;
                default: sb.Append(c); break;
            }
        }
        return sb.ToString();
    }

    private static string EncodeJs(string s)
    {
        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ')
                sb.Append(c);
            else
                sb.Append("\\u" + ((int)c).ToString("x4"));
        }
        return sb.ToString();
    }

    /// <summary>
    /// Keeps letters, digits and / . _ - and writes anything else as a CSS hex escape ended by a
    /// space. An apostrophe becomes \27 plus a space, so the quoted url() stays closed, and a colon
    /// becomes \3a plus a space, which CSS reads back as a colon.
    /// </summary>
    private static string EncodeCssUrl(string s)
    {
        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '/' || c == '.' || c == '_' || c == '-')
                sb.Append(c);
            else
                sb.Append("\\" + ((int)c).ToString("x") + " ");
        }
        return sb.ToString();
    }
}
}
