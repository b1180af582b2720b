/*
 * Produces a self-contained date picker made of the YUI, jQuery and skin tags from yuicore, a
 * style block, a script, and a labelled text input with a calendar button. On the first click of
 * the button the script builds a YUI Dialog and then a Calendar inside it; later clicks reuse
 * both, page the calendar to the selected date and show the dialog. Picking a date writes it into
 * the text input, hides the dialog and calls the optional JavaScript callback. Every generated
 * element id, CSS selector and script variable is prefixed with the id parameter, which keeps
 * several pickers on one page apart.
 */
using System;
using System.Globalization;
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
	public class yuidatepicker : RSBFormatter
	{
		public string Info()
		{
			string info;
			info = "<rsb:info title='[rss:attr | yuidatepicker(id[, label][, startdate][, callback][, imgpath])]' desc='Creates a date picker UI element.'>" + Core.FHTMLNS + "<input name='id' desc='Unique id for date picker element.' required='true' default=''/><input name='label' desc='If specified, sets the label of the datepicker element.' default=''/><input name='startdate' desc='If specified, sets the the initial date value.' default=''/><input name='callback' desc='The name of the javascript function to call after date is selected.' default=''/><input name='imgpath' desc='The image path of the datepicker.' default='.'/><output desc='YUI Datepicker UI element.'/></rsb:info>";
			return info;
		}
		 
		public string Format(string[] value, string[] param)
		
		{
			
			string name = Core.EMPTY;
			string myHTML1 = Core.EMPTY;
			string prompt = Core.EMPTY;
			string dateVal = Core.EMPTY;
			string callback = Core.EMPTY;
			// The image path defaults to the current directory, which gives ./calendar.png when no
			// fifth parameter is passed.
			string imgpath = ".";
			string mySource = null;
			
			
			// The id is required because it prefixes every generated identifier: with id due, the
			// script uses duedialog and duecalendar and the page holds duecontainer, duecal,
			// dueshow and duedate.
			if (param.Length < 1) {
				throw new RSBException(GeneralHelper.GetTypeName(this), "YuiDatePicker Formatter requires an id parameter.");
			}
			if ((param.Length > 0)) {
				name = param[0];
			}
			// Label, start date and callback are taken only when present and non-empty, so an
			// empty argument keeps the default.
			if ((param.Length > 1) && !GeneralHelper.IsNullOrEmpty(param[1])) {
				prompt = param[1];
			}
			if ((param.Length > 2) && !GeneralHelper.IsNullOrEmpty(param[2])) {
				dateVal = param[2];
				try {
					// The start date is normalised to MM/dd/yyyy before it is written into the
					// input; a value that ParseDate rejects aborts the whole formatter with an
					// RSBException quoting the raw text.
					System.DateTime rDate = GeneralHelper.ParseDate(dateVal);
					dateVal = GeneralHelper.FormatDateTime(rDate, "MM'/'dd'/'yyyy");
				} catch (Exception) {
            throw new RSBException(GeneralHelper.GetTypeName(this), "YuiDatePicker date parameter is incorrect " + dateVal);
				}
			}
			if ((param.Length > 3) && !GeneralHelper.IsNullOrEmpty(param[3])) {
				callback = param[3];
			}
			// The image path is taken even when empty, which yields /calendar.png, while img
			// yields img/calendar.png.
			if ((param.Length > 4)) {
				imgpath = param[4];
			}
			mySource = imgpath + "/calendar.png";
			
			myHTML1 = yuicore.GetScripts("/build/fonts/fonts-min.css,/build/button/assets/skins/sam/button.css,/build/container/assets/skins/sam/container.css,/build/calendar/assets/skins/sam/calendar.css", "css");
			myHTML1 += yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/dragdrop/dragdrop-min.js,/build/element/element-min.js,/build/button/button-min.js,/build/container/container-min.js,/build/calendar/calendar-min.js", "javascript");
			// jQuery is loaded because the select handler writes the chosen date into the input
			// with $(...).val.
			myHTML1 += yuicore.GetScripts("jquery", "jquery");
			// The single placeholder item makes GetScripts write its skin and body-style block
			// once.
			myHTML1 += yuicore.GetScripts("clearBody", "clearBody");
			
			TextBuilder mydata = new TextBuilder();
			// Selectors are scoped by the id, so one picker's container and calendar rules do not
			// reach another's; the .datefield rules are shared by all pickers.
			mydata.Append("<style type='text/css'>\r\n");
			mydata.Append("/* Clear calendar's float, using dialog inbuilt form element */\r\n");
			mydata.Append("#" + name + "container .bd form {\r\n");
			mydata.Append("  clear:left;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("/* Have calendar squeeze upto bd bounding box */\r\n");
			mydata.Append("#" + name + "container .bd {\r\n");
			mydata.Append("    padding:0;\r\n");
			mydata.Append("}");
			
			mydata.Append("#" + name + "container .hd {\r\n");
			mydata.Append("    text-align:left;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("/* Center buttons in the footer */\r\n");
			mydata.Append("#" + name + "container .ft .button-group {\r\n");
			mydata.Append("    text-align:center;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("/* Prevent border-collapse:collapse from bleeding through in IE6, IE7 */\r\n");
			mydata.Append("#" + name + "container_c.yui-overlay-hidden table {\r\n");
			mydata.Append("    *display:none;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("/* Remove calendar's border and set padding in ems instead of px, so we can specify an width in ems for the container */\r\n");
			mydata.Append("#" + name + "cal {\r\n");
			mydata.Append("    border:none;\r\n");
			mydata.Append("    padding:1em;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("/* Datefield look/feel */\r\n");
			mydata.Append(".datefield {\r\n");
			mydata.Append("    position:relative;\r\n");
			mydata.Append("    left:10px;\r\n");
			mydata.Append("    white-space:nowrap;\r\n");
			mydata.Append("    padding:5px;\r\n");
			mydata.Append("}\r\n");
			mydata.Append(".datefield input,\r\n");
			mydata.Append(".datefield button,\r\n");
			mydata.Append(".datefield label  {\r\n");
			mydata.Append("    vertical-align:middle;\r\n");
			mydata.Append("}\r\n");
			mydata.Append(".datefield label  {\r\n");
			mydata.Append("    font-weight:bold;\r\n");
			mydata.Append("}\r\n");
			mydata.Append(".datefield button  {\r\n");
			mydata.Append("");
			mydata.Append("    margin-left:2px;\r\n");
			mydata.Append("}\r\n");
			mydata.Append(".datefield button img {\r\n");
			mydata.Append("    padding:0;\r\n");
			mydata.Append("    margin:0;\r\n");
			mydata.Append("    vertical-align:middle;\r\n");
			mydata.Append("}\r\n");
			mydata.Append("</style>\r\n");
			mydata.Append("<script type='text/javascript'>\r\n");
			// The per-picker state variable starts as set when dateVal holds a value after the
			// start-date step and as unset otherwise; selecting a date later flips it to set.
			if (dateVal != "" && dateVal != null) {
				mydata.Append("var " + name + "State = 'set';\r\n");
			} else {
				mydata.Append("var " + name + "State = 'unset';\r\n");
			}
			// Everything below runs after the DOM is ready, so the show button and input written
			// after the script already exist.
			mydata.Append("YAHOO.util.Event.onDOMReady(function(){\r\n");
			mydata.Append("    var Event = YAHOO.util.Event,\r\n");
			mydata.Append("        Dom = YAHOO.util.Dom,\r\n");
			mydata.Append("        " + name + "dialog,\r\n");
			mydata.Append("        " + name + "calendar;\r\n");
			
			mydata.Append("    var " + name + "showBtn = Dom.get('" + name + "show');\r\n");
			// Show-button handler; on every click it runs in order: create the dialog if missing,
			// create the calendar if missing, page to the selection, then show.
			mydata.Append("    Event.on(" + name + "showBtn, 'click', function() {\r\n");
			mydata.Append("       // Lazy Dialog Creation - Wait to create the Dialog, and setup document click listeners, until the first time the button is clicked.\r\n");
			mydata.Append("       if (!" + name + "dialog) {\r\n");
			mydata.Append("           // Hide Calendar if we click anywhere in the document other than the calendar\r\n");
			// This document-wide listener hides the dialog on clicks outside both the dialog and
			// the show button; the button is excluded so the click that opens the dialog does not
			// also close it.
			mydata.Append("           Event.on(document, 'click', function(e) {\r\n");
			mydata.Append("               var " + name + "el = Event.getTarget(e);\r\n");
			mydata.Append("               var " + name + "dialogEl = " + name + "dialog.element;\r\n");
			mydata.Append("               if (" + name + "el != " + name + "dialogEl && !Dom.isAncestor(" + name + "dialogEl, " + name + "el) && " + name + "el != " + name + "showBtn && !Dom.isAncestor(" + name + "showBtn, " + name + "el)) {\r\n");
			mydata.Append("                   " + name + "dialog.hide();\r\n");
			mydata.Append("               }\r\n");
			mydata.Append("           });\r\n");
			mydata.Append("           function " + name + "resetHandler() {\r\n");
			mydata.Append("               // Reset the current calendar page to the select date, or\r\n");
			mydata.Append("               // to today if nothing is selected.\r\n");
			mydata.Append("               var " + name + "selDates = " + name + "calendar.getSelectedDates();\r\n");
			mydata.Append("               var " + name + "resetDate;\r\n");
			mydata.Append("               if (" + name + "selDates.length > 0) {\r\n");
			mydata.Append("                   " + name + "resetDate = " + name + "selDates[0];\r\n");
			mydata.Append("               } else {\r\n");
			mydata.Append("                   " + name + "resetDate = " + name + "calendar.today;\r\n");
			mydata.Append("               }\r\n");
			
			mydata.Append("              " + name + "calendar.cfg.setProperty('pagedate', " + name + "resetDate);\r\n");
			mydata.Append("              " + name + "calendar.render();\r\n");
			mydata.Append("           }\r\n");
			mydata.Append("            function " + name + "closeHandler() {\r\n");
			mydata.Append("                " + name + "dialog.hide();\r\n");
			mydata.Append("            }\r\n");
			// The dialog's top-left corner is anchored to the show button's bottom-left corner,
			// and Reset is the default button.
			mydata.Append("            " + name + "dialog = new YAHOO.widget.Dialog('" + name + "container', {\r\n");
			mydata.Append("                    visible:false,\r\n");
			mydata.Append("                    context:['" + name + "show', 'tl', 'bl'],\r\n");
			mydata.Append("                    buttons:[ {text:'Reset', handler: " + name + "resetHandler, isDefault:true}, {text:'Close', handler: " + name + "closeHandler}],\r\n");
			mydata.Append("                    draggable:false,\r\n");
			mydata.Append("                    close:true\r\n");
			mydata.Append("                });\r\n");
			mydata.Append(name + "dialog.setHeader('Pick A Date');\r\n");
			// The body div whose id ends in cal must exist before the calendar is constructed
			// below, which is why the dialog is rendered into document.body first.
			mydata.Append(name + "dialog.setBody('<div id=\"" + name + "cal\"></div>');\r\n");
			mydata.Append(name + "dialog.render(document.body);\r\n");
			mydata.Append("                " + name + "dialog.showEvent.subscribe(function() {\r\n");
			mydata.Append("                    if (YAHOO.env.ua.ie) {\r\n");
			mydata.Append("                        // Since we're hiding the table using yui-overlay-hidden, we\r\n");
			mydata.Append("                        // want to let the dialog know that the content size has changed, when\r\n");
			mydata.Append("                        // shown\r\n");
			mydata.Append("                        " + name + "dialog.fireEvent('changeContent');\r\n");
			mydata.Append("                    }\r\n");
			mydata.Append("                });\r\n");
			mydata.Append("            }\r\n");
			mydata.Append("            // Lazy Calendar Creation - Wait to create the Calendar until the first time the button is clicked.\r\n");
			mydata.Append("            if (!" + name + "calendar) {\r\n");
			mydata.Append("                " + name + "calendar = new YAHOO.widget.Calendar('" + name + "cal', {\r\n");
			mydata.Append("                    iframe:false,          // Turn iframe off, since container has iframe support.\r\n");
			mydata.Append("                    hide_blank_weeks:true  // Enable, to demonstrate how we handle changing height, using changeContent\r\n");
			mydata.Append("                });\r\n");
			mydata.Append("                " + name + "calendar.render();\r\n");
			// Select handler: p_aArgs[0][0] holds the picked date as year, month and day, and the
			// input receives those raw parts joined as month/day/year, whereas the start date was
			// padded to MM/dd/yyyy.
			mydata.Append("                " + name + "calendar.selectEvent.subscribe(function(p_sType, p_aArgs) {\r\n");
			mydata.Append("                    " + name + "State = 'set';\r\n");
			mydata.Append("                        var aDate, nMonth, nDay, nYear;\r\n");
			mydata.Append("                        if (p_aArgs) {\r\n");
			mydata.Append("                            aDate = p_aArgs[0][0];\r\n");
			mydata.Append("                            nMonth = aDate[1];\r\n");
			mydata.Append("                            nDay = aDate[2];\r\n");
			mydata.Append("                            nYear = aDate[0];\r\n");
			mydata.Append("                            //tButton.set('label', (nMonth + '/' + nDay + '/' + nYear));\r\n");
			mydata.Append("                            // Sync the Calendar instance's selected date with the date form fields\r\n");
			mydata.Append("                           // Dom.get('" + name + "date').value = nMonth + '/' + nDay + '/' + nYear;\r\n");
			mydata.Append("                            $('#" + name + "date').val(nMonth + '/' + nDay + '/' + nYear);\r\n");
			mydata.Append("                            " + name + "State = 'set';\r\n");
			mydata.Append("                        }\r\n");
			mydata.Append("                    " + name + "dialog.hide();\r\n");
			
			// The callback is inserted as a bare call with no arguments, placed after the dialog
			// hides, so it must name a function in scope there; with no callback the select
			// handler only hides the dialog.
			if (!GeneralHelper.IsNullOrEmpty(callback)) {
				mydata.Append(callback + "();\r\n");
			}
			
			mydata.Append("                });\r\n");
			// Every calendar render, including page changes and resets, tells the dialog that its
			// content changed.
			mydata.Append("                " + name + "calendar.renderEvent.subscribe(function() {\r\n");
			mydata.Append("                    // Tell Dialog it's contents have changed, which allows\r\n");
			mydata.Append("                    // container to redraw the underlay (for IE6/Safari2)\r\n");
			mydata.Append("                    " + name + "dialog.fireEvent('changeContent');\r\n");
			mydata.Append("                });\r\n");
			mydata.Append("            }\r\n");
			// This runs on every click, not just the first: if a date is already selected, the
			// calendar is paged back to it before the dialog is shown.
			mydata.Append("            var " + name + "seldate = " + name + "calendar.getSelectedDates();\r\n");
			mydata.Append("            if (" + name + "seldate.length > 0) {\r\n");
			mydata.Append("                // Set the pagedate to show the selected date if it exists\r\n");
			mydata.Append("                " + name + "calendar.cfg.setProperty('pagedate', " + name + "seldate[0]);\r\n");
			mydata.Append("                " + name + "calendar.render();\r\n");
			mydata.Append("            }\r\n");
			mydata.Append("            " + name + "dialog.show();\r\n");
			mydata.Append("        });\r\n");
			mydata.Append("    });\r\n");
			mydata.Append("</script>\r\n");
			// The markup after the script holds the elements the script looks up by id: the input
			// named with the id plus date, and the button named with the id plus show.
			mydata.Append("<div class='" + name + "box'>\r\n");
			mydata.Append("   <div class='datefield'>\r\n");
			// The label text and start date go into the markup as given, and the input's name
			// matches its id, so a submitted form posts the value under the id plus date.
			mydata.Append("      <label for='" + name + "date'>" + prompt + " </label><input type='text' id='" + name + "date' name='" + name + "date' value='" + dateVal + "' />\r\n");
			mydata.Append("						<button class='" + name + "button' type='button' id='" + name + "show' title='Show Calendar'>\r\n");
			mydata.Append("							<img src='" + mySource + "' width='25' height='19' alt='Calendar' >\r\n");
			mydata.Append("						</button>\r\n");
			mydata.Append("   </div>\r\n");
			mydata.Append("</div>\r\n");
			
            // The result is the head tags from yuicore followed by the style, script and markup
            // built above.
            string functionReturnValue = myHTML1 + mydata.Text();
            return functionReturnValue;
		}
	}
}
