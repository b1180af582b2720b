using MelmeTro;

using System;

using Microsoft.VisualBasic;

namespace FormulaEngine {
/**
 * <strong>MobilePageWriter</strong> is a the low level handler for all data for the
 * output mobile pages.
 */
internal sealed class MobilePageWriter : FeedWriterBase, IFeedHost {
	private TextBuilder page = new TextBuilder();   // html header
	private TextBuilder itemPages = new TextBuilder();   // items
	private TextBuilder errorSection = new TextBuilder();   // optional elements (error)

	private AttributeItem feedItem = null;

	private OperationInfo operation = null;
	private int itemCounter = 1;

	private bool excludeRss = false;

	private static string JQueryScriptUrl = "http://code.jquery.com/jquery-1.4.4.min.js";
	private static string JQueryMobileScriptUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";
	private static string JQueryMobileCssUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";

	/**
	 * Inits the feed.
	 * @param context Test Script Handler
	 */
	public void WriteHeader(FeedContext context) {
		if (RequestHelpers.ContainsText(ConfigKeys.ExNonRss, context.OutputOptions)) {
			excludeRss = true;
		}

		if (this.feedItem == null) {
			this.feedItem = context.PopItem();
		}

		String    name = "";
		ScriptElement script = null;
		if (context.OutputOptions.ScriptStack.Count() > 0) {
			script = ((ScriptElement) context.OutputOptions.ScriptStack.Peek());
			if (script != null) {
				this.operation = script.GetOperation();
			}

		} else {
			name = feedItem.FindFirstValue("_opname", false);
			if (name != null) {
				this.operation = (OperationInfo) context.OutputOptions.Operations.Lookup(name);
			}
		}

		if (this.operation != null && !RequestHelpers.IsEmpty(this.operation.Title)) {
			name = this.operation.Title;
		}

		this.page.Append(BeginDocument(name));
		page.Append("<div data-role=\"page\" id=\"items\">\n  <div data-role=\"header\">\n");
		page.Append("    <h1>").Append(RequestHelpers.EscapeXmlText(name)).Append("</h1>\n");
		page.Append("  </div>\n  <div data-role=\"content\">\n    <ul data-role=\"listview\" data-filter=\"true\">\n");

		this.WriteResponse(context);
	}

	/**
	 * Add an item to the feed.
	 * @param context Test Script Handler
	 * @param item the current item.
	 */
	public void WriteItem(FeedContext context, AttributeItem item) {
		string prefix = "item";
		 string itemId = prefix + ((itemCounter++));

		string title       = this.Join(item.FindValues("rss:title", true),       "Untitled " + itemId,  true);

		this.page.Append("      <li>\n");
		string infoUrl = JoinEscaped(item.FindValues("rsb:infourl", true));
		if (!RequestHelpers.IsEmpty(infoUrl)) {
			this.page.Append("        <h3 class=\"ui-li-heading\"><a href=\"").Append(infoUrl).Append("\" rel=\"external\">").Append(title).Append("</a></h3>\n");
		} else {
			this.page.Append("        <h3 class=\"ui-li-heading\"><a href=\"#").Append(itemId).Append("\">").Append(title).Append("</a></h3>\n");
		}


		string shortDescription = JoinEscaped(item.FindValues("phone:shortdesc", true));
		if (!RequestHelpers.IsEmpty(shortDescription)) {
			this.page.Append("        <p class=\"ui-li-desc\">").Append(shortDescription).Append("</p>\n");
		}
		this.page.Append("      </li>\n");
		this.WriteResponse(context);

		itemPages.Append("<div data-role=\"page\" id=\"").Append(itemId).Append("\">\n");
		itemPages.Append("  <div data-role=\"header\">\n");
		itemPages.Append("    <h1>").Append(title).Append("</h1>\n");

		this.itemPages.Append("  </div>\n  <div data-role=\"content\">\n");

		ObjectList3      all = item.ListAttributeNames((string)null, false);
		int count = all.CountItems();

		if (count > 0) {
			all.Sort();
		}

		TextBuilder otherFields = new TextBuilder();

		for (int index = 0; index < count; index++) {
			string      attributeName = (string) all.GetObject(index);
			FeedItemState state   = RequestHelpers.ParseIdentifier(attributeName);

			if (state == null || (state.Author != null && state.Author.Equals("rss") && (excludeRss))) {
				continue;
			}

			TextBuilder target = otherFields;

			if (state.Link.Equals("rss:title") || state.Link.Equals("rss:description")) {
				target = this.itemPages;
			}

			target.Append("<h4>").Append(RequestHelpers.EscapeXmlText(state.Link)).Append("</h4>\n");

			string   text       = JoinValues(item.FindValues(attributeName, true), !state.Link.Equals("rss:description"));

			if (text.ToLower().StartsWith("http://") || text.ToLower().StartsWith("https://")) {
				target.Append("<a href=\"").Append(text).Append("\" rel=\"external\">").Append(text).Append("</a>");
			}
			else {
				target.Append(text).Append("\n");
			}
		}

		this.itemPages.Append(otherFields);

		itemPages.Append("  </div>\n</div>\n");
	}

