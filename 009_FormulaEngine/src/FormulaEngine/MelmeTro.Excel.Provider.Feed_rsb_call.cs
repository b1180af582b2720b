/*
 * Runs an rsb:call template element: it evaluates the operation name and its options, opens input,
 * output and meta scopes on the FeedContext, and invokes the operation, which passes each
 * resulting row back through ExecuteItem. Each row that falls inside the requested page runs the
 * element's child handlers, is written through an optional feed formatter, and may be copied into
 * a saved feed that is afterwards stored in the context's pending items under a cache key. Errors
 * are routed to registered catch handlers; one that none of them handles is kept in
 * pendingException and rethrown once Execute's finally block has popped the scopes and restored
 * the auth token. Prepare resets all per-run state, so a single instance can be executed
 * repeatedly.
 */
namespace FormulaEngine
{
	/*
	<summary>
            This class represents a rsb:call instruction object.
	</summary> 
	*/
	
	internal class RsbCallElement : ElementHandlerBase, IConditional, IFeedHost
	{
		
        /// <summary>
        /// Catch elements moved here from the child nodes by RegisterChild; HandleError tries them
        /// in this order.
        /// </summary>
        protected internal ObjectList3 catchHandlers;
		
        protected internal string metaKey = null;

        protected internal string outputKey = null;

        protected internal int authType = - 1;

        protected internal FormatParser returnExpr = null;
		
        protected internal FormatParser pageExpr = null;
		
		protected internal FormatParser pageSizeExpr = null;
		
		/// <summary>
		/// Set by ExecuteItem whenever the operation hands back a row; after the run it selects the
		/// last handler (true) or the else handler (false).
		/// </summary>
		protected internal bool callPending = false;
		
        protected internal AttributeItem inputReference = null;
		
        protected internal FinallyElement finallyHandler = null;
		
		protected internal FormatParser inputExpr = null;
		
		protected internal AttributeItem metaOutput;
		
		protected internal FormatParser metaExpr = null;
		
		protected internal FormatParser httpMethodExpr = null;
		
        protected internal XmlNode node;
		
		/// <summary>
		/// True once Execute has begun its closing feedName pass; until then ExecuteItem only
		/// records rows instead of processing them.
		/// </summary>
		protected internal bool feedCalled = false;

        protected internal ElementHandlerBase elseHandler = null;

        /// <summary>
        /// Ensures the first handler runs on the first processed row only; Prepare clears it for
        /// each run.
        /// </summary>
        protected internal bool firstDone = false;

        protected internal string feedAttribute = null;
		
		protected internal FirstElement firstHandler = null;
		
		protected internal MelmeTro.GalveMexFormatter feedFormatter = null;
		
		protected internal FormatParser formatExpr = null;
		
		protected internal bool suppressOutput = false;
		/// <summary>
		/// 1-based count of the rows received in the current run, compared against the page bounds
		/// and exposed as _index.
		/// </summary>
		protected internal int itemIndex = 0;
		protected internal LastTagHandler lastHandler = null;

        /// <summary>
        /// Taken from the node's ordinal and passed to context.SetPosition at the start of each
        /// run.
        /// </summary>
        protected internal int callVersion = 1;
		private string ignorePrefix;
		/// <summary>
		/// Attached as a child of the output record so that _op, _index and the feedName entry are
		/// visible to the child handlers.
		/// </summary>
		protected internal AttributeItem magicAttrs = new AttributeItem("rsb:call magicattrs");
		
		protected internal AttributeItem metaResult;
		
		public string MetaFieldName = "_meta";
		
		protected internal AttributeItem outputRecord;
		
		public OperationSpec operation = null;
		
		protected internal string pendingKey = null;
		
		public string OutFieldName = "_out";
		
		protected internal int pageNumber = 1;
		
		protected internal int pageSize = -1;
		
		/// <summary>
		/// Set by Prepare when a usable page or pagesize value is given; ExecuteItem then skips
		/// rows outside pageNumber and pageSize.
		/// </summary>
		protected internal bool paged = false;
		
		protected internal AttributeItem itemResult;
		
		public string feedName = null;
		
