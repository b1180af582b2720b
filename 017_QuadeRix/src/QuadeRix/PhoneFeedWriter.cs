/*
 * Builds a jQuery Mobile HTML page for a feed and streams it to the response in pieces.
 * ReadExNonRssFlag must run first: it writes the document head and opens a filterable list page.
 * AddItem then adds one list entry per item and keeps a matching detail page aside. WriteError
 * saves error blocks, and WriteEnd closes the list, adds the errors, the detail pages and the
 * footer. Only the items buffer is sent and emptied by WriteResponse; pages and errors stay in
 * memory until WriteEnd appends them.
 */
using System;
using System.Collections;

using MelmeTro;

namespace QuadeRix
{

	internal sealed class PhoneFeedWriter : IProgressHandler, IItemReporter{
		private const string JQUERY = "http://code.jquery.com/jquery-1.4.4.min.js";
		private const string JQUERYMOBILE = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";
		private const string JQUERYMOBILECSS = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";

		/// <summary>
		/// Markup not yet sent; WriteResponse replaces it with an empty builder after each write.
		/// </summary>
		private TextBuilder items;
		/// <summary>
		/// Detail pages, one per item, held back until WriteEnd so they follow the list page.
		/// </summary>
		private TextBuilder pages;
		
		/// <summary>
		/// Base item, taken from the context on the first ReadExNonRssFlag call only.
		/// </summary>
		private ChannelInfo item;
		private OperationInfo operation;
		/// <summary>
		/// Starts at 1 and goes up once per AddItem, so each item gets its own detail page id.
		/// </summary>
		private int pageNum;
		/// <summary>
		/// Set by an "ex_non_rss" line in the format; once set, nothing clears it.
		/// </summary>
		private bool renderOnlyNonRSSItems;
		
		public PhoneFeedWriter(){
			this.items = new TextBuilder();
			this.pages = new TextBuilder();
			this.item = null;
			this.operation = null;
			pageNum = 1;
			
			this.renderOnlyNonRSSItems = false;
		}

		/**
		 * When the feed starts to render, we write the HTML to the output stream first.
		 */
		public void ReadExNonRssFlag(ScriptContext context){
			if(RsbUtilities.ContainsLine("ex_non_rss", context.Format))
				renderOnlyNonRSSItems = true;

			if(this.item == null)
				this.item = context.PeekBaseItem();


			string title = "";

			// With a non-empty validity stack, the operation comes from the help page on top.
			// Otherwise it is looked up by the item's "_opname" value, which also serves as the
			// title. A non-empty operation Title then replaces that title.
			if(context.Format.Validity.Depth() > 0){
				HelpPageBase page = (HelpPageBase)context.Format.Validity.Peek();
				if(page != null)
					operation = page.GetOperation();
			}
			else{
				title = this.item.GetAttributeValue("_opname", false);
				if(title != null)
					operation = (OperationInfo)context.Format.Operations.Get(title);
			}

			if(operation != null && !RsbUtilities.IsNullOrEmpty(operation.Title))
				title = operation.Title;

			
			//generate the page header, and a page for items.
			items.Append(BuildPageHead(title));
			// The page, content div and listview opened here stay open until WriteEnd closes them.
			items.Append("<div data-role=\"page\" id=\"items\">\n  <div data-role=\"header\">\n");
			items.Append("    <h1>").Append(RsbUtilities.EscapeXml(title)).Append("</h1>\n");
			items.Append("  </div>\n  <div data-role=\"content\">\n    <ul data-role=\"listview\" data-filter=\"true\">\n");
			WriteResponse(context);
		}