	/**
	 * Closes the feed.
	 * @param context Test Script Handler
	 */
	public void WriteFooter(FeedContext context) {
		this.page.Append("    </ul>\n  </div>\n");

		if (this.errorSection.GetLength() > 0) {
			this.page.Append(this.errorSection);
		}

		this.page.Append("</div>\n");
		this.page.Append(this.itemPages);
		this.page.Append(EndDocument());

		WriteResponse(context);
	}

	/**
	 * Handles an exception thrown by the server.
	 * <br>
	 * This method can throw no exceptions by design.
	 * @param context Test Script Handler
	 * @param error Error from the server
	 */
	public void WriteError(FeedContext context, RSBException error) {
		this.errorSection.Append("<div data-role=\"content\" data-theme=\"e\">\n");
		this.errorSection.Append("<h3>Error Code</h3>\n");
		this.errorSection.Append("<p>").Append(RequestHelpers.EscapeXmlText(error.GetCode())).Append("</p>\n");
		this.errorSection.Append("<h3>Error Description</h3>\n");

		String description = error.GetMessage();
		if (description == null) {
			description = "";
		}

		this.errorSection.Append("<p>").Append(RequestHelpers.EscapeXmlText(description)).Append("</p>\n");

		this.errorSection.Append("</div>\n");
	}

	/**
	 * Creates the HTML header.
	 * @param title  The html title
	 * @return A string with the header
	 */
	public static string BeginDocument(string title) {
		TextBuilder html = new TextBuilder();
		html.Append("<!DOCTYPE html>\n<html>\n  <head>\n");
		html.Append("    <title>").Append(RequestHelpers.EscapeXmlText(title)).Append("</title>\n");

		html.Append("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n").Append("    <link rel=\"stylesheet\" href=\"" + MobilePageWriter.JQueryMobileCssUrl + "\" />\n").Append("    <script src=\"" + MobilePageWriter.JQueryScriptUrl + "\"></script>\n");

		html.Append("    <script language=javascript>\n      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n    </script>\n");

		html.Append("    <script src=\"" + MobilePageWriter.JQueryMobileScriptUrl + "\"></script>\n  </head>\n<body>\n");

		return html.Text();
	}

	/**
	 * Closes the html page.
	 * @return A string with the footer.
	 */
	public static string EndDocument() {
		 string footer = "</body>\n</html>";
		return footer;
	}

