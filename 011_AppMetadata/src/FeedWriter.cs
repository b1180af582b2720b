/*
 * Renders a feed as one HTML document for jQuery Mobile. BeginFeed writes the head and opens a
 * filterable list. WriteItem adds a list entry and a separate detail page for each item.
 * WriteError collects error blocks. EndFeed closes the list, adds the errors and all detail pages,
 * and ends the document. The list text is sent to the response after BeginFeed, after each
 * WriteItem and after EndFeed, while detail pages and errors wait in buffers until EndFeed, so
 * BeginFeed must come first and EndFeed last.
 */
using System;

namespace App.Metadata
{
	internal sealed class FeedWriter : HandlerBase, IItemWriter
	{
		private static String jqueryScriptUrl = "http://code.jquery.com/jquery-1.4.4.min.js";
		private static String jqueryMobileScriptUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";
		private static String jqueryMobileCssUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";

		public static String BuildPageHeader(String title)
		{
			TextBuilder r = new TextBuilder();
			r.uk("<!DOCTYPE html>\n<html>\n  <head>\n");
			r.uk("    <title>").uk(WebUtils.XmlEscape(title)).uk("</title>\n");
			r.uk("    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n" + "    <link rel=\"stylesheet\" href=\"" + jqueryMobileCssUrl + "\" />\n" + "    <script src=\"" + jqueryScriptUrl + "\"></script>\n");
			// This extra script stops jQuery Mobile from using Ajax to
			// load sub-pages. Our website doesn't support Ajax-loaded
			// sub pages.
			r.uk("    <script language=javascript>\n");
			r.uk("      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n");
			r.uk("    </script>\n");
			// The jQuery Mobile script is loaded after the mobileinit binding above, because that
			// event fires while the library loads.
			r.uk("    <script src=\"" + jqueryMobileScriptUrl + "\"></script>\n  </head>\n<body>\n");
			String retVal = r.Nq();
			return retVal;
		}

		public static String BuildPageFooter()
		{
			String retVal = "</body>\n</html>";
			return retVal;
		}

		/// <summary>
		/// Null ftype, val and desc become empty, but name must be non-null because it is lowered
		/// and escaped. With no choices this emits a textarea or an input. With choices it emits a
		/// select list.
		/// </summary>
		public static String BuildFormField(String name,
			String nameID,
			String ftype,
			String val,
			String desc,
			ObjectList choices)
		{
			if (ftype == null) {
				ftype = "";
			}
			if (val == null) {
				val = "";
			}
			if (desc == null) {
				desc = "";
			}
			TextBuilder r = new TextBuilder();
			r.uk("    <div data-role=\"fieldcontain\">\n");
			r.uk("      <label for=\"").uk(WebUtils.XmlEscape(nameID)).uk("\">").uk(WebUtils.XmlEscape(name)).uk(":</label>\n");
			if (choices == null || choices.GetCount() <= 0) {
				// A name containing "password" in any case forces a password input and rules out
				// the textarea, so name "DbPassword" with ftype "text" gives type="password".
				if (name.ToLower().IndexOf("password") >= 0) {
					ftype = "password";
				}
				if (ftype.ToLower().Equals("multiline") ||
				    ftype.ToLower().Equals("multi-line")) {
					r.uk("      <textarea cols=\"40\" rows=\"8\" name=\"").uk(WebUtils.XmlEscape(name));
					r.uk("\" id=\"").uk(WebUtils.XmlEscape(nameID)).uk("\">");
					r.uk(WebUtils.XmlEscape(val));
					r.uk("</textarea>\n");
				} else {
					r.uk("<input type=\"").uk(WebUtils.XmlEscape(ftype));
					r.uk("\" name=\"").uk(WebUtils.XmlEscape(name));
					r.uk("\" id=\"").uk(WebUtils.XmlEscape(nameID));
					r.uk("\" value=\"").uk(WebUtils.XmlEscape(val)).uk("\" />\n");
				}
			} else {
				r.uk("    <select name=\"").uk(WebUtils.XmlEscape(name)).uk("\" id=\"").uk(WebUtils.XmlEscape(nameID)).uk("\">\n");
				for (int i=0; i < choices.GetCount(); i++) {
					r.uk("      <option value=\"").uk(WebUtils.XmlEscape((String)(choices.GetItem(i)))).uk("\"");
					// The comparison is exact and case-sensitive, so val must equal a choice
					// string for that option to be preselected.
					if (val.Equals(choices.GetItem(i))) {
						r.uk(" selected=\"true\"");
					}
					r.uk(">").uk(WebUtils.XmlEscape((String)(choices.GetItem(i)))).uk("</option>\n");
				}
				r.uk("    </select>\n");
			}
			r.uk("<p>").uk(WebUtils.XmlEscape(desc)).uk("</p>\n");
			r.uk("    </div>\n");
			String retVal = r.Nq();
			return retVal;
		}