		public void AddItem(ScriptContext context, ChannelInfo item){


			// pageNum is read before the increment, so the first item uses 1.
			string id = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("item", pageNum++, 49, 60);
			// With no rss:title values the caption becomes "Untitled " plus the id.
			string caption = GetString(item.GetAttrValues("rss:title", true), "Untitled " + id, true);

			items.Append("      <li>\n");
			
			// A non-empty info URL makes the heading an external link. Otherwise it points at
			// "#id", the detail page built below.
			string link = GetString(item.GetAttrValues("rsb:infourl", true));
			if(!RsbUtilities.IsNullOrEmpty(link))
				items.Append("        <h3 class=\"ui-li-heading\"><a href=\"").Append(link).Append("\" rel=\"external\">").Append(caption).Append("</a></h3>\n");
			else
				items.Append("        <h3 class=\"ui-li-heading\"><a href=\"#").Append(id).Append("\">").Append(caption as string).Append("</a></h3>\n");
			
			// The short description paragraph is written only when the value is non-empty.
			object description = GetString(item.GetAttrValues("phone:shortdesc", true));
			if(!RsbUtilities.IsNullOrEmpty(description as string))
				items.Append("        <p class=\"ui-li-desc\">").Append(description as string).Append("</p>\n");

			items.Append("      </li>\n");
			
			// Only the list entry is flushed here; the detail page waits in pages.
			WriteResponse(context);
			
			pages.Append("<div data-role=\"page\" id=\"").Append(id).Append("\">\n");
			pages.Append("  <div data-role=\"header\">\n");
			pages.Append("    <h1>").Append(caption).Append("</h1>\n");
			pages.Append("  </div>\n  <div data-role=\"content\">\n");

			UntypedList tagNames = item.SelectNodes(null, false);

			// Attribute names are sorted only when there are any.
			if(tagNames.CountItems() > 0){
				BlockWriter.SortList<ArrayList>(tagNames, 626, 582);
			}

			// Attributes other than rss:title and rss:description collect here, so they come after
			// those two on the detail page.
			TextBuilder otherItems = new TextBuilder();

			for(int x = 0; x < tagNames.CountItems(); x++){
				string key = (string)tagNames.GetAt(x);
				ColumnReader tag = RsbUtilities.ParseUri(key) as ColumnReader;

				// Keys that ParseUri does not turn into a ColumnReader are skipped. With the
				// ex_non_rss flag set, keys whose LocalName matches "rss" are skipped too.
				if(tag == null) continue;
				if(tag.LocalName != null && TextHelper2.Matches<string, string>(tag.LocalName, "rss", 582, 625) && this.renderOnlyNonRSSItems) continue;

				TextBuilder buffer = null;
				if(TextHelper2.Matches<string, string>(tag.Value, "rss:title", 970, 1021) || TextHelper2.Matches<string, string>(tag.Value, "rss:description", 948, 899))
					buffer = pages;
				else
					buffer = otherItems;
					
				buffer.Append("<h4>").Append(RsbUtilities.EscapeXml(tag.Value)).Append("</h4>\n");

				// Values are escaped except rss:description, which is written as markup.
				string val = GetString(item.GetAttrValues(key, true), !TextHelper2.Matches<string, string>(tag.Value, "rss:description", 388, 435));
				if(TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(val, 'ò', 233), "http://", 895, 839) || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(val, '˅', 734), "https://", 411, 419)){
					buffer.Append("<a href=\"").Append(val).Append("\" rel=\"external\">").Append(val).Append("</a>");
					continue;
				}
				buffer.Append(val).Append("\n");
			}
			
			pages.Append(otherItems);
			
