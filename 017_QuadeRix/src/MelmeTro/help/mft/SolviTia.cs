/*
 * Renders the help pages for six operations: dbListTables, dbListViews, dbNonQuery, dbQuery,
 * excelClose and excelCreate. Each page is its own sealed HelpPageBase subclass that also
 * implements IKeywordResolver. Each Exec follows one path: ask ContextFactory for an accessor, set
 * an X-Frame-Options header on its response when that accessor exists and the context's Depth() is
 * at most 1, then stream one fixed HTML block and two marker strings through
 * PrintElement.WriteOutput. The page classes declare no fields. ExecRSB hands the page to the
 * inherited ApplyContext, and GetRootKeyWord returns the page itself. The excelClose page also
 * nests two types that hold only fields.
 */
using System;
using System.Linq;
using System.IO;
namespace MelmeTro.help.mft
{
	using QuadeRix;

	// TOP(dbListTables_Rst)
	internal sealed class pg_op_dblisttables_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_dblisttables_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// The accessor is fetched fresh on every Exec call rather than stored on the page, so
			// each render sees whatever context is current at that moment; a null result is
			// handled by the condition below.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// The framing header is sent only when a current context exists and
			// ctxi.Format.Validity.Depth() returns 1 or less. In every other case the page still renders in
			// full, just without the header. A null context skips the response step, so the page
			// can also render outside a hosted request.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// The response is requested only inside this branch, so CreateResponse is never
				// called when the accessor is null or Depth() is above 1.
				IDirectoryWriter response = accessor.CreateResponse();
				// Set this header before any WriteOutput call. Once output has been flushed to
				// the client, headers can no longer be changed. SAMEORIGIN lets the help page be
				// framed only by pages from the same origin.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// One verbatim HTML block carries the whole page: the stylesheet links, the layout
			// table with an empty left column, the dbListTables heading, the parameter and output
			// lists, and the script tags. The relative ../ paths resolve against the URL the page
			// is served from, so serving it from another folder changes which files load.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>dbListTables</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Lists the tables in the database.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Required Parameters</h2>\r\r\n\r\n          <ul><li><b>conn</b>: The connection string or database URL.\r\n      </li><li><b>user</b>: The database username.\r\n      </li><li><b>password</b>: The database password.\r\n      </li></ul>\r\n          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>db:name</b>: The name of the table.\r\n  </li><li><b>db:type</b>: The type of the table.\r\n  </li><li><b>db:schema</b>: The schema to which the table belongs.\r\n  </li><li><b>db:catalog</b>: The catalog to which the table belongs.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The two markers are written as separate calls after the main block with nothing
			// between them, so they appear back to back at the very end of the output, after the
			// script tags.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Written last; any content meant to sit between the markers would need its own
			// WriteOutput call between this line and the one above.
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Passes this page and the given context to the inherited ApplyContext; Exec is not called
		/// directly from here.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }
	}

	// TOP(dbListViews_Rst)
	internal sealed class pg_op_dblistviews_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_dblistviews_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// As in the other pages, the accessor is looked up once per call and may be null; only
			// the header step depends on it.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// Same condition as the other help pages: a current context is required and
			// ctxi.Format.Validity.Depth() must be at most 1. Otherwise the framing header is skipped and
			// the page still renders.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// Obtained only after both checks pass, and not kept once the header is set.
				IDirectoryWriter response = accessor.CreateResponse();
				// Must stay ahead of the WriteOutput calls below, because headers cannot be
				// added after output has been sent.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// This block differs from the dbListTables page only in its heading and summary line;
			// the parameter and output lists are the same text. Each class holds its own copy of
			// the layout, so a change to the shared markup must be repeated in all six literals.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>dbListViews</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Lists the views in the database.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Required Parameters</h2>\r\r\n\r\n          <ul><li><b>conn</b>: The connection string or database URL.\r\n      </li><li><b>user</b>: The database username.\r\n      </li><li><b>password</b>: The database password.\r\n      </li></ul>\r\n          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>db:name</b>: The name of the table.\r\n  </li><li><b>db:type</b>: The type of the table.\r\n  </li><li><b>db:schema</b>: The schema to which the table belongs.\r\n  </li><li><b>db:catalog</b>: The catalog to which the table belongs.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// Same pair of markers as the other pages, again emitted after the full page block.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Same delegation as the other pages: this page and the context go to ApplyContext.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }
	}

	// TOP(dbNonQuery_Rst)
	internal sealed class pg_op_dbnonquery_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_dbnonquery_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Example: with a non-null accessor and Depth() returning 1, the header is set and the
			// page is written; with Depth() returning 2, only the HTML is written.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// The framing header depends on both a current context and ctxi.Format.Validity.Depth() being 1
			// or less. Rendering does not depend on either.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// Created only when the header is to be set; nothing else in Exec uses the
				// response.
				IDirectoryWriter response = accessor.CreateResponse();
				// This runs before the first WriteOutput below, which keeps the header ahead of
				// any page body.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Compared with the two listing pages, query is added to the required list and
			// enforceparameterizedquery to the optional list. The output section is a single db:*
			// entry because the output depends on the query text.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>dbNonQuery</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Executes a query against the database.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Required Parameters</h2>\r\r\n\r\n          <ul><li><b>conn</b>: The connection string or database URL.\r\n      </li><li><b>user</b>: The database username.\r\n      </li><li><b>password</b>: The database password.\r\n      </li><li><b>query</b>: The SQL query string.\r\n      </li></ul>\r\n          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.\r\n      </li><li><b>enforceparameterizedquery</b>: Enforce the parameterized verification for the SQL statement.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>db:*</b>: Output varies based upon the query.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The markers follow the page block, in the same order as on every other page.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Delegates to ApplyContext with this page and the context, like the other pages.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }
	}

	// TOP(dbQuery_Rst)
	internal sealed class pg_op_dbquery_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_dbquery_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Same per-call accessor lookup as the other pages; nothing caches it between renders.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// Because && short-circuits, a null accessor ends the test before Depth() is
			// evaluated. ctxi.Format.Validity is therefore only read when an accessor exists.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// As on the other pages, the response is requested only after both parts of the
				// condition hold.
				IDirectoryWriter response = accessor.CreateResponse();
				// Has to run before the WriteOutput calls, since headers cannot change once
				// output is flushed.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// This page has the longest option list of the six. It documents fromrow (default 0),
			// maxrows (default -1 for all results), returnrows with AUTO, YES or NO, numbered
			// paramname#/paramvalue# pairs, and transactionid. All of it is static text; no values
			// are taken from ctxi.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>dbQuery</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Executes a query against the database.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Required Parameters</h2>\r\r\n\r\n          <ul><li><b>conn</b>: The connection string or database URL.\r\n      </li><li><b>user</b>: The database username.\r\n      </li><li><b>password</b>: The database password.\r\n      </li><li><b>query</b>: The SQL query string.\r\n      </li></ul>\r\n          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>driver</b>: The JDBC driver class name. By default the Microsoft driver class name is used.\r\n      </li><li><b>enforceparameterizedquery</b>: Enforce the parameterized verification for the SQL statement.\r\n      </li><li><b>fromrow</b>: Number of rows to skip from start.\r\n        The default value is '0'.\r\n      </li><li><b>maxrows</b>: Maximum number of rows to return from the database. Set to -1 to get all results.\r\n        The default value is '-1'.\r\n      </li><li><b>returnrows</b>: Indicates whether this SQL statement returns rows. For instance, SELECT queries or a stored proecedure can return rows, but an update will not. This attribute defaults to AUTO.\r\n   \r\n              The allowed values are 'AUTO, YES, NO'.\r\n        The default value is 'AUTO'.\r\n      </li><li><b>paramname#</b>: Parameter names in the SQL statement.\r\n      </li><li><b>paramvalue#</b>: Parameter values in the SQL statement.\r\n      </li><li><b>transactionid</b>: The Id of the transaction.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>db:*</b>: Output varies based upon the query.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// Begin and end markers are emitted as a pair right after the page block.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Final write of Exec; nothing is written after this marker.
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Delegates to ApplyContext with this page and the context.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }
	}

	// TOP(excelClose_Rst)
	internal sealed class pg_op_excelclose_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_excelclose_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Looked up per call, as on every page here.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// The header is sent only under the same context and ctxi.Format.Validity.Depth() condition as
			// the other pages.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// Only reached when the accessor is non-null and Depth() is at most 1.
				IDirectoryWriter response = accessor.CreateResponse();
				// Set ahead of the first WriteOutput below so the header goes out with the page
				// rather than after it.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// Unlike the db pages, this block has no Required Parameters heading. handle is its
			// only optional parameter and success its only output attribute.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>excelClose</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Close an Excel connection.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>handle</b>: The handle for the Excel file.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>success</b>: True if the connection is closed successfully.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// Emitted after the page block, matching the other pages.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Last output of this Exec.
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Same delegation to ApplyContext as the other pages.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }

		/// <summary>
		/// Field-only holder with no methods, constructors or initializers. A new instance starts
		/// with every reference null, every number 0 and every flag false. All members are
		/// internal, so only code in the same assembly can set them.
		/// </summary>
		internal sealed class ExcelCloseState
		{
			/// <summary>
			/// Buffer and Payload are separate array references; nothing in this type ties one to
			/// the other or fills either.
			/// </summary>
			internal byte[] Buffer;
			internal byte[] Payload;
			/// <summary>
			/// Offset, Length and Position are plain ints with no checks, so nothing here keeps
			/// them non-negative or within either array's bounds. Code that indexes with them must
			/// check the range itself.
			/// </summary>
			internal int Offset;
			internal int Length;
			internal int Position;
			/// <summary>
			/// IsClosed and IsOpen are independent booleans, so this type does not stop both being
			/// true or both false at once; code that sets one has to keep the other in step.
			/// </summary>
			internal bool IsClosed;
			internal bool IsOpen;
			/// <summary>
			/// IsReady, IsDirty, IsReadOnly and IsBusy are also separate flags with no rule linking
			/// them; each starts false.
			/// </summary>
			internal bool IsReady;
			internal bool IsDirty;
			internal bool IsReadOnly;
			internal bool IsBusy;
			/// <summary>
			/// Name, Title, Path and Handle each hold one string, while Names holds an array; all
			/// start null.
			/// </summary>
			internal string Name;
			internal string Title;
			internal string[] Names;
			internal string Path;
			internal string Handle;
			/// <summary>
			/// Count is a standalone int, not tied to the length of Names or either byte array.
			/// </summary>
			internal int Count;
			/// <summary>
			/// StartTicks and EndTicks are two unrelated longs. Nothing here requires EndTicks to
			/// be at least StartTicks, so a difference taken from them can be negative, and both
			/// start at 0.
			/// </summary>
			internal long StartTicks;
			internal long EndTicks;
			/// <summary>
			/// Five separate CertificateRecord slots. This type has no linking or list logic
			/// joining Head, Middle, Tail, Last and Default, so any of them can be null or refer to
			/// the same object.
			/// </summary>
			internal CertificateRecord Head;
			internal CertificateRecord Tail;
			internal CertificateRecord Middle;
			internal CertificateRecord Last;
			internal CertificateRecord Default;
			/// <summary>
			/// Options and Info are single references of their own types, both null until assigned.
			/// </summary>
			internal VirtualFileHeader Options;
			internal EsidReply Info;
			/// <summary>
			/// The File-prefixed fields and KeyName/KeyFlag are further independent values that
			/// start as null, 0 or false.
			/// </summary>
			internal string FileLabel;
			internal int FileFlags;
			internal string FileWorkbook;
			internal bool FileFlag;
			internal string KeyName;
			internal bool KeyFlag;
		}

		/// <summary>
		/// Another type with only fields: four references, each null until assigned. Nothing here
		/// enforces that only one of Error and Result is set.
		/// </summary>
		internal sealed class ExcelCloseResult
		{
			internal RSBException Error;
			internal UntypedList Detail;
			internal NamespaceDeclaration Result;
			internal OperationInfo Handler;
		}
	}

	// TOP(excelCreate_Rst)
	internal sealed class pg_op_excelcreate_rst : HelpPageBase, IKeywordResolver
	{
		// ------------------------
		// CONSTRUCTOR PART -------
		// ------------------------
		public pg_op_excelcreate_rst() : base(null, null, null, "*") { }
		// ------------------------
		// RSB PART ---------------
		// ------------------------
		protected internal override void Exec(ScriptContext ctxi)
		{
			// Same lookup and same two-part condition as the other five pages.
			IFileAccessor accessor = ContextFactory.CreateWrapper();
			// Example: an accessor is present and Depth() returns 0, so the header is set; if the
			// accessor is null, Depth() is not called at all.
			if (accessor != null && ctxi.Format.Validity.Depth() <= 1)
			{
				// Requested only on this branch; the response is not used after the header is set.
				IDirectoryWriter response = accessor.CreateResponse();
				// Placed before the WriteOutput below so the header precedes the page body.
				response.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			// The sheet parameter is listed as required and documented with a default of 'sheet1'.
			// version, overwrite and columnnames are optional. The output section notes that the
			// sheet name reported back may differ from the one requested when names conflict.
			PrintElement.WriteOutput(new PrintElement("\r\n\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../../ui/common/css/help.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/tree.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shCore.css\" />\r\n<link rel=\"stylesheet\" type=\"text/css\" href=\"../lib/syntaxhighlighter/styles/shThemeDefault.css\" />\r\n\r\n<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" id=\"whlayout\">\r\n  <tr id=\"whcontent\"> \r\n        <td height=\"100%\" id=whleftcol width=\"1%\" style=\"min-width:290px;\">        \r\n      <div id='whsizer' style='width:280px;'>\r\n            \r\n      </div>\r\n    </td>\r\n        \r\n    <td > \r\n      <div id=whiframe>        \r\n                <div id=\"wrapper\">\r\n          <div id=\"content\">\r\n            <h1>excelCreate</h1>\r\n\r\n\r\n\r\n\r\r\n<p>Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.</p>\r\r\n\r\r\n<p>          \r\r\n<h2>Required Parameters</h2>\r\r\n\r\n          <ul><li><b>sheet</b>: The name of the Excel worksheet to create inside the workbook.\r\n        The default value is 'sheet1'.\r\n      </li></ul>\r\n          \r\r\n<h2>Optional Parameters</h2>\r\r\n\r\n          <ul><li><b>file</b>: The path to the Excel workbook.\r\n      </li><li><b>version</b>: The version of Excel you are using.\r\n   \r\n              The allowed values are 'AUTO, 95, 97-2003, 2007'.\r\n        The default value is 'AUTO'.\r\n      </li><li><b>overwrite</b>: Indicates whether to overwrite the file if it already exists.\r\n   \r\n              The allowed values are 'true, false'.\r\n        The default value is 'false'.\r\n      </li><li><b>columnnames</b>: Comma-separated list of column names if you are creating an empty spreadsheet, that is, not specifying 'feed'. Column names cannot contain whitespace.\r\n      </li></ul>\r\n    \r\r\n<h2>Output Attributes</h2>\r\r\n\r\n    <ul><li><b>file</b>: The name of the Excel workbook updated.\r\n  </li><li><b>sheet</b>: The name of the Excel worksheet to be created inside the workbook. May be different from the sheet specified if the name conflicts with one already existing.\r\n    </li></ul> </p>\r\r\n\r\n\r\n\r\n              </p>\r\n              <table style=\"width:450px;\"><tbody><tr><td>&nbsp;</td></tr></tbody></table>\r\n            </div>\r\n          </div>\r\n                  <table style=\"width:450px;\"><tr><td>&nbsp;</td></tr></table>\r\n      </div>\r\n    </td>\r\n  </tr></table>\r\n\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shCore.js\"></script> \r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushXml.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushPowerShell.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/syntaxhighlighter/scripts/shBrushCSharp.js\"></script>\r\n<script type=\"text/javascript\" src=\"../lib/help.js\"></script>\r\n  \r\n\r\n\r\n\r\n\r\n", false, false), ctxi);
			// The marker pair comes after the full page, as on every page in this namespace.
			PrintElement.WriteOutput(new PrintElement("<! -- BEGIN CONTENT -->", false, false), ctxi);
			// Final write of this Exec.
			PrintElement.WriteOutput(new PrintElement("<! -- END CONTENT -->", false, false), ctxi);
		}
		// ------------------------
		// SET STUFF --------------
		// ------------------------
		public HelpPageBase GetRootKeyWord() { HelpPageBase root = this; return root; }
		/// <summary>
		/// Passes this page and the context to the inherited ApplyContext, like the other five
		/// pages.
		/// </summary>
		public void ExecRSB(ScriptContext ctxi) { ApplyContext(this, ctxi); }
	}
}