		/// <summary>
		/// Holds an error no catch handler took; Execute rethrows it after cleanup, and ProcessItem
		/// rethrows it at the end of the row.
		/// </summary>
		protected internal MelmeTro.RSBException pendingException = null;
		
		protected internal StreamWrapper3 outputStream = null;
		
        /// <summary>
        /// Rows gathered by SaveFeedState; slot 0 holds a copy of the current item and every later
        /// slot holds one output row.
        /// </summary>
        protected internal ObjectList3 savedFeed = null;

        /// <summary>
        /// Key under which SaveFeedCache stores savedFeed; it combines the feed attribute, the
        /// operation and the input query string.
        /// </summary>
        protected internal string cacheKey = null;

		
		protected internal FormatParser itemExpr = null;

        public FormatParser opExpr = null;
		protected internal FormatParser headersExpr = null;
		protected internal FormatParser passwordExpr = null;
		/// <summary>
		/// Scope flags record which pushes Prepare completed, so that Execute's finally block pops
		/// only those.
		/// </summary>
		protected internal bool scopeOpened = false;
		protected internal bool recordScopeOpened = false;
		protected internal bool scriptScopeOpened = false;
		private string savedAuthToken = null;
		protected internal bool memoryScopeOpened = false;
		/// <summary>
		/// Request options handed to the context with AddResponseItem for the length of one run and
		/// removed again afterwards.
		/// </summary>
		private FetchOptions fetchOptions = new FetchOptions();
		
		protected internal FormatParser userExpr = null;
		protected internal FormatParser authTokenExpr = null;
		
		public RsbCallElement()
		{
		}
		
