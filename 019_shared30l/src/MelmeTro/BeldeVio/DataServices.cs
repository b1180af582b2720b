/*
 * Serves OData-style requests over a set of tables, choosing the action from the request path and
 * HTTP method. Exec is the single entry point. It stores the context, builds the table allow-list
 * and resolves the container, schema, path and query. It then lists the entity sets, emits a
 * metadata document, runs a modelling script, or dispatches to a per-table read, insert, update or
 * delete. process_configInit fills the entity map Operations from a provider, from operation/name
 * inputs or from a folder listing, and the two callback classes apply the same allow-list while
 * collecting. GetOneRow turns the select, filter, orderby and top options into a SELECT whose
 * filter constants travel as parameters.
 */
using System;
using System.Text.RegularExpressions;

using MelmeTro;
using MelmeTro.TimerOps;
using shared30l;

namespace MelmeTro.BeldeVio {
	public partial class DataServices : RSBOperation {

		/// <summary>
		/// Access bits tested against accesslevel with a bitwise AND. For example, accesslevel 3 (1
		/// + 2) allows POST and GET, 12 allows only PUT/MERGE and DELETE, and the declared default
		/// of 0 allows none of them.
		/// </summary>
		private const int DEF_POST = 1;
		private const int DEF_GET = 2;
		private const int DEF_PUT = 4;
		private const int DEF_DELETE = 8;

		/// <summary>
		/// Allows only word characters, dots and asterisks. Because of the * quantifier an empty
		/// string matches, and CheckName skips null, so only names containing other characters such
		/// as spaces, quotes or semicolons are rejected.
		/// </summary>
		private static readonly Regex SafeName = new Regex(@"^[\w\.\*]*$");
		/// <summary>
		/// Matches one ORDER BY term: a dotted name, then an optional asc or desc in any case, with
		/// surrounding spaces allowed. For example ' Price desc' matches but 'Price; x' fails.
		/// </summary>
		private static readonly Regex OrderByItem = new Regex(@"^\s*[\w\.]+(\s+(asc|desc))?\s*$", RegexOptions.IgnoreCase);

		/// <summary>
		/// Container name taken from the running block's info in Exec, with ConfigKeys.DbName as
		/// the fallback when none is found.
		/// </summary>
		string mycontainer = null;
		/// <summary>
		/// Replaced in Exec by the block's default prefix before process_configInit resolves it
		/// into the folder listing's filePrefix.
		/// </summary>
		string scriptname = "db.rsd";
		string schema = null;
		/// <summary>
		/// Set by process_tables for a lone "*" tables entry; while true, the tables list is never
		/// consulted.
		/// </summary>
		bool everything = false;
		FeedList tables = new FeedList();
		/// <summary>
		/// Maps each exposed entity name to the script that models it, or to an empty string for
		/// provider tables. It is rebuilt by process_configInit, which must run before
		/// GetTableInformation, CreateService or CreateMetaDataDoc read it.
		/// </summary>
		AttributeMap Operations = new AttributeMap();

		RSBContext ctx = null;
		ItemAttributes OsdConfig = null;
		QuerySession rsb;
		/// <summary>
		/// Output format in effect before Exec switches to OData; CreateService reads it to decide
		/// whether an rss feed was requested.
		/// </summary>
		string requestedFormat = null;
		
		public DataServices() {
		}

		/// <summary>
		/// Documents the inputs Exec reads: connection, providerprefix, accesslevel, tables,
		/// operation and name, plus the path and query of the request.
		/// </summary>
		public string Info() {
			return RandomSource.JoinParts(
			    "<rsb:info desc='Sets the data model for the entities as EDM enabling ADO.NET data services operations (ODATA).'>",
			    ScriptHelpers.RsbNamespaceDeclaration,
				"<input name=connection desc='The connection string.' default=''/>" +
				"<input name=providerprefix desc='The provider ops prefix.' default='' />" +
				"<input name=accesslevel desc='The access level of the user.' default='0'/>" +
				"<input name=tables# desc='The allowed tables.' default='*'/>" +
				"<input name=osd:path desc='The request path info which is available from the MelmeTro engine automatically when used within a web-server. e.g. db.rsd/Customers(&apos;John&apos;). It is used to interpret the operation requested.' default=''/>" +
				"<input name=osd:query desc='The request query info which is available from the MelmeTro engine when used within a web-server.' default=''/>" +
				"<input name=operation# desc='The name of a script or operation that should be modelled as a table.  If no operations are specified, all the scripts in the current folder will be exposed as tables.' default='' />" +
				"<input name=name# desc='The name given to the table modelled by the operation specfified in operation. The names are required if operation is specified.' default='' />" +
				"</rsb:info>", 152, 237);
		}