	/**
	 * Returns an HTML formatted tags.
	 * @param fieldName The field name.
	 * @param fieldId The field id.
	 * @param fieldType The type (text, password, multiline).
	 * @param value The current Value.
	 * @param helpText The help text.
	 * @param options The values array.
	 * @return A string with the rendering of the type.
	 */
	public static string BuildField(string fieldName, string fieldId, string fieldType, string value, string helpText, ObjectList3 options) {
		if (fieldType == null) {
			fieldType = "";
		}

		if (value == null) {
			value = "";
		}

		if (helpText == null) {
			helpText = "";
		}

		TextBuilder html = new TextBuilder();
		html.Append("    <div data-role=\"fieldcontain\">\n");
		html.Append("      <label for=\"").Append(RequestHelpers.EscapeXmlText(fieldId)).Append("\">").Append(RequestHelpers.EscapeXmlText(fieldName)).Append(":</label>\n");

		if (options != null && options.CountItems() > 0) {
			html.Append("    <select name=\"").Append(RequestHelpers.EscapeXmlText(fieldName)).Append("\" id=\"").Append(RequestHelpers.EscapeXmlText(fieldId)).Append("\">\n");

			for (int index = 0; index < options.CountItems(); index++) {
				html.Append("      <option value=\"").Append(RequestHelpers.EscapeXmlText((string) options.GetItem(index))).Append("\"");

				if (value.Equals(options.GetItem(index))) {
					html.Append(" selected=\"true\"");
				}

				html.Append(">").Append(RequestHelpers.EscapeXmlText((string) options.GetItem(index))).Append("</option>\n");
			}

			html.Append("    </select>\n");
		} else {
			if (fieldName.ToLower().IndexOf("password") >= 0) {
				fieldType = "password";
			}

			if (fieldType.ToLower().Equals("multiline") || fieldType.ToLower().Equals("multi-line")) {
				html.Append("      <textarea cols=\"40\" rows=\"8\" name=\"").Append(RequestHelpers.EscapeXmlText(fieldName));
				html.Append("\" id=\"").Append(RequestHelpers.EscapeXmlText(fieldId)).Append("\">");
				html.Append(RequestHelpers.EscapeXmlText(value));
				html.Append("</textarea>\n");
			} else {
				html.Append("<input type=\"").Append(RequestHelpers.EscapeXmlText(fieldType));
				html.Append("\" name=\"").Append(RequestHelpers.EscapeXmlText(fieldName));
				html.Append("\" id=\"").Append(RequestHelpers.EscapeXmlText(fieldId));
				html.Append("\" value=\"").Append(RequestHelpers.EscapeXmlText(value)).Append("\" />\n");
			}
		}

		html.Append("<p>").Append(RequestHelpers.EscapeXmlText(helpText)).Append("</p>\n");
		html.Append("    </div>\n");

		 string result = html.Text();
		return result;
	}

	/**
	 * Writes the HTML out for a response.
	 * @param context Test Script Handler
	 */
	private void WriteResponse(FeedContext context) {
		try {
			byte[] bytes = TextConverter.StringToUtf8Bytes(page.Text());

			if (context.ResponseStream != null) {
				context.ResponseStream.Write(bytes);
				context.ResponseStream.Flush();
			}

			page = new TextBuilder();
		}
		catch (Exception ex) {
			throw new RSBException("rsb:iphone_repsonse", "Unable to write Phone HTML to the response." + "The write failed because of the following error." + CodedException.GetExceptionMessage(ex));
		}
	}

	/**
	 * Helper method for <strong>formatItem</strong>.
	 * @param values The current status.
	 * @return Aggregated list of Values split with a <br/>
	 */
	private static string JoinEscaped(ObjectList3 values) {
		return Join(values, "", true);
	}

	/**
	 * Helper method for <strong>formatItem</strong>.
	 * @param values  The current status.
	 * @param escape Escape HTML or not.
	 * @return Aggregated list of Values split with a <br/>
	 */
	private static string JoinValues(ObjectList3 values, bool escape) {
		return Join(values, "", escape);
	}

	private static string Join(ObjectList3 values, string defaultValue, bool escape) {
		string result = defaultValue;
		if (values != null) {
			if (values.CountItems() == 1) {
				result = (escape) ? RequestHelpers.EscapeXmlText((string) values.GetObject(0)) : (string) values.GetObject(0);
			} else {
				for (int index = 0; index < values.CountItems(); index++) {
					if (index != 0) {
						result += "<br/>";
					}

					result += (escape) ? RequestHelpers.EscapeXmlText((string) values.GetObject(index)) : (string) values.GetObject(index);
				}
			}
		}

		return result;
	}
}
}