		/// <summary>
		/// Parses the element's attributes once into expressions that are evaluated per run; an
		/// unknown attribute, an invalid cache name, a missing op or an incomplete set of auth
		/// parameters throws a LocatedScriptException that points at the node.
		/// </summary>
		public RsbCallElement(XmlNode templateNode)
		{
			callPending = false;
			node = templateNode;
			callVersion = node.ordinal;
			
			int count = 0;
			catchHandlers = new ObjectList3();
			
            // default output parameter
			metaExpr = new FormatParser("_meta", node);
			
			ArrayListCursor cursor = templateNode.attributes.CreateCursor();
			
            // Every attribute must match one of the branches below; anything else falls through to
            // the unknown keyword error.
            while (cursor.IsAtEnd())
            {
                XmlAttribute2 attribute = (XmlAttribute2) cursor.NextItem();
                System.String name = attribute.GetLocalName();
                System.String value = attribute.GetValue();
                // Any name that starts with "op", in any letter case, is taken as the operation
                // expression.
                if (name.ToLower().StartsWith("op"))
                {
                    opExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "in") || TextHelper.EqualsIgnoreCase(name, "input"))
                {
                    inputExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "out") || TextHelper.EqualsIgnoreCase(name, "output"))
                {
                    itemExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "meta"))
                {
                    metaExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "return") || TextHelper.EqualsIgnoreCase(name, "diff"))
                {
                    returnExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "format"))
                {
                    formatExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "cache") || TextHelper.EqualsIgnoreCase(name, "save"))
                {
                    // The name must parse to a state that is not null, dirty or closed; only its
                    // Link is kept as the feed attribute.
                    FeedItemState state = RequestHelpers.ParseIdentifier(value);
                    if (state == null || state.IsDirty || state.IsClosed)
                    {
                        throw new LocatedScriptException("rsb:call", "Invalid attribute name in feed parameter of rsb:call. Name used :" + value, node);
                    }
                    feedAttribute = state.Link;
                }
                else if (TextHelper.EqualsIgnoreCase(name, "page"))
                {
                    pageExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "ignoreprefix"))
                {
                    ignorePrefix = value;
                }
                else if (TextHelper.EqualsIgnoreCase(name, "user"))
                {
                    userExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "authtoken"))
                {
                    authTokenExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "httpMethod"))
                {
                    httpMethodExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "password"))
                {
                    passwordExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "http_headers"))
                {
                    headersExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "authtype"))
                {
                    // Only basic (0) and digest (1) are accepted; -1 means no authtype attribute
                    // was given.
                    if (TextHelper.EqualsIgnoreCase(value, "basic"))
                    {
                        authType = 0;
                    }
                    else if (TextHelper.EqualsIgnoreCase(value, "digest"))
                    {
                        authType = 1;
                    }
                    else
                    {
                        throw new LocatedScriptException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", node);
                    }
                }
                else if (TextHelper.EqualsIgnoreCase(name, "pagesize"))
                {
                    pageSizeExpr = new FormatParser(value, node);
                }
                else if (TextHelper.EqualsIgnoreCase(name, "item"))
                {
                    // Attribute order matters: item conflicts only with an in or out attribute
                    // that came before it, and a later in or out overwrites the corresponding half
                    // of item.
                    if (inputExpr != null || itemExpr != null)
                    {
                        throw new LocatedScriptException("rsb:call", "Either parameters in & out or parameter item can be specified, not both.", node);
                    }
                    inputExpr = new FormatParser(value, node);
                    itemExpr = new FormatParser(value, node);
                }
                else
                {
                    throw new LocatedScriptException("rsb:call", "Unknown keyword parameter " + name + ".", node);
                }
                count++;
            }

            if (operation == null && opExpr == null)
            {
                throw new LocatedScriptException("rsb:call", "The parameter op must be specified.", node);
            }

            if (this.httpMethodExpr != null && inputExpr == null)
            {
                throw new LocatedScriptException("http:method", "Input item (parameter in) must be specified when HttpMethod parameter is used. ", node);
            }
            // user, password and authtype must be given together or not at all; a pair such as
            // user and password without authtype fails.
            if ((userExpr == null && passwordExpr == null && authType == - 1) || (userExpr != null && passwordExpr != null && !(authType == - 1)))
            {
            }
            else
            {
                throw new LocatedScriptException("http:auth", "All the parameters 'user', 'password' and 'auth' are required for http authentication.", node);
            }
		}
		
		/*
		This method keeps the current row for the saved feed.
		*/
		protected internal void SaveFeedState(FeedContext context)
		{
            // Returns early once the closing feed pass has started, or when no feed attribute is
            // set and the call is either unpaged or suppressing output.
            if (feedAttribute == null && (!paged || suppressOutput) || feedCalled)
			{
				return ;
			}
			
            // The first saved row is preceded by a copy of the current item, so consumers find it
            // at index 0 and the rows from 1 onwards.
            if (savedFeed.CountItems() == 0)
			{
				AttributeItem meta = new AttributeItem("rsb:call saved feed - meta");
				meta.CopyFrom(context.CurrentItem(), false);
				savedFeed.InsertAtPosition(0, meta);
			}
			try
			{
				// Each row is stored as a copy because ProcessItem clears the live item's
				// attributes once the row is done.
				AttributeItem row = new AttributeItem("rsb:call saved_feed");
				row.CopyFrom(context.CurrentOutput(), false);
				savedFeed.Add(row);
			}
			catch (System.Exception)
			{
			}
		}
		
		/*
		This method is for feed start element
		*/
		protected internal void StartFeed(FeedContext context)
		{
            if (feedFormatter == null || outputStream == null)
            {
                return;
            }

            AttributeItem item = context.CurrentItem();
			// The operation name is placed on the current item only while the formatter writes its
			// header; the finally block removes it again.
			item.ReplaceAttr("operation", magicAttrs.FindFirstValue("_op", true));
			System.String text;
			try
			{
				text = feedFormatter.FeedStart(new FeedItem2(context.CurrentItem()), null);
				if (!RequestHelpers.IsEmpty(text))
				{
					outputStream.Write(TextConverter.StringToBytes(text));
				}
			}
			catch (System.IO.IOException error)
			{
				throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + CodedException.GetExceptionMessage(error));
			}
			finally
			{
				item.ReplaceAttrValues("operation", null);
			}
		}
		
		/*
		This method is for feed end element
		*/
		protected internal void EndFeed()
		{
			if (feedFormatter == null || outputStream == null)
			{
				return ;
			}
			
			System.String text;
			try
			{
				text = feedFormatter.FeedEnd();
				if (!RequestHelpers.IsEmpty(text))
				{
					this.outputStream.Write(TextConverter.StringToBytes(text));
				}
			}
			catch (System.IO.IOException)
			{
				throw new MelmeTro.RSBException("rsb:call", "Unable to write feed formatter output to template stream.");
			}
		}
		
		/// <summary>
		/// Runs one complete call: Prepare, the feed header, the operation or a cached replay, the
		/// feed footer, the last or else handler, the feed cache, and an optional feedName pass,
		/// with every scope unwound in the finally block.
		/// </summary>
		public virtual void Execute(FeedContext context)
		{
			try
			{
				Prepare(context);

				// start the formatter
				StartFeed(context);

				try
				{
					// When a return/diff attribute is present, rows come from a cache file through
					// WriteRecords instead of from the operation.
					if (returnExpr != null)
					{
						WriteRecords(context);
					}
					else
					{
						if (paged)
						{
							FinishCall(context);
						}
						
						if (!suppressOutput)
						{
							operation.z(context, false);
						}
					}
				}
				catch (BreakOutsideLoopException)
				{
				}
				catch (MelmeTro.RSBException error)
				{
					BreakOutsideLoopException breakError = error as BreakOutsideLoopException;
					if (breakError == null)
					{
						HandleError(context, error);
					}
				}
				catch (System.Exception error)
				{
					
					// Any non-script exception is wrapped with the operation name; with op "list"
					// the message reads "Operation list failed with the error: ...".
					System.String opName = magicAttrs.FindFirstValue("_op", true);
					if (opName == null)
					{
						opName = "";
					}
					else
					{
						opName = opName + " ";
					}
					throw new LocatedScriptException("rsb:call", "Operation " + opName + "failed with the error: " + CodedException.GetExceptionMessage(error), node);
				}

				// end the formatter
				EndFeed();
				
				// execute - else and last
				try
				{
					// An unhandled error skips both the last and else handlers; callPending is
					// true only if at least one row came back.
					if (pendingException == null)
					{
						if (callPending && lastHandler != null)
						{
							lastHandler.Execute(context);
						}
						
						if ((!(callPending) && elseHandler != null))
						{
							elseHandler.Execute(context);
						}
					}
				}
				catch (MelmeTro.RSBException error)
				{
					HandleError(context, error);
				}

				// The feed is cached only when SaveFeedState could have collected rows and no
				// error is pending.
				if (!(feedAttribute == null && (!paged || suppressOutput) || pendingException != null))
				{
					SaveFeedCache(context);
				}
				
				// The cache key is exposed under feedName, and the output record is passed once
				// more through ExecuteItem, with feedCalled set so that it is processed rather
				// than only saved.
				if (feedName != null)
				{
					magicAttrs.SetAttr(feedName, cacheKey);
					feedCalled = true;
					ExecuteItem(context, outputRecord);
				}
			}
			finally
			{
				// Each scope is popped only if Prepare got far enough to push it, so a failure
				// early in Prepare leaves the context's stacks untouched.
				if (scopeOpened)
				{
					context.TryPopHandler();
				}
				if (recordScopeOpened)
				{
					context.TryPopInput();
				}
				if (memoryScopeOpened)
				{
					context.TryPopOutput();
				}
				if (outputKey != null)
				{
					context.GetStore().Mt(outputKey);
				}
				if (metaKey != null)
				{
					context.GetStore().Mt(metaKey);
				}
				if (scriptScopeOpened)
				{
					context.TryPopItem();
				}
				// Restores the token saved by Prepare, undoing any authtoken override made for
				// this call.
				context.OutputOptions.y = savedAuthToken;
				if (fetchOptions.Password != null)
				{
					context.RemoveResponseItem(fetchOptions);
				}
				// During the call these names were bound to the wrapping output or meta records;
				// they are rebound here to the plain result items.
				if (itemExpr != null && itemResult != null)
				{
					System.String itemName = RequestHelpers.NormalizeItemName(itemExpr.Evaluate(context));
					context.GetStore().Mx(itemName, itemResult);
				}
				if (metaExpr != null && metaResult != null)
				{
					System.String metaName = RequestHelpers.NormalizeItemName(metaExpr.Evaluate(context));
					context.GetStore().Mx(metaName, metaResult);
				}
				// Rethrown last, after every scope and store entry has been restored.
				if (pendingException != null)
				{
					throw pendingException;
				}
			}
		}
		
		public void ExecuteItem(FeedContext context, AttributeItem item)
		{
			// Counts every row, including skipped ones; with pageNumber 2 and pageSize 10, rows 1
			// to 10 and 21 onward are skipped, so only rows 11 to 20 reach the else branch.
			itemIndex++;
			
			callPending = true;
			
			// rows outside the current page are skipped
			if ((paged && (itemIndex <= (pageNumber - 1) * pageSize || itemIndex > pageNumber * pageSize)))
			{
			}
			else if (item != null)
			{
				// Before the feedName pass starts, rows are only recorded into the saved feed, not
				// run through the children.
				if (this.feedName != null && feedCalled == false)
				{
					SaveFeedState(context);
				}
                else
                { 					
					ProcessItem(context, item);
				}
			}
		}
		
		
		protected internal void ProcessItem(FeedContext context, AttributeItem item)
		{
			// _index carries the 1-based row number that ExecuteItem counted for this row.
			magicAttrs.SetAttr("_index", itemIndex.ToString());
			
			try
			{
				// The row is pushed as both input and output, so the children read from it and
				// write into it.
				context.PushInput(item);
				context.PushOutput(item);
				
				// first
				if (firstHandler != null && !firstDone)
				{
					// firstDone is set only after the handler returns, so if the handler throws it
					// runs again on the next row.
					firstHandler.Execute(context);
					firstDone = true;
				}
				// Catch, else, first, last and finally children were detached by RegisterChild, so
				// only the ordinary child handlers run here.
				ObjectList3 children = node.GetChildren();
				ArrayListCursor cursor = children.CreateCursor();
				
                while (cursor.IsAtEnd())
                {
						XmlNode child = (XmlNode) cursor.NextItem();
						ElementHandlerBase handler = (ElementHandlerBase) child.userData;
						if (handler != null)
						{
							handler.Execute(context);
						}
				}

				if (feedFormatter != null && outputStream != null)
				{
					WriteItem(item);
				}
				
				// Called after the children have run, so the saved copy includes any values they
				// wrote.
				SaveFeedState(context);
			}
			catch (BreakSignal)
			{
			}
			catch (MelmeTro.RSBException error)
			{
				HandleError(context, error);
			}
			finally
			{
				try
				{
					if (finallyHandler != null)
					{
						finallyHandler.Execute(context);
					}
				}
				finally
				{
					// The row is cleared and the scopes popped even when the finally handler
					// throws.
					item.ClearAttr("*");
					context.TryPopInput();
					context.TryPopOutput();
					// The field is cleared before the throw, so the same error is not left pending
					// for Execute.
					if (pendingException != null)
					{
						MelmeTro.RSBException error = pendingException;
						pendingException = null;
						throw error;
					}
				}
			}
		}
		
		/*
		This method is for format and output.
		*/
		protected internal void WriteItem(AttributeItem item)
		{
			if (feedFormatter == null || outputStream == null)
			{
				return ;
			}
			
			System.String text;
			try
			{
				// The formatter gets a clone, which stays intact after ProcessItem clears the row.
				text = feedFormatter.FormatItem(new FeedItem2(AttributeItem.CloneItem(item, false)));
				if (!RequestHelpers.IsEmpty(text))
				{
					this.outputStream.Write(TextConverter.StringToBytes(text));
				}
			}
			catch (System.IO.IOException error)
			{
				throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + CodedException.GetExceptionMessage(error));
			}
		}
		
		protected internal void HandleError(FeedContext context, MelmeTro.RSBException exception)
		{
            bool handled = false;
			try
			{
				int index;
				// The first handler that reports itself handled stops the search; a handler that
				// throws ends the loop and its error becomes the pending one.
				for (index = 0; index < catchHandlers.CountItems(); index++)
				{
					CatchElement handler = (CatchElement) catchHandlers.GetObject(index);
					handler.SetError(exception);
					handler.Execute(context);
					if ((handled = handler.IsHandled()))
					{
						break;
					}
				}
			}
			catch (MelmeTro.RSBException error)
			{
				pendingException = error;
			}
			
			// if not handled, propagate it.
			if (!handled)
			{
				// An unhandled error, including one whose catch handler threw, is recorded here
				// rather than thrown at once.
				pendingException = exception;
			}
		}
		
		protected internal void Prepare(FeedContext context)
		{
			// Resets all per-run fields, evaluates the options, and opens the context scopes that
			// Execute's finally block later closes.
			context.ExecuteDeferred();
			context.SetPosition(callVersion);
            firstDone = false;
			callPending = false;
			
			pendingException = null;
			feedCalled = false;
			paged = false;
			itemIndex = 0;
            recordScopeOpened = false;
			scriptScopeOpened = false;
			scopeOpened = false;
			memoryScopeOpened = false;
			// The token is saved before anything can fail, so the finally block in Execute can
			// restore it.
			savedAuthToken = context.OutputOptions.y;
			// Cleared here so that Execute's finally removes the options only when this run
			// reached AddResponseItem.
			fetchOptions.Password = null;
			
			//get operation name
			System.String opName;
			opName = opExpr.Evaluate(context);
			
			try
			{
				magicAttrs.ReplaceAttr("_op", opName);
				// A load failure is rethrown as a script error that names the operation and points
				// at this node.
				operation = RequestHelpers.CreateRequestHandler(context, node.document.crc, opName);
			}
			catch (MelmeTro.RSBException)
			{
				throw new LocatedScriptException("rsb:call", "Unable to load the operation " + opName + ".", node);
			}
			
			// A feedName without an explicit cache attribute stores its feed under the name
			// "feed".
			if (feedName != null && feedAttribute == null)
			{
				feedAttribute = "feed";
			}
			
			//Set HTTPAuthentication params
			if (userExpr != null)
			{
				fetchOptions.Proxy = userExpr.Evaluate(context);
			}
			if (passwordExpr != null)
			{
				fetchOptions.Url = passwordExpr.Evaluate(context);
			}
			if (authTokenExpr != null)
			{
				fetchOptions.Realm = authTokenExpr.Evaluate(context);
				// The authtoken value replaces the context's token for the length of the call.
				context.OutputOptions.y = fetchOptions.Realm;
			}
			if (httpMethodExpr != null)
			{
				fetchOptions.UserName = httpMethodExpr.Evaluate(context);
			}
			if (authType != - 1)
			{
				fetchOptions.Priority = authType;
			}

            if (headersExpr != null)
            {
                fetchOptions.Name = headersExpr.Evaluate(context);
            }

            fetchOptions.Password = opExpr.Evaluate(context);
            context.AddResponseItem(fetchOptions);

            //Handle paging
			if (pageExpr != null)
			{
				System.String pageText;
				pageText = pageExpr.Evaluate(context);
				if (RequestHelpers.IsInteger(pageText))
				{
					// With page "3" and no pagesize, pageNumber becomes 3 and pageSize 10; a page
					// text that is not an integer leaves the call unpaged.
					pageNumber = RequestHelpers.ParseIntOrZero(pageText);
					if (pageNumber > 0)
					{
						pageSize = 10;
						if (pageSizeExpr != null)
						{
							System.String sizeText = pageSizeExpr.Evaluate(context);
							int size = RequestHelpers.ParseIntOrZero(sizeText);
							if (size > 0)
							{
								pageSize = size;
							}
						}
					}
					paged = true;
				}
			}
			// A pagesize attribute turns paging on even without a page attribute; for example,
			// pagesize "25" alone gives page 1 with rows 1 to 25, and a size of zero or less falls
			// back to 10.
			if (pageSizeExpr != null)
			{
				System.String pageText;
				if (pageExpr != null)
					pageText = pageExpr.Evaluate(context);
				else
					pageText = "1";
				
				if (RequestHelpers.IsInteger(pageText))
				{
					pageNumber = RequestHelpers.ParseIntOrZero(pageText);
				}
				else
				{
					pageNumber = 1;
				}
				
				pageText = pageSizeExpr.Evaluate(context);
				int size;
				if ((size = RequestHelpers.ParseIntOrZero(pageText)) > 0)
				{
					pageSize = size;
				}
				else
				{
					pageSize = 10;
				}
				paged = true;
			}

			if (formatExpr != null)
			{
				feedFormatter = context.CreateFeedFormatter(formatExpr.Evaluate(context));
			}
			
			// Registers this element as the context's current handler; Execute's finally pops it.
			context.PushHandler(this);
			
			scopeOpened = true;
			outputStream = context.GetParentStream();
			
			// create thread level parameters
			this.outputKey = context.GenerateUniqueName(OutFieldName);
			// The output record lives under a generated unique name, so nested or repeated calls
			// do not share it.
			outputRecord = context.GetOrAddItem(this.outputKey);
			if (ignorePrefix != null)
			{
				ObjectList3 prefixes = RequestHelpers.SplitTrimmed(ignorePrefix, ",");
				if (prefixes.CountItems() > 0)
				{
					outputRecord.SetDefaultPrefixes(prefixes);
				}
			}
			
			// Children are cleared first because GetOrAddItem can return an existing record.
			outputRecord.ClearChildren();
            outputRecord.AddChild(magicAttrs);

            // meta output parameters
            this.metaKey = context.GenerateUniqueName(MetaFieldName);
			metaOutput = context.GetOrAddItem(this.metaKey);

            // input parameters
			if (inputExpr != null)
			{
				// Names are lower-cased and processed from last to first, so for in="a, b" the
				// attributes of b are copied first and those of a then replace any with the same
				// name.
				ObjectList3 names = RequestHelpers.SplitTrimmed(inputExpr.Evaluate(context).ToLower(), null);
				inputReference = new AttributeItem("rsb:call input_reference");
				
				int index = names.CountItems() - 1;
				while (index >= 0)
				{
					AttributeItem source;
					source = context.FindItem((System.String) names.GetObject(index));
					if (source == null)
					{
						// A missing input item stops the call before any input, output or meta
						// scope has been pushed.
						throw new LocatedScriptException("rsb:call", "Item " + inputExpr.Evaluate(context) + " used as an input item does not exist.", node);
					}
					ObjectList3 attrNames = source.ListAttributeNames("*", true);
					for (int i = 0; i < attrNames.CountItems(); i++)
					{
						System.String attrName;
						attrName = (System.String) attrNames.GetObject(i);
						ObjectList3 values = source.FindValues(attrName, true);
						inputReference.ReplaceAttrValues(attrName, values);
					}
					index--;
				}
			}

			if (itemExpr != null)
			{
				System.String itemName;
				itemName = RequestHelpers.NormalizeItemName(itemExpr.Evaluate(context));
				itemResult = context.GetOrAddItem(itemName);
				outputRecord.AddChild(itemResult);
				// For the rest of the call the out item name resolves to the output record, which
				// holds the result item as a child.
				context.GetStore().Mx(itemName, outputRecord);
			}

			if (metaExpr != null)
			{
				System.String metaName;
				metaName = RequestHelpers.NormalizeItemName(metaExpr.Evaluate(context));
				metaResult = context.GetOrAddItem(metaName);
				metaOutput.AddChild(metaResult);
				// The meta name is likewise bound to the meta wrapper until Execute's finally
				// rebinds it.
				context.GetStore().Mx(metaName, metaOutput);
			}

			if (feedAttribute != null || paged)
			{
				savedFeed = new ObjectList3();
				// For feed "feed", op "list" and input query "a=1", the key becomes
				// "feed/list?a=1", or joins with "&" if the key already contains "?", before being
				// encoded and prefixed.
				cacheKey = feedAttribute + "/" + opExpr.Evaluate(context);
				System.String query = RequestHelpers.BuildQueryString(context.GetInputItem());
				if (!(query.Equals("")))
				{
					int position;
					position = cacheKey.IndexOf("?");
					cacheKey = cacheKey + ((position == - 1)?"?":"&") + query;
				}
				cacheKey = FeedProvider.LocalCacheScheme + "mem/" + RequestHelpers.EncodeValue(cacheKey);
			}

			if (inputReference != null)
			{
				context.PushInput(inputReference);
				recordScopeOpened = true;
			}
			if (outputRecord != null)
			{
				context.PushOutput(outputRecord);
				memoryScopeOpened = true;
			}
			if (metaOutput != null)
			{
				context.PushItem(metaOutput);
				scriptScopeOpened = true;
			}

			// The current input item is attached last, after the scopes have been pushed.
			outputRecord.AddChild(context.GetInputItem());
		}

		protected internal void FinishCall(FeedContext context)
		{

		}

        protected internal void WriteRecords(FeedContext context)
		{
			// Loads cached feed content for the operation, named by the evaluated return
			// expression, and dispatches each item through the output record.
			CachedFeedWriter writer = new CachedFeedWriter(RequestHelpers.TryLoadContent(node.document.crb), opExpr.Evaluate(context));

			writer.UpdateMode = CachedFeedWriter.ModeNone;
			writer.CacheMode = CachedFeedWriter.ModeLoadCache;
			writer.CacheFileName = RequestHelpers.ResolvePath(context, returnExpr.Evaluate(context));
			writer.UseQueryString = true;
			writer.ProcessFeed(context);
			
			// The loop starts at 1, so item 0 from the writer is not dispatched; the record is
			// cleared after each dispatch so values do not carry over.
			for (int index = 1; index < writer.GetItemCount(); index++)
			{
				outputRecord.CopyFrom(writer.GetItem(index), false);
				context.DispatchToHandler(outputRecord);
				outputRecord.ClearAttr("*");
			}
		}
		
        /**
		Input must be from rsb:catch, rsb:else, rsb:first, rsb:last, rsb:finally
       */
        public void RegisterChild(XmlNode child)
		{
			// Special children are detached from the node so that ProcessItem and Describe do not
			// run or describe them as ordinary children; later else, first or last children
			// replace earlier ones.
			if (child.userData is CatchElement)
			{
				node.RemoveChild(child);
				catchHandlers.AppendItem(child.userData);
			}
			else if (child.userData is ElseElement)
			{
				node.RemoveChild(child);
				elseHandler = (ElseElement) child.userData;
			}
			else if (child.userData is FirstElement)
			{
				node.RemoveChild(child);
				firstHandler = (FirstElement) child.userData;
			}
			else if (child.userData is LastTagHandler)
			{
				node.RemoveChild(child);
				lastHandler = (LastTagHandler) child.userData;
			}
			else if (child.userData is FinallyElement)
			{
				// A second finally child throws before it is detached.
				if (finallyHandler == null)
				{
					finallyHandler = (FinallyElement) child.userData;
				}
				else
				{
					throw new LocatedScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
				}
				node.RemoveChild(child);
			}
		}
		
		/*
		This method saves the resultset to memory.
		*/
		protected internal void SaveFeedCache(FeedContext context)
		{
			// Records the cache key in the feeds item under the name parsed from the feed
			// attribute, and puts the rows into the context's pending items under that key.
			if (feedAttribute != null)
			{
				FeedItemState state = RequestHelpers.ParseIdentifier(feedAttribute);
				AttributeItem feeds = context.GetOrAddItem(FeedContext.FeedsPrefix);
				feeds.TrySetAttr(state.Content, cacheKey);
				
				context.PendingItems.Mx(cacheKey, savedFeed);
			}
		}

        public System.String Describe()
		{
			// Builds a text such as "call:op(children)else(...)first(...)last(...)", including
			// each optional part only when its description is not empty.
			System.String text = "call:";
			text = text + opExpr.GetLiteralText();
			text = text + "(";
			ObjectList3 children = node.GetChildren();
			ArrayListCursor cursor = children.CreateCursor();
			
			while (cursor.IsAtEnd())
			{
				XmlNode child = (XmlNode) cursor.NextItem();
				ElementHandlerBase handler = (ElementHandlerBase) child.userData;
                if (handler != null)
				{
					text = text + handler.Describe();
				}
			}
			text = text + ")";
			
			if (elseHandler != null && elseHandler.Describe().Length > 0)
			{
				text = text + "else(" + elseHandler.Describe() + ")";
			}
			if (firstHandler != null && firstHandler.GetDescription().Length > 0)
			{
				text = text + "first(" + firstHandler.GetDescription() + ")";
			}
			if (lastHandler != null && lastHandler.GetContent().Length > 0)
			{
				text = text + "last(" + lastHandler.GetContent() + ")";
			}
			return text;
		}
	}
}
