/*
 * Answers OData requests inside a script operation. Exec records a trace item and builds the
 * request's OData settings on the base item, then chooses JSON or Atom. It then takes one of three
 * routes: the service root lists the exposed scripts, a $metadata or $swagger path describes them,
 * and any other path resolves an entity to a script and dispatches on the HTTP method. The static
 * helpers pass data through the base item and the `_input` and `_postdata` items of the script
 * context. A response template is stored in GetFormatting().p only where none is set yet, and the
 * finally block always sends the trace to the request log.
 */
using System;

using QuadeRix;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Info only describes the inputs; Exec does all the work. The helpers are static and keep no
	/// state between requests, so everything per request lives in the script context.
	/// </summary>
	public class DataServices : RSBOperation
	{
		/// <summary>
		/// Returns the rsb:info descriptor of inputs, descriptions, defaults and allowed values.
		/// Replace inserts the input declarations only where the descriptor text contains
		/// ProfileHelper.RsbNamespaceDecl.
		/// </summary>
		public String Info()
		{
			return "<rsb:info desc='Sets the data model for the entities as EDM enabling ADO.NET data services operations (ODATA).'>".Replace(ProfileHelper.RsbNamespaceDecl, "<input name=odata:path desc='The request path info which is available from the MelmeTro engine automatically when used within a web-server. e.g. db.rsd/Customers(&apos;John&apos;). It is used to interpret the operation requested.' default=''/><input name=odata:query desc='The request query info which is available from the MelmeTro engine when used within a web-server.' default=''/><input name=odata:postdata desc='The request postdata info which is available from the MelmeTro engine when used within a web-server.' default=''/><input name=odata:select desc='The OData select parameter.' /><input name=odata:filter desc='The OData filter parameter.'/><input name=odata:top desc='The OData top parameter.' /><input name=odata:skip desc='The OData skip parameter.' /><input name=ds:operation# desc='The name of a script or operation that should be modelled as a table.  If no operations are specified, all the scripts in the current folder will be exposed as tables.' default='' /><input name=ds:name# desc='The name given to the table modelled by the operation specfified in operation. The names are required if operation is specified.' default='' /><input name=ds:serverpagingsize desc='The number of results to return per page of data retrieved from OData server.' default='0'/><input name=ds:defaultformat desc='The default OData format.' default='JSON' values='JSON,Atom'/><input name=ds:defaultversion desc='The default OData version.' default='4.0' values='2.0,3.0,4.0'/><input name=ds:username desc=''/></rsb:info>");
		}

		/// <summary>
		/// Resolves the requested resource in a fixed order: format first, then path and query,
		/// then the branch. The format must be known before any branch, because each branch picks a
		/// JSON or Atom template from toJson.
		/// </summary>
		public void Exec(RSBContext cxt)
		{
			ScriptContext fSvrCon = ((OperationContext)cxt).GetServerContext();
			// The trace starts as FAILED, so every exception path is logged as a failure. Only the
			// three success exits overwrite status with SUCCESS.
			ChannelInfo trace = (ChannelInfo)fSvrCon.CreateBlankItem();
			trace.AddAttribute("status", "FAILED");

			// Starting value for the timing; the finally block logs ArrayUtil.A() minus this as
			// "time".
			long time = ArrayUtil.A();
			try
			{
				try
				{
					// This returns the shared base item, so every AddAttribute on odPitem below is
					// seen by the scripts that Execute runs later.
					ChannelInfo odPitem = InitializePitemWithAdoNetInputs(fSvrCon, cxt);

					// determine HTTP method
					string httpmethod = odPitem.ResolveAttribute("data:httpmethod", true);
					// Lowercased here, though later comparisons are case-insensitive anyway. The
					// trace stores the upper-case form, e.g. "patch" is logged as "PATCH".
					httpmethod = FileUtils.ToLowerCase(httpmethod);
					trace.AddAttribute("method", FileUtils.ToUpperCase(httpmethod));

					// Outside a web server there may be no wrapper, leaving request null. Every
					// header- and path-based step below then falls back to the inputs alone.
					object rcon = ContextFactory.CreateWrapper() == null ? null : ContextFactory.CreateWrapper().CreateRequest();
					IFileInfoReader request = rcon as IFileInfoReader;
					if (request != null)
					{
						trace.AddAttribute("table", request.GetUserHostAddress());
						trace.AddAttribute("url", request.GetHostName());
						trace.AddAttribute("remoteip", request.GetPathInfo());
						trace.AddAttribute("bytes", string.Concat((object)"", (object)request.GetContentLength()));
					}

					// Format precedence, lowest to highest: ds:defaultformat, then the Accept
					// header, then $format. With default JSON, an Accept of application/atom+xml
					// and no $format, the result is Atom.
					bool toJson = FileUtils.EqualsIgnoreCase(cxt.GetInput("ds:defaultformat"), "json");

					// define default format according to client Accept headers (if any)
					if (request != null)
					{
						string acceptHeader = FileUtils.ToLowerCase(request.GetFormValue("accept"));
						if (!FileUtils.IsNullOrEmpty(acceptHeader))
						{
							if (Extensions.MatchesValue(acceptHeader, "application/atom+xml", 690, 677))
							{
								toJson = false;
							}
							else if (Extensions.MatchesValue(acceptHeader, "application/json", 65, 86))
							{
								toJson = true;
							}
						}
					}

					// set JSON format if $format query option specified in the query string
					// throw an exception if the format requested is unknown
					string format = odPitem.ResolveAttribute("odata:format", true);
					// $format is checked last and overrides the header. Any value other than atom
					// or json, e.g. "xml", aborts the request before anything is written.
					if (!RsbUtilities.IsNullOrEmpty(format))
					{
						format = format.ToLower();
						if (FileUtils.EqualsIgnoreCase(format, "atom"))
						{
							toJson = false;
						}
						else if (FileUtils.EqualsIgnoreCase(format, "json"))
						{
							toJson = true;
						}
						else
						{
							throw new RSBException("dataservices", "Invalid $format query option - the only acceptable values are \"json\" and \"atom\".");
						}
					}

					// This value names the container and schema, e.g. value V gives
					// odata:container V and odata:schema VSchema. When it is empty, the fixed
					// fallback below is used.
					HelpPageBase helpPage = (HelpPageBase)fSvrCon.GetFormatting().Validity.A();
					string odataVersion = (string)helpPage.E().kld;
					if (FileUtils.IsNullOrEmpty(odataVersion))
					{
						odataVersion = "IxsaRen";
					}

					// fetch OData request path from request information
					string odpath = odPitem.ResolveAttribute("odata:path", true);
					// The odata:path attribute wins; the raw request path is used only when that
					// attribute is empty and a request exists.
					if (RsbUtilities.IsNullOrEmpty(odpath) && request != null)
					{
						odpath = request.GetRequestPath();
					}

					odPitem.AddAttribute("odata:container", odataVersion);
					odPitem.AddAttribute("odata:schema", odataVersion + "Schema");

					// An explicit odata:path input replaces the attribute on the base item for
					// later scripts. The local odpath has already been resolved and is not
					// changed.
					if (!RsbUtilities.IsNullOrEmpty(cxt.GetInput("odata:path")))
					{
						odPitem.AddAttribute("odata:path", cxt.GetInput("odata:path"));
					}

					// remove batch boundary parts if any (batch requests support)
					if (!RsbUtilities.IsNullOrEmpty(odpath))
					{
						// The first path segment that matches "@" and is longer than one character
						// counts as the batch boundary. "/" plus that segment is then removed from
						// everywhere in odpath.
						string batchBoundary = null;

						string[] pathParts = TextCodec.SplitSimple(odpath, "/");
						foreach (string item in pathParts)
						{
							if (TextHelper2.Matches(item, "@", 924, 932) && item.Length > 1)
							{
								batchBoundary = "/" + item;
								break;
							}
						}

						// remove boundary part in request path
						if (batchBoundary != null)
						{
							odpath = odpath.Replace(batchBoundary, "");
						}
					}

					// Only query keys matching "$" become attributes, minus their first character,
					// with values form-decoded. For "$top=5&x=1", odata:top is "5" and x is
					// ignored. Keys without "=" are also skipped.
					if (!RsbUtilities.IsNullOrEmpty(cxt.GetInput("odata:query")))
					{
						string odquery = cxt.GetInput("odata:query");
						odPitem.AddAttribute("odata:query", odquery);
						string[] queryParts = FileUtils.SplitByStringOptions(odquery, true, "&", true);
						for (int i = 0; i < queryParts.Length; i++)
						{
							string[] keyval = FileUtils.SplitByStringOptions(queryParts[i], false, "=", true);
							if (keyval != null && keyval.Length >= 2 && !FileUtils.IsNullOrEmpty(keyval[0]) && TextHelper2.Matches(keyval[0], "$", 198, 254))
							{
								odPitem.AddAttribute("odata:" + keyval[0].Substring(1), RsbUtilities.DecodeFormValue(keyval[1]));
							}
						}
					}

					// The post data is parsed into the `_postdata` item, which
					// DS_CallAdhocOperation later reads back from the context.
					if (!RsbUtilities.IsNullOrEmpty(cxt.GetInput("odata:postdata")))
					{
						object inputitem = fSvrCon.GetOrCreateItem("_postdata");
						string value = cxt.GetInput("odata:postdata");
						RsbUtilities.ProcessPostData(fSvrCon, (ChannelInfo)inputitem, value, false);
					}

					// service root: list all the exposed entities
					if (FileUtils.IsNullOrEmpty(odpath) || TextHelper2.Matches(odpath, "/", 332, 379))
					{
						if (fSvrCon.GetFormatting().p == null)
							fSvrCon.GetFormatting().p = (toJson) ? "dsdefault_json" : "dsdefault";

						DS_ListEntities(cxt, DS_GetDBMetaData(cxt), DS_GetMetaData(cxt), DS_GetEventsMetaData(cxt));

						trace.AddAttribute("status", "SUCCESS");
						return;
					}

					// The entity name is the first path segment without its parenthesised
					// arguments, e.g. "Customers('a')/Orders" gives "Customers".
					string entityName = DS_TokenizePath(odpath);

					// check if request URL is for the metadata or swagger description
					string normalizedPath = RsbUtilities.NormalizeText(odpath);
					// $metadata is tested before $swagger, so a path containing both is treated as
					// metadata.
					string swagger = ConnectionHandlerBase2.FindTextIndex(normalizedPath, "$metadata", 838, 814) > -1 ? "dsmetadata" : (ConnectionHandlerBase2.FindTextIndex(normalizedPath, "$swagger", 30, 118) > -1 ? "swagger" : null);
					if (swagger != null)
					{
						if (fSvrCon.GetFormatting().p == null)
							fSvrCon.GetFormatting().p = swagger;

						ObjectSortedList dmodel = new ObjectSortedList();
						// A bare $metadata path or any swagger request describes every configured
						// table. "Customers/$metadata" describes only Customers and its resolved
						// script. Actions are always added.
						if (TextHelper2.Matches(entityName, "$metadata", 270, 313) || TextHelper2.Matches(swagger, "swagger", 264, 319))
							dmodel = DS_GetDBMetaData(cxt);
						else
							dmodel.AddUnique(entityName, DS_ResolveOperation(cxt, entityName));

						ObjectSortedList actions = DS_GetMetaData(cxt);

						DS_ToEntities(cxt, odataVersion, dmodel, actions);

						trace.AddAttribute("status", "SUCCESS");
						return;
					}

					// tablepath holds the resolved script. When its extension is .rsb the request
					// is an action call: cid is the entity name instead of the table info's x, and
					// no table query runs.
					string tablepath = DS_ResolveOperation(cxt, entityName);
					EntityInfo tableformat = DS_GetTableFormat(cxt, tablepath);
					bool isAdhoc = FileUtils.EqualsIgnoreCase(".rsb", FileUtils.ToStringOrEmpty(tablepath));
					string cid = isAdhoc ? entityName : tableformat.x;

					trace.AddAttribute("table", cid);
					odPitem.AddAttribute("odata:title", entityName);

					odPitem.AddAttribute("odata:connection", tableformat.e);
					odPitem.AddAttribute("odata:table", cid);
					odPitem.AddAttribute("odata:tablepath", tablepath);
					odPitem.AddAttribute("odata:navigation", odpath);

					ChannelInfo keyitem = new ChannelInfo("pathinfo_item");

					// keyitem receives the parenthesised arguments of the path. The return value
					// says whether a single entity is addressed.
					bool isSingle = RsbUtilities.ParseFunctionArguments(odpath, keyitem);

					if (isSingle)
					{
						odPitem.AddAttribute("odata:itemquery", "true");

						// set key properties as expected by the specific operation
						if (tableformat.U.q() > 0)
						{
							UntypedList props = (UntypedList)keyitem.FindChildList("*");
							for (int j = 0; j < props.CountItems(); j++)
							{
								string prop = (string)props.PeekAt(j);
								if (TextHelper2.Matches(prop, "_defaultVALUE", 677, 658))
								{
									// pick the first primary key property
									ListCursor en = (ListCursor)FileUtils.GetHashtableEnumerator(tableformat.U);
									while (en.HasNext())
									{
										FieldInfo2 item = (FieldInfo2)tableformat.U.k(en.Next());
										if (item != null && FileUtils.EqualsIgnoreCase(item.D, "true"))
										{
											odPitem.AddAttribute("odata:key#", item.y);
											break;
										}
									}
									break;
								}
								if (tableformat.U.ContainsKey(FileUtils.ToLowerCase(prop)))
								{
									odPitem.AddAttribute("odata:key#", ((FieldInfo2)tableformat.U.k(FileUtils.ToLowerCase(prop))).y);
								}
							}
						}
					}
					else
					{
						odPitem.AddAttribute("odata:itemquery", "false");
					}

					// There are four templates: actions use odata_action or odata_action_json,
					// tables use odata or odata_json.
					if (fSvrCon.GetFormatting().p == null)
					{
						if (toJson)
							fSvrCon.GetFormatting().p = (isAdhoc) ? "odata_action_json" : "odata_json";
						else
							fSvrCon.GetFormatting().p = (isAdhoc) ? "odata_action" : "odata";
					}

					if (isAdhoc)
					{
						// Actions must be POSTed unless odata:wsdl is set. A null method skips
						// this check.
						if (httpmethod != null && !TextCodec.EqualsIgnoreCase(httpmethod, "post") && FileUtils.IsNullOrEmpty(odPitem.ResolveAttribute("odata:wsdl", true)))
							throw new RSBException("Wrong HTTP method", "To invoke an action, you must make a POST request.");
						DS_CallAdhocOperation(fSvrCon, odPitem, tablepath, null);
					}
					else
					{
						// Modifying methods need a single entity, except on tables whose j is
						// singleton. A DELETE on "Customers" is rejected, while one on
						// "Customers('a')" is allowed.
						if (!isSingle && !FileUtils.EqualsIgnoreCase(tableformat.j, "singleton") &&
							(FileUtils.EqualsIgnoreCase(httpmethod, "delete") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "put") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "merge") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "patch")))
							throw new RSBException("dataservices", "Update and Delete only available for a single entity.");

						// A non-empty odata:sharepoint attribute takes precedence over every HTTP
						// method branch.
						if (!FileUtils.IsNullOrEmpty(odPitem.ResolveAttribute("odata:sharepoint", true)))
						{
							DS_SharePointOperation(fSvrCon, odPitem, tablepath);
						}
						else if (FileUtils.EqualsIgnoreCase(httpmethod, "get")) // read
						{
							// Only reads get ds:serverpagingsize, whose default is 0.
							odPitem.AddAttribute("odata:serverpagingsize", cxt.GetInput("ds:serverpagingsize"));
							DS_QueryTable(fSvrCon, odPitem, tablepath, odpath, tableformat, toJson);
						}
						else if (FileUtils.EqualsIgnoreCase(httpmethod, "post") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "delete") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "put") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "merge") ||
							FileUtils.EqualsIgnoreCase(httpmethod, "patch"))
						{
							DS_CallAdhocOperation(fSvrCon, odPitem, tablepath, null);
						}
						else
						{
							throw new RSBException("dataservices", "This http method is not supported or allowed.");
						}
					}

					trace.AddAttribute("status", "SUCCESS");
				}
				catch (Exception ex)
				{
					trace.AddAttribute("error", ProtocolException.GetMessage(ex));
					// An RSBException is rethrown as it is; any other exception is wrapped in one
					// with the same message. The message is recorded on the trace first.
					throw ex is RSBException ? (RSBException)ex : new RSBException("DataService", ProtocolException.GetMessage(ex));
				}
			}
			finally
			{
				try
				{
					// The log is written whether the request succeeded or failed. An RSBException
					// from logging replaces any exception already on its way out of the try block.
					trace.AddAttribute("time", string.Concat((object)"", (object)(ArrayUtil.A() - time)));
					trace.AddAttribute("timestamp", Logger.Timestamp());
					trace.AddAttribute("user", cxt.GetInput("ds:username"));
					cxt.GetFeed("appSetAPIRequestLogs", (RSBItem)new ItemWrapper(trace));
				}
				catch (RSBException e)
				{
					throw new RSBException("LogAccessRequest", ProtocolException.GetMessage(e));
				}
			}
		}

		private static void DS_SharePointOperation(ScriptContext context, ChannelInfo odPitem, String tpath)
		{
			context.GetFormatting().p = "sharepoint";
			object inputItem = context.LookupItem("_input");
			ChannelInfo rqParams = new ChannelInfo(false);
			if (inputItem is ChannelInfo)
			{
				rqParams.CopyFrom((ChannelInfo)inputItem, true);
				rqParams.RemoveAttribute("ds:*");
			}
			rqParams.AddAttribute("@info", "true");
			context.Execute(tpath, rqParams, (IItemReporter)null, (ChannelInfo)null, odPitem);
		}

		// tables (.rsd scripts)
		private static ObjectSortedList DS_GetDBMetaData(RSBContext rqcontext)
		{
			// Keys are the configured table names and values are the script names, e.g.
			// {Customers: cust.rsd}.
			return DS_GetOperations(rqcontext, "rsd");
		}

		// actions (.rsb scripts)
		private static ObjectSortedList DS_GetMetaData(RSBContext rqcontext)
		{
			return DS_GetOperations(rqcontext, "rsb");
		}

		// events (.rse scripts)
		private static ObjectSortedList DS_GetEventsMetaData(RSBContext rqcontext)
		{
			return DS_GetOperations(rqcontext, "rse");
		}

		/// <summary>
		/// ds:operation# and ds:name# pair by index, and their counts must match whenever any
		/// operation is given. Only scripts with the requested extension are kept. With
		/// ds:operation a.rsd and b.rsb named A and B, "rsd" yields {A: a.rsd}. With no operations
		/// the list is empty.
		/// </summary>
		private static ObjectSortedList DS_GetOperations(RSBContext rqcontext, String extension)
		{
			ObjectSortedList schema = new ObjectSortedList();
			int n = rqcontext.GetInputCount("ds:operation");
			int nn = rqcontext.GetInputCount("ds:name");
			if (n != 0 && n != nn)
			{
				throw new RSBException("rsb:dataservice", "If you choose to select operations to be modelled as tables or functions, you must also provide names for them.");
			}
			for (int i = 0; i < n; i++)
			{
				string name = rqcontext.GetInput("ds:operation", i);
				string ext = FileUtils.ToStringOrEmpty(name);
				if (TextCodec.EqualsIgnoreCase(ext, "." + extension))
				{
					schema.AddUnique(rqcontext.GetInput("ds:name", i), name);
				}
			}
			return schema;
		}

		private static String DS_TokenizePath(String spath)
		{
			// Splits the path on "/" and keeps the first token, or the whole path if there are no
			// tokens. It cuts at "(" only when both "(" and ")" are present, then form-decodes the
			// result.
			string[] tokens = FileUtils.SplitByStringOptions(spath, true, "/", true);
			if (tokens != null && tokens.Length > 0)
			{
				spath = tokens[0];
			}
			int i = spath.IndexOf('(');
			int j = spath.IndexOf(')');
			if (i >= 0 && j >= 0)
			{
				spath = TextCodec.Substring(spath, 0, i);
			}
			return RsbUtilities.DecodeFormValue(spath);
		}

		/// <summary>
		/// Pushes one output item per entry: tables, then actions as FunctionImport, then events as
		/// Event. Each event's name gets ".rse" appended but its url does not. Any RSBException is
		/// rethrown with the rsb:dataservices code.
		/// </summary>
		private static void DS_ListEntities(RSBContext rqContext, ObjectSortedList tables, ObjectSortedList actions, ObjectSortedList events)
		{
			foreach (string tableName in tables.Keys)
			{
				string path = (string)tables.GetByKey(tableName);
				try
				{
					rqContext.GetOutputItem().SetAttr("odata:name", tableName);
					rqContext.GetOutputItem().SetAttr("odata:url", tableName);
					// Called for its side effect: it sets odata:type and odata:kind on the current
					// output before the push. It also surfaces a bad script as an exception.
					DS_GetTableFormat(rqContext, path);
					rqContext.PushItem();
				}
				catch (RSBException ex)
				{
					throw new RSBException("rsb:dataservices", ex.Message);
				}
			}

			foreach (string actionName in actions.Keys)
			{
				try
				{
					rqContext.GetOutputItem().SetAttr("odata:name", actionName);
					rqContext.GetOutputItem().SetAttr("odata:kind", "FunctionImport");
					rqContext.GetOutputItem().SetAttr("odata:url", actionName);
					rqContext.PushItem();
				}
				catch (RSBException ex)
				{
					throw new RSBException("rsb:dataservices", ex.Message);
				}
			}

			foreach (string eventName in events.Keys)
			{
				try
				{
					rqContext.GetOutputItem().SetAttr("odata:name", eventName + ".rse");
					rqContext.GetOutputItem().SetAttr("odata:kind", "Event");
					rqContext.GetOutputItem().SetAttr("odata:url", eventName);
					rqContext.PushItem();
				}
				catch (RSBException ex)
				{
					throw new RSBException("rsb:dataservices", ex.Message);
				}
			}
		}

		/// <summary>
		/// For each table it pushes one item with indexed column attributes; for each action it
		/// pushes one with indexed parameter attributes. The container name goes on the meta item
		/// each time.
		/// </summary>
		private static void DS_ToEntities(RSBContext rqContext, String container, ObjectSortedList tables, ObjectSortedList actions)
		{
			foreach (string tableName in tables.Keys)
			{
				string path = (string)tables.GetByKey(tableName);
				EntityInfo tableformat = DS_GetTableFormat(rqContext, path);
				rqContext.GetMetaItem().SetAttr("odata:container", container);

				rqContext.SetOutput("odata:table", tableName);
				rqContext.SetOutput("odata:methods", tableformat.kqt);

				ListCursor en = (ListCursor)FileUtils.GetHashtableEnumerator(tableformat.U);
				while (en.HasNext())
				{
					FieldInfo2 col = (FieldInfo2)tableformat.U.k(en.Next());
					// The column name prefers o and falls back to y when o is empty.
					rqContext.SetOutput("odata:cname#", FileUtils.IsNullOrEmpty(col.o) ? col.y : col.o);
					rqContext.SetOutput("odata:cdescription#", col.f);
					rqContext.SetOutput("odata:cdatatype#", col.L);
					rqContext.SetOutput("odata:csize#", col.u);
					rqContext.SetOutput("odata:iskey#", col.D);
					rqContext.SetOutput("odata:isnullable#", col.n);
				}

				rqContext.PushItem();
			}

			foreach (string actionName in actions.Keys)
			{
				string method = (string)actions.GetByKey(actionName);
				// Calling the action with @info=1 fills actionInfo through its callback with the
				// description (F) and parameters (S), which are then emitted.
				RSBItem dbinput = rqContext.CreateItem();
				dbinput.SetAttr("@info", "1");

				EntityInfo actionInfo = new EntityInfo();
				rqContext.Call(method, dbinput, (RSBCallback)actionInfo);
				rqContext.GetMetaItem().SetAttr("odata:container", container);

				rqContext.SetOutput("odata:action", actionName);
				rqContext.SetOutput("odata:description", actionInfo.F);

				for (int i = 0; i < actionInfo.S.CountItems(); i++)
				{
					ParameterInfo2 param = (ParameterInfo2)actionInfo.S.GetAt(i);
					rqContext.SetOutput("odata:pname#", param.N);
					rqContext.SetOutput("odata:pdescription#", param.X);
					rqContext.SetOutput("odata:prequired#", param.s);
					rqContext.SetOutput("odata:pmode#", param.G);
					rqContext.SetOutput("odata:pdefault#", param.q);
				}

				rqContext.SetOutput("odata:type", "action");
				rqContext.PushItem();
			}
		}

		/// <summary>
		/// Calls rsbGetInfo with the script name and collects the result in EntityInfo. It also
		/// marks the current output as a singleton or a table. For a singleton it appends
		/// FormatAsEntry to the server context's format.
		/// </summary>
		private static EntityInfo DS_GetTableFormat(RSBContext rqcontext, String tablepath)
		{
			RSBItem input = rqcontext.CreateItem();
			input.SetAttr("name", tablepath);
			EntityInfo tableformat = new EntityInfo();
			rqcontext.Call("rsbGetInfo", input, (RSBCallback)tableformat, rqcontext.CreateItem());

			if (tableformat.j != null && Extensions.MatchesValue(tableformat.j.ToLower(), "singleton", 668, 651))
			{
				rqcontext.SetOutput("odata:type", "singleton");
				rqcontext.SetOutput("odata:kind", "Singleton");
				RsbUtilities.AppendIndentedLine("FormatAsEntry", ((OperationContext)rqcontext).GetServerContext().Format);
			}
			else
			{
				rqcontext.SetOutput("odata:type", "table");
				rqcontext.SetOutput("odata:kind", "EntitySet");
			}

			return tableformat;
		}

		private static void DS_CallAdhocOperation(ScriptContext context, ChannelInfo odPitem, String tpath, RSBCallback callback)
		{
			object postdata = context.LookupItem("_postdata");
			ChannelInfo inputItem = (ChannelInfo)context.LookupItem("_input");
			ChannelInfo rqParams = new ChannelInfo(false);
			if (inputItem != null)
			{
				rqParams.CopyFrom(inputItem, true);
				rqParams.RemoveAttribute("ds:*");
			}
			ChannelInfo postItem = postdata as ChannelInfo;
			if (postItem != null)
			{
				ChannelInfo postCopy = new ChannelInfo(false);
				postCopy.CopyFrom(postItem, true);
				rqParams.RemoveChild(postCopy);
			}
			if (!FileUtils.IsNullOrEmpty(odPitem.ResolveAttribute("odata:wsdl", true)))
			{
				rqParams.AddAttribute("@wsdl", "true");
			}
			context.Execute(tpath, rqParams, (IItemReporter)(callback != null ? new CallbackItemHandler(callback) : null), (ChannelInfo)null, odPitem);
		}

		// reads the entity set or a single property/count of it and writes the result to the response
		private static void DS_QueryTable(ScriptContext context, ChannelInfo odPitem, String tpath, String odpath, EntityInfo tableformat, bool toJson)
		{
			CountOrValueResult result = null;
			bool isRawValue = false;

			// Strips every trailing slash, e.g. "Customers('a')/Name//" becomes
			// "Customers('a')/Name".
			while (!FileUtils.IsNullOrEmpty(odpath) && odpath.EndsWith("/"))
			{
				odpath = TextCodec.Substring(odpath, 0, odpath.Length - 1);
			}

			object parts = FileUtils.SplitByChar(odpath, true, '/');
			// A second segment switches to a direct write. "$count" requests the raw count, any
			// other name selects that single property, and a following "$value" makes it raw. The
			// "null" template stops normal formatting.
			if (parts is string[] && ((string[])parts).Length > 1)
			{
				string[] segments = (string[])parts;
				if (FileUtils.EqualsIgnoreCase(segments[1], "$count"))
				{
					context.GetFormatting().p = "null";
					result = new CountOrValueResult();
					result.l = "count";
					isRawValue = true;
				}
				else
				{
					context.GetFormatting().p = "null";
					odPitem.AddAttribute("odata:select", segments[1]);
					result = new CountOrValueResult();
					result.l = segments[1];
					if (segments.Length > 2 && FileUtils.EqualsIgnoreCase(segments[2], "$value"))
					{
						isRawValue = true;
					}
				}
			}

			DS_CallAdhocOperation(context, odPitem, tpath, (RSBCallback)result);

			// result is null for ordinary collection reads, and the template then renders the
			// output.
			if (result != null)
			{
				try
				{
					// Writes only when an output sink exists and a value was captured. A raw value
					// is written as UTF-8 bytes. Otherwise the column's type is mapped to an Edm
					// name and the value is wrapped in JSON or an escaped XML element.
					if (context.configSource != null && !RsbUtilities.IsNullOrEmpty(result.f))
					{
						if (isRawValue)
						{
							context.configSource.uOW(FileUtils.GetUtf8Bytes(result.f));
							context.configSource.FlushOut();
						}
						else
						{
							string type = "string";
							string name = result.l;
							string value = result.f;
							if (tableformat.U.ContainsKey(FileUtils.ToLowerCase(name)))
							{
								type = ((FieldInfo2)tableformat.U.k(FileUtils.ToLowerCase(name))).L;
							}
							type = DS_MapType(type);

							TextBuilder buf = new TextBuilder();
							if (toJson)
							{
								buf.Append("{\"odata.metadata\":\"http://services.odata.org/V3/OData/OData.svc/$metadata#").Append(type).Append("\",").Append("\"value\":\"").Append(value).Append("\"}");
							}
							else
							{
								buf.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
								buf.Append("<d:").Append(FileUtils.XmlEscape(name)).Append(" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"");
								buf.Append(" m:type=\"").Append(type).Append("\">").Append(FileUtils.XmlEscape(value)).Append("</d:").Append(FileUtils.XmlEscape(name)).Append(">");
							}
							context.configSource.uOW(FileUtils.GetUtf8Bytes(buf.ToString()));
							context.configSource.FlushOut();
						}
					}
					else if (result.f == null)
					{
						ContextFactory.CreateWrapper().CreateResponse().SetStatusCode2(404);
					}
				}
				catch (Exception ex)
				{
					throw new RSBException("rsb:dataservices", "Failed to write to the response because of the following error: " + ProtocolException.GetMessage(ex));
				}
			}
		}

		// maps an entity name to its script (or to <name>.rsd by default)
		private static String DS_ResolveOperation(RSBContext rqcontext, String name)
		{
			// Empty names resolve to "". Brackets are stripped only for comparison with the
			// configured ds:name values, which is case-insensitive. The first match returns its
			// ds:operation.
			if (FileUtils.IsNullOrEmpty(name))
			{
				return "";
			}

			string cleanName = name.Replace("[", "").Replace("]", "");
			int n = rqcontext.GetInputCount("ds:operation");
			for (int i = 0; i < n; i++)
			{
				string opName = rqcontext.GetInput("ds:name", i);
				if (!FileUtils.IsNullOrEmpty(opName) && TextCodec.EqualsIgnoreCase(cleanName, opName))
				{
					return rqcontext.GetInput("ds:operation", i);
				}
			}
			// entity names map to scripts in the current folder only
			if (name.IndexOfAny(new char[] { '/', '\\', ':' }) >= 0)
			{
				throw new RSBException("rsb:dataservices", "Invalid entity name.");
			}
			return FileUtils.EscapeSingleQuote(name) + ".rsd";
		}

		/// <summary>
		/// The comparison is case-insensitive through ToLower: "DateTime" gives Edm.DateTime. A
		/// null or unrecognised type falls back to Edm.String. double and decimal must equal those
		/// words exactly.
		/// </summary>
		private static String DS_MapType(String sdatatype)
		{
			if (sdatatype == null || TextHelper2.Matches(sdatatype.ToLower(), "string", 7, 48))
			{
				return "Edm.String";
			}
			if (TextHelper2.Matches(sdatatype.ToLower(), "datetime", 187, 140) || TextHelper2.Matches(sdatatype.ToLower(), "date", 139, 188))
			{
				return "Edm.DateTime";
			}
			if (TextHelper2.Matches(sdatatype.ToLower(), "int", 333, 378) || TextHelper2.Matches(sdatatype.ToLower(), "integer", 347, 364))
			{
				return "Edm.Int32";
			}
			if (TextHelper2.Matches(sdatatype.ToLower(), "bool", 824, 783) || TextHelper2.Matches(sdatatype.ToLower(), "boolean", 375, 320))
			{
				return "Edm.Boolean";
			}
			if (sdatatype.ToLower().Equals("double"))
			{
				return "Edm.Double";
			}
			if (sdatatype.ToLower().Equals("decimal"))
			{
				return "Edm.Decimal";
			}

			return "Edm.String";
		}

		private static ChannelInfo InitializePitemWithAdoNetInputs(ScriptContext context, RSBContext rqcontext)
		{
			// Copies only non-empty inputs onto the base item: ds:defaultversion, ds:appname, and
			// ds:serverbaseurl, which is stored as odata:link.
			ChannelInfo odPitem = (ChannelInfo)context.PeekBaseItem();
			if (!FileUtils.IsNullOrEmpty(rqcontext.GetInput("ds:defaultversion")))
			{
				odPitem.AddAttribute("odata:defaultversion", rqcontext.GetInput("ds:defaultversion"));
			}
			if (!FileUtils.IsNullOrEmpty(rqcontext.GetInput("ds:appname")))
			{
				odPitem.AddAttribute("odata:appname", rqcontext.GetInput("ds:appname"));
			}
			if (!FileUtils.IsNullOrEmpty(rqcontext.GetInput("ds:serverbaseurl")))
			{
				odPitem.AddAttribute("odata:link", rqcontext.GetInput("ds:serverbaseurl"));
			}
			return odPitem;
		}

		public DataServices()
		{
		}
		/// <summary>
		/// Reads a field of a certificate context, chosen by key XOR check: 3 the public key algorithm, 4
		/// the subject. Any other pair gives null.
		/// </summary>
		internal static string GetCertField(nint context, int key, int check)
		{
			// The field is picked by key XOR check: key 5 with check 6 gives 3, the public key
			// algorithm. Key 1 with check 5 gives 4, the subject.
			switch (key ^ check)
			{
				case 3:
					return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyAlgorithm(context);
				case 4:
					return nsoftware.Sys.Internal.Public.CertLib.GetSubject(context);
				default:
					return null;
			}
		}
	}
}
