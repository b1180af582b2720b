/*
 * Serves a fixed help page that documents the math, comparison and boolean value formatters
 * written as [rss:attr | ...] expressions. Exec first asks ContextFactory for a wrapper and may
 * set a frame header through it. It then writes one large HTML block, followed by two marker
 * strings, all to the same ScriptContext. The class also acts as an IKeywordResolver: it names
 * itself as the root keyword and hands itself and the context to HelpPageBase.ApplyContext.
 * Nothing is stored between calls, so every Exec writes the same body.
 */
using System;
using System.Web;
using QuadeRix;

namespace MelmeTro.help.mft
{
	// MelmeTro.help.mft.pg_mathvalueformatters_rst
	internal sealed class pg_mathvalueformatters_rst : HelpPageBase, IKeywordResolver
	{
	
		/// <summary>
		/// Takes no arguments, so the page can be created with no setup. It passes three nulls and
		/// "*" to the HelpPageBase constructor, which decides what they mean. The class is sealed,
		/// so this constructor call and the Exec override are final for this page.
		/// </summary>
		public pg_mathvalueformatters_rst() : base(null, null, null, "*") {}
	
		/// <summary>
		/// Builds one response in a fixed order: the optional frame header, then the page body,
		/// then the two markers. The header step sits ahead of the first WriteOutput, so the header
		/// is set before any body text is written. Every stylesheet and script path in the body is
		/// relative, such as ../../ui/common/css/help.css. Browsers resolve these against the
		/// page's own URL, so serving the page from another folder depth breaks its styling and
		/// scripts.
		/// </summary>
		protected internal override void Exec( ScriptContext ctxi)
		{
			// A null wrapper is an expected case. Because && short-circuits, Validity.Depth() is
			// then never called, no header is set, and the page body is still written. Example:
			// with a wrapper, a Depth() of 0 or 1 sets the header, while 2 skips it.
			IFileAccessor vx=ContextFactory.CreateWrapper();
			// The frame header is sent only when a wrapper exists and Validity.Depth() returns 1 or less.
			// In every other case the page is served without it.
			if ((vx != null && ctxi.Format.Validity.Depth() <= 1))
			{
				// CreateResponse is called only on the header path, so pages served without the
				// header never ask the wrapper for a response object. vv is used for this one call
				// and not kept.
				IDirectoryWriter vv=vx.CreateResponse();
				// With SAMEORIGIN, browsers show this page inside a frame or iframe only when the
				// framing page has the same origin, and refuse other framing. The header name and
				// value are plain literals here and in each sibling page, so a change has to be
				// repeated in every one of them.
				vv.SetHeader( "X-Frame-Options", "SAMEORIGIN");
			}
			// Writes the whole page in one call: stylesheet links, a layout table with an empty
			// left sizer column, the formatter sections, and then the script tags. In this C#
			// literal \\[ yields a backslash followed by a bracket, so the HTML contains
			// \[rss:attr | abs()\] as written. Several entries share identical wording:
			// add/mathadd, div/divide, greaterthan/isgreater, lessthan/isless, mathmod/modulus,
			// mathpow/pow, rand/random, mathround/round and mathsub/subtract. A change to one
			// description usually belongs in its twin as well.
			PrintElement.WriteOutput(new PrintElement("\r\n" +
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
				"            <h1>Math Formatters</h1>\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\n" +
				"\r\r\n" +
				"<p>\r\r\n" +
				"<h2>\\[rss:attr | abs()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the absolute value of the numeric attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | add(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the sum of the numeric attribute value and the value specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to add to the specified attribute value. Default is 1.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | and(value)\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the AND of two values.  The values provided on each side must be 1/0, yes/no or true/false.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The boolean value to compare by.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | ceiling()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the smallest integer greater than or equal to a numeric attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | div(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the result of dividing the numeric attribute value by the specified value of the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to divide the numeric attribute value by. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | divide(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the result of dividing the numeric attribute value by the specified value of the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to divide the numeric attribute value by. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | floor()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the largest integer less than or equal to the numeric attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | greaterthan(value\\[, ifgreater\\]\\[, ifnotgreater\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifgreater) if the attribute value is greater than the parameter value, false (or ifnotgreater) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The numeric value to compare with the attribute value.\r\n" +
				"                        </li><li><b>ifgreater</b>: The optional value returned if the attribute value is greater than the parameter value.\r\n" +
				"                        </li><li><b>ifnotgreater</b>: The optional value returned if the attribute value is not greater than the parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | isbetween(integer_lowvalue, integer_highvalue\\[, ifbetween\\]\\[, ifnotbetween\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifbetween) if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value, false (or ifnotbetween) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>lowvalue</b>: The lower bound of the range to check.\r\n" +
				"                        </li><li><b>highvalue</b>: The higher bound of the range to check.\r\n" +
				"                        </li><li><b>ifbetween</b>: The optional value returned if the attribute value is greater than or equal to the first parameter value and less than or equal to the second parameter value.\r\n" +
				"                        </li><li><b>ifnotbetween</b>: The optional value returned if the attribute value is less than the first parameter value or greater than the second parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | isequal(value\\[, ifequal\\]\\[, ifnotequal\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifequal) if the attribute value is equal to the parameter value, false (or ifnotequal) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The numeric value to compare with the attribute value.\r\n" +
				"                        </li><li><b>ifequal</b>: The optional value returned if the attribute value is equal to the parameter value.\r\n" +
				"                        </li><li><b>ifnotequal</b>: The optional value returned if the attribute value is not equal to the parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | isgreater(value\\[, ifgreater\\]\\[, ifnotgreater\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifgreater) if the attribute value is greater than the parameter value, false (or ifnotgreater) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The numeric value to compare with the attribute value.\r\n" +
				"                        </li><li><b>ifgreater</b>: The optional value returned if the attribute value is greater than the parameter value.\r\n" +
				"                        </li><li><b>ifnotgreater</b>: The optional value returned if the attribute value is not greater than the parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | isless(value\\[, ifless\\]\\[, ifnotless\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifless) if the attribute value is less than the parameter value, false (or ifnotless) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The numeric value to compare with the attribute value.\r\n" +
				"                        </li><li><b>ifless</b>: The optional value returned if the attribute value is less than the parameter value.\r\n" +
				"                        </li><li><b>ifnotless</b>: The optional value returned if the attribute value is not less than the parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | lessthan(value\\[, ifless\\]\\[, ifnotless\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns true (or ifless) if the attribute value is less than the parameter value, false (or ifnotless) otherwise.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The numeric value to compare with the attribute value.\r\n" +
				"                        </li><li><b>ifless</b>: The optional value returned if the attribute value is less than the parameter value.\r\n" +
				"                        </li><li><b>ifnotless</b>: The optional value returned if the attribute value is not less than the parameter value.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | mathadd(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the sum of the numeric attribute value and the value specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to add to the specified attribute value. Default is 1.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | mathmod(value)\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the modulus of the numeric attribute value divided by the specified parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The number to divide the attribute value by.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | mathpow(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the numeric attribute value raised to the power specified by the parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional power to raise the attribute value to. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | mathround(\\[integer_value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the numeric attribute value rounded to the number of decimal places specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional number of decimal places. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | mathsub(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the difference between the numeric attribute value and the value specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to subtract the attribute value by.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | modulus(value)\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the modulus of the numeric attribute value divided by the specified parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The number to divide the attribute value by.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | multiply(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the result of multiplying the numeric attribute value with the specified value of the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to multiply the numeric attribute value by. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | or(value)\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the OR of two values.  The values provided on each side must be 1/0, yes/no or true/false.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The boolean value to compare by.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | pow(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the numeric attribute value raised to the power specified by the parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional power to raise the attribute value to. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | rand(\\[integer_value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns a random integer between 0 and the parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional value that limits the highest possible random integer. Default is 100.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | random(\\[integer_value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns a random integer between 0 and the parameter value.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional value that limits the highest possible random integer. Default is 100.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | round(\\[integer_value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the numeric attribute value rounded to the number of decimal places specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional number of decimal places. Default is 2.\r\n" +
				"                    </li></ul> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | sqrt()\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the square root of the numeric attribute value.</p>\r\r\n" +
				"\r\r\n" +
				"<p> \r\n" +
				"                \r\r\n" +
				"<h2>\\[rss:attr | subtract(\\[value\\])\\]</h2>\r\r\n" +
				"</p>\r\r\n" +
				"\r\r\n" +
				"<p>                Returns the difference between the numeric attribute value and the value specified by the parameter.</p>\r\r\n" +
				"\r\r\n" +
				"<p>                    <ul><li><b>value</b>: The optional numeric value to subtract the attribute value by.\r\n" +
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
			// Runs only after the main block has been written, so this marker comes after the
			// closing script tags rather than inside the content div. It uses the same two false
			// flags as the main block.
			PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Written right after the BEGIN marker with no call between them, so the two markers
			// enclose nothing. Any page text added between these two calls would land after the
			// scripts, at the very end of the output.
			PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
		}
	
		/// <summary>
		/// The page reports itself as its own root keyword. A caller asking for the root gets this
		/// same instance back, and no other object is created or looked up.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			return this;
		}
	
		/// <summary>
		/// Writes no output of its own. It defers entirely to the shared static
		/// HelpPageBase.ApplyContext, passing this page and the incoming context.
		/// </summary>
		public void ExecRSB( ScriptContext ctxi)
		{
			// Passing this, rather than a new instance, means ApplyContext works on the same page
			// object that Exec and GetRootKeyWord use.
			HelpPageBase.ApplyContext(this, ctxi);
		}
	} // End of pg_mathvalueformatters_rst
}
