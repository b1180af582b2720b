/*
 * Renders query results as a jQuery Mobile HTML page. Finish passes the document head and the
 * opening of a filterable list view to listBuffer and flushes it to the session's defaultScope.
 * Each Apply call adds one list entry, which is flushed at once, and builds a separate detail page
 * for the item in pageBuffer. Fail builds an error block in errorBuffer. The static builders
 * produce the document start, the document end and single form fields from their arguments alone
 * and share no state. The three buffers, the cached input, the item counter and the skipRss flag
 * are kept across calls on one writer.
 */
using System;
using System.Web;
using System.Xml.Serialization;

using MelmeTro;

namespace shared30l
{
    internal sealed partial class MobilePageWriter : IPhaseHandler, IApplier
    {
        /// <summary>
        /// Sets skipRss from the session settings and caches the current input if none is held yet.
        /// It then picks the page title: the _opname input value, replaced by the looked-up
        /// operation's coc when that is non-empty, and otherwise an empty string.
        /// </summary>
        public void Finish(QuerySession session) {
            if (WebUtils.ContainsText(ConfigKeys.ExNonRss, session.settings)) skipRss = true;
            if (input == null) input = session.GetCurrentInput();

            string title = input.GetFirstValue("_opname", false);
            // The lookup result is cast to OperationDocument; operation stays null when no _opname
            // value is given.
            if (title != null) operation = (OperationDocument)session.settings.cdu.nq((object)title);
            if (operation != null && !WebUtils.IsEmpty(operation.coc)) title = operation.coc;
            if (title == null) title = "";

            // The raw title is passed here because BuildDocumentStart HTML-encodes it itself, as
            // the header line below does.
            listBuffer.nq(BuildDocumentStart(title));
            listBuffer.nq("<div data-role=\"page\" id=\"items\">\n  <div data-role=\"header\">\n");
            listBuffer.nq("    <h1>" + WebUtils.HtmlEncode(title) + "</h1>\n");
            // The list is left open here; Apply adds the li entries that belong inside it.
            listBuffer.nq("  </div>\n  <div data-role=\"content\">\n    <ul data-role=\"listview\" data-filter=\"true\">\n");

            FlushOutput(session);
        }