		private TextBuilder output = new TextBuilder();

		/// <summary>
		/// Holds the detail pages, one per item, until EndFeed appends them after the list page
		/// closes.
		/// </summary>
		private TextBuilder subPages = new TextBuilder();

		private TextBuilder errors = new TextBuilder();

		private RsbItem metaItem = null;

		private OperationExporter operation = null;

		/// <summary>
		/// Starts at 1, so the first item's anchor is "item1" and the second is "item2".
		/// </summary>
		private int itemCount = 1;

		/// <summary>
		/// Set in BeginFeed when ContainsTabbedLine reports true for ExportConstants.a; WriteItem
		/// then leaves fields whose parsed Guid is "rss" off the detail pages.
		/// </summary>
		private bool skipRssFields = false;

		public FeedWriter()
		{
		}

		public void BeginFeed(RequestContext cxt)
		{
			if (WebUtils.ContainsTabbedLine(ExportConstants.a, cxt.outputOptions) == true) {
				this.skipRssFields = true;
			}

			// The fallback branch below reads _opname from this item, so TopMetaItem must return
			// an item whenever ajd is empty.
			if (metaItem == null) {
				this.metaItem = cxt.TopMetaItem();
			}

			String op = "";
			// When ajd has entries, the operation comes from the ScriptBlock it yields. Otherwise
			// the _opname value is looked up in aje. A non-empty operation Title replaces op,
			// which otherwise stays the _opname value or empty.
			if (cxt.outputOptions.ajd.uZ() > 0) {
				ScriptBlock args = (ScriptBlock)(cxt.outputOptions.ajd.Nq());
				if (args != null) {
					operation = args.GetInfo();
				}
			} else {
				op = metaItem.GetFirstValue("_opname", false);
				if (op != null) {
					operation = (OperationExporter)(cxt.outputOptions.aje.uk(op));
				}
			}
			if (operation != null && WebUtils.IsNullOrEmpty(operation.Title) == false) {
				op = operation.Title;
			}

			output.uk(BuildPageHeader(op));
			output.uk("<div data-role=\"page\" id=\"items\">\n" + "  <div data-role=\"header\">\n");
			output.uk("    <h1>").uk(WebUtils.XmlEscape(op)).uk("</h1>\n");
			output.uk("  </div>\n" + 
				"  <div data-role=\"content\">\n" +
				"    <ul data-role=\"listview\" data-filter=\"true\">\n");
			this.WriteOutput(cxt);
		}

		public void WriteItem(RequestContext cxt, RsbItem nprops)
		{
			// The id uses the count before the increment, and the list link and the detail page
			// share it as their anchor.
			String itemn = "item" + itemCount++;
			String name = FormatValues(nprops.GetValues("rss:title", true),
				"Untitled " + itemn, true);
			output.uk("      <li>\n");
			String iUrl = FormatValues(nprops.GetValues("rsb:infourl", true));
			String iDesc = FormatValues(nprops.GetValues("phone:shortdesc", true));
			// A rsb:infourl value opens as a full external page; without one, the link jumps to
			// this item's detail page by anchor.
			if (WebUtils.IsNullOrEmpty(iUrl) == false) {
				output.uk("        <h3 class=\"ui-li-heading\"><a href=\"").uk(iUrl).uk("\" rel=\"external\">").uk(name).uk("</a></h3>\n");
			} else {
				output.uk("        <h3 class=\"ui-li-heading\"><a href=\"#").uk(itemn).uk("\">").uk(name).uk("</a></h3>\n");
			}
			if (WebUtils.IsNullOrEmpty(iDesc) == false) {
				output.uk("        <p class=\"ui-li-desc\">").uk(iDesc).uk("</p>\n");
			}
			output.uk("      </li>\n");

			this.WriteOutput(cxt);

			subPages.uk("<div data-role=\"page\" id=\"").uk(itemn).uk("\">\n");
			subPages.uk("  <div data-role=\"header\">\n");
			subPages.uk("    <h1>").uk(name).uk("</h1>\n");
			subPages.uk("  </div>\n  <div data-role=\"content\">\n");

			// Render the remaining output as:
			// <h4>k</h4>
			// v<br/>
			// v2<br/>
			ObjectList ks = nprops.GetMatchingNames(null, false);
			if (ks.GetCount() > 0) {
				ks.Sort();
			}

			TextBuilder remain = new TextBuilder();
			for (int i=0; i < ks.GetCount(); i++) {				
				String ek = (String)(ks.GetAt(i));
				ParseState pinfo = WebUtils.ParseQualifiedName(ek);
				if (pinfo == null || (pinfo.Guid != null &&
						      pinfo.Guid.Equals("rss") == true &&
						      skipRssFields == true)) {
					continue;
				}

				TextBuilder tw = remain;
				// rss:title and rss:description go straight into the detail page. Every other
				// field goes to remain, which is appended after the loop, so those two come first.
				if (pinfo.ErrorMessage.Equals("rss:title") == true ||
				    pinfo.ErrorMessage.Equals("rss:description") == true) {
					tw = subPages;
				}
				tw.uk("<h4>").uk(WebUtils.XmlEscape(pinfo.ErrorMessage)).uk("</h4>\n");

				// Only rss:description is passed with sane false, so its markup is kept. All other
				// values are escaped.
				String v = FormatValues(nprops.GetValues(ek, true), pinfo.ErrorMessage.Equals("rss:description") == false);
				if (v.ToLower().StartsWith("http://") ||
				    v.ToLower().StartsWith("https://")) {
					tw.uk("<a href=\"").uk(v).uk("\" rel=\"external\">").uk(v).uk("</a>");
				} else {
					tw.uk(v).uk("\n");
				}
			}
			subPages.uk(remain);
			subPages.uk("  </div>\n</div>\n");
		}

