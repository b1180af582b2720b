/*
 * Renders a rich text editor as one HTML string: stylesheet and script includes, a style block, a
 * textarea holding the starting content, and an inline script that builds the editor on that
 * textarea. Info returns fixed markup describing the formatter and its eight positional inputs.
 * Format reads those inputs from param, fills gaps with defaults and assembles the output. Each
 * value is escaped for where it lands: the id is limited to identifier characters, JavaScript
 * literals go through JsString, the image path inside url() goes through CssString, and the
 * content is HTML-encoded.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using MelmeTro;
using FormulaEngine;

namespace MelmeTro.Formatters
{
    /// <summary>
    /// Has no fields, so each Format call depends only on the param it receives.
    /// </summary>
    public class yuirte : RSBFormatter
    {
        /// <summary>
        /// The title line lists the inputs in the same positional order in which Format reads them
        /// from param.
        /// </summary>
        public string Info()
        {
            string info = "<rsb:info title='[rss:attr | yuirte([id][, type][, content][, height][, width][, editor][, title][, imgpath])]' desc='Creates a Rich Text Editor UI element.'>" +
                Core.FHTMLNS +
                "<input name=id desc='Unique id for the rte element.' default='editor'/>" +
                "<input name=type desc='Type of rte to create. Specify either simple or advanced.' default=''/>" +
                "<input name=content desc='Starting content to be rendered inside the rte.' default=''/>" +
                "<input name=height desc='The height of the rte.' default='300'/>" +
                "<input name=width desc='The width of the rte' default='600'/>" +
                "<input name=editor desc='Should the rte have a code view? Specify true or false.' default=''/>" +
                "<input name=title desc='Title of the rte.' default=''/>" +
                "<input name='imgpath' desc='The image path of the Rich Text Editor.' default='.'/>" +
                "<output desc='YUI splitbutton element.'/></rsb:info>";

            return info;
        }

        /// <summary>
        /// Inputs are read from param by position: 0 id, 1 type, 2 content, 3 height, 4 width, 5
        /// code-view flag, 6 title, 7 image path. Throws ArgumentException when param[0] holds
        /// anything other than letters, digits, '_' and '$'.
        /// </summary>
        public string Format(string[] value, string[] param)
        {
            string js = "";
            string idd = "editor";
            string type = "simple";
            string content = "";
            string height = "300px";
            string width = "600px";
            string codeb = "true";
            string title = "";
            string id = "";
            string imgpath = ".";

            // idd is written unescaped into JavaScript variable names, CSS class names and HTML
            // attributes, so CheckIdentifier limits it to identifier characters. A null or empty
            // param[0] keeps the default "editor". With idd "editor", id is
            // "jseditor".
            if ((param.Length > 0) && (!GeneralHelper.IsNullOrEmpty(param[0]))) { idd = CheckIdentifier(param[0]); } id = "js" + idd;
            // type is kept exactly as given and compared case-insensitively further down, so
            // 'Advanced' and 'advanced' behave alike.
            if ((param.Length > 1) && (!GeneralHelper.IsNullOrEmpty(param[1]))) { type = param[1]; }
            if ((param.Length > 2) && (!GeneralHelper.IsNullOrEmpty(param[2]))) { content = param[2]; }
            // height and width pass through as given inside quoted strings, so '400px' stays
            // '400px'. Only the defaults carry a px unit.
            if ((param.Length > 3) && (!GeneralHelper.IsNullOrEmpty(param[3]))) { height = param[3]; }
            if ((param.Length > 4) && (!GeneralHelper.IsNullOrEmpty(param[4]))) { width = param[4]; }
            // Only the text 'true', in any case, turns the code-view button on. Any other
            // non-empty value, such as 'false' or 'yes', leaves it off.
            if ((param.Length > 5) && (!GeneralHelper.IsNullOrEmpty(param[5]))) { codeb = param[5]; }
            if ((param.Length > 6) && (!GeneralHelper.IsNullOrEmpty(param[6]))) { title = param[6]; }
            // Unlike the others, a null or empty imgpath is taken as given. With null or "", the
            // image becomes "/html_editor.gif"; with the default "." it is "./html_editor.gif".
            if (param.Length > 7) { imgpath = param[7]; }

            // The two GetScripts results for these comma-separated lists are prepended to the
            // markup, stylesheets first and scripts second.
            js += yuicore.GetScripts("/build/menu/assets/skins/sam/menu.css,/build/button/assets/skins/sam/button.css,/build/fonts/fonts-min.css,/build/container/assets/skins/sam/container.css,/build/editor/assets/skins/sam/editor.css", "css");
            js += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/element/element-min.js,/build/container/container-min.js,/build/menu/menu-min.js,/build/button/button-min.js,/build/editor/editor-min.js", "javascript");

            // Simple toolbar: font name and size, bold/italic/underline with colours, two list
            // buttons, and an 'insertitem' group with link and image. The title goes through
            // JsString because it sits inside a single-quoted JavaScript literal.
            StringBuilder sb1 = new StringBuilder();
            sb1.Append("collapse: true,\r\n");
            sb1.Append("titlebar: '" + JsString(title) + "',\r\n");
            sb1.Append("draggable: false,\r\n");
            sb1.Append("buttons: [\r\n");
            sb1.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
            sb1.Append("        buttons: [\r\n");
            sb1.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
            sb1.Append("                menu: [\r\n");
            sb1.Append("                    { text: 'Arial', checked: true },\r\n");
            sb1.Append("                    { text: 'Arial Black' },\r\n");
            sb1.Append("                    { text: 'Comic Sans MS' },\r\n");
            sb1.Append("                    { text: 'Courier New' },\r\n");
            sb1.Append("                    { text: 'Lucida Console' },\r\n");
            sb1.Append("                    { text: 'Tahoma' },\r\n");
            sb1.Append("                    { text: 'Times New Roman' },\r\n");
            sb1.Append("                    { text: 'Trebuchet MS' },\r\n");
            sb1.Append("                    { text: 'Verdana' }\r\n");
            sb1.Append("                ]\r\n");
            sb1.Append("            },\r\n");
            // The size spinner starts at 13 and is limited to the range 9 to 75.
            sb1.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
            sb1.Append("        ]\r\n");
            sb1.Append("    },\r\n");
            sb1.Append("    { type: 'separator' },\r\n");
            sb1.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
            sb1.Append("        buttons: [\r\n");
            sb1.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
            sb1.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
            sb1.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
            sb1.Append("            { type: 'separator' },\r\n");
            sb1.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
            sb1.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true }\r\n");
            sb1.Append("        ]\r\n");
            sb1.Append("    },\r\n");
            sb1.Append("    { type: 'separator' },\r\n");
            sb1.Append("    { group: 'indentlist', label: 'Lists',\r\n");
            sb1.Append("        buttons: [\r\n");
            sb1.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
            sb1.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
            sb1.Append("        ]\r\n");
            sb1.Append("    },\r\n");
            sb1.Append("    { type: 'separator' },\r\n");
            // The group name 'insertitem' must match the one used by addButtonToGroup in the
            // script below, where the code-view button is appended. Both toolbars define this
            // group.
            sb1.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
            sb1.Append("        buttons: [\r\n");
            sb1.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
            sb1.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
            sb1.Append("        ]\r\n");
            sb1.Append("    }\r\n");
            sb1.Append("]\r\n");

            // Advanced toolbar: the same groups plus subscript/superscript, remove formatting,
            // hidden elements, alignment, paragraph style and indent/outdent, with buttonType
            // 'advanced'. Both builders are filled on every call, and one of them is spliced into
            // the config.
            StringBuilder sb2 = new StringBuilder();
            sb2.Append("collapse: true,\r\n");
            sb2.Append("titlebar: '" + JsString(title) + "',\r\n");
            sb2.Append("draggable: false,\r\n");
            sb2.Append("buttonType: 'advanced',\r\n");
            sb2.Append("buttons: [\r\n");
            sb2.Append("    { group: 'fontstyle', label: 'Font Name and Size',\r\n");
            sb2.Append("        buttons: [\r\n");
            sb2.Append("            { type: 'select', label: 'Arial', value: 'fontname', disabled: true,\r\n");
            sb2.Append("                menu: [\r\n");
            sb2.Append("                    { text: 'Arial', checked: true },\r\n");
            sb2.Append("                    { text: 'Arial Black' },\r\n");
            sb2.Append("                    { text: 'Comic Sans MS' },\r\n");
            sb2.Append("                    { text: 'Courier New' },\r\n");
            sb2.Append("                    { text: 'Lucida Console' },\r\n");
            sb2.Append("                    { text: 'Tahoma' },\r\n");
            sb2.Append("                    { text: 'Times New Roman' },\r\n");
            sb2.Append("                    { text: 'Trebuchet MS' },\r\n");
            sb2.Append("                    { text: 'Verdana' }\r\n");
            sb2.Append("                ]\r\n");
            sb2.Append("            },\r\n");
            sb2.Append("            { type: 'spin', label: '13', value: 'fontsize', range: [ 9, 75 ], disabled: true }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    },\r\n");
            sb2.Append("    { type: 'separator' },\r\n");
            sb2.Append("    { group: 'textstyle', label: 'Font Style',\r\n");
            sb2.Append("        buttons: [\r\n");
            sb2.Append("            { type: 'push', label: 'Bold CTRL + SHIFT + B', value: 'bold' },\r\n");
            sb2.Append("            { type: 'push', label: 'Italic CTRL + SHIFT + I', value: 'italic' },\r\n");
            sb2.Append("            { type: 'push', label: 'Underline CTRL + SHIFT + U', value: 'underline' },\r\n");
            sb2.Append("            { type: 'separator' },\r\n");
            sb2.Append("            { type: 'push', label: 'Subscript', value: 'subscript', disabled: true },\r\n");
            sb2.Append("            { type: 'push', label: 'Superscript', value: 'superscript', disabled: true },\r\n");
            sb2.Append("            { type: 'separator' },\r\n");
            sb2.Append("            { type: 'color', label: 'Font Color', value: 'forecolor', disabled: true },\r\n");
            sb2.Append("            { type: 'color', label: 'Background Color', value: 'backcolor', disabled: true },\r\n");
            sb2.Append("            { type: 'separator' },\r\n");
            sb2.Append("            { type: 'push', label: 'Remove Formatting', value: 'removeformat', disabled: true },\r\n");
            sb2.Append("            { type: 'push', label: 'Show/Hide Hidden Elements', value: 'hiddenelements' }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    },\r\n");
            sb2.Append("    { type: 'separator' },\r\n");
            sb2.Append("    { group: 'alignment', label: 'Alignment',\r\n");
            sb2.Append("        buttons: [\r\n");
            sb2.Append("            { type: 'push', label: 'Align Left CTRL + SHIFT + [', value: 'justifyleft' },\r\n");
            sb2.Append("            { type: 'push', label: 'Align Center CTRL + SHIFT + |', value: 'justifycenter' },\r\n");
            sb2.Append("            { type: 'push', label: 'Align Right CTRL + SHIFT + ]', value: 'justifyright' },\r\n");
            sb2.Append("            { type: 'push', label: 'Justify', value: 'justifyfull' }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    },\r\n");
            sb2.Append("    { type: 'separator' },\r\n");
            sb2.Append("    { group: 'parastyle', label: 'Paragraph Style',\r\n");
            sb2.Append("        buttons: [\r\n");
            // The paragraph style menu maps 'Normal' to value 'none' and the six headers to h1
            // through h6.
            sb2.Append("        { type: 'select', label: 'Normal', value: 'heading', disabled: true,\r\n");
            sb2.Append("            menu: [\r\n");
            sb2.Append("                { text: 'Normal', value: 'none', checked: true },\r\n");
            sb2.Append("                { text: 'Header 1', value: 'h1' },\r\n");
            sb2.Append("                { text: 'Header 2', value: 'h2' },\r\n");
            sb2.Append("                { text: 'Header 3', value: 'h3' },\r\n");
            sb2.Append("                { text: 'Header 4', value: 'h4' },\r\n");
            sb2.Append("                { text: 'Header 5', value: 'h5' },\r\n");
            sb2.Append("                { text: 'Header 6', value: 'h6' }\r\n");
            sb2.Append("            ]\r\n");
            sb2.Append("        }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    },\r\n");
            sb2.Append("    { type: 'separator' },\r\n");
            // Same group name as in the simple toolbar, but labelled 'Indent' and extended with
            // indent and outdent buttons.
            sb2.Append("    { group: 'indentlist', label: 'Indent',\r\n");
            sb2.Append("        buttons: [\r\n");
            sb2.Append("            { type: 'push', label: 'Indent', value: 'indent', disabled: true },\r\n");
            sb2.Append("            { type: 'push', label: 'Outdent', value: 'outdent', disabled: true },\r\n");
            sb2.Append("            { type: 'push', label: 'Create an Unordered List', value: 'insertunorderedlist' },\r\n");
            sb2.Append("            { type: 'push', label: 'Create an Ordered List', value: 'insertorderedlist' }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    },\r\n");
            sb2.Append("    { type: 'separator' },\r\n");
            sb2.Append("    { group: 'insertitem', label: 'Insert Item',\r\n");
            sb2.Append("        buttons: [\r\n");
            sb2.Append("            { type: 'push', label: 'HTML Link CTRL + SHIFT + L', value: 'createlink', disabled: true },\r\n");
            sb2.Append("            { type: 'push', label: 'Insert Image', value: 'insertimage' }\r\n");
            sb2.Append("        ]\r\n");
            sb2.Append("    }\r\n");
            sb2.Append("]\r\n");

            //Edit Code Button////////////////////////////////////////////////////////////////
            string img = imgpath + "/html_editor.gif";

            // Builds the visible part of the output. The style rules are keyed on idd, so editors
            // with different ids on one page get separate icon and hidden classes. With idd
            // 'editor', the hidden class is '.editor-hidden'.
            StringBuilder sb3 = new StringBuilder();
            sb3.Append("<style type='text/css'>\r\n");
            // The class names yui-toolbar-<idd>code and yui-button-<idd>code-selected follow from
            // the button value '<idd>code' registered in the script. That is how the code-view
            // button gets its icon, in both its normal and selected states.
            sb3.Append(".yui-skin-sam .yui-toolbar-container .yui-toolbar-" + idd + "code span.yui-toolbar-icon {\r\n");
            // CssString keeps the path inside the quoted url() literal. For example, 'my
            // img/html_editor.gif' becomes 'my\20 img/html_editor.gif'.
            sb3.Append("    background-image: url( '" + CssString(img) + "' );\r\n");
            sb3.Append("    background-position: 0 1px;\r\n");
            sb3.Append("    left: 5px;\r\n");
            sb3.Append("}\r\n");
            sb3.Append(".yui-skin-sam .yui-toolbar-container .yui-button-" + idd + "code-selected span.yui-toolbar-icon {\r\n");
            sb3.Append("    background-image: url( '" + CssString(img) + "' );\r\n");
            sb3.Append("    background-position: 0 1px;\r\n");
            sb3.Append("    left: 5px;\r\n");
            sb3.Append("}\r\n");
            // Moves an element off screen and hides it without removing it from the page. The
            // script swaps this class between the iframe and the textarea to switch views.
            sb3.Append("." + idd + "-hidden {\r\n");
            sb3.Append("        visibility: hidden;\r\n");
            sb3.Append("        top: -9999px;\r\n");
            sb3.Append("        left: -9999px;\r\n");
            sb3.Append("        position: absolute;\r\n");
            sb3.Append("    }\r\n");
            // This rule is not scoped to the editor's wrapper, so it applies to every textarea on
            // the page that includes this output.
            sb3.Append("textarea {\r\n");
            sb3.Append("        border: 0;\r\n");
            sb3.Append("        margin: 0;\r\n");
            sb3.Append("        padding: 0;\r\n");
            sb3.Append("    }\r\n");
            sb3.Append("</style>\r\n");
            sb3.Append("<div class='yui-skin-sam'>\r\n");
            // idd goes into the id and name attributes without escaping; CheckIdentifier is what
            // keeps it valid here.
            sb3.Append("<textarea id='" + idd + "' name='" + idd + "' rows='20' cols='75'>\r\n");
            // The starting content is HTML-encoded so that markup in it shows as text and cannot
            // close the textarea. For example, '</textarea>' becomes '&lt;/textarea&gt;'.
            sb3.Append(WebUtility.HtmlEncode(content) + "\r\n");
            sb3.Append("</textarea>\r\n");
            sb3.Append("</div>\r\n");

            sb3.Append("<script>\r\n");
            // The editor is kept in a page-level variable named by id, for example 'jseditor', so
            // other scripts can reach it. The variable holds an empty string until the constructor
            // below runs.
            sb3.Append("var " + id + " = '';\r\n");
            sb3.Append("(function() {\r\n");
            sb3.Append("    var Dom = YAHOO.util.Dom,\r\n");
            sb3.Append("        Event = YAHOO.util.Event;\r\n");
            // <idd>state records whether the HTML code view is showing ('on') or the rich view is
            // ('off'). It lives inside the closure, so each editor has its own.
            sb3.Append("var " + idd + "state = 'off';\r\n");
            sb3.Append("    var " + id + "Config = {\r\n");
            // height and width land inside single-quoted literals, hence JsString.
            sb3.Append("        height: '" + JsString(height) + "',\r\n");
            sb3.Append("        width: '" + JsString(width) + "',\r\n");
            sb3.Append("        animate: true,\r\n");
            sb3.Append("        dompath: true,\r\n");
            sb3.Append("        focusAtStart: true,\r\n");
            sb3.Append("        autoHeight: true,\r\n");
            sb3.Append("toolbar: {\r\n");
            // Any type other than 'advanced', including the default 'simple', gets the simple
            // toolbar.
            if (type.ToLower().Equals("advanced"))
            {
                sb3.Append(sb2); //advanced
            }
            else
            {
                sb3.Append(sb1); //simple
            }
            sb3.Append("}\r\n");
            sb3.Append("};\r\n");

            // Only 'simple' selects SimpleEditor, and every other type gets the full Editor. So a
            // value such as 'foo' yields the simple toolbar on a full Editor.
            if (type.ToLower().Equals("simple"))
            {
                sb3.Append(id + " = new YAHOO.widget.SimpleEditor('" + idd + "'," + id + "Config);\r\n");
            }
            else
            {
                sb3.Append(id + " = new YAHOO.widget.Editor('" + idd + "', " + id + "Config);\r\n");
            }
            // Set on every editor, whichever class was chosen above.
            sb3.Append(id + "._defaultToolbar.buttonType = 'advanced';\r\n");

            // All button wiring waits for toolbarLoaded because it needs this.toolbar. The
            // trailing id and true arguments make the editor the callback's 'this'.
            sb3.Append(id + ".on('toolbarLoaded', function() {\r\n");
            sb3.Append("    var codeConfig = {\r\n");
            sb3.Append("        type: 'push', label: 'Edit HTML Code', value: '" + idd + "code'\r\n");
            sb3.Append("    };\r\n");

            // When the flag is off, the button is not added, but the click handler below is still
            // registered.
            if (codeb.ToLower().Equals("true"))
            {
                sb3.Append("this.toolbar.addButtonToGroup(codeConfig, 'insertitem');\r\n");
            }
            // The event name '<idd>codeClick' follows from the button value '<idd>code'. Entering
            // code view fills the textarea through cleanHTML, hides the iframe and disables every
            // button except this one. Leaving code view loads the textarea text back into the
            // editor, restores design mode outside IE and shows the iframe again.
            sb3.Append("this.toolbar.on('" + idd + "codeClick', function() {\r\n");
            sb3.Append("            var ta = this.get('element'),\r\n");
            sb3.Append("                iframe = this.get('iframe').get('element');\r\n");
            sb3.Append("            if (" + idd + "state == 'on') {\r\n");
            sb3.Append("                " + idd + "state = 'off';\r\n");
            sb3.Append("                this.toolbar.set('disabled', false);\r\n");
            sb3.Append("                this.setEditorHTML(ta.value);\r\n");
            sb3.Append("                if (!this.browser.ie) {\r\n");
            sb3.Append("                    this._setDesignMode('on');\r\n");
            sb3.Append("                }\r\n");
            sb3.Append("                Dom.removeClass(iframe, '" + idd + "-hidden');\r\n");
            sb3.Append("                Dom.addClass(ta, '" + idd + "-hidden');\r\n");
            sb3.Append("                this.show();\r\n");
            sb3.Append("                this._focusWindow();\r\n");
            sb3.Append("            } else {\r\n");
            sb3.Append("                " + idd + "state = 'on';\r\n");
            // cleanHTML fires the cleanHTML event handled below, which copies the cleaned markup
            // into the textarea before the textarea is revealed.
            sb3.Append("                this.cleanHTML();\r\n");
            sb3.Append("                Dom.addClass(iframe, '" + idd + "-hidden');\r\n");
            sb3.Append("                Dom.removeClass(ta, '" + idd + "-hidden');\r\n");
            sb3.Append("                this.toolbar.set('disabled', true);\r\n");
            sb3.Append("                this.toolbar.getButtonByValue('" + idd + "code').set('disabled', false);\r\n");
            sb3.Append("                this.toolbar.selectButton('" + idd + "code');\r\n");
            sb3.Append("                this.dompath.innerHTML = 'Editing HTML Code';\r\n");
            sb3.Append("                this.hide();\r\n");
            sb3.Append("            }\r\n");
            sb3.Append("            return false;\r\n");
            sb3.Append("        }, this, true);\r\n");
            // Keeps the textarea in step with the editor each time its HTML is cleaned.
            sb3.Append("        this.on('cleanHTML', function(ev) {\r\n");
            sb3.Append("            this.get('element').value = ev.html;\r\n");
            sb3.Append("        }, this, true);\r\n");
            // After rendering, the original textarea is moved into the editor wrapper, stretched
            // to fill it, cleared of offset positioning and then hidden with the <idd>-hidden
            // class. Switching views then only has to swap classes.
            sb3.Append("        this.on('afterRender', function() {\r\n");
            sb3.Append("            var wrapper = this.get('editor_wrapper');\r\n");
            sb3.Append("            wrapper.appendChild(this.get('element'));\r\n");
            sb3.Append("            this.setStyle('width', '100%');\r\n");
            sb3.Append("            this.setStyle('height', '100%');\r\n");
            sb3.Append("            this.setStyle('visibility', '');\r\n");
            sb3.Append("            this.setStyle('top', '');\r\n");
            sb3.Append("            this.setStyle('left', '');\r\n");
            sb3.Append("            this.setStyle('position', '');\r\n");
            sb3.Append("            this.addClass('" + idd + "-hidden');\r\n");
            sb3.Append("        }, this, true);\r\n");
            sb3.Append("    }, " + id + ", true);\r\n");

            // render runs after the toolbarLoaded listener is attached, so the listener is already
            // registered when rendering starts.
            sb3.Append("   " + id + ".render();\r\n");
            sb3.Append("})();\r\n");
            sb3.Append("</script>\r\n");

            // The GetScripts include markup comes first, followed by the style block, the textarea
            // and the script.
            string ret = js + sb3.ToString();
            
            
            return ret;
        }

        /// <summary>
        /// Returns the input unchanged or throws; it never strips characters. char.IsLetterOrDigit
        /// also admits non-ASCII letters and digits. For example, 'editor_2' passes, while
        /// 'my-editor' throws because of '-'. Null returns null.
        /// </summary>
        private static string CheckIdentifier(string s)
        {
            if (s == null) return s;
            foreach (char c in s)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_' || c == '$'))
                {
                    throw new ArgumentException("The rte id may only contain letters, digits, '_' and '$'.");
                }
            }
            return s;
        }

        private static string JsString(string s)
        {
            if (s == null) return s;
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                // U+2028 and U+2029 are line terminators in JavaScript, so they cannot appear raw
                // inside a string literal.
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and the characters / . _ - : as they are; every other
        /// character becomes a CSS hex escape. It is called only with img, which the concatenation
        /// above keeps non-null.
        /// </summary>
        private static string CssString(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '/' || c == '.' || c == '_' || c == '-' || c == ':')
                {
                    sb.Append(c);
                }
                else
                {
                    // The hex is not padded, and the trailing space ends the escape so that a
                    // following hex-looking character is not absorbed into it. For example, "'a"
                    // becomes "\27 a".
                    sb.Append('\\').Append(((int)c).ToString("x")).Append(' ');
                }
            }
            return sb.ToString();
        }
    }
}