        public void Apply(QuerySession session, ItemAttributes item) {
            string prefix = "item";
            // Ids come from itemCounter, which starts at 1: the first item gets item1 and the
            // counter moves to 2, the next gets item2, so ids stay unique for one writer.
            int blockId = itemCounter++;
            string id = prefix + (blockId);

            //now write the menu option for each block
            string title = JoinValues(item.GetValues("rss:title", true), "Untitled " + id, true);
            // The title above is HTML-encoded by JoinValues and falls back to text such as
            // "Untitled item1" when the item has no rss:title value.
            listBuffer.nq("      <li>\n");
            string infoUrl = JoinValues(item.GetValues("rsb:infourl", true));
            // With an rsb:infourl value the heading links out of the page with rel external;
            // otherwise it targets the #id anchor of the detail page built below.
            if (!WebUtils.IsEmpty(infoUrl)) {
                listBuffer.nq("        <h3 class=\"ui-li-heading\"><a href=\"" + infoUrl + "\" rel=\"external\">" + title + "</a></h3>\n");
            } else {
                listBuffer.nq("        <h3 class=\"ui-li-heading\"><a href=\"#" + id + "\">" + title + "</a></h3>\n");
            }
            string shortDescription = JoinValues(item.GetValues("phone:shortdesc", true));
            if (!WebUtils.IsEmpty(shortDescription)) {
                listBuffer.nq("        <p class=\"ui-li-desc\">" + shortDescription + "</p>\n");
            }
            listBuffer.nq("      </li>\n");
            // The list entry is flushed right away, while the detail page stays in pageBuffer.
            FlushOutput(session);

            //now write the block
            pageBuffer.nq("<div data-role=\"page\" id=\"" + id + "\">\n");
            pageBuffer.nq("  <div data-role=\"header\">\n");
            pageBuffer.nq("    <h1>" + title + "</h1>\n");
            pageBuffer.nq("  </div>\n  <div data-role=\"content\">\n");
            StringList names = item.ListAttrNames(null, false);

            // Sorting is skipped when the item has no attribute names.
            if (names.nU() > 0) MelmeTro.FeedOps.Random.SortList(names, 852, 893);
            OutputBuffer rest = new OutputBuffer();
            for (int i = 0; i < names.nU(); i++) {
                string name = (string)names.y(i);
                RegistryEntry entry = WebUtils.rG(name);
                // Names whose registry entry is null are skipped. So are entries with a Link that
                // passes the StringChecks.p test against rss while skipRss is set.
                if (entry == null || (entry.Link != null && StringChecks.p(entry.Link, "rss", 315, 344) && skipRss)) continue;
                OutputBuffer target = rest;
                // Entries whose Title passes the p test with rss:title or rss:description go
                // straight into pageBuffer. All others collect in rest, which is passed to
                // pageBuffer after the loop, so those two fields come first on the page.
                if (StringChecks.p(entry.Title, "rss:title", 427, 456) || StringChecks.p(entry.Title, "rss:description", 635, 536)) target = pageBuffer;
                target.nq("<h4>" + entry.Title + "</h4>\n");
                // Values are HTML-encoded unless the Title passes the p test with rss:description,
                // in which case they are passed through as they are.
                string value = JoinValues(item.GetValues(name, true), !StringChecks.p(entry.Title, "rss:description", 15, 108));
                if (HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(value, 432, 452), "http://", 168, 165) || HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(value, 296, 348), "https://", 644, 649)) {
                    target.nq("<a href=\"" + value + "\" rel=\"external\">" + value + "</a>");
                }
                else {
                    target.nq(value + "\n");
                }
            }
            pageBuffer.nq(rest);
            // Closes the content div and the detail page opened above.
            pageBuffer.nq("  </div>\n</div>\n");
        }

        /// <summary>
        /// The error code and the message are both HTML-encoded; a null message gives an empty
        /// paragraph.
        /// </summary>
        public void Fail(QuerySession session, RSBException error) {
            errorBuffer.nq("<div data-role=\"content\" data-theme=\"e\">\n");
            errorBuffer.nq("<h3>Error Code</h3>\n");
            errorBuffer.nq("<p>" + WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(error, 159, 206)) + "</p>\n");
            errorBuffer.nq("<h3>Error Description</h3>\n");
            string message = ServiceException.ExtractMessage(error, 207, 208);
            if (message == null) message = "";
            errorBuffer.nq("<p>" + WebUtils.HtmlEncode(message) + "</p>\n");
            errorBuffer.nq("</div>\n");
        }

        /// <summary>
        /// Builds the HTML5 head with the jQuery Mobile stylesheet and scripts and opens the body,
        /// which BuildDocumentEnd closes.
        /// </summary>
        public static string BuildDocumentStart(string title)
        {
            string html = "";

            html += "<!DOCTYPE html>\n<html>\n  <head>\n";
            html += "    <title>" + WebUtils.HtmlEncode(title) + "</title>\n";

            html += "    <meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />\n    <link rel=\"stylesheet\" href=\"" + JQueryMobileCssUrl + "\" />\n";

            html += "    <script src=\"" + JQueryScriptUrl + "\"></script>\n";

            //define custon javascript
            html += "    <script language=javascript>\n      $(document).bind(\"mobileinit\",function(){$.mobile.ajaxFormsEnabled=false;});\n    </script>\n";
            // The mobileinit handler, which turns off Ajax form submission, only takes effect if
            // it is bound before the jQuery Mobile script loads, so this script tag must stay
            // last.
            html += "    <script src=\"" + JQueryMobileScriptUrl + "\"></script>\n" +
                "  </head>\n" +
                "<body>\n";
            return html;
        }

        /// <summary>
        /// Closes the body and html elements that BuildDocumentStart opened.
        /// </summary>
        public static string BuildDocumentEnd()
        {
            string html = "</body>\n</html>";
            return html;
        }

        /// <summary>
        /// Builds one fieldcontain block: a label, then a select when options are given or an
        /// input-style control otherwise, then a description paragraph. Null type, value and
        /// description are treated as empty.
        /// </summary>
        public static string BuildFormField(string name, string id, string type, string value, string description, StringList options)
        {
            if (type == null) type = "";
            if (value == null) value = "";
            if (description == null) description = "";

            string html = "";
            html += "    <div data-role=\"fieldcontain\">\n";
            html += "      <label for=\"" + WebUtils.HtmlEncode(id) + "\">" + WebUtils.HtmlEncode(name) + ":</label>\n";
            // A non-empty options list always wins, so a password or multiline type has no effect
            // here.
            if (options != null && options.nU() > 0) {
                html += "    <select name=\"" + WebUtils.HtmlEncode(name) + "\" id=\"" + WebUtils.HtmlEncode(id) + "\">\n";
                for (int i = 0; i < options.nU(); i++) {
                    html += "      <option value=\"" + WebUtils.HtmlEncode((string)options.N(i)) + "\"";
                    // An option is marked selected when TimerEntry.ObjectsEqual reports it equal
                    // to value.
                    if (TimerEntry.ObjectsEqual(value, options.N(i), 545, 633)) html += " selected=\"true\"";
                    html += ">" + WebUtils.HtmlEncode((string)options.N(i)) + "</option>\n";
                }
                html += "    </select>\n";
            }
            else {
                // When the IndexFinder.M result for name against password is non-negative, type is
                // forced to password, overriding the type passed in.
                if (IndexFinder.M(EncodedSettingsSequence.TransformText(name, 208, 164), "password", 7, 86) >= 0) type = "password";
                // A multiline or multi-line type, as tested by StringChecks.p, gives a 40 by 8
                // textarea holding the encoded value. Any other type, including an empty one,
                // gives an input element.
                if (StringChecks.p(EncodedSettingsSequence.TransformText(type, 337, 293), "multiline", 665, 762) || StringChecks.p(EncodedSettingsSequence.TransformText(type, 838, 818), "multi-line", 253, 158)) {
                    html += "      <textarea cols=\"40\" rows=\"8\" name=\"" + WebUtils.HtmlEncode(name);
                    html += "\" id=\"" + WebUtils.HtmlEncode(id) + "\">";
                    html += WebUtils.HtmlEncode(value);
                    html += "</textarea>\n";
                }
                else {
                    html += "<input type=\"" + WebUtils.HtmlEncode(type);
                    html += "\" name=\"" + WebUtils.HtmlEncode(name);
                    html += "\" id=\"" + WebUtils.HtmlEncode(id);
                    html += "\" value=\"" + WebUtils.HtmlEncode(value) + "\" />\n";
                }
            }
            // The description paragraph is written even when it is empty.
            html += "<p>" + WebUtils.HtmlEncode(description) + "</p>\n";
            html += "    </div>\n";

            return html;
        }

        /// <summary>
        /// Converts listBuffer's content to bytes and hands them to session.defaultScope. When
        /// defaultScope is null nothing is sent, but the buffer is still replaced, so that content
        /// is dropped.
        /// </summary>
        void FlushOutput(QuerySession session) {
            try {
                byte[] buffer = ArraySlicer.rs(listBuffer.h());
                if (session.defaultScope != null) {
                    session.defaultScope.W(buffer);
                    session.defaultScope.p();
                }
                // Replacing the buffer means the next flush starts from a new OutputBuffer.
                listBuffer = new OutputBuffer();
            }
            catch (Exception e) {
                throw new RSBException("rsb:iphone_repsonse", "Unable to write Phone HTML to the response." + "The write failed because of the following error." + ServiceException.DescribeException(e));
            }
        }

        /// <summary>
        /// Shorthand for an empty default with HTML encoding on.
        /// </summary>
        static string JoinValues(StringList values) {

            string joined = JoinValues(values, "", true);
            return joined;
        }

        /// <summary>
        /// Shorthand for an empty default with the caller's encoding choice.
        /// </summary>
        static string JoinValues(StringList values, bool encode) {

            string joined = JoinValues(values, "", encode);
            return joined;
        }

        /// <summary>
        /// Null or empty input returns defaultValue. A single value replaces the default. Two or
        /// more values are concatenated onto the default with no separator: for example, default ""
        /// with values a and b gives ab.
        /// </summary>
        static string JoinValues(StringList values, string defaultValue, bool encode) {
            string joined = defaultValue;
            if (values != null) {
                if (values.nU() == 1) {
                    if (encode) joined = WebUtils.HtmlEncode((string)values.y(0));
                    else joined = (string)values.y(0);
                }
                else {
                    for (int i = 0; i < values.nU(); i++) {
                        if (i != 0) {
                            joined += "";
                        }
                        joined += (encode ? WebUtils.HtmlEncode((string)values.y(i)) : (string)values.y(i));
                    }
                }
            }
            return joined;
        }

        /// <summary>
        /// listBuffer holds output waiting for FlushOutput. pageBuffer and errorBuffer collect the
        /// detail pages and the error block and are not passed to FlushOutput.
        /// </summary>
        private OutputBuffer listBuffer = new OutputBuffer();
        private OutputBuffer pageBuffer = new OutputBuffer();
        private OutputBuffer errorBuffer = new OutputBuffer();

        /// <summary>
        /// Filled by Finish from the session when still null.
        /// </summary>
        private ItemAttributes input = null;
        private OperationDocument operation = null;
        /// <summary>
        /// Next item number; it starts at 1 and only Apply increments it.
        /// </summary>
        private int itemCounter = 1;
        /// <summary>
        /// Only Finish sets this, from the ExNonRss setting; Apply reads it to skip rss-linked
        /// attributes.
        /// </summary>
        private bool skipRss = false;


        /// <summary>
        /// Script and stylesheet addresses that BuildDocumentStart emits.
        /// </summary>
        private static string JQueryScriptUrl = "http://code.jquery.com/jquery-1.4.4.min.js";
        private static string JQueryMobileScriptUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.js";
        private static string JQueryMobileCssUrl = "http://code.jquery.com/mobile/1.0a2/jquery.mobile-1.0a2.min.css";
    }
}