		public void Exec(RSBContext ctx) {
			
			// Get reference to the engine session
			rsb = ((RssScriptContext)ctx).GetContext();
			// Saved before the next line overwrites the format, because CreateService later needs
			// the format the caller asked for.
			requestedFormat = rsb.GetSettings().M;
			rsb.GetSettings().M = ConfigKeys.Odata;
			OsdConfig = rsb.GetCurrentInput();
			
			// Keep a ref to the context
			this.ctx = ctx;

			// Must follow the assignment of this.ctx, since process_tables reads the field. It
			// must also come before any process_configInit call, which hands everything and tables
			// to the listing callbacks.
			process_tables();

			// Get Parameters
			string providerprefix = ctx.GetInput("providerprefix");
			int accesslevel = ODataQueryWriter.ParseInt(ctx.GetInput("accesslevel"), 826, 864);

			// First Get the access control info
			var block = (ScriptBlock)rsb.GetSettings().cdt.nB();
			mycontainer = block.GetInfo().coc;
			scriptname = block.GetDefaultPrefix();

			// When the block info gives no container name, the configured database name is used,
			// so odata:container and odata:schema are still filled below.
			if (mycontainer == null || StringChecks.p(mycontainer, "", 485, 390)) {
				mycontainer = ConfigKeys.DbName;
			}

			schema = CryptoParameters.ConcatStrings(mycontainer, "Schema", 1021, 994);

			OsdConfig.SetValue("odata:container", mycontainer);
			OsdConfig.SetValue("odata:schema", schema);

			// An explicit odata:path input wins. The request context is consulted only when that
			// input is missing; its GetSource supplies the path, while GetTarget below supplies
			// the query.
			string path = OsdConfig.GetFirstValue("odata:path", true);
			if ((path == null || StringChecks.p(path, "", 962, 929)) && RequestContextFactory.CreateRequestContext() != null) {
				IAttributeSet item = RequestContextFactory.CreateRequestContext().MW();
				path = item.GetSource();
			}

			var query = OsdConfig.GetFirstValue("odata:query", true);
			if ((query == null || StringChecks.p(query, "", 508, 415)) && RequestContextFactory.CreateRequestContext() != null) {
				IAttributeSet item = RequestContextFactory.CreateRequestContext().MW();
				query = item.GetTarget();
			}

			// With no path the request targets the service root, which lists the entity sets and
			// needs the GET bit.
			if (path == null || StringChecks.e(path, 1008, 915) <= 0) {
				// User is getting the database itself
				// The usage is db.rsd

				if ((accesslevel & DEF_GET) != DEF_GET)
					throw new RSBException("dataservices", "This action is not supported or allowed.");

				// Prepare the list of tables
				process_configInit(ctx);

				// Build a service with the info
				CreateService();
				return;
			}

			// Or the user is getting the service document for the database?
			// The usage is db.rsd/$metadata
			if (IndexFinder.M(EncodedSettingsSequence.TransformText(path, 701, 713), "$metadata", 212, 133) > -1) {

				if ((accesslevel & DEF_GET) != DEF_GET) {
					throw new RSBException("dataservices", "This action is not supported or allowed.");
				}

				// Prepare the list of tables
				process_configInit(ctx);

				// Build a metadata doc with the info
				CreateMetaDataDoc();
				return;
			}

			// Or the user is selecting a table, a row, or a column i.e. operating on the tables
			// db.rsd/Customers(4)/1 <- get first column of row 5 on the customers table
			// db.rsd/Orders$top=5 <- get top 5 of orders table

			string tableparam = GetTableName(path);

			// Check the security context
			if (!everything && !CertInfoSequence.ContainsItem(tables, tableparam, 341, 331)) {
				// The user is trying to do something on an invalid or non existing table
				throw new RSBException("odata", "This table is not accessible.");
			}

			// Reached only when the table passed the allow-list or everything is set; the name
			// GetTableName produced becomes the feed title.
			OsdConfig.SetValue("odata:title", tableparam);

			// A copy of the caller's input with the table name added. It serves only the
			// GetTableColumns call, while the SQL actions receive the separate sessionState1 item.
			RSBItem fkitem = ctx.CreateItem();
			fkitem.CopyFrom(ctx.GetInputItem());
			fkitem.SetAttr("table", tableparam);

			// Stays empty when there is no provider or when no column is flagged as the key.
			var mykey = "";
			if (providerprefix != null && StringChecks.e(providerprefix, 377, 282) > 0) {
				// Get the column list
				var handler = new ItemResultCallback();
				ctx.Call(
						CryptoParameters.ConcatStrings(providerprefix, "GetTableColumns", 839, 856), fkitem, 
						(RSBCallback)handler, ctx.CreateItem());

				// The break keeps the first key column found, so a table with several key columns
				// is addressed through that one only.
				for (var i = 0; i < handler.Rows.nU(); i++) {
					var column = (ColumnInfo)handler.Rows.y(i);
					if (StringChecks.p(EncodedSettingsSequence.TransformText(column.IsKey, 632, 524), "true", 399, 492)) {
						OsdConfig.SetAttr("odata:key", column.Name);
						mykey = column.Name;
						break;
					}
				}
			}

			// Get the item that carries the parameters for the provider.
			var sessionState1 = rsb.CreateItem();

			// We always get the connection
			sessionState1.SetAttr("connection", ctx.GetInput("connection"));

			//Get the method which is to be performed.
			var _method = OsdConfig.GetAttr(CryptoParameters.ConcatStrings(ConfigKeys.DataUriPrefix, "httpmethod", 613, 634));
			// A missing method becomes an empty string, so the comparisons below, including
			// _method.Equals, never run on null.
			_method = _method != null ? EncodedSettingsSequence.TransformText(_method, 451, 439) : "";


			// Without a provider, the table is served by running its modelling script, and neither
			// the HTTP method nor the access bits are tested in this branch. Operations is filled
			// first so GetTableInformation can find the entity.
			if (providerprefix == null || StringChecks.e(providerprefix, 641, 738) == 0) {
				// A direct call to the table i.e not through any provider - this will be almost
				// always to be a call to a directly included file.
				process_configInit(ctx);
				GetTableInformation(tableparam);

			} else if (StringChecks.p(_method, "get", 887, 788) && ((accesslevel & DEF_GET) == DEF_GET)) {
				// GetOneRow receives the whole path and extracts the key itself, while the update
				// and delete calls receive the key already extracted by GetParamName.
				GetOneRow(tableparam, sessionState1, mykey, path);
			} else if (StringChecks.p(_method, "post", 606, 573) && ((accesslevel & DEF_POST) == DEF_POST)) {
				PostARow(tableparam, sessionState1);
			} else if ((StringChecks.p(_method, "put", 54, 85) || StringChecks.p(_method, "merge", 9, 106)) && ((accesslevel & DEF_PUT) == DEF_PUT)) {
				// PUT and MERGE share one update path, and both need the DEF_PUT bit.
				UpdateOneRow(tableparam, sessionState1, mykey, GetParamName(path));
			} else if (_method.Equals("delete") && ((accesslevel & DEF_DELETE) == DEF_DELETE)) {
				DeleteOneRow(tableparam, sessionState1, mykey, GetParamName(path));
			} else {
				// Reached both for an unknown method and for a known method whose access bit is
				// missing; the two cases share one message.
				throw new RSBException("dataservices", "This http method is not supported or allowed.");
			}
		}

