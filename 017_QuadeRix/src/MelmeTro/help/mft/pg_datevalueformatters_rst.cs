/*
 * Serves a static help page that documents the date formatters used in attribute expressions of
 * the form \[rss:attr | name(...)\], from compare through year, with the parameters each accepts.
 * Exec does all the work. It fetches a file accessor and sets a same-origin framing header only
 * when an accessor exists and the format depth allows it. It then writes the page body and two
 * marker strings to the ScriptContext through PrintElement.WriteOutput. GetRootKeyWord returns the
 * page object itself, and ExecRSB forwards the page and the context to HelpPageBase.ApplyContext.
 * The class has no fields, so it keeps no state of its own between calls.
 */
namespace MelmeTro.help.mft{
    /// <summary>
    /// Sealed and internal, with no fields. It extends HelpPageBase for the Exec override and
    /// implements IKeywordResolver. Its three methods have the same code as those of the connector
    /// and EDIFACT pages in this folder; only the HTML literal written by Exec differs.
    /// </summary>
    internal sealed class pg_datevalueformatters_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {

		/// <summary>
		/// Passes null for the first three base arguments and "*" for the fourth. Nothing else is
		/// initialized here, so the object carries only what the base constructor sets up from
		/// these four values.
		/// </summary>
		public pg_datevalueformatters_rst() : base(null, null, null, "*") {

		}