			pages.Append("  </div>\n</div>\n");
		}

		private static string GetString(UntypedList list, bool escape){
			return GetString(list, "", escape);
		}

		/// <summary>
		/// joinStr is the starting value. It is returned as is for a null or empty list and dropped
		/// for a single value. With several values it stays as a prefix, so ("X", ["a","b"]) gives
		/// "Xa&lt;br/&gt;b".
		/// </summary>
		private static string GetString(UntypedList list, string joinStr, bool escape){
			string result = joinStr;
			
			if(list == null)
				return result;
				
			// A single value is returned without any separator.
			if(list.CountItems() == 1)
				return escape ? RsbUtilities.EscapeXml((string)list.GetAt(0)) : (string)list.GetAt(0);
			
			for (int i = 0; i < list.CountItems(); i++) { 
				if(i != 0)
					result += "<br/>";
				
				result += escape ? RsbUtilities.EscapeXml((string)list.GetAt(i)) : (string)list.GetAt(i);				
			}
				
			return result;
		}
		
		/**
		 * When the feed ends to render, we write the HTML to the output stream first.
		 */
		public void WriteEnd(ScriptContext context){
			// Closes the listview and content div. Saved errors go inside the list page before it
			// closes, and the detail pages follow as sibling pages.
			this.items.Append("    </ul>\n  </div>\n");
			if(errors.Length > 0)
				this.items.Append(errors);
			this.items.Append("</div>\n");
			this.items.Append(pages);
			this.items.Append(GetPageFooter());
			WriteResponse(context);
		}
		
		/// <summary>
		/// Filled only by WriteError and read only by WriteEnd, so errors show at the end of the
		/// list page.
		/// </summary>
		private TextBuilder errors = new TextBuilder();

		/**
		 * When a error occurs, we generate the error HTML and render it at the end 
		 * of the feed rendering.
		 */
		public void WriteError(ScriptContext context, RSBException ex){
			errors.Append("<div data-role=\"content\" data-theme=\"e\">\n");
			errors.Append("<h3>Error Code</h3>\n");
			errors.Append("<p>").Append(RsbUtilities.EscapeXml(ConnectionEventSink2.ComposeErrorText<RSBException>(ex, 343, 345))).Append("</p>\n");
			errors.Append("<h3>Error Description</h3>\n");
			// A result that is not a string, null included, becomes an empty description.
			object str = TarArchiveComponent.GetExceptionMessage<RSBException>(ex, 410, 403);
			if(!(str is string)) str = "";
			errors.Append("<p>").Append(RsbUtilities.EscapeXml((string)str)).Append("</p>\n");
			errors.Append("</div>\n");

		}

		
		
		/* ***********************************************************************************
		 *
		 *                                methods for common widgit
		 *
		 * ***********************************************************************************/
		public static string BuildPageHead(string _title){
			// Builds the doctype, escaped title, stylesheet and jQuery script. The mobileinit
			// handler is bound before the jQuery Mobile script loads, which lets the
			// ajaxFormsEnabled setting take effect when that event fires.
			object headerObj = new TextBuilder();

			(headerObj as TextBuilder).Append("<!DOCTYPE html>\n<html>\n  <head>\n");

			((TextBuilder)headerObj).Append("    <title>").Append(RsbUtilities.EscapeXml(_title)).Append("</title>\n");

			(headerObj as TextBuilder).Append("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n    <link rel=\"stylesheet\" href=\"" + JQUERYMOBILECSS + "\" />\n    <script src=\"" + JQUERY + "\"></script>\n");

			((TextBuilder)headerObj).Append("    <script language=javascript>\n      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n    </script>\n");

			((TextBuilder)headerObj).Append("    <script src=\"" + JQUERYMOBILE + "\"></script>\n  </head>\n<body>\n");


			
			object hStr = EdiHelpers.FormatAsString<object>(headerObj as TextBuilder, 'ċ', 333);

			
			return hStr as string;
		}
		
		
		public static string GetPageFooter(){
		
		
			// Closes the body and html elements opened by BuildPageHead.
			object ending = "</body>\n</html>";
		
			return ending as string;
		}

		public static string BuildFormField(string propertyName, string inputId, string inputType, string inputValue, string showHint, UntypedList options){
		

			// Null type, value and hint become empty strings, so the later appends and comparisons
			// get text.
			if(inputType == null) inputType = "";
			
			if(inputValue == null) inputValue = "";
			
			if(showHint == null) showHint = "";


			
			object propertyHTML = new TextBuilder();
			
			((TextBuilder)propertyHTML).Append("    <div data-role=\"fieldcontain\">\n");

			((TextBuilder)propertyHTML).Append("      <label for=\"").Append(RsbUtilities.EscapeXml(inputId)).Append("\">").Append(RsbUtilities.EscapeXml(propertyName)).Append(":</label>\n");
			
			// A non-empty options list gives a select. Each option that ValuesEqual finds equal to
			// inputValue is marked selected.
			if(options != null && options.CountItems() > 0){
				//show a select drop-down list if hasvalues is true
				(propertyHTML as TextBuilder).Append("    <select name=\"").Append(RsbUtilities.EscapeXml(propertyName)).Append("\" id=\"").Append(RsbUtilities.EscapeXml(inputId)).Append("\">\n");
				for(int i = 0; i < options.CountItems(); i++) { 
					(propertyHTML as TextBuilder).Append("      <option value=\"").Append(RsbUtilities.EscapeXml((string)options.PeekAt(i))).Append("\"");
					if(ConnectionFacade5.ValuesEqual<object, object>(inputValue, options.PeekAt(i), 286, 327)) ((TextBuilder)propertyHTML).Append(" selected=\"true\"");
					(propertyHTML as TextBuilder).Append(">").Append(RsbUtilities.EscapeXml((string)options.PeekAt(i))).Append("</option>\n");
				}
				(propertyHTML as TextBuilder).Append("    </select>\n");
			}else{
				// When "password" is found in the property name, the type is forced to password,
				// overriding any type passed in.
				if(ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(propertyName, '¦', 189), "password", 341, 317) >= 0) inputType = "password";
				// A type matching "multiline" or "multi-line" gives an 8-row, 40-column textarea
				// holding the escaped value.
				if(TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(inputType, 'Ȭ', 567), "multiline", 391, 432) || TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(inputType, '͵', 878), "multi-line", 420, 403)){
					(propertyHTML as TextBuilder).Append("      <textarea cols=\"40\" rows=\"8\" name=\"").Append(RsbUtilities.EscapeXml(propertyName));
					(propertyHTML as TextBuilder).Append("\" id=\"").Append(RsbUtilities.EscapeXml(inputId)).Append("\">");
					(propertyHTML as TextBuilder).Append(RsbUtilities.EscapeXml(inputValue));
					((TextBuilder)propertyHTML).Append("</textarea>\n");
				}else{
					(propertyHTML as TextBuilder).Append("<input type=\"").Append(RsbUtilities.EscapeXml(inputType));
					(propertyHTML as TextBuilder).Append("\" name=\"").Append(RsbUtilities.EscapeXml(propertyName));
					((TextBuilder)propertyHTML).Append("\" id=\"").Append(RsbUtilities.EscapeXml(inputId));
					((TextBuilder)propertyHTML).Append("\" value=\"").Append(RsbUtilities.EscapeXml(inputValue)).Append("\" />\n");
				}				
			}
			
			((TextBuilder)propertyHTML).Append("<p>").Append(RsbUtilities.EscapeXml(showHint)).Append("</p>\n");
			
			(propertyHTML as TextBuilder).Append("    </div>\n");
			
			
			object result = ((TextBuilder)propertyHTML).ToString();
			return result as string;
		}

		
		/* **************************************************************************
		 *
		 *                          write response.
		 *
		 *
		 * **************************************************************************/
		private void WriteResponse(ScriptContext context){
			try{
				// Turns the pending markup into bytes and writes and flushes it only when
				// configSource is set.
				object content = DataCodec.EncodeDefaultAlt(EdiHelpers.FormatAsString<object>(this.items, '˚', 668));
				
				//Write to the response.
				if(context.configSource != null){
					context.configSource.Write(content as byte[]);
					context.configSource.Flush();
				}
				
				// Items is replaced even when nothing was written, so each fragment is handled
				// once.
				PhoneFeedWriter pd = this;
				object wbu = new TextBuilder();
				pd.items = (TextBuilder)wbu;
			}catch(Exception e){
				// Any failure is rethrown as an RSBException carrying the rsb:iphone_repsonse code
				// and the original message.
				throw new RSBException("rsb:iphone_repsonse", "Unable to write Phone HTML to the response." +
							"The write failed because of the following error." + ProtocolException.GetMessage(e));
			}
		}

		/* ********************************************************************
		 *
		 *
		 *                     private level methods
		 *
		 *
		 * ********************************************************************/
		private static string GetString(UntypedList list){
			// Joins with no prefix and escapes each value.
			string str = GetString(list, "", true);
			return str;
		}
			

	}
}
