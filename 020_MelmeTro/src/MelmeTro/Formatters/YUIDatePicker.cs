/*
 * Renders a text field with a calendar button that opens a YUI dialog holding a YUI calendar, for
 * a page template. Format validates and normalizes the id, label, start date, callback and image
 * path, and lets a value posted back under id + "date" override the start date. It pulls the
 * needed CSS, YUI scripts, jQuery and skin setup through yuicore.GetScripts, so includes shared
 * with other formatters appear once per request. It then writes id-scoped CSS, an inline script
 * that builds the dialog and calendar lazily on the first button click, and the label, input and
 * button markup. Element ids, scoped CSS selectors and JavaScript variables are prefixed with the
 * id, which keeps several pickers on one page apart.
 */
using System;
using System.Text;
using MelmeTro;
using System.Web;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Creates a date picker on a page
	/// </summary>
	public class yuidatepicker : RSBFormatter
	{ 
		/// <summary>
		/// Returns the self-description markup listing the call syntax, the five inputs and their
		/// defaults.
		/// </summary>
		public string Info()
		{
			string repl = "<rsb:info title='[rss:attr | yuidatepicker(id[, label][, startdate][, callback][, imgpath])]' desc='Creates a date picker UI element.'>" + 
                "<ns prefix=HTML \r\n"+
                "            name=http://www.melmetro.com/formatters/html />" +
                "<input name='id' desc='Unique Id for the date picker element.' required='true' default=''/>" +
                "<input name='label' desc='The optional label of the date picker element.' default=''/>" +
                "<input name='startdate' desc='The optional initial date value.' default=''/>" +
                "<input name='callback' desc='The optional name of the JavaScript function to call after the date is selected.' default=''/>" +
                "<input name='imgpath' desc='The optional image path of the date picker.' default='.'/>" +
                "<output desc='YUI date picker UI element.'/></rsb:info>";
			return repl;
		}

		/// <summary>
		/// Builds the picker; value is not read, and param supplies id, label, startdate, callback
		/// and imgpath by position.
		/// </summary>
		public string Format(string[] value, string[] param)
		{
			string template = "";
			string label = "";
            string id = "";
            string startdate = "";
            string callback = "";
            string imgpath = ".";
            string calendarIcon = null;

            // The id is required because every element, selector and script variable below is
            // named from it.
            if (param.Length < 1)
            {
                throw new RSBException(GetType().Name, "YuiDatePicker Formatter requires an Id parameter.");
            }

            if (param.Length > 0)
            {
                id = param[0];
            }

            // Label, start date and callback are taken only when present and non-empty, so an
            // empty string keeps the default.
            if (param.Length > 1 && !String.IsNullOrEmpty(param[1]))
            {
                label = param[1];
            }

            if (param.Length > 2 && !String.IsNullOrEmpty(param[2]))
            {
                startdate = param[2];
                try
                {
                    // Convert.ToDateTime parses by the current culture, and the text is rewritten
                    // as two-digit month, two-digit day and four-digit year; the quoted slashes
                    // stay literal whatever the culture's date separator is.
                    DateTime dtparam = Convert.ToDateTime(startdate);
                    startdate = dtparam.ToString("MM'/'dd'/'yyyy");
                }
                catch (System.Exception)
                {
                    // Any unparseable start date stops rendering with an RSBException that carries
                    // the original text.
                    throw new RSBException(GetType().Name, "YuiDatePicker date parameter is incorrect " + startdate);
                }

            }

            if (param.Length > 3 && !String.IsNullOrEmpty(param[3]))
            {
                callback = param[3];
            }

            // Unlike the other options, imgpath is taken even when empty, in which case the icon
            // path becomes "/calendar.png".
            if (param.Length > 4)
            {
                imgpath = param[4];
            }

            calendarIcon = imgpath + "/calendar.png";


            // A value posted under id + "date", the input's name below, replaces the start date so
            // the field keeps the user's choice across a postback; this posted text is neither
            // parsed nor reformatted.
            if (HttpContext.Current != null)
            {
                if (HttpContext.Current.Request[id + "date"] != null)
                {
                    startdate = HttpContext.Current.Request[id + "date"];
                }
            }


            template += yuicore.GetScripts("/build/fonts/fonts-min.css,/build/button/assets/skins/sam/button.css,/build/container/assets/skins/sam/container.css,/build/calendar/assets/skins/sam/calendar.css", "css");
            template += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/dragdrop/dragdrop-min.js,/build/element/element-min.js,/build/button/button-min.js,/build/container/container-min.js,/build/calendar/calendar-min.js", "javascript");
            // jQuery is requested because the select handler writes the chosen date into the input
            // through $().
            template += yuicore.GetScripts("jquery", "jquery");
            template += yuicore.GetScripts("clearBody", "clearBody");

            StringBuilder htmlout = new StringBuilder();

            // The container and calendar rules are scoped by the id so they affect only this
            // picker's dialog, while the .datefield rules apply to every picker on the page.
            htmlout.Append("<style type='text/css'>\r\n");
            htmlout.Append("/* Clear calendar's float, using dialog inbuilt form element */\r\n");
            htmlout.Append("#" + id + "container .bd form {\r\n");
            htmlout.Append("  clear:left;\r\n");
            htmlout.Append("}\r\n");
            htmlout.Append("/* Have calendar squeeze upto bd bounding box */\r\n");
            htmlout.Append("#" + id + "container .bd {\r\n");
            htmlout.Append("    padding:0;\r\n");
            htmlout.Append("}");
            htmlout.Append("#" + id + "container .hd {\r\n");
            htmlout.Append("    text-align:left;\r\n");
            htmlout.Append("}\r\n");
            htmlout.Append("/* Center buttons in the footer */\r\n");
            htmlout.Append("#" + id + "container .ft .button-group {\r\n");
            htmlout.Append("    text-align:center;\r\n");
            htmlout.Append("}\r\n");
            htmlout.Append("/* Prevent border-collapse:collapse from bleeding through in IE6, IE7 */\r\n");
            htmlout.Append("#" + id + "container_c.yui-overlay-hidden table {\r\n");
            htmlout.Append("    *display:none;\r\n");
            htmlout.Append("}\r\n");
            htmlout.Append("/* Remove calendar's border and set padding in ems instead of px, so we can specify an width in ems for the container */\r\n");
            htmlout.Append("#" + id + "cal {\r\n");
            htmlout.Append("    border:none;\r\n");
            htmlout.Append("    padding:1em;\r\n");
            htmlout.Append("}\r\n");

            htmlout.Append("/* Datefield look/feel */\r\n");
            htmlout.Append(".datefield {\r\n");
            htmlout.Append("    position:relative;\r\n");
            htmlout.Append("    left:10px;\r\n");
            htmlout.Append("    white-space:nowrap;\r\n");
            htmlout.Append("    padding:5px;\r\n");
            htmlout.Append("}\r\n");

            htmlout.Append(".datefield input,\r\n");
            htmlout.Append(".datefield button,\r\n");
            htmlout.Append(".datefield label  {\r\n");
            htmlout.Append("    vertical-align:middle;\r\n");
            htmlout.Append("}\r\n");

            htmlout.Append(".datefield label  {\r\n");
            htmlout.Append("    font-weight:bold;\r\n");
            htmlout.Append("}\r\n");

            htmlout.Append(".datefield button  {\r\n");
            htmlout.Append("");
            htmlout.Append("    margin-left:2px;\r\n");
            htmlout.Append("}\r\n");

            htmlout.Append(".datefield button img {\r\n");
            htmlout.Append("    padding:0;\r\n");
            htmlout.Append("    margin:0;\r\n");
            htmlout.Append("    vertical-align:middle;\r\n");
            htmlout.Append("}\r\n");


            htmlout.Append("</style>\r\n");

            htmlout.Append("<script type='text/javascript'>\r\n");

            // id + "State" starts as 'set' when a start date or posted value exists and 'unset'
            // otherwise; the select handler later sets it to 'set'.
            if (String.Compare(startdate, "", true) != 0 && startdate != null)
            {
                htmlout.Append("var " + id + "State = 'set';\r\n");
            }
            else
            {
                htmlout.Append("var " + id + "State = 'unset';\r\n");
            }

            htmlout.Append("YAHOO.util.Event.onDOMReady(function(){\r\n");

            htmlout.Append("    var Event = YAHOO.util.Event,\r\n");
            htmlout.Append("        Dom = YAHOO.util.Dom,\r\n");
            htmlout.Append("        " + id + "dialog,\r\n");
            htmlout.Append("        " + id + "calendar;\r\n");

            htmlout.Append("    var " + id + "showBtn = Dom.get('" + id + "show');\r\n");

            // Everything inside runs on a click of the calendar button: the dialog and calendar
            // are built only on the first click, and every click then moves the calendar page to
            // the selection and shows the dialog.
            htmlout.Append("    Event.on(" + id + "showBtn, 'click', function() {\r\n");
            htmlout.Append("       // Lazy Dialog Creation - Wait to create the Dialog, and setup document click listeners, until the first time the button is clicked.\r\n");
            htmlout.Append("       if (!" + id + "dialog) {\r\n");
            htmlout.Append("           // Hide Calendar if we click anywhere in the document other than the calendar\r\n");
            // The document-wide listener hides the dialog for any click outside both the dialog
            // and the show button; the button is excluded so the click that opens the dialog does
            // not immediately close it.
            htmlout.Append("           Event.on(document, 'click', function(e) {\r\n");
            htmlout.Append("               var " + id + "el = Event.getTarget(e);\r\n");
            htmlout.Append("               var " + id + "dialogEl = " + id + "dialog.element;\r\n");
            htmlout.Append("               if (" + id + "el != " + id + "dialogEl && !Dom.isAncestor(" + id + "dialogEl, " + id + "el) && " + id + "el != " + id + "showBtn && !Dom.isAncestor(" + id + "showBtn, " + id + "el)) {\r\n");
            htmlout.Append("                   " + id + "dialog.hide();\r\n");
            htmlout.Append("               }\r\n");
            htmlout.Append("           });\r\n");

            // Reset moves the calendar page to the first selected date, or to today when nothing
            // is selected, then redraws.
            htmlout.Append("           function " + id + "resetHandler() {\r\n");
            htmlout.Append("               // Reset the current calendar page to the select date, or\r\n");
            htmlout.Append("               // to today if nothing is selected.\r\n");
            htmlout.Append("               var " + id + "selDates = " + id + "calendar.getSelectedDates();\r\n");
            htmlout.Append("               var " + id + "resetDate;\r\n");
            htmlout.Append("               if (" + id + "selDates.length > 0) {\r\n");
            htmlout.Append("                   " + id + "resetDate = " + id + "selDates[0];\r\n");
            htmlout.Append("               } else {\r\n");
            htmlout.Append("                   " + id + "resetDate = " + id + "calendar.today;\r\n");
            htmlout.Append("               }\r\n");
            htmlout.Append("              " + id + "calendar.cfg.setProperty('pagedate', " + id + "resetDate);\r\n");
            htmlout.Append("              " + id + "calendar.render();\r\n");
            htmlout.Append("           }\r\n");
            htmlout.Append("            function " + id + "closeHandler() {\r\n");
            htmlout.Append("                " + id + "dialog.hide();\r\n");
            htmlout.Append("            }\r\n");


            // The dialog starts hidden and is anchored by its top-left corner to the bottom-left
            // corner of the show button.
            htmlout.Append("            " + id + "dialog = new YAHOO.widget.Dialog('" + id + "container', {\r\n");
            htmlout.Append("                    visible:false,\r\n");
            htmlout.Append("                    context:['" + id + "show', 'tl', 'bl'],\r\n");
            htmlout.Append("                    buttons:[ {text:'Reset', handler: " + id + "resetHandler, isDefault:true}, {text:'Close', handler: " + id + "closeHandler}],\r\n");
            htmlout.Append("                    draggable:false,\r\n");
            htmlout.Append("                    close:true\r\n");
            htmlout.Append("                });\r\n");

            htmlout.Append(id + "dialog.setHeader('Pick A Date');\r\n");
            // The body holds the id + "cal" div, and rendering the dialog first puts that div in
            // the page before the calendar is created inside it.
            htmlout.Append(id + "dialog.setBody('<div id=\"" + id + "cal\"></div>');\r\n");
            htmlout.Append(id + "dialog.render(document.body);\r\n");

            htmlout.Append("                " + id + "dialog.showEvent.subscribe(function() {\r\n");
            htmlout.Append("                    if (YAHOO.env.ua.ie) {\r\n");
            htmlout.Append("                        // Since we're hiding the table using yui-overlay-hidden, we\r\n");
            htmlout.Append("                        // want to let the dialog know that the content size has changed, when\r\n");
            htmlout.Append("                        // shown\r\n");
            htmlout.Append("                        " + id + "dialog.fireEvent('changeContent');\r\n");
            htmlout.Append("                    }\r\n");
            htmlout.Append("                });\r\n");


            htmlout.Append("            }\r\n");
            htmlout.Append("            // Lazy Calendar Creation - Wait to create the Calendar until the first time the button is clicked.\r\n");
            htmlout.Append("            if (!" + id + "calendar) {\r\n");

            htmlout.Append("                " + id + "calendar = new YAHOO.widget.Calendar('" + id + "cal', {\r\n");
            htmlout.Append("                    iframe:false,          // Turn iframe off, since container has iframe support.\r\n");
            htmlout.Append("                    hide_blank_weeks:true  // Enable, to demonstrate how we handle changing height, using changeContent\r\n");
            htmlout.Append("                });\r\n");
            htmlout.Append("                " + id + "calendar.render();\r\n");
            // On selection the handler writes month, day and year joined by slashes, without zero
            // padding, into the input, marks the state as set and hides the dialog.
            htmlout.Append("                " + id + "calendar.selectEvent.subscribe(function(p_sType, p_aArgs) {\r\n");
            htmlout.Append("                    " + id + "State = 'set';\r\n");
            htmlout.Append("                        var aDate, nMonth, nDay, nYear;\r\n");
            htmlout.Append("                        if (p_aArgs) {\r\n");
            htmlout.Append("                            aDate = p_aArgs[0][0];\r\n");
            htmlout.Append("                            nMonth = aDate[1];\r\n");
            htmlout.Append("                            nDay = aDate[2];\r\n");
            htmlout.Append("                            nYear = aDate[0];\r\n");
            htmlout.Append("                            //tButton.set('label', (nMonth + '/' + nDay + '/' + nYear));\r\n");
            htmlout.Append("                            // Sync the Calendar instance's selected date with the date form fields\r\n");
            htmlout.Append("                           // Dom.get('" + id + "date').value = nMonth + '/' + nDay + '/' + nYear;\r\n");
            htmlout.Append("                            $('#" + id + "date').val(nMonth + '/' + nDay + '/' + nYear);\r\n");
            htmlout.Append("                            " + id + "State = 'set';\r\n");
            htmlout.Append("                        }\r\n");
            htmlout.Append("                    " + id + "dialog.hide();\r\n");

            // The callback is emitted as a bare call with no arguments, so it runs after the
            // dialog hides on each selection.
            if (!String.IsNullOrEmpty(callback))
            {
                htmlout.Append(callback + "();\r\n");
            }
            htmlout.Append("                });\r\n");

            // Each calendar render tells the dialog its content changed so it redraws around the
            // new height, which varies because blank weeks are hidden.
            htmlout.Append("                " + id + "calendar.renderEvent.subscribe(function() {\r\n");
            htmlout.Append("                    // Tell Dialog it's contents have changed, which allows\r\n");
            htmlout.Append("                    // container to redraw the underlay (for IE6/Safari2)\r\n");
            htmlout.Append("                    " + id + "dialog.fireEvent('changeContent');\r\n");
            htmlout.Append("                });\r\n");

            htmlout.Append("            }\r\n");

            // This runs on every click, not only the first, so reopening the dialog always shows
            // the page of the selected date.
            htmlout.Append("            var " + id + "seldate = " + id + "calendar.getSelectedDates();\r\n");
            htmlout.Append("            if (" + id + "seldate.length > 0) {\r\n");
            htmlout.Append("                // Set the pagedate to show the selected date if it exists\r\n");
            htmlout.Append("                " + id + "calendar.cfg.setProperty('pagedate', " + id + "seldate[0]);\r\n");
            htmlout.Append("                " + id + "calendar.render();\r\n");
            htmlout.Append("            }\r\n");
            htmlout.Append("            " + id + "dialog.show();\r\n");
            htmlout.Append("        });\r\n");
            htmlout.Append("    });\r\n");

            htmlout.Append("</script>\r\n");

            htmlout.Append("<div class='" + id + "box'>\r\n");
            htmlout.Append("   <div class='datefield'>\r\n");
            // The input's id and name are both id + "date", matching the Request key read earlier
            // and the jQuery selector in the select handler.
            htmlout.Append("      <label for='" + id + "date'>" + label + " </label><input type='text' id='" + id + "date' name='" + id + "date' value='" + HttpUtility.HtmlAttributeEncode(startdate) + "' />\r\n");
            // The id + "show" button is what the click listener and the dialog's context anchor
            // look up.
            htmlout.Append("\t\t\t\t\t\t<button class='" + id + "button' type='button' id='" + id + "show' title='Show Calendar'>\r\n");
            // calendarIcon is imgpath + "/calendar.png", so with the default "." the icon resolves
            // relative to the page.
            htmlout.Append("\t\t\t\t\t\t\t<img src='" + calendarIcon + "' width='25' height='19' alt='Calendar' >\r\n");
            htmlout.Append("\t\t\t\t\t\t</button>\r\n");
            htmlout.Append("   </div>\r\n");
            htmlout.Append("</div>\r\n");

            template += htmlout.ToString();



			// Returns the include tags followed by the styles, script and field markup.
			return template;
		}
	}
}