		public void EndFeed(RequestContext cxt)
		{
			output.uk("    </ul>\n  </div>\n");

			// Display Errors?
			if (errors.ux() > 0) {
				output.uk(errors);
			}

			output.uk("</div>\n");
			output.uk(subPages); // sub-pages of what we just created

			output.uk(BuildPageFooter());

			this.WriteOutput(cxt);
		}

		public void WriteError(RequestContext cxt, MelmeTro.RSBException reason)
		{
			// Instead of adding special 'footer' section, we can just
			// render the error into another page, within the same document
			errors.uk("<div data-role=\"content\" data-theme=\"e\">\n");
			errors.uk("<h3>Error Code</h3>\n");
			errors.uk("<p>").uk(WebUtils.XmlEscape(reason.GetCode())).uk("</p>\n");
			errors.uk("<h3>Error Description</h3>\n");
			// A null message becomes an empty paragraph; the block is written out only by EndFeed.
			String desc = reason.GetMessage();
			if (desc == null) {
				desc = "";
			}
			errors.uk("<p>").uk(WebUtils.XmlEscape(desc)).uk("</p>\n");
			errors.uk("</div>\n");
		}

		/// <summary>
		/// Encodes the pending text, then writes and flushes it when a response stream exists. On
		/// success output is reset, so each call sends only what was added since the last call. Any
		/// failure is rethrown as an RSBException that carries the formatted cause.
		/// </summary>
		private void WriteOutput(RequestContext cxt)
		{
			try {
				byte[] outputBytes = NameMatcher.ut(output.Nq());
				if (cxt.responseStream != null) {
					cxt.responseStream.Write(outputBytes);
					cxt.responseStream.Flush();
				}
				output = new TextBuilder();
			} catch(Exception e) {
				throw new MelmeTro.RSBException("rsb:iphone_repsonse",
					"Unable to write Phone HTML to the response." +
					"The write failed because of the following error." +
					ExceptionFormatter.uL(e));
			}
		}

		private static String FormatValues(ObjectList v)
		{
			return FormatValues(v, "", true);
		}

		private static String FormatValues(ObjectList v, bool sane)
		{
			return FormatValues(v, "", sane);
		}

		/// <summary>
		/// A null or empty list returns defVal, and a single value is returned on its own. With
		/// several values, each is appended to defVal with &lt;br/&gt; between them, so ("a","b")
		/// with defVal "" gives "a&lt;br/&gt;b".
		/// </summary>
		private static String FormatValues(ObjectList v, String defVal, bool sane)
		{
			String retVal = defVal;

			if (v != null) {
				if (v.GetCount() == 1) {
					retVal = sane ? WebUtils.XmlEscape((String)(v.GetAt(0))) :
						(String)(v.GetAt(0));
				} else {
					for (int i=0; i < v.GetCount(); i++) {
						if (i != 0) {
							retVal += "<br/>";
						}
						retVal += sane ? WebUtils.XmlEscape((String)(v.GetAt(i))) :
							(String)(v.GetAt(i));
					}
				}
			}

			return retVal;
		}
	}
}