		/// <summary>
		/// Reduces the path to the entity set name using the first element produced for the '/'
		/// separator. Only when both '(' and ')' are found is the '(' index used as the end bound;
		/// a segment with only one parenthesis is returned unchanged.
		/// </summary>
		private string GetTableName(string s) {
			string[] contents = ArraySlicer.y(s, "/", true, false);
			if (contents.Length > 0) {
				s = contents[0];
			}

			var paramindex = AlternatePacket.FindCharIndex(s, '(', 759, 763);
			var paramend = AlternatePacket.FindCharIndex(s, ')', 537, 533);

			if (paramindex >= 0 && paramend >= 0) {
				s = AttributeNameMatcher.o(s, 0, paramindex);
			}

			return s;
		}


		/// <summary>
		/// Returns the key text inside the first segment's parentheses, or an empty string. The +1
		/// is applied before the &gt;= 0 test, so that test alone does not reject a segment lacking
		/// '('. The paramend &gt; paramindex test turns away '()', where both bounds meet.
		/// </summary>
		private string GetParamName(string s) {
			string[] contents = ArraySlicer.y(s, "/", true, false);
			if (contents.Length > 0) {
				s = contents[0];
			}

			var paramindex = AlternatePacket.FindCharIndex(s, '(', 50, 62) + 1;
			var paramend = AlternatePacket.FindCharIndex(s, ')', 90, 86);

			if (paramindex >= 0 && paramend >= 0 && paramend > paramindex) {
				return AttributeNameMatcher.o(s, paramindex, paramend);
			}

			return "";
		}

		private void process_tables() {

			// Only a single tables entry is tested against "*". With two or more entries, each
			// one, including a "*", is added to the explicit list.
			int last = ctx.GetInputCount("tables");
			if (last == 1 && StringChecks.p(ctx.GetInput("tables", 0), "*", 393, 490)) {
				everything = true;
				return;
			}

			for (int i = 0; i < last; i++) {
				Asn1Object.AddOrIndexOf(tables, ctx.GetInput("tables", i), 412, 400);
			}
		}

