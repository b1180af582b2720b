/*
 * Serves OData-style requests over the scripts in the current folder. Exec first reads the request
 * path, the query string and the post data into the shared parameter set in state.g. It then
 * writes a service document, writes metadata for entity and action scripts, invokes an .rsb
 * action, returns a row count, or turns the request into a SQL SELECT, INSERT, UPDATE or DELETE
 * that Execute hands to the entity's script. BuildSelect and BuildFilter translate the $select,
 * $filter, $orderby, $top and $skip values into SQL text, and filter values are bound as numbered
 * @p parameters instead of being written into the text. The column list that rsbGetInfo gathers
 * into state.k, and the column-to-alias map in state.u, are filled in Exec before the select,
 * insert, update and delete paths run, so those helpers depend on Exec having run first.
 */
using System;
using System.Collections;
using System.Linq;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Exec adds to entities, actions and state.u without clearing them, so their contents last for
	/// the life of the instance and are not reset per call.
	/// </summary>
	public class DataServices : RSBOperation
	{
		/// <summary>
		/// Replaced in Exec by the running script's own name; LoadEntities hands a value derived
		/// from it to the directory listing when no operations are configured.
		/// </summary>
		private String scriptFile = "db.rsd";

		/// <summary>
		/// Keyed by entity name, with the script file that serves the entity as value, as the
		/// ds:name/ds:operation pairs stored into it show. Execute, WriteMetadata and
		/// WriteServiceDocument all read it.
		/// </summary>
		private shared30f.Gv entities = new shared30f.Gv();

		/// <summary>
		/// Same layout as entities, but only for .rsb operations; LoadActions is the only method
		/// that adds to it and WriteMetadata the only one that reads it.
		/// </summary>
		private shared30f.Gv actions = new shared30f.Gv();

		/// <summary>
		/// Set at the start of every Exec from the context. Each helper below uses it, so none of
		/// them may be called before Exec.
		/// </summary>
		private shared30f.Am runtime;

		/// <summary>
		/// Read from ds:usealiases only on the entity path. When true, names from the request are
		/// sent on as given instead of being mapped back to real columns through state.u.
		/// </summary>
		private bool useAliases = false;

		/// <summary>
		/// Per-request bundle shared by every helper: container and schema names, the
		/// column-to-alias map, the rsbGetInfo callback, the JSON flag, the parameter set and the
		/// context.
		/// </summary>
		private shared30f.zI.j state = new shared30f.zI.j();

		/// <summary>
		/// Starts with no container or schema name, an empty column-to-alias map, a fresh callback
		/// for rsbGetInfo and JSON output off. Exec sets the parameter set and the context later.
		/// </summary>
		public DataServices()
		{
			this.state.m = null;
			this.state.H = null;
			this.state.u = new shared30f.Gv();
			this.state.k = new shared30f.IlP();
			this.state.v = false;
			this.state.g = null;
		}

		/// <summary>
		/// Returns the operation's descriptor text, which documents each odata:* request input and
		/// ds:* configuration input that Exec and its helpers read.
		/// </summary>
		public string Info()
		{
			return shared30f.mz.m<string, string, string>("<rsb:info desc='Sets the data model for the entities as EDM enabling ADO.NET data services operations (ODATA).'>", shared30f.BB.c, "<input name=odata:path desc='The request path info which is available from the MelmeTro engine automatically when used within a web-server. e.g. db.rsd/Customers(&apos;John&apos;). It is used to interpret the operation requested.' default=''/><input name=odata:query desc='The request query info which is available from the MelmeTro engine when used within a web-server.' default=''/><input name=odata:postdata desc='The request postdata info which is available from the MelmeTro engine when used within a web-server.' default=''/><input name=odata:select desc='The OData select parameter.' /><input name=odata:filter desc='The OData filter parameter.'/><input name=odata:top desc='The OData top parameter.' /><input name=odata:skip desc='The OData skip parameter.' /><input name=ds:query desc='The query text.' /><input name=ds:cacheoptions desc='The cache options.' /><input name=ds:operation# desc='The name of a script or operation that should be modelled as a table.  If no operations are specified, all the scripts in the current folder will be exposed as tables.' default='' /><input name=ds:name# desc='The name given to the table modelled by the operation specfified in operation. The names are required if operation is specified.' default='' /><input name=ds:connection desc='The connection string.'/><input name=ds:usealiases desc='Whether to use table alias and column alias to combine sql statement.' values='true,false'/><input name=ds:serverpagingsize desc='The number of results to return per page of data retrieved from OData server.' default='0'/></rsb:info>", 719, 701);
		}

		/// <summary>
		/// The order of steps matters. The output template and JSON flag are decided first, then
		/// the path and query values are normalised into state.g, and only then does the path
		/// choose between service document, metadata, action, count and table operations.
		/// </summary>
		public void Exec(RSBContext ctx)
		{
			this.runtime = ((shared30f.jG)(object)ctx).C();
			shared30f.PQ parameters = this.runtime.T() as shared30f.PQ;
			this.runtime.E("_odata", parameters);
			object request = null;
			// When a web request is present, JSON output is chosen from its accept value
			// mentioning application/json. Without a request the flag stays false unless
			// $format=json sets it further down.
			if (shared30f.zs.w() != null)
			{
				request = shared30f.zs.w().tO();
				object accept = ((shared30f.AQ)request).NR("accept");
				this.state.v = accept is string && shared30f.eX.j<string, string>(accept as string, "application/json", 'ǧ', 'Ɣ');
			}
			if (this.state.v)
			{
				this.runtime.yh().G = "odata_json";
			}
			// From here on, state.g is the set that later steps read odata:* values from and write
			// them back into, and Execute passes it to each script.
			this.state.g = (shared30f.PQ)this.runtime.M();
			this.state.R = ctx;
			shared30f.jo script = (shared30f.jo)this.runtime.yh().Q.Y();
			this.state.m = script.r().blq as string;
			this.scriptFile = script.C();
			// A missing or empty container name falls back to a fixed one. The schema name is then
			// derived from the container and the literal Schema, so both are always set before
			// output.
			if (this.state.m == null || shared30f.vm.I<string, string>(this.state.m, "", 324, 301))
			{
				this.state.m = "IxsaRen";
			}
			this.state.H = shared30f.Bl.G<string, string>(this.state.m, "Schema", 'χ', 'Π');
			// When $format is given it overrides the accept-based choice: atom selects the odata
			// template and json selects JSON. Any other value stops the request with an error.
			string format = this.state.g.xx("odata:format", true);

			if (!shared30f.WG.P(format))
			{
				format = shared30f.Inv.t<string>(format, 450, 451);
				if (shared30f.vm.I<string, string>(format, "atom", 645, 748))
				{
					this.runtime.yh().G = "odata";
				}
				else if (shared30f.vm.I<string, string>(format, "json", 851, 826))
				{
					this.state.v = true;
					this.runtime.yh().G = "odata_json";
				}
				else
				{
					throw new RSBException("dataservices", "Invalid $format query option - the only acceptable values are \"json\" and \"atom\".");
				}
			}
			this.state.g.xK("odata:container", this.state.m);
			this.state.g.xK("odata:schema", this.state.H);

			// An explicit odata:path input wins. Otherwise the path info of the live request is
			// used, so the operation also works outside a web server as long as the path is passed
			// in.
			if (!shared30f.WG.P(ctx.GetInput("odata:path")))
			{
				this.state.g.xK("odata:path", ctx.GetInput("odata:path"));
			}
			string path = this.state.g.xx("odata:path", true);
			if (shared30f.WG.P(path) && (request as shared30f.AQ) != null)
			{
				path = ((shared30f.AQ)request).NJ() as string;
			}
			// Only the first segment that passes the @ test is removed, together with a leading
			// slash, before the path is interpreted; later matching segments stay in place.
			if (!shared30f.WG.P(path))
			{
				string segment = null;
				Array array = shared30f.mK.yN(path, "/");

				foreach (string part in (array as string[]))
				{
					if (shared30f.@or.j<string, string>(part, "@", '͋', 873) && shared30f.IT.p<string>(part, 737, 'ʼ') > 1)
					{
						segment = shared30f.Bl.G<string, string>("/", part, 'Õ', '²');
						break;
					}
				}

				if (segment != null)
				{
					path = shared30f.jn.r<string, string, string>(path, segment, "", 94, '[');
				}
			}

			// Each name=value pair whose name starts with $ is stored under odata: plus the name
			// without its $, so $top=5 becomes odata:top. Pairs that split into fewer than two
			// parts are skipped, and the full text is kept as odata:query.
			if (!shared30f.WG.P(ctx.GetInput("odata:query")))
			{
				String text = ctx.GetInput("odata:query");
				Array array = shared30f.nu.g(text, "&", true, false);

				foreach (string pair in (array as string[]))
				{
					Array array2 = shared30f.nu.g(pair, "=", true, true);
					if (!(array2 == null || array2.Length < 2))
					{
						string name = (array2 as string[])[0];
						string value = (array2 as string[])[1];
						if (shared30f.Hl.t<string>(name, 0, 437, 390) == '$')
						{
							this.state.g.xK(shared30f.Bl.G<string, string>("odata:", shared30f.mK.yx(name, 1), 'μ', 'ϛ'), shared30f.WG.Pj(value));
						}
					}
				}
				this.state.g.xK("odata:query", text);
			}
			string query = this.state.g.xx("odata:query", true);
			if (shared30f.WG.P(query) && (request as shared30f.AQ) != null)
			{
				query = ((shared30f.AQ)request).Ny() as string;
			}
			// Post data given as an input is parsed into the runtime's _postdata set, which Insert
			// and Update read their field values from.
			if (!shared30f.WG.P(ctx.GetInput("odata:postdata")))
			{
				object postData = this.runtime.Mn("_postdata");
				shared30f.WG.A(this.runtime, postData as shared30f.PQ, ctx.GetInput("odata:postdata"), false);
			}
			// An empty path or a bare slash yields the service document listing every entity. Any
			// other path names an entity in its first segment.
			if (path == null || shared30f.IT.p<string>(path, 905, 'ϔ') <= 0 || shared30f.vm.I<string, string>(path, "/", 697, 720))
			{
				this.LoadEntities(ctx);
				this.WriteServiceDocument(this.state.v);
			}
			else
			{
				string entity = this.GetEntityName(path);
				// $metadata anywhere in the path selects metadata output. For the root $metadata
				// every entity is loaded, while for Entity/$metadata only that one entity is
				// described. Configured actions are included in both cases.
				if (shared30f.Ar.w<string, string>(shared30f.Inv.t<string>(path, 930, 931), "$metadata", 929, 1014) > -1)
				{
					if (shared30f.vm.I<string, string>(entity, "$metadata", 726, 703))
					{
						this.LoadEntities(ctx);
					}
					else
					{
						this.entities.w(entity, GetScript(ctx, entity));
					}
					this.LoadActions(ctx);
					this.WriteMetadata();
				}
				else
				{
					// Table and action requests. Here the entity must map to an existing script,
					// and the script's extension decides between invoking an action and running
					// SQL.
					this.useAliases = shared30f.IQY.pc(ctx.GetInput("ds:usealiases"), false);
					string table = entity;
					string scriptName = GetScript(ctx, entity);
					this.state.g.xK("odata:title", entity);
					RSBItem item = ctx.CreateItem();

					// An entity whose script file is not found stops the request here, before any
					// SQL is built.
					if (shared30f.IQY.LX(ctx.MapPath(scriptName)))
					{
						this.entities.w(entity, scriptName);
						item.SetAttr("name", scriptName);
					}
					else
					{
						throw new RSBException("Entity was not defined.", "The entity to be executed is not defined.");
					}
					string extension = shared30f.IQY.LS(scriptName) as string;
					// .rsb scripts are actions and may only be invoked by POST; every other script
					// that reaches this point is treated as a table.
					if (shared30f.mK.ys(extension, ".rsb"))
					{
						object method = this.state.g.M("");
						if (method is string && !shared30f.mK.ys(method as string, "post"))
						{
							throw new RSBException("Wrong HTTP method", "To invoke an action, you must make a POST request.");
						}
						this.InvokeAction(scriptName, this.state.v);
					}
					else
					{
						((shared30f.jG)(object)ctx).Call("rsbGetInfo", item, (RSBCallback)this.state.k, ctx.CreateItem());

						// rsbGetInfo has filled state.k with the script's table name and columns.
						// If it reports a different table name and aliases are off, the entity
						// entry is re-keyed under that name, so entity Customers served by table
						// Cust produces SQL against Cust.
						if (!(shared30f.IQY.jC(this.state.k.W) || shared30f.vm.I<string, string>(table, this.state.k.W, 831, 854) || this.useAliases))
						{
							table = this.state.k.W;
							this.entities.w(table, this.entities.r(entity));
							this.entities.Y(entity);
						}

						// A path ending in /$count returns only a number. Its condition comes from
						// odata:filter, or from the odata:filter input when that value is null or
						// empty.
						if (shared30f.@or.j<string, string>(shared30f.Inv.t<string>(path, 81, 80), "/$count", 'ʥ', 646))
						{
							string filter = this.state.g.xx("odata:filter", true);
							if (!(filter != null && shared30f.IT.p<string>(filter, 209, '\u008C') != 0))
							{
								filter = ctx.GetInput("odata:filter");
							}
							shared30f.WQ condition = this.BuildFilter(parameters, filter);
							this.GetCount(table, shared30f.dP.x<object>(condition, 974, 985), parameters, true);
						}
						else
						{
							String key = "";
							// Each column is recorded in state.u as name to alias, and the column
							// flagged true sets odata:key. With aliases on and an alias present
							// the alias is the key, otherwise the column name is. If several
							// columns are flagged, the last one sets key.
							for (int i = 0; i < this.state.k.y.f(); i++)
							{
								shared30f.Ilf column = (shared30f.Ilf)this.state.k.y.Y(i);
								this.state.u.w(shared30f.Inv.t<string>(column.C, 657, 656), shared30f.Inv.t<string>(column.H, 435, 434));
								if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(column.Y, 719, 718), "true", 196, 173))
								{
									if (this.useAliases && !shared30f.IQY.jC(column.H))
									{
										this.state.g.xh("odata:key", column.H);
										key = column.H;
									}
									else
									{
										this.state.g.xh("odata:key", column.C);
										key = column.C;
									}
								}
							}
							parameters.xh("connection", ctx.GetInput("ds:connection"));
							parameters.xh("table", table);
							object methodValue = this.state.g.M("");
							// A method value that isn't a string becomes empty, which falls
							// through to the unsupported-method error below.
							string method = methodValue is string ? shared30f.Inv.t<string>((string)methodValue, 172, 173) : "";
							// get and cache both select, post inserts, put and merge both update,
							// and delete removes the row whose key GetKeyValue extracts from the
							// path.
							if (shared30f.vm.I<string, string>(method, "get", 736, 649))
							{
								// The paging size is stored only for get, so a cache request
								// selects without it unless state.g already held one.
								this.state.g.xK("odata:serverpagingsize", ctx.GetInput("ds:serverpagingsize"));
								this.Select(table, parameters, key, path);
							}
							else if (method.Equals("post"))
							{
								this.Insert(table, parameters);
							}
							else if (method.Equals("put") || method.Equals("merge"))
							{
								this.Update(table, parameters, key, path);
							}
							else if (method.Equals("delete"))
							{
								this.Delete(table, parameters, key, this.GetKeyValue(path, key));
							}
							else if (method.Equals("cache"))
							{
								this.Select(table, parameters, key, path);
							}
							else
							{
								throw new RSBException("dataservices", "This http method is not supported or allowed.");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Configured .rsd operations come first. Only when that leaves the map empty is the folder
		/// listed, and in that case the listing result replaces the map outright.
		/// </summary>
		private void LoadEntities(RSBContext ctx)
		{
			this.AddOperations(ctx, "rsd", this.entities);
			if (this.entities.l() <= 0)
			{
				shared30f.IlG listing = new shared30f.IlG();
				listing.l = shared30f.WG.Pd(this.scriptFile);
				((shared30f.jG)(object)ctx).Call("fileListDir", ctx.CreateItem(), (RSBCallback)listing, ctx.CreateItem(), ctx.CreateItem());

				this.entities = listing.N;
			}
		}

		private void LoadActions(RSBContext ctx)
		{
			this.AddOperations(ctx, "rsb", this.actions);
		}

		/// <summary>
		/// Operations and names are paired by index, so their counts must match whenever any
		/// operation is given; two operations with one name throw. Only operations whose extension
		/// matches the requested one are added, which lets one ds:operation list serve both
		/// entities (.rsd) and actions (.rsb). With no operations nothing is added.
		/// </summary>
		private void AddOperations(RSBContext ctx, string extension, shared30f.Gv target)
		{
			int inputCount = ctx.GetInputCount("ds:operation");
			int nameCount = ctx.GetInputCount("ds:name");
			if (inputCount > 0 && inputCount != nameCount)
			{
				throw new RSBException("rsb:dataservice", "If you choose to select operations to be modelled as tables or functions, you must also provide names for them.");
			}
			if (inputCount > 0)
			{
				for (int i = 0; i < inputCount; i++)
				{
					string operation = ctx.GetInput("ds:operation", i);
					string operationExtension = shared30f.IQY.LS(operation) as string;
					if (shared30f.mK.ys(operationExtension, shared30f.Bl.G<string, string>(".", extension, 'Q', '6')))
					{
						target.w(ctx.GetInput("ds:name", i), operation);
					}
				}
			}
		}

		/// <summary>
		/// Takes the first path segment and cuts a parenthesised key off it when both ( and ) are
		/// present, so Customers('John')/Name gives Customers.
		/// </summary>
		private String GetEntityName(String path)
		{
			Array array = shared30f.nu.g(path, "/", true, false);
			if (array.Length > 0)
			{
				path = (array as string[])[0];
			}
			Int32 open = shared30f.IQ.r<string>(path, '(', 26, 'q');
			Int32 close = shared30f.IQ.r<string>(path, ')', 1004, '·');
			if (open >= 0 && close >= 0)
			{
				path = shared30f.mK.z(path, 0, open);
			}
			path = shared30f.WG.Pj(path);
			return path;
		}

		/// <summary>
		/// Wraps a name in square brackets unless the bracket check already matches, so Orders is
		/// sent as [Orders] while [Orders] is left as it is.
		/// </summary>
		private string QuoteName(string name)
		{
			name = shared30f.WI.W<string>(name, 260, 'Ŀ');
			string quoted;
			if (shared30f.@or.j<string, string>(name, "[", '\u008B', 169) || shared30f.@or.j<string, string>(name, "]", '\u009D', 190))
			{
				quoted = name;
			}
			else
			{
				quoted = "[" + name + "]";
			}
			return quoted;
		}

		/// <summary>
		/// Accepts a name only if, once trimmed, it matches a column name or alias reported by
		/// rsbGetInfo, and returns it untrimmed. Anything else throws Unknown property. $select,
		/// $filter and $orderby names that are not mapped through state.u pass through this check.
		/// </summary>
		private string KnownName(string name)
		{
			for (int j = 0; j < this.state.k.y.f(); j++)
			{
				shared30f.Ilf column = (shared30f.Ilf)this.state.k.y.Lt(j);
				if (shared30f.mK.ys(name.Trim(), column.C) || shared30f.mK.ys(name.Trim(), column.H))
				{
					return name;
				}
			}
			throw new RSBException("rsb:dataservices", "Unknown property: " + name);
		}

		/// <summary>
		/// Extracts the key from the first segment's parentheses. Customers('John') gives John, and
		/// Customers(ID='7') gives 7 when key is ID. A name=value form is only reduced to its value
		/// when the name matches key. Matching single or double quotes around a value longer than
		/// two characters are removed. Without a usable pair of parentheses the result is empty.
		/// </summary>
		private string GetKeyValue(String path, String key)
		{
			Array array = shared30f.nu.g(path, "/", true, false);
			if (array.Length > 0)
			{
				path = (array as string[])[0];
			}
			Int32 start = shared30f.IQ.r<string>(path, '(', 669, '˶') + 1;
			Int32 end = shared30f.Xs.j<string>(path, ')', '@', '\u0019');
			if (!(start < 0 || end < 0 || end <= start))
			{
				path = shared30f.mK.z(path, start, end);
				Int32 separator = shared30f.IQ.r<string>(path, '=', 255, '\u0094');
				if (separator > 0)
				{
					string name = shared30f.WI.W<string>(shared30f.mK.z(path, 0, separator), 875, '͐');
					if (shared30f.mK.ys(name, key))
					{
						path = shared30f.mK.yx(path, separator + 1);
					}
				}
				if (shared30f.IT.p<string>(path, 633, 'Ȥ') > 2 && (shared30f.@or.j<string, string>(path, "'", '¦', 132) && shared30f.@or.j<string, string>(path, "'", 'ä', 199) || shared30f.@or.j<string, string>(path, "\"", 'f', 68) && shared30f.@or.j<string, string>(path, "\"", '&', 5)))
				{
					path = shared30f.mK.z(path, 1, path.Length - 1);
				}
				return path.Trim();
			}
			return "";
		}

		/// <summary>
		/// Switches to the metadata template. It then pushes one item per entity, each carrying one
		/// set of column outputs, followed by one item per action carrying its inputs. For columns,
		/// the alias is reported as the name when one exists.
		/// </summary>
		private void WriteMetadata()
		{
			this.runtime.yh().G = "dsmetadata";
			shared30f.Gs entityKeys = this.entities.q() as shared30f.Gs;
			while (entityKeys.tQ())
			{
				string name = (String)entityKeys.tW();
				string script = (String)this.entities.r(name);
				RSBItem item = this.state.R.CreateItem();
				item.SetAttr("name", script);
				shared30f.IlP info = new shared30f.IlP();
				((shared30f.jG)(object)this.state.R).Call("rsbGetInfo", item, (RSBCallback)info, this.state.R.CreateItem());

				this.state.R.GetMetaItem().SetAttr("odata:container", this.state.m);
				this.state.R.SetOutput("odata:table", name);

				for (int j = 0; j < info.y.f(); j++)
				{
					shared30f.Ilf column = (shared30f.Ilf)info.y.Y(j);
					this.state.R.SetOutput("odata:cname#", shared30f.IQY.jC(column.H) ? column.C : column.H);
					this.state.R.SetOutput("odata:cdescription#", column.b);
					this.state.R.SetOutput("odata:cdatatype#", column.V);
					this.state.R.SetOutput("odata:csize#", column.e);
					this.state.R.SetOutput("odata:iskey#", column.Y);
				}
				this.state.R.SetOutput("odata:type", "table");
				this.state.R.PushItem();
			}
			// Action inputs come from calling each action script itself, with @info set on the
			// item, instead of from rsbGetInfo.
			shared30f.Gs actionKeys = this.actions.q() as shared30f.Gs;
			while (actionKeys.tQ())
			{
				string name = (String)actionKeys.tW();
				string script = (String)this.actions.r(name);
				RSBItem item = this.state.R.CreateItem();
				item.SetAttr("@info", "1");
				shared30f.IlP info = new shared30f.IlP();

				((shared30f.jG)(object)this.state.R).Call(script, item, (RSBCallback)info);
				this.state.R.GetMetaItem().SetAttr("odata:container", this.state.m);
				this.state.R.SetOutput("odata:action", name);

				for (int j = 0; j < info.i.f(); j++)
				{
					shared30f.Ilj input = (shared30f.Ilj)info.i.Y(j);
					this.state.R.SetOutput("odata:pname#", input.F);
					this.state.R.SetOutput("odata:pdescription#", input.k);
					this.state.R.SetOutput("odata:prequired#", input.I);
					this.state.R.SetOutput("odata:pmode#", input.y);
					this.state.R.SetOutput("odata:pdefault#", input.O);
				}
				this.state.R.SetOutput("odata:type", "action");
				this.state.R.PushItem();
			}
		}

		private void Execute(string entity)
		{
			this.Execute(entity, null);
		}

		/// <summary>
		/// Runs the script mapped to entity, with state.g as its inputs, and wraps a given callback
		/// so that results come back to it. An entity missing from entities throws. Script names
		/// matching .rsb or .rsd are first resolved through the runtime.
		/// </summary>
		private void Execute(string entity, RSBCallback callback)
		{
			string script = entity;
			if (!shared30f.uX.M<object, System.Collections.Hashtable>(this.entities, entity, 'ȑ', 'ɕ'))
			{
				throw new RSBException("Entity was not defined.", "The entity to be executed is not defined.");
			}
			else
			{
				script = (String)(this.entities.r(entity));
			}
			if (shared30f.@or.j<string, string>(script, ".rsb", 'ß', 252) || shared30f.@or.j<string, string>(script, ".rsd", 'k', 72))
			{
				script = shared30f.WG.GU(this.runtime, script);
			}
			this.runtime.D(script, null, (callback != null ? new shared30f.js(callback) : null), null, this.state.g);
		}

		/// <summary>
		/// Sends a COUNT(*) query through the entity's script with query building turned off, so
		/// the text is used exactly as written. It then restores select and clears buildquery, so a
		/// Select that follows is not affected. With write set, the count becomes the whole
		/// response under the null template; otherwise it is only returned, as for $inlinecount.
		/// </summary>
		private string GetCount(string table, string filter, shared30f.PQ parameters, bool write)
		{
			string query = shared30f.Bl.G<string, string>("SELECT COUNT(*) AS [RowCount] FROM ", this.QuoteName(table), 'È', '¯');
			if (!shared30f.WG.P(filter))
			{
				query = shared30f.mz.m<string, string, string>(query, " WHERE ", filter, 502, 388);
			}
			parameters.xh("select", "COUNT(*) AS [RowCount]");
			parameters.xh("query", query);
			parameters.xh("buildquery", "false");
			parameters.xh("connection", this.state.R.GetInput("ds:connection"));
			shared30f.Ilm callback = new shared30f.Ilm();
			this.Execute(table, callback);
			parameters.xh("select", this.state.g.xx("odata:select", true));
			parameters.xh("buildquery", null);
			string count = callback.r as string;

			if (write)
			{
				// The null template keeps the count as the only thing written to the response.
				this.runtime.yh().G = "null";
				try
				{
					if (!(this.runtime.j == null || shared30f.WG.P(count)))
					{
						this.runtime.j.cx(shared30f.IQY.db(count));
						this.runtime.j.z();
					}
				}
				catch (Exception ex)
				{
					throw new RSBException("rsb:dataservices", shared30f.Bl.G<string, string>("Failed to write to the response because of the following error: ", shared30f.nY.P(ex), 'ʕ', '˲'));
				}
			}
			return count;
		}

		/// <summary>
		/// Either passes ds:query through untouched, with building and normalising turned off, or
		/// builds the query from the path. A property path such as Customers('John')/Name must
		/// carry a key, selects only that property and writes the single value itself instead of a
		/// feed. Adding /$value writes the value raw.
		/// </summary>
		private void Select(String table, shared30f.PQ parameters, String key, String path)
		{
			string pagingSize = this.state.g.xx("odata:serverpagingsize", true);
			if (pagingSize != null)
			{
				parameters.xh("serverpagingsize", pagingSize);
			}
			shared30f.WQ query = null;
			shared30f.IlW valueCallback = null;
			bool rawValue = false;
			if (!shared30f.IQY.jC(this.state.R.GetInput("ds:query")))
			{
				parameters.xh("buildquery", "false");
				parameters.xh("connection:querypassthrough", "true");
				parameters.xh("connection:normalizequery", "false");
				query = new shared30f.WQ(this.state.R.GetInput("ds:query"));
			}
			else
			{
				string[] parts = shared30f.IQY.yk(path, true, '/') as string[];

				if (parts.Length > 1)
				{
					if (shared30f.IQY.jC(this.GetKeyValue(path, key)))
					{
						throw new RSBException("DataServices", "Invalid URI.");
					}

					this.runtime.yh().G = "null";
					this.state.g.xK("odata:select", parts[1]);
					valueCallback = new shared30f.IlW();
					valueCallback.R = parts[1];
					if (parts.Length > 2 && shared30f.vm.I<string, string>(shared30f.Inv.t<string>(parts[2], 866, 867), "$value", 732, 693))
					{
						rawValue = true;
					}
				}
				query = this.BuildSelect(table, parameters, key, path);
			}
			parameters.xh("cacheoptions", this.state.R.GetInput("ds:cacheoptions"));
			parameters.xh("query", shared30f.dP.x<object>(query, 392, 415));
			this.Execute(table, valueCallback);
			// For a property request, the value is written either as a small JSON object or as a
			// d: XML element typed from the column's datatype, with the property name and value
			// escaped for XML. When the callback holds no value at all, 404 is passed to the
			// response.
			if (valueCallback != null)
			{
				try
				{
					if (!(this.runtime.j == null || shared30f.WG.P(valueCallback.a)))
					{
						if (rawValue)
						{
							this.runtime.j.cx(shared30f.IQY.db(valueCallback.a));
							this.runtime.j.z();
						}
						else
						{
							string type = "string";
							string property = valueCallback.R;
							string value = valueCallback.a;
							// The type comes from the first column whose name matches the
							// property, and stays string when none matches.
							for (int i = 0; i < this.state.k.y.f(); i++)
							{
								shared30f.Ilf column = (shared30f.Ilf)this.state.k.y.Lt(i);
								if (shared30f.mK.ys(property, column.C))
								{
									type = column.V;
									break;
								}
							}

							type = ToEdmType(type);
							shared30f.WQ output = new shared30f.WQ();
							if (this.state.v)
							{
								string[] parts = { "{\"odata.metadata\":\"http://services.odata.org/V3/OData/OData.svc/$metadata#", type, "\",\"value\":\"", value, "\"}" };
								output.tI(shared30f.mo.C(parts, 723, 652));
							}
							else
							{
								output.tI("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
								output.tI(shared30f.Bl.G<string, string>("<d:", System.Security.SecurityElement.Escape(property), 'ξ', 'ϙ')).tI(" xmlns:d=\"http://schemas.microsoft.com/ado/2007/08/dataservices\" xmlns:m=\"http://schemas.microsoft.com/ado/2007/08/dataservices/metadata\"");
								output.tI(shared30f.mz.m<string, string, string>(" m:type=\"", type, "\">", 414, 492)).tI(System.Security.SecurityElement.Escape(value)).tI(shared30f.mz.m<string, string, string>("</d:", System.Security.SecurityElement.Escape(property), ">", 618, 536));
							}
							this.runtime.j.cx(shared30f.IQY.db(shared30f.dP.x<object>(output, 691, 676)));
							this.runtime.j.z();
						}
					}
					else
					{
						if (valueCallback.a == null)
						{
							shared30f.zs.w().tB().NL(404);
						}
					}
				}
				catch (Exception ex)
				{
					throw new RSBException("rsb:dataservices", string.Concat("Failed to write to the response because of the following error: ", shared30f.nY.P(ex)));
				}
			}
		}

		private void Insert(string table, shared30f.PQ parameters)
		{
			shared30f.PQ postData = this.runtime.MM("_postdata") as shared30f.PQ;
			shared30f.WQ columns = new shared30f.WQ();
			shared30f.WQ values = new shared30f.WQ();
			shared30f.Gu fields = (shared30f.Gu)postData.WO("*");

			for (int n = 0; n < fields.f(); n++)
			{
				string field = shared30f.Inv.t<string>((string)fields.Lt(n), 533, 532);
				if (shared30f.Ar.w<string, string>(field, "atom:", 675, 756) < 0 && shared30f.IQ.r<string>(field, '@', 448, 'ƫ') < 0)
				{
					string name = (string)fields.Lt(n);
					shared30f.Ilf column = null;

					for (int j = 0; j < this.state.k.y.f(); j++)
					{
						if (shared30f.mK.ys(((shared30f.Ilf)this.state.k.y.Lt(j)).C, name))
						{
							column = (shared30f.Ilf)this.state.k.y.Lt(j);
							break;
						}
					}

					if (column != null && !shared30f.IQY.pc(column.L, false))
					{
						if (columns.D > 0)
						{
							columns.tI(",");
						}
						// Without aliases, a posted name found in state.u is replaced by the
						// column whose alias equals it, so clients can post alias names.
						if (this.useAliases || !shared30f.Ps.H<Hashtable, object>(this.state.u, shared30f.Inv.t<string>(name, 679, 678), 'ͪ', 'ͽ'))
						{
							columns.tI(name);
						}
						else
						{
							shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
							while (keys.tQ())
							{
								string columnName = (string)keys.tW();
								string alias = (string)this.state.u.r(columnName);
								if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(name, 199, 198), alias, 937, 960))
								{
									columns.tI(columnName);
									break;
								}
							}
						}
						if (values.D > 0)
						{
							values.tI(",");
						}
						values.tI(ParamName(n));
						string value = postData.M((string)fields.Lt(n)) as string;
						parameters.xh("paramname#", shared30f.XP.D<object, object>("p", n, 'ǁ', 455));
						parameters.xh("paramvalue#", value);
						// The column datatype is sent as the parameter type, falling back to
						// string.
						parameters.xh("paramtype#", shared30f.IQY.pj(column.V, "string"));
					}
				}
			}

			string[] parts = new String[] { "INSERT INTO ", this.QuoteName(table)
				, " ("
				, shared30f.dP.x<object>(columns, 106, 125)
				, ") VALUES ("
				, values.ToString()
				, ")"
			};
			string query = string.Concat(parts);
			parameters.xh("query", query);
			this.Execute(table);
		}

		private void Update(String table, shared30f.PQ parameters, String key, String path)
		{
			string id = this.GetKeyValue(path, key);
			shared30f.PQ postData = this.runtime.MM("_postdata") as shared30f.PQ;
			shared30f.WQ assignments = new shared30f.WQ();
			string[] parts = shared30f.IQY.yk(path, true, '/') as string[];

			if (parts.Length > 2)
			{
				if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(parts[2], 937, 936), "$value", 127, 22))
				{
					string property = parts[1];
					string value = this.runtime.M().M("odata:postdata") as string;

					postData.xh(property, value);
				}
				else
				{
					throw new RSBException("DataServices", "Invalid URI.");
				}
			}

			shared30f.Gu fields = (shared30f.Gu)postData.WO("*");
			string fieldValue = "";
			for (int i = 0; i < fields.f(); i++)
			{
				string field = shared30f.Inv.t<string>((string)fields.Lt(i), 210, 211);

				if (shared30f.Ar.w<string, string>(field, "atom:", 565, 610) < 0 && shared30f.IQ.r<string>(field, '@', 1019, 'ΐ') < 0 && !shared30f.vm.I<string, string>(field, shared30f.Inv.t<string>(key, 809, 808), 75, 34))
				{
					string name = (string)fields.Lt(i);
					shared30f.Ilf column = null;
					for (int j = 0; j < this.state.k.y.f(); j++)
					{
						if (shared30f.mK.ys(((shared30f.Ilf)this.state.k.y.Lt(j)).C, name))
						{
							column = (shared30f.Ilf)this.state.k.y.Lt(j);
							break;
						}
					}
					if (column != null && !shared30f.IQY.pc(column.L, false))
					{
						if (assignments.D > 0)
						{
							assignments.tI(",");
						}

						if (this.useAliases || !shared30f.Ps.H<Hashtable, object>(this.state.u, name, 'í', 'ú'))
						{
							assignments.tI(shared30f.mz.m<string, string, string>(name, "=", ParamName(i), 332, 318));
						}
						else
						{
							shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
							while (keys.tQ())
							{
								string columnName = (String)keys.tW();
								string alias = (string)this.state.u.r(columnName);
								if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(name, 610, 611), shared30f.Inv.t<string>(alias, 561, 560), 205, 164))
								{
									assignments.tI(shared30f.mz.m<string, string, string>(columnName, "=", ParamName(i), 707, 689));
									break;
								}
							}
						}

						fieldValue = postData.M(name) as String;
						parameters.xh("paramname#", shared30f.XP.D<object, object>("p", i, '\u0084', 130));
						parameters.xh("paramvalue#", fieldValue);
						parameters.xh("paramtype#", shared30f.IQY.pj(column.V, "string"));
					}
				}
			}

			// The key parameter is bound after all field parameters, under the fixed name id that
			// ParamRef refers to.
			parameters.xh("paramname#", "id");
			parameters.xh("paramvalue#", id);
			parameters.xh("paramtype#", "string");

			string query = string.Concat(new string[] { "UPDATE ", this.QuoteName(table), " SET ", assignments.ToString(), " WHERE ", key, "=", ParamRef("id") });
			parameters.xh("query", query);
			this.Execute(table);
		}

		private void Delete(string table, shared30f.PQ parameters, string key, string id)
		{
			parameters.xh("paramname#", "id");
			parameters.xh("paramvalue#", id);
			parameters.xh("paramtype#", "string");

			string[] parts = { "DELETE FROM ", this.QuoteName(table), " WHERE ", key, "=", ParamRef("id") };
			parameters.xh("query", shared30f.mo.C(parts, 358, 313) as string);
			this.Execute(table);
		}

		/// <summary>
		/// Chooses the action template from the JSON flag. Each json:postdata field is copied onto
		/// the call item as an attribute, then the action script is called with that item.
		/// </summary>
		private void InvokeAction(string script, bool json)
		{
			this.runtime.yh().G = json ? "odata_action_json" : "odata_action";
			RSBItem item = this.state.R.CreateItem();
			if (!shared30f.IQY.jC(this.state.g.xx("json:postdata", true)))
			{
				shared30f.PQ input = this.runtime.T() as shared30f.PQ;
				shared30f.WG.A(this.runtime, input, this.state.g.xx("json:postdata", true), true);
				shared30f.Gu names = (shared30f.Gu)input.WO("*");
				for (int i = 0; i < names.f(); i++)
				{
					string name = (string)names.Lt(i);
					string value = input.M(name) as string;
					item.SetAttr(name, value);
				}
			}
			((shared30f.jG)(object)this.state.R).Call(script, item);
		}

		/// <summary>
		/// Unless the current template is rss, it pushes one name/script item per entity under
		/// dsdefault or dsdefault_json. For rss, each entity's script is resolved and handed to
		/// WG.Z instead.
		/// </summary>
		private void WriteServiceDocument(bool json)
		{
			var template = this.runtime.yh().G;

			if (template == null || !shared30f.vm.I<string, string>(template, "rss", 747, 642))
			{
				this.runtime.yh().G = json ? "dsdefault_json" : "dsdefault";
				shared30f.Gs keys = this.entities.q() as shared30f.Gs;
				while (keys.tQ())
				{
					string name = (string)keys.tW();
					string script = (string)this.entities.r(name);
					try
					{
						this.state.R.PushItem(name, script);
					}
					catch (RSBException ex)
					{
						throw new RSBException("rsb:dataservices", shared30f.uB.W<RSBException>(ex, 106, 118));
					}
				}
			}
			else
			{
				shared30f.Gs keys = this.entities.q() as shared30f.Gs;
				while (keys.tQ())
				{
					string name = (string)keys.tW();
					string script = (string)this.entities.r(name);
					string file = shared30f.WG.GU(this.runtime, script);
					shared30f.WG.Z(file, this.state.R, true);
				}
			}
		}

		/// <summary>
		/// Assembles SELECT columns FROM [table], followed by WHERE, ORDER BY and LIMIT clauses.
		/// Along the way it copies each raw OData value, such as select, filter, orderby, top and
		/// skip, into parameters for the script's own use.
		/// </summary>
		private shared30f.WQ BuildSelect(String table, shared30f.PQ parameters, String key, String path)
		{
			shared30f.WQ query = new shared30f.WQ();
			query.tI("SELECT ");
			string select = this.state.g.xx("odata:select", true);
			if (!(select != null && shared30f.IT.p<string>(select, 184, 'å') != 0))
			{
				select = this.state.R.GetInput("odata:select");
			}
			parameters.xh("select", select);
			// A null, empty or * select takes the all-columns branch further down.
			if (select != null && shared30f.IT.p<string>(select, 511, 'Ƣ') > 0 && !shared30f.vm.I<string, string>(shared30f.WI.W<string>(select, 122, 'A'), "*", 471, 446))
			{
				// This scan only checks syntax, and the query is assembled later. Items are either
				// a quoted literal, where '' counts as an escaped quote, or a bare word running to
				// the next comma or quote, and items are separated by commas. So Name,'x' passes,
				// while Name,,Age fails at the second comma.
				Int32 afterItem = 0;
				Int32 expectItem = 1;
				Int32 mode = expectItem;
				for (int position = 0; position < shared30f.IT.p<string>(select, 810, 'ͷ'); position++)
				{
					Char chr = shared30f.Hl.t<string>(select, position, 856, 875);
					if (chr == '\'' && mode == expectItem)
					{
						for (int index = position + 1; index < shared30f.IT.p<string>(select, 779, '͖'); index++)
						{
							Char next = shared30f.Hl.t<string>(select, index, 429, 414);
							if (next == '\'')
							{
								char following = ' ';
								if (index < shared30f.IT.p<string>(select, 93, '\0') - 1)
								{
									following = shared30f.Hl.t<string>(select, index + 1, 264, 315);
								}
								if (following != '\'')
								{
									position = index;
									break;
								}
								index++;
							}
							else if (index == shared30f.IT.p<string>(select, 477, 'ƀ') - 1)
							{
								throw new RSBException("rsb:dataservices", shared30f.XP.D<object, object>("Unbalanced quotes at the index ", position, 'Ũ', 366));
							}
						}
						mode = afterItem;
					}
					else if (chr != ' ' && chr != ',' && mode == expectItem)
					{
						for (int index = position + 1; index < shared30f.IT.p<string>(select, 881, '̬'); index++)
						{
							Char next = shared30f.Hl.t<string>(select, index, 94, 109);
							if (next == ',' || next == '\'')
							{
								break;
							}
							position = index;
						}
						mode = afterItem;
					}
					else if (chr == ',' && mode == afterItem)
					{
						mode = expectItem;
					}
					else if (chr != ' ')
					{
						object[] message = { "Syntax error '", chr, "' at position ", position, "." };
						throw new RSBException("rsb:dataservices", shared30f.sl.L(message, 194, 243));
					}
				}

				bool keySelected = false;
				string[] fields = shared30f.IQY.yk(shared30f.Inv.t<string>(select, 509, 508), true, ',') as string[];

				for (int i = 0; i < fields.Length; i++)
				{
					if (i != 0)
					{
						query.tI(",");
					}

					// An item is emitted as written when aliases are on or the state.u check
					// fails, with quoted literals unchecked and names checked by KnownName.
					// Otherwise the state.u entry whose alias equals the item is emitted as column
					// AS alias.
					if (this.useAliases || !shared30f.Ps.H<Hashtable, object>(this.state.u, shared30f.Inv.t<string>(fields[i], 387, 386), 'ɰ', 'ɧ'))
					{
						query.tI(fields[i].Trim().StartsWith("'") ? fields[i] : this.KnownName(fields[i]));
					}
					else
					{
						shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
						while (keys.tQ())
						{
							string columnName = (String)keys.tW();
							string alias = (string)this.state.u.r(columnName);

							if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(fields[i], 565, 564), alias, 321, 296))
							{
								query.tI(columnName).tI(" AS ").tI(alias);
								break;
							}
						}
					}

					if (IsColumn(shared30f.Inv.t<string>(key, 147, 146), fields[i]))
					{
						keySelected = true;
					}
				}
				// The key column is always appended when the list lacks it, so $select=Name with
				// key ID gives SELECT Name,ID.
				if (!keySelected)
				{
					query.tI(",").tI(key);
				}
			}
			else
			{
				// Lists every column in state.u: as the alias alone when aliases are on, as column
				// AS alias otherwise, and as the bare column name when it has no alias.
				this.state.g.Nx("odata:select");
				shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
				while (keys.tQ())
				{
					string columnName = (String)keys.tW();
					string alias = (string)this.state.u.r(columnName);
					if (!shared30f.IQY.jC(alias))
					{
						if (this.useAliases)
						{
							query.tI(alias);
						}
						else
						{
							query.tI(columnName).tI(" AS ").tI(alias);
						}
					}
					else
					{
						query.tI(columnName);
					}

					if (keys.tQ())
					{
						query.tI(",");
					}
				}
			}

			query.tI(shared30f.Bl.G<string, string>(" FROM ", this.QuoteName(table), 'Ǆ', 'ƣ'));

			// A key in the path takes precedence: it becomes WHERE key=@id and is also passed on
			// as a filter text. $filter, $inlinecount, $orderby, $top and $skip apply only when
			// the path has no key.
			string id = this.GetKeyValue(path, key);
			if (shared30f.IT.p<string>(id, 894, '̣') > 0)
			{
				parameters.xh("filter", shared30f.TC.o<string, string, string, string>(key, " eq '", id, "'", 81, 30));
				parameters.xh("paramname#", "id");
				parameters.xh("paramvalue#", id);
				parameters.xh("paramtype#", "string");

				query.tI(shared30f.TC.o<string, string, string, string>(" WHERE ", key, "=", ParamRef("id"), 494, 417));
			}
			else
			{
				string filter = this.state.g.xx("odata:filter", true);
				if (!(filter != null && shared30f.IT.p<string>(filter, 892, '̡') != 0))
				{
					filter = this.state.R.GetInput("odata:filter");
				}
				parameters.xh("filter", filter);
				shared30f.WQ condition = this.BuildFilter(parameters, filter);
				if (condition.D > 0)
				{
					query.tI(shared30f.Bl.G<string, string>(" WHERE ", shared30f.dP.x<object>(condition, 526, 537), 'ɑ', 'ȶ'));
				}

				string inlineCount = this.state.g.xx("odata:inlinecount", true);
				parameters.xh("inlinecount", inlineCount);
				// allpages runs an extra count with the same condition and stores it as
				// odata:count. none adds nothing, and any other value throws.
				if (inlineCount != null)
				{
					if (shared30f.vm.I<string, string>(inlineCount, "allpages", 610, 523))
					{
						string count = this.GetCount(table, shared30f.dP.x<object>(condition, 58, 45), parameters, false);
						this.state.g.xK("odata:count", count);
					}
					else if (!shared30f.vm.I<string, string>(inlineCount, "none", 919, 1022))
					{
						throw new RSBException("rsb:dataservices", "Unknown $inlinecount option, only \"allpages\" and \"none\" are supported");
					}
				}

				string orderBy = this.state.g.xx("odata:orderby", true);
				if (shared30f.WG.P(orderBy))
				{
					orderBy = this.state.R.GetInput("odata:orderby");
				}
				// With aliases on and no order given, rows are ordered by the key.
				if (shared30f.WG.P(orderBy) && this.useAliases)
				{
					orderBy = key;
				}
				parameters.xh("orderby", orderBy);
				if (!shared30f.WG.P(orderBy))
				{
					// Every order term other than asc and desc must be a known column. If the
					// first term passes the state.u check and aliases are off, its real column
					// replaces it and the remaining terms are copied after it; otherwise the
					// clause is used exactly as given.
					foreach (string term in orderBy.Split(' ', ','))
					{
						if (term != "" && !shared30f.mK.ys(term, "asc") && !shared30f.mK.ys(term, "desc"))
						{
							this.KnownName(term);
						}
					}
					string[] terms = shared30f.IQY.yk(shared30f.Inv.t<string>(orderBy, 546, 547), true, ' ') as string[];
					string column = terms[0];
					if (this.useAliases || !shared30f.Ps.H<Hashtable, object>(this.state.u, shared30f.Inv.t<string>(column, 10, 11), '˴', 'ˣ'))
					{
						query.tI(shared30f.Bl.G<string, string>(" ORDER BY ", orderBy, '\r', 'j'));
					}
					else
					{
						shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
						while (keys.tQ())
						{
							string columnName = (String)keys.tW();
							string alias = (string)this.state.u.r(columnName);
							if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(column, 424, 425), alias, 327, 302))
							{
								query.tI(shared30f.Bl.G<string, string>(" ORDER BY ", columnName, 'ʒ', '˵'));
								for (int i = 1; i < terms.Length; i++)
								{
									query.tI(" ").tI(terms[i]);
								}
								break;
							}
						}
					}
				}

				string top = this.state.g.xx("odata:top", true);
				if (!(top != null && shared30f.IT.p<string>(top, 60, 'a') != 0))
				{
					top = this.state.R.GetInput("odata:top");
				}
				parameters.xh("top", top);
				string skip = this.state.g.xx("odata:skip", true);
				if (!(skip != null && shared30f.IT.p<string>(skip, 736, 'ʽ') != 0))
				{
					skip = this.state.R.GetInput("odata:skip");
				}
				parameters.xh("skip", skip);
				// $top and $skip become LIMIT offset, count, so top=10 with skip=20 gives LIMIT
				// 20, 10 and top alone gives LIMIT 10.
				if (top != null && shared30f.IT.p<string>(top, 118, '+') > 0)
				{
					Int32 limit = shared30f.uX.y<string>(top, 'ħ', 'č');
					if (skip != null && shared30f.IT.p<string>(skip, 542, 'Ƀ') > 0)
					{
						Int32 offset = shared30f.uX.y<string>(skip, 'ƿ', 'ƕ');
						object[] parts = { " LIMIT ", offset, ", ", limit };
						query.tI(shared30f.sl.L(parts, 320, 369));
					}
					else
					{
						query.tI(string.Concat(" LIMIT ", limit));
					}
				}
				else if (skip != null && skip.Length > 0)
				{
					Int32 pageSize = shared30f.IQY.pI(this.state.g.xx("odata:serverpagingsize", true), 0);
					if (pageSize > 0)
					{
						Int32 offset = int.Parse(skip);
						query.tI(string.Concat(new object[] { " LIMIT ", offset, ", ", pageSize }));
					}
					else
					{
						string total = this.GetCount(table, null, parameters, false);
						if (!shared30f.WG.P(total))
						{
							Int32 offset = int.Parse(skip);
							Int32 rest = int.Parse(total) - offset;
							query.tI(string.Concat(new object[] { " LIMIT ", offset, ", ", rest }));
						}
					}
				}
			}
			return query;
		}

		private shared30f.WQ BuildFilter(shared30f.PQ parameters, string filter)
		{
			shared30f.WQ condition = new shared30f.WQ();
			if (filter != null && shared30f.IT.p<string>(filter, 128, 'Ý') > 0)
			{
				shared30f.Gu tokens = new shared30f.Gu();
				for (int index = 0; index < shared30f.IT.p<string>(filter, 231, 'º'); index++)
				{
					Char chr = shared30f.Hl.t<string>(filter, index, 510, 461);
					if (chr == '(')
					{
						MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, "(", 'Ơ', 393);
					}
					else if (chr == ')')
					{
						MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, ")", '̆', 815);
					}
					else if (chr == ',')
					{
						MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, ",", 'ˑ', 760);
					}
					else if (chr == '\'')
					{
						// A doubled quote inside a literal is kept as both characters, so
						// 'O''Brien' stays a single token. Reaching the end without a closing
						// quote throws.
						shared30f.WQ literal = new shared30f.WQ();
						literal.tI(chr);
						for (int end = index + 1; end < shared30f.IT.p<string>(filter, 91, '\u0006'); end++)
						{
							Char next = shared30f.Hl.t<string>(filter, end, 284, 303);
							literal.tI(next);
							if (next == '\'')
							{
								Char following = ' ';
								if (end < shared30f.IT.p<string>(filter, 531, 'Ɏ') - 1)
								{
									following = shared30f.Hl.t<string>(filter, end + 1, 770, 817);
								}
								if (following != '\'')
								{
									MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, shared30f.dP.x<object>(literal, 426, 445), 'Ϥ', 973);
									index = end;
									break;
								}
								literal.tI(following);
								end++;
							}
							else if (end == shared30f.IT.p<string>(filter, 756, 'ʩ') - 1)
							{
								throw new RSBException("rsb:dataservices", shared30f.XP.D<object, object>("Unbalanced quotes at the index ", index, 'ʁ', 647));
							}
						}
					}
					else if (chr != ' ')
					{
						shared30f.WQ word = new shared30f.WQ();
						for (int end = index; end < shared30f.IT.p<string>(filter, 465, 'ƌ'); end++)
						{
							Char next = shared30f.Hl.t<string>(filter, end, 6, 53);
							if (next == ' ' || next == '(' || next == ')' || next == ',' || next == '\'')
							{
								MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, shared30f.dP.x<object>(word, 728, 719), 'Ƣ', 395);
								index = end - 1;
								break;
							}
							word.tI(next);
							if (end == shared30f.IT.p<string>(filter, 1007, 'β') - 1)
							{
								MelmeTro.FeedOps.Union.EL.M<ArrayList, Object>(tokens, shared30f.dP.x<object>(word, 911, 920), 'ȋ', 546);
								index = end;
								break;
							}
						}
					}
				}

				Int32 paramIndex = 0;
				Int32 expectOperator = 0;
				Int32 expectOperand = 1;
				Int32 expectValue = 2;
				Int32 mode = expectOperand;
				String pattern = "";
				Boolean inFunction = false;
				Int32 startsWith = 0;
				Int32 endsWith = 1;
				Int32 contains = 3;
				Int32 match = contains;

				for (int i = 0; i < tokens.f(); i++)
				{
					string token = (string)tokens.Lt(i);

					// Parentheses and commas are copied unless inside a string function. ( or ,
					// seen while expecting an operator switches to expecting a value, which is how
					// substringof('Jo',Name) reads its literal first. ) always returns to
					// expecting an operator.
					if (shared30f.vm.I<string, string>(token, "(", 97, 8) || shared30f.vm.I<string, string>(token, ")", 125, 20) || shared30f.vm.I<string, string>(token, ",", 181, 220))
					{
						if (!inFunction)
						{
							condition.tI(token);
						}
						if (shared30f.vm.I<string, string>(token, "(", 384, 489) || shared30f.vm.I<string, string>(token, ",", 180, 221))
						{
							if (mode == expectOperator)
							{
								mode = expectValue;
							}
							else
							{
								mode = expectOperand;
							}
						}
						else if (shared30f.vm.I<string, string>(token, ")", 751, 646))
						{
							mode = expectOperator;
						}
					}
					else if (mode == expectOperator)
					{
						string op = shared30f.Inv.t<string>(token, 565, 564);
						// eq null and ne null become IS NULL and IS NOT NULL. Inside a string
						// function, eq true or ne false become LIKE with the pattern parameter,
						// while eq false or ne true become NOT LIKE. In these cases the following
						// token is consumed. Name eq 'Jo' and Age gt 5 gives Name = @p0 AND Age >
						// @p1, with p0 set to Jo and p1 to 5.
						if (shared30f.vm.I<string, string>(op, "eq", 851, 826))
						{
							string next = i < tokens.f() - 1 ? shared30f.Inv.t<string>((string)tokens.Lt(i + 1), 203, 202) : "";
							if (inFunction)
							{
								if (shared30f.vm.I<string, string>(next, "true", 874, 771))
								{
									condition.tI(shared30f.Bl.G<string, string>(" LIKE ", pattern, 'Υ', 'ς'));
								}
								else if (shared30f.vm.I<string, string>(next, "false", 446, 471))
								{
									condition.tI(shared30f.Bl.G<string, string>(" NOT LIKE ", pattern, '˝', 'ʺ'));
								}
								inFunction = false;
								mode = expectOperator;
								i++;
							}
							else if (shared30f.vm.I<string, string>(next, "null", 289, 328))
							{
								condition.tI(" IS NULL");
								mode = expectOperator;
								i++;
							}
							else
							{
								condition.tI(" = ");
								mode = expectValue;
							}
						}
						else if (shared30f.vm.I<string, string>(op, "ne", 431, 454))
						{
							string next = i < tokens.f() - 1 ? shared30f.Inv.t<string>((string)tokens.Lt(i + 1), 111, 110) : "";
							if (inFunction)
							{
								if (shared30f.vm.I<string, string>(next, "true", 842, 803))
								{
									condition.tI(shared30f.Bl.G<string, string>(" NOT LIKE ", pattern, 'Α', '϶'));
								}
								else if (shared30f.vm.I<string, string>(next, "false", 779, 866))
								{
									condition.tI(shared30f.Bl.G<string, string>(" LIKE ", pattern, 'ƃ', 'Ǥ'));
								}
								inFunction = false;
								mode = expectOperator;
								i++;
							}
							else if (shared30f.vm.I<string, string>(next, "null", 753, 664))
							{
								condition.tI(" IS NOT NULL");
								mode = expectOperator;
								i++;
							}
							else
							{
								condition.tI(" <> ");
								mode = expectValue;
							}
						}
						else if (shared30f.vm.I<string, string>(op, "gt", 609, 520))
						{
							condition.tI(" > ");
							mode = expectValue;
						}
						else if (shared30f.vm.I<string, string>(op, "ge", 783, 870))
						{
							condition.tI(" >= ");
							mode = expectValue;
						}
						else if (shared30f.vm.I<string, string>(op, "lt", 281, 368))
						{
							condition.tI(" < ");
							mode = expectValue;
						}
						else if (shared30f.vm.I<string, string>(op, "le", 808, 833))
						{
							condition.tI(" <= ");
							mode = expectValue;
						}
						else if (shared30f.vm.I<string, string>(op, "and", 235, 130))
						{
							condition.tI(" AND ");
							mode = expectOperand;
						}
						else if (shared30f.vm.I<string, string>(op, "or", 605, 564))
						{
							condition.tI(" OR ");
							mode = expectOperand;
						}
						else
						{
							throw new RSBException("rsb:dataservices", shared30f.Bl.G<string, string>("Unsupported operator: ", token, 'M', '*'));
						}
					}
					else if (mode == expectOperand)
					{
						// startswith(Name,'Jo') eq true is traced as follows. startswith enters
						// function mode, Name is written, the comma switches to expecting a value,
						// and 'Jo' becomes the pattern @p0 bound to Jo%. After ), eq true writes
						// LIKE @p0, so the result is Name LIKE @p0.
						if (this.useAliases || !shared30f.Ps.H<Hashtable, object>(this.state.u, shared30f.Inv.t<string>(token, 849, 848), 'ɪ', 'ɽ'))
						{
							if (inFunction)
							{
								condition.tI(this.KnownName(token));
								mode = expectOperator;
							}
							else if (shared30f.mK.ys(token, "substringof"))
							{
								inFunction = true;
								match = contains;
								mode = expectOperator;
							}
							else if (shared30f.mK.ys(token, "endswith"))
							{
								inFunction = true;
								match = endsWith;
								mode = expectOperand;
							}
							else if (shared30f.mK.ys(token, "startswith"))
							{
								inFunction = true;
								match = startsWith;
								mode = expectOperand;
							}
							else
							{
								condition.tI(this.KnownName(token));
								mode = expectOperator;
							}
						}
						else
						{
							shared30f.Gs keys = this.state.u.q() as shared30f.Gs;
							while (keys.tQ())
							{
								string columnName = (string)keys.tW();
								string alias = (string)this.state.u.r(columnName);

								if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(token, 591, 590), alias, 124, 21))
								{
									condition.tI(columnName);
									break;
								}
							}
							mode = expectOperator;
						}
					}
					else if (mode == expectValue)
					{
						string next = i < tokens.f() - 1 ? (string)tokens.Lt(i + 1) : "";
						// A bare word followed by ( is a function name and is copied directly.
						// datetime followed by a quoted literal is reformatted to a fixed
						// timestamp layout and consumes that literal.
						if (!shared30f.@or.j<string, string>(token, "'", 'Ϯ', 972) && !shared30f.@or.j<string, string>(token, "'", 'Y', 122) && shared30f.vm.I<string, string>(next, "(", 30, 119))
						{
							condition.tI(token);
							mode = expectOperator;
						}
						else
						{
							string value = token;
							if (shared30f.mK.ys(value, "datetime") && next.StartsWith("'") && next.EndsWith("'"))
							{
								next = shared30f.mK.z(next, 1, next.Length - 1);
								value = shared30f.IQQ.w(next).Gn("yyyy-MM-ddTHH:mm:ss.fff");
								i++;
							}
							if (value.StartsWith("'") && value.EndsWith("'"))
							{
								// Outer quotes are removed and doubled quotes collapse to one, so
								// 'O''Brien' is bound as O'Brien.
								value = shared30f.mK.z(value, 1, value.Length - 1).Replace("''", "'");
							}
							// Inside a function the value is wrapped in % according to the
							// function: both ends for substringof, in front for endswith, at the
							// end for startswith. The value is remembered as the pattern until eq
							// or ne writes the LIKE clause.
							if (inFunction)
							{
								pattern = ParamName(paramIndex);
								if (match == contains)
								{
									value = "%" + value + "%";
								}
								else if (match == endsWith)
								{
									value = "%" + value;
								}
								else if (match == startsWith)
								{
									value = value + "%";
								}
								mode = expectOperand;
							}
							else
							{
								condition.tI(ParamName(paramIndex));
								mode = expectOperator;
							}
							// All filter parameters are typed as string, whatever the column's
							// datatype.
							parameters.xh("paramname#", string.Concat("p", paramIndex));
							parameters.xh("paramvalue#", value);
							parameters.xh("paramtype#", "string");
							paramIndex++;
						}
					}
				}
			}
			return condition;
		}

		private static string ParamName(Int32 index)
		{
			return shared30f.XP.D<object, object>("@p", index, 'ŏ', 329) as string;
		}

		private static String ParamRef(String name)
		{
			return shared30f.Bl.G<string, string>("@", name, 'ë', '\u008C');
		}

		/// <summary>
		/// An empty entity gives an empty name. An entity equal to some ds:name returns the
		/// ds:operation at the same index. Otherwise an .rsd script name is derived from the
		/// entity.
		/// </summary>
		private static string GetScript(RSBContext ctx, String entity)
		{
			if (shared30f.IQY.jC(entity))
			{
				return "";
			}
			else
			{
				var inputCount = ctx.GetInputCount("ds:operation");
				for (int i = 0; i < inputCount; i++)
				{
					var name = ctx.GetInput("ds:name", i);
					if (!shared30f.IQY.jC(name) && shared30f.mK.ys(entity, name))
					{
						return ctx.GetInput("ds:operation", i);
					}
				}
				return shared30f.Bl.G<string, string>(shared30f.IQY.jR(entity), ".rsd", 'ƅ', 'Ǣ');
			}
		}

		/// <summary>
		/// Removes brackets and, when a space follows the first character, keeps only the trimmed
		/// text from that space on, so an item followed by a second word is compared by that later
		/// part. The comparison with key uses String.Equals, which is exact and case-sensitive.
		/// </summary>
		private static bool IsColumn(string key, string field)
		{
			field = shared30f.jn.r<string, string, string>(shared30f.jn.r<string, string, string>(shared30f.WI.W<string>(field, 540, 'ȧ'), "[", "", 575, 'Ⱥ'), "]", "", 991, 'Ϛ');
			Int32 space = shared30f.Xs.j<string>(field, ' ', '·', 'Ϟ');
			if (space > 0 && space < shared30f.IT.p<string>(field, 223, '\u0082'))
			{
				field = shared30f.mK.yx(field, space).Trim();
			}
			bool equals = field.Equals(key);
			return equals;
		}

		/// <summary>
		/// Maps a column datatype to an EDM type name. double and decimal are compared after
		/// ToLower. null and any unrecognised type give Edm.String.
		/// </summary>
		private static string ToEdmType(String type)
		{
			string edmType;
			if (type == null || shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 120, 121), "string", 846, 807))
			{
				edmType = "Edm.String";
			}
			else if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 194, 195), "datetime", 381, 276) || shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 789, 788), "date", 575, 598))
			{
				edmType = "Edm.DateTime";
			}
			else if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 800, 801), "int", 705, 680) || shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 838, 839), "integer", 663, 766))
			{
				edmType = "Edm.Int32";
			}
			else if (shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 76, 77), "bool", 501, 412) || shared30f.vm.I<string, string>(shared30f.Inv.t<string>(type, 513, 512), "boolean", 365, 260))
			{
				edmType = "Edm.Boolean";
			}
			else if (type.ToLower().Equals("double"))
			{
				edmType = "Edm.Double";
			}
			else
			{
				edmType = (type.ToLower().Equals("decimal")) ? "Edm.Decimal" : "Edm.String";
			}

			return edmType;
		}

		/// <summary>
		/// Plain holder of three fields, with no behaviour of its own.
		/// </summary>
		internal sealed class Entry
		{
			internal shared30f.Gu Items;
			internal shared30f.KH Key;
			internal shared30f.Kd Data;

			internal Entry()
			{
			}
		}
	}
}