		/// <param name="ctxi">Provides information about the context of the current
		/// request to MelmeTro Server.</param>
		protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
			// CreateWrapper is called fresh on each Exec, and its result may be null. In that case
			// only the header step is skipped: the body writes below take ctxi alone and never
			// touch the accessor, so the page content is the same either way.
			QuadeRix.IFileAccessor accessor = QuadeRix.ContextFactory.CreateWrapper();
			// The header is set only when there is an accessor and Validity.Depth() returns at most 1. For
			// any other value the body goes out without it.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1) {
			// This line is reached only when both conditions hold. Because && short-circuits,
			// Validity.Depth() is not evaluated at all when the accessor is null. Example: an
			// accessor with depth 0 or 1 reaches here, while an accessor with depth 2, or a null
			// accessor at any depth, does not.
			QuadeRix.IDirectoryWriter writer = accessor.CreateResponse();
			// The header is the standard X-Frame-Options value SAMEORIGIN, which limits framing of
			// this response to pages from the same origin. It is the only header this method sets,
			// and the writer is not used again after this line.
			writer.SetHeader("X-Frame-Options", "SAMEORIGIN");
			} // if
			// One PrintElement carries the full document: shared stylesheet links, the whlayout
			// table, the Date Formatters heading with one section per formatter, and then the
			// script includes. The C# escape \\[ yields a single backslash. A source literal such
			// as \\[rss:attr | day(\\[inputformat\\])\\] therefore reaches the page as \[rss:attr
			// | day(\[inputformat\])\], and changing the escapes changes the syntax readers see. A
			// new formatter needs its own h2 heading and parameter list inside this literal,
			// placed before the closing paragraph and layout tags, so the surrounding table and
			// div nesting stays balanced.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
				"\r\n" +
				"\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n" +
				"<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n" +
				"\r\n" +
				"<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n" +
				"  <tr id=\"whcontent\"> \r\n" +
				"        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n" +
				"      <div id='whsizer' style='width:280px;'>\r\n" +
				"            \r\n" +
				"      </div>\r\n" +
				"    </td>\r\n" +
				"        \r\n" +
				"    <td > \r\n" +
				"      <div id=whiframe>        \r\n" +
				"                <div id=\"wrapper\">\r\n" +
				"          <div id=\"content\">\r\n" +
				"            <h1>Date Formatters</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>\\[rss:attr | compare(\\[value\\]\\[, inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns a signed number indicating the relative values of dates represented by the attribute value and parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional string representation of the date that will be compared with the attribute value. Default is now.\r\n" +
				"                        </li><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | date(\\[outputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the current system date and time in the format specified by the parameter if one was provided.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T long time pattern), file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | dateadd(\\[interval\\]\\[, integer_value\\]\\[, outputformat\\]\\[, inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns a string value of the datetime that results from adding the specified number interval (a signed integer) to the specified date part of the date.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>interval</b>: The optional interval you want to add.  Specify year, month, day, hour, minute, second, or millisecond.\r\n" +
				"                        </li><li><b>value</b>: The optional number of intervals you want to add. Can either be positive for dates in the future or negative for dates in the past.\r\n" +
				"                        </li><li><b>outputformat</b>: The optional output format specifier. Valid specifiers include d(short date pattern), D(long date pattern), f(long date/short time pattern), F(long date/time pattern), g(general short date/time pattern), G(general short date/long time pattern), r or R(RFC1123 pattern), s(sortable date/time pattern), t(short time pattern), T(long time pattern), file(Windows file time), MM/dd/yy, etc.\r\n" +
				"                        </li><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | datediff(\\[interval\\]\\[, value\\]\\[, inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the difference (in units specified by the first parameter) between now and the date specified by the second parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>interval</b>: The optional interval you want the result in. Specify day, hour, minute, second, or millisecond.\r\n" +
				"                        </li><li><b>value</b>: The optional string representation of the date to compare with attribute value. Default is now.\r\n" +
				"                        </li><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | day(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the day component, expressed as a value between 1 and 31, of the date represented by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | dayofweek(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the day of week for the date represented by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | dayofyear(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the day of year expressed as a value between 1 and 366 for the date represented by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | filetimenow()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the date and time for the current system file time.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr |  fromfiletime(\\[outputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Converts a valid file time to a valid datetime value formatted as specified by the parameter if one was provided.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional output format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | isleap(\\[ifleap\\]\\[, ifnotleap\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifleap) if the 4-digit year represented by the attribute value is a leap year, false (or ifnotleap) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>ifleap</b>: The optional value returned if the attribute value is a leap year.\r\n" +
				"                        </li><li><b>ifnotleap</b>: The optional value returned if the attribute value is not a leap year.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | month(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the month component expressed as a value between 1 and 12 of the date represented by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | now(\\[outputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the current system date and time in the format specified by the parameter if one was provided.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T long time pattern), file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr |  todate(\\[outputformat\\]\\[,inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the date specified by the attribute value formatted as specified by the parameter if one was provided.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional output format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                        </li><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr |  tofiletime(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Converts a valid datetime to a valid file time value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | tomonth()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the name of the month for the numeric value specified by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr |  toutc(\\[outputformat\\]\\[, inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the date specified by the attribute value converted to UTC and formatted as specified by the outputformat parameter if one was provided.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern), g (general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), and file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | utcnow(\\[outputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the current system UTC date and time.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>outputformat</b>: The optional format specifier. Valid specifiers include d (short date pattern), D (long date pattern), f (long date/short time pattern), F (long date/time pattern),  g(general short date/time pattern), G (general short date/long time pattern), r or R (RFC1123 pattern), s (sortable date/time pattern), t (short time pattern), T (long time pattern), file (Windows file time), MM/dd/yy, etc.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | weekday(\\[inputformat\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the day of the week as an integer where Monday is 0 and Sunday is 6.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul> \r\n" +
				"      \r\r\n" +
				"<h2>\\[rss:attr | year()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the year component of the date represented by the attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>inputformat</b>: The optional input format specifier. Default is autodetected.\r\n" +
				"                    </li></ul></p>\r\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"              </p>\r\n" +
				"              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n" +
				"            </div>\r\n" +
				"          </div>\r\n" +
				"                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n" +
				"      </div>\r\n" +
				"    </td>\r\n" +
				"  </tr></table>\r\n" +
				"\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n" +
				"<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n" +
				"  \r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n", false, false), ctxi);
			// Starts the marker pair. It is written only after the body literal above has gone
			// through WriteOutput, so in the output it appears after the page scripts, not around
			// the formatter sections.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Closes the marker pair straight after it. Any content meant to fall between the
			// markers would need a WriteOutput call placed between these two lines.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<! -- END CONTENT -->", false, false), ctxi);
        } // Exec

        /**
         * <b>Summary:   </b>Returns a reference to this object.
         * <br><b>Scope:     </b>public
         * @return A reference to the HelpPageBase object to which this method belongs.
         **/
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            // Assigning this to a HelpPageBase local is only an upcast; the method never builds or
            // looks up another object.
            QuadeRix.HelpPageBase page = this;
            // Returns the same reference on every call, so two calls on one page give identical
            // objects.
            return page;
        } // GetRootKeyWord

        /**
         * <b>Summary:   </b>Processes RSB code.
         * <br><b>Scope:     </b>public
         * @param ctxi Provides information about the context of the current request to MelmeTro
         * Server.
         **/
        public void ExecRSB(QuadeRix.ScriptContext
                ctxi){
            // Leaves all processing to the static ApplyContext, passing this page and the
            // unchanged context. It writes nothing itself and does not invoke Exec directly.
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        } // ExecRSB

    } // pg_datevalueformatters_rst

}