		/// <summary>
		/// Builds Operations from exactly one source, checked in order: the provider's GetTables
		/// listing, then explicit operation/name pairs, then the scripts found in the current
		/// folder.
		/// </summary>
		private void process_configInit(RSBContext ctx) {
			string providerprefix = ctx.GetInput("providerprefix");
			if (providerprefix != null && StringChecks.e(providerprefix, 740, 647) > 0) {
				// Let the provider list its tables
				var handler = new TableListCallback(everything, tables);
				ctx.Call(CryptoParameters.ConcatStrings(providerprefix, "GetTables", 275, 268), ctx.GetInputItem(),
				    (RSBCallback)handler, ctx.CreateItem(), ctx.CreateItem());
				// The provider listing replaces Operations outright, and any operation/name inputs
				// are ignored.
				Operations = handler.Tables;
				return;
			}

			int cols = ctx.GetInputCount("operation");
			int namescount = ctx.GetInputCount("name");

			// Counts must agree only when operations are given. For example, 2 operations with 1
			// name throws, while 0 operations with 3 names passes and the names are ignored.
			if (cols != 0 && cols != namescount) {
				throw new RSBException("rsb:dataservice", 
				    "If you choose to select operations to be modelled as tables, " +
				        "you must also provide names for them.");
			}

			if (cols != 0) {
				for (int i = 0; i < cols; i++) {
					// Pairs name[i] with operation[i] in input order; these pairs are not filtered
					// by the tables allow-list here.
					Operations.MK(ctx.GetInput("name", i), ctx.GetInput("operation", i));
				}
			} else {
				// Otherwise, we return all the files in the folder.
				var handler = new FileListCallback(everything, tables);
				// The resolved script name goes to the callback so its own file can be told apart
				// from the entity scripts.
				handler.filePrefix = WebUtils.ResolveItemName(scriptname);
				ctx.Call("fileListDir", ctx.CreateItem(),
				    (RSBCallback)handler, ctx.CreateItem(), ctx.CreateItem());
				Operations = handler.Entities;
			}
		}

		/// <summary>
		/// Guards table and column names that are written into SQL text rather than passed as
		/// parameters; null passes through unchecked.
		/// </summary>
		private static void CheckName(string name) {
			if (name != null && !SafeName.IsMatch(name)) {
				throw new RSBException("rsb:dataservices", "Invalid name: " + name);
			}
		}

		/// <summary>
		/// Performs the DELETE action.
		/// </summary>
		private void DeleteOneRow(string mytable, ItemAttributes fkitem, string mykey, string myid) {
			CheckName(mytable);
			// The key value travels as the @myid parameter, not inside the SQL string; of the
			// names, only the table is validated here.
			fkitem.SetAttr("param:myid", myid);
			fkitem.SetAttr("query", MetadataSection.ConcatStrings(new string[] { "DELETE FROM ", mytable, " WHERE ", mykey, "=@myid" }, 166, 203));

			// Runs the provider's Delete operation with the item that carries the connection, the
			// query and the parameter.
			rsb.Execute(CryptoParameters.ConcatStrings(ctx.GetInput("providerprefix"), "Delete", 279, 264), fkitem, null, null, OsdConfig);
		}

		/// <summary>
		/// Performs the Get action.
		/// The params $select, $filter, $orderby and $top are mapped to a SELECT statement
		/// whose constants are passed as parameters.
		/// </summary>
		private void GetOneRow(string mytable, ItemAttributes fkitem, string mykey, string myid) {

			// The select text is validated by a small state machine but then appended as written,
			// so every name in it must pass CheckName first.
			var selectquery = new OutputBuffer();
			selectquery.nq("SELECT ");
			var select = OsdConfig.GetFirstValue("odata:select", true);
			if (select != null && StringChecks.e(select, 408, 507) > 0) {

				const int PARSING_IRRELEVANT = 0;
				const int PARSING_FIELDNAME = 1;

				// Parsing starts by expecting a field, either a name or a quoted constant. After
				// one, only a comma re-arms the field state, and spaces are skipped in both
				// states. 'Name, City' passes, while 'Name City' throws a syntax error at 'C'
				// because no comma separates the names.
				var parsing = PARSING_FIELDNAME;
				for (var i = 0; i < StringChecks.e(select, 226, 129); i++) {
					var c = Asn1Object.GetCharAt(select, i, 886, 890);
					if (c == '\'' && parsing == PARSING_FIELDNAME) {
						// This is a constant
						for (var ii = i + 1; ii < StringChecks.e(select, 778, 873); ii++) {

							// A doubled quote is an escape and is stepped over. In 'x''y' the
							// quote after x is followed by another, so ii skips it and scanning
							// continues to the final quote, where i jumps forward. The error
							// reports the position of the opening quote.
							char c0 = Asn1Object.GetCharAt(select, ii, 124, 112);
							if (c0 == '\'') {
								char c1 = ' ';
								// we fetch the next character
								if (ii < StringChecks.e(select, 717, 686) - 1) {
									c1 = Asn1Object.GetCharAt(select, ii + 1, 112, 124);
								}

								if (c1 != '\'') {
									// Just found the end
									i = ii;
									break;
								}
								// Escaped char
								ii += 1;
							} else if (ii == StringChecks.e(select, 295, 324) - 1) {
								// End of statement char
								throw new RSBException("rsb:dataservices", ODataQueryWriter.ConcatValues("Unbalanced quotes at the index ", i, 979, 971));
							}
						}
						parsing = PARSING_IRRELEVANT;
					} else if (c != ' ' && c != ',' && parsing == PARSING_FIELDNAME) {
						// This is a field name
						var start = i;
						// Extends i to the last character before a space, comma or quote, so the
						// Substring below covers start..i inclusive, with length i - start + 1. A
						// one-letter name leaves i at start.
						for (var ii = i + 1; ii < StringChecks.e(select, 693, 726); ii++) {

							var c0 = Asn1Object.GetCharAt(select, ii, 200, 196);

							if (c0 == ' ' || c0 == ',' || c0 == '\'') {
								break;
							}

							i = ii;
						}
						CheckName(select.Substring(start, i - start + 1));
						parsing = PARSING_IRRELEVANT;
					} else if (c == ',' && parsing == PARSING_IRRELEVANT) {
						parsing = PARSING_FIELDNAME;
					} else if (c != ' ') {
						throw new RSBException("rsb:dataservices",
						    ObjectConcatenator.ConcatObjects(new object[] { "Syntax error '", c, "' at position ", i, "." }, 197, 179));
					}
				}

				selectquery.nq(select);
			} else {
				// With no select option, all columns are requested.
				selectquery.nq("*");
			}
			CheckName(mytable);
			selectquery.nq(CryptoParameters.ConcatStrings(" FROM ", mytable, 321, 350));

			// Add the feature for seleting only one entry
			// db.rsd/Customers('ALFKI')
			var ID = GetParamName(myid);
			// A key in parentheses selects a single row by the provider's key column and skips
			// filter, orderby and top entirely.
			if (StringChecks.e(ID, 250, 153) > 0) {
				fkitem.SetAttr("param:myid", ID);
				selectquery.nq(RandomSource.JoinParts(" WHERE ", mykey, "=@myid", 431, 474));
			} else {

				// Parse the filter statement
				var filter = OsdConfig.GetFirstValue("odata:filter", true);

				// The filter is first broken into tokens (parentheses, commas, quoted constants
				// with their quotes, and bare words) and then translated token by token.
				if (filter != null && StringChecks.e(filter, 397, 494) > 0) {
					var paramlist = new StringList();

					for (int i = 0; i < StringChecks.e(filter, 133, 230); i++) {
						var c = Asn1Object.GetCharAt(filter, i, 6, 10);
						if (c == '(') {
							Asn1Object.AddOrIndexOf(paramlist, "(", 324, 328);
						} else if (c == ')') {
							Asn1Object.AddOrIndexOf(paramlist, ")", 810, 806);
						} else if (c == ',') {
							Asn1Object.AddOrIndexOf(paramlist, ",", 0, 12);
						} else if (c == '\'') {

							var buffer = new OutputBuffer();

							// This is a constant
							buffer.nq(c);
							for (var ii = i + 1; ii < StringChecks.e(filter, 994, 897); ii++) {

								char c0 = Asn1Object.GetCharAt(filter, ii, 486, 490);
								buffer.nq(c0);

								if (c0 == '\'') {
									char c1 = ' ';
									// we fetch the next character
									if (ii < StringChecks.e(filter, 782, 877) - 1) {
										c1 = Asn1Object.GetCharAt(filter, ii + 1, 413, 401);
									}

									if (c1 != '\'') {
										// Just found the end
										Asn1Object.AddOrIndexOf(paramlist, buffer.h(), 769, 781);
										// i lands on the closing quote so the outer loop resumes
										// after it. A doubled quote inside is kept as both
										// characters here and collapsed during translation.
										i = ii;
										break;
									}
									// Escaped char
									buffer.nq(c1);
									ii += 1;
								} else if (ii == StringChecks.e(filter, 746, 649) - 1) {
									// End of statement char
									throw new RSBException("rsb:dataservices", ODataQueryWriter.ConcatValues("Unbalanced quotes at the index ", i, 203, 211));
								}
							}
						} else if (c != ' ') {
							var buffer = new OutputBuffer();

							for (var ii = i; ii < StringChecks.e(filter, 477, 446); ii++) {

								var c0 = Asn1Object.GetCharAt(filter, ii, 957, 945);

								if (c0 == ' ' || c0 == '(' || c0 == ')' || c0 == ',' || c0 == '\'') {
									// The end of the string
									Asn1Object.AddOrIndexOf(paramlist, buffer.h(), 121, 117);
									// i steps back to ii - 1 so the outer loop's increment lands
									// on the delimiter, which then becomes its own token or, for a
									// space, is skipped.
									i = ii - 1;
									break;
								}

								buffer.nq(c0);
								// A word that runs to the end of the filter is stored here,
								// because no delimiter follows it to trigger the store above.
								if (ii == StringChecks.e(filter, 611, 512) - 1) {
									Asn1Object.AddOrIndexOf(paramlist, buffer.h(), 944, 956);
									i = ii;
									break;
								}
							}
						}
					}

					var newstatment = new OutputBuffer();

					var paramindex = 0;

					const int PARSING_OPERATOR = 1;
					const int PARSING_VAR = 2;
					const int PARSING_INITIAL = 0;

					// PARSING_OPERATOR expects a column name, PARSING_INITIAL a comparison or
					// logical word, and PARSING_VAR a value or function reference. Tracing "Name
					// eq 'a' and Age gt 30": Name is checked and written, eq writes ' = ', 'a'
					// becomes @p0, and writes ' AND ', Age is written, gt writes ' > ' and 30
					// becomes @p1, giving "Name = @p0 AND Age > @p1".
					var parsingmode = PARSING_OPERATOR;

					for (var i = 0; i < paramlist.nU(); i++) {
						var param = (string)paramlist.N(i);
						if (StringChecks.p(param, "(", 931, 960) || StringChecks.p(param, ")", 1015, 916) || StringChecks.p(param, ",", 750, 653)) {
							newstatment.nq(param);
							// After '(' or ',', a value is expected if an operator came just
							// before; otherwise a column name is expected. After ')', an operator
							// is expected.
							if (StringChecks.p(param, "(", 326, 293) || StringChecks.p(param, ",", 947, 976)) {
								if (parsingmode == PARSING_INITIAL) {
									parsingmode = PARSING_VAR;
								} else {
									parsingmode = PARSING_OPERATOR;
								}
							} else if (StringChecks.p(param, ")", 775, 868)) {
								parsingmode = PARSING_INITIAL;
							}
						} else {

							if (parsingmode == PARSING_INITIAL) {
								var newparam = EncodedSettingsSequence.TransformText(param, 310, 322);
								if (StringChecks.p(newparam, "eq", 98, 1)) {
									newstatment.nq(" = ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "ne", 255, 156)) {
									newstatment.nq(" <> ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "gt", 193, 162)) {
									newstatment.nq(" > ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "ge", 743, 644)) {
									newstatment.nq(" >= ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "lt", 542, 637)) {
									newstatment.nq(" < ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "le", 49, 82)) {
									newstatment.nq(" <= ");
									parsingmode = PARSING_VAR;
								} else if (StringChecks.p(newparam, "and", 438, 469)) {
									newstatment.nq(" AND ");
									parsingmode = PARSING_OPERATOR;
								} else if (StringChecks.p(newparam, "or", 286, 381)) {
									newstatment.nq(" OR ");
									parsingmode = PARSING_OPERATOR;
								} else {
									throw new RSBException("rsb:dataservices",
									    CryptoParameters.ConcatStrings("Unsupported operator: ", param, 642, 669));
								}
							} else if (parsingmode == PARSING_OPERATOR) {
								CheckName(param);
								newstatment.nq(param);
								parsingmode = PARSING_INITIAL;
							} else if (parsingmode == PARSING_VAR) {

								string nextParam = "";
								if (i < (paramlist.nU() - 1))
									nextParam = (string)paramlist.N(i + 1);

								// An unquoted word directly followed by '(' is treated as a
								// function name and written into the SQL after CheckName. Any
								// other value becomes a parameter.
								if (!HmacHelper.StartsWithPrefix(param, "'", 716, 705) && !StringChecks.p(param, "'", 286, 378) && StringChecks.p(nextParam, "(", 919, 1012)) {
									// It is a reference.
									CheckName(param);
									newstatment.nq(param);
								} else {
									if (param.StartsWith("'") && param.EndsWith("'")) {
										// Doubled quotes collapse to one quote in the parameter
										// value, matching the escape rule of the tokenizer.
										param = AttributeNameMatcher.o(param, 1, param.Length - 1).Replace("''", "'");
									}

									// It is a constant
									newstatment.nq($"@p{paramindex}");
									// Each constant takes the next index, so parameters are
									// numbered @p0, @p1 and so on in order of appearance, apart
									// from the key parameter @myid.
									fkitem.SetAttr($"param:p{paramindex}", param);
									paramindex += 1;
								}

								parsingmode = PARSING_INITIAL;
							}
						}

					}
					// The translated text contains only checked names, fixed operator words,
					// punctuation and @p placeholders.
					selectquery.nq(" WHERE " + newstatment.h());
				}
				// Apply the orderby statement
				var orderBy = OsdConfig.GetFirstValue("odata:orderby", true);
				// Each comma-separated term must match OrderByItem before the whole clause is
				// appended as written; one bad term rejects the clause.
				if (orderBy != null && orderBy.Length > 0) {
					foreach (var part in orderBy.Split(',')) {
						if (!OrderByItem.IsMatch(part)) {
							throw new RSBException("rsb:dataservices", "Invalid orderby clause: " + orderBy);
						}
					}
					selectquery.nq(" ORDER BY " + orderBy);
				}
				// Apply the number of rows limiting statement
				var top = OsdConfig.GetFirstValue("odata:top", true);
				if (top != null && top.Length > 0) {
					// int.Parse throws FormatException for non-numeric text, and only the parsed
					// integer is written into the query.
					selectquery.nq($" LIMIT {int.Parse(top)}");
				}
			}

			// The finished statement travels in the query attribute alongside the param: values,
			// and the provider's Select operation runs it.
			fkitem.SetAttr("query", selectquery.h());
			// Execute the command and output it in ADO.NET format
			rsb.Execute(ctx.GetInput("providerprefix") + "Select", fkitem, null, null, OsdConfig);
		}

		/// <summary>
		/// Runs the script or operation that models the given table.
		/// </summary>
		private void GetTableInformation(string mytable) {

			// The entity must be present in Operations, so process_configInit has to run first; an
			// unknown name throws.
			string file = mytable;
			if (MelmeTro.TimerOps.Start.HasKey(Operations, mytable, 923, 929)) {
				file = (string)Operations.nq(mytable);
			} else {
				throw new RSBException("Entity was not defined.", "The entity to be executed is not defined.");
			}

			// Only .rsb and .rsd entries are turned into file paths, while other entries are run
			// by name as operations.
			if (file.EndsWith(".rsb", StringComparison.OrdinalIgnoreCase) || file.EndsWith(".rsd", StringComparison.OrdinalIgnoreCase)) {
				file = WebUtils.ResolveFilePath(rsb, file);
			}

			rsb.Execute(file, null, null, null, OsdConfig);
		}

		/// <summary>
		/// Outputs the metadata describing the columns of each table.
		/// </summary>
		private void CreateMetaDataDoc() {

			// Switches the output to the metadata format before emitting one item per entity with
			// its columns.
			rsb.GetSettings().M = ConfigKeys.DsMetadata;

			var enumerator = Operations.nB();
			while (enumerator.nl()) {
				var name = (string)enumerator.nU();
				var file = (string)Operations.nq(name);

				RSBItem item = ctx.CreateItem();
				item.CopyFrom(ctx.GetInputItem());
				var handler = new ItemResultCallback();

				var providerprefix = ctx.GetInput("providerprefix");
				// Provider tables are described by the provider's column list, and script entities
				// by the info of the script file they map to.
				if (providerprefix != null && StringChecks.e(providerprefix, 292, 327) > 0) {
					item.SetAttr("table", name);
					ctx.Call(CryptoParameters.ConcatStrings(ctx.GetInput("providerprefix"), "GetTableColumns", 220, 195), item,
					    (RSBCallback)handler, ctx.CreateItem());
				} else {
					item.SetAttr("name", file);
					ctx.Call("rsbGetInfo", item, (RSBCallback)handler, ctx.CreateItem());
				}

				ctx.GetMetaItem().SetAttr("odata:container", mycontainer);
				ctx.SetOutput("odata:table", name);

				for (var i = 0; i < handler.Rows.nU(); i++) {
					var column = (ColumnInfo)handler.Rows.y(i);
					ctx.SetOutput("odata:cname#", column.Name);
					ctx.SetOutput("odata:cdescription#", column.Description);
					ctx.SetOutput("odata:cdatatype#", column.DataType);
					ctx.SetOutput("odata:iskey#", column.IsKey);
				}

				// Each entity's outputs are pushed as one item, so one table's column outputs do
				// not run into the next.
				ctx.PushItem();
			}
		}

		// Returns a list of entities
		private void CreateService() {

			var providerprefix = ctx.GetInput("providerprefix");
			// Provider entities are pushed by name only, since their map value is empty.
			if (providerprefix != null && StringChecks.e(providerprefix, 572, 607) > 0) {
				rsb.GetSettings().M = ConfigKeys.DsDefault;
				var enumerator = Operations.nB();
				while (enumerator.nl()) {
					var name = (string)enumerator.nU();
					try {
						ctx.PushItem(name, name);
					} catch (RSBException e) {
						throw new RSBException("rsb:dataservices", ServiceException.ExtractMessage(e, 744, 759));
					}
				}
			} else if (requestedFormat == null || !StringChecks.p(requestedFormat, "rss", 92, 63)) {
				// Without a provider and without an rss request, each entity is pushed together
				// with the file that models it.
				rsb.GetSettings().M = ConfigKeys.DsDefault;
				var enumerator = Operations.nB();
				while (enumerator.nl()) {
					var name = (string)enumerator.nU();
					var file = (string)Operations.nq(name);
					try {
						ctx.PushItem(name, file);
					} catch (RSBException e) {
						throw new RSBException("rsb:dataservices", ServiceException.ExtractMessage(e, 413, 386));
					}
				}
			} else {
				// A feed was requested: process each of the scripts
				var enumerator = Operations.nB();
				// For an rss request, each modelling script's feed is processed in turn instead of
				// listing the names.
				while (enumerator.nl()) {
					var name = (string)enumerator.nU();
					var file = (string)Operations.nq(name);
					var resolved = WebUtils.ResolveFilePath(rsb, file);
					WebUtils.ProcessFeed(resolved, ctx, true);
				}
			}
		}
	}
}
namespace shared30l
{
    /// <summary>
    /// Collects the scripts of a folder that can be modelled as tables.
    /// </summary>
    internal sealed class FileListCallback : MelmeTro.RSBCallback
    {

        public AttributeMap Entities = new AttributeMap();
        private FeedList tables = new FeedList();
        public string filePrefix = "";
        private bool everything = false;

        /// <summary>
        /// Receives the allow-list from process_tables so folder entries are filtered by the same
        /// rule as table requests.
        /// </summary>
        public FileListCallback(bool all, FeedList allowed)
        {
            everything = all;
            tables = allowed;
        }

        /// <summary>
        /// Called for each file of the folder listing. It skips a file matching filePrefix and
        /// keeps files whose extension matches the configured script extension, named by the text
        /// before the '.'.
        /// </summary>
        public void FireItem(MelmeTro.RSBItem item)
        {
            ItemAttributes attrs = ((RssItemWrapper)item).GetAttrSet();

            string fileName = attrs.GetAttr("file:name");
            if (!StringChecks.p(fileName, filePrefix, 152, 251))
            {
                int di = BufferCopier.K(fileName, '.', 826, 819);
                if (di != -1 && StringChecks.p(EncodedSettingsSequence.TransformText(AttributeNameMatcher.rm(fileName, di), 485, 401), ConfigKeys.RsdExtension, 1021, 926))
                {
                    string name = AttributeNameMatcher.o(fileName, 0, di);
                    // Skips a name already mapped, so the first file seen for a name wins, and
                    // skips names outside the allow-list unless everything is set.
                    if (!(MelmeTro.TimerOps.Start.HasKey(Entities, name, 962, 1016) || (!everything && !CertInfoSequence.ContainsItem(tables, name, 508, 482))))
                    {
                        Entities.MK(name, fileName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Collects the table names returned by a provider.
    /// </summary>
    internal sealed class TableListCallback : MelmeTro.RSBCallback
    {

        public AttributeMap Tables = new AttributeMap();
        private FeedList tables = new FeedList();
        private bool everything = false;

        public TableListCallback(bool all, FeedList allowed)
        {
            everything = all;
            tables = allowed;
        }

        public void FireItem(MelmeTro.RSBItem item)
        {
            ItemAttributes attrs = ((RssItemWrapper)item).GetAttrSet();

            string tableName = attrs.GetAttr("TableName");
            // Admits a provider table when everything is set or the allow-list contains its name;
            // the empty value marks it as served by the provider rather than a script.
            if (everything || CertInfoSequence.ContainsItem(tables, tableName, 152, 134))
            {
                Tables.MK(tableName, "");
            }
        }
    }

    /// <summary>
    /// Describes a table column.
    /// </summary>
    internal sealed class ColumnInfo
    {

        internal string Name = "";
        internal string DataType = "";
        internal string Description = "";
        /// <summary>
        /// Kept as text; Exec compares it with "true" after transforming it, and CreateMetaDataDoc
        /// emits it unchanged.
        /// </summary>
        internal string IsKey = "";
        internal string Tag = "";
    }
}
