/*
 * Runs an rsb:call element. The constructor turns the element's attributes into templates and
 * settings; each Execute renders them, resolves the operation, pushes output, meta and input items
 * onto the request context and invokes the operation. Each item passed to EmitItem is paged, then
 * either saved for a cached feed or given to ProcessItem, which runs the element's ordinary
 * children on it, writes it through an optional feed formatter and records it in the saved feed.
 * Errors go to registered catch handlers through HandleError and wait in PendingError until scopes
 * are unwound. RegisterChild must detach catch, else, first, last and finally blocks first.
 */
using System;
using System.Xml;

namespace App.Metadata
{
	/// <summary>
	/// One instance is reused for every execution of its element, so Initialize resets all per-call
	/// state before anything runs.
	/// </summary>
	internal class RsbCallOperation : IRsbElement, IRsbContainer, IItemWriter 
	{
		/// <summary>
		/// Holds only catch handlers added by RegisterChild; HandleError casts every entry to
		/// RsbCatchHandler.
		/// </summary>
		protected internal ObjectList ChildNodes;
		/// <summary>
		/// Unique item-table names of this call's output and meta items; Execute's finally block
		/// removes them whenever they were set.
		/// </summary>
		protected internal string metaName = null;
		protected internal string outputName = null;
		protected internal FormatTemplate ReturnExpression = null;
		protected internal FormatTemplate PageExpression = null;
		protected internal FormatTemplate PageSizeExpression = null;
		/// <summary>
		/// -1 means no HTTP authentication, 0 basic and 1 digest; the constructor demands it
		/// together with user and password.
		/// </summary>
		protected internal int AuthType = -1;
		protected internal FinallyBlock FinallyBlockNode = null;
		protected internal FormatTemplate InputExpression = null;
		protected internal RsbItem InputReference = null;

		protected internal FormatTemplate HttpMethodExpression = null;

		/// <summary>
		/// When set, items emitted during the operation are saved rather than processed, and
		/// OutputItem is processed once at the end of Execute; the name is also the MagicAttributes
		/// attribute that receives CacheKey.
		/// </summary>
		public string CacheName = null;

		protected internal FormatTemplate MetaExpression = null;
		protected internal bool IsCached = false;

		protected internal XmlNode Element = null;
		protected internal IRsbElement ElseBlockNode = null;
		/// <summary>
		/// Makes the first block run only for the first processed item of each execution.
		/// </summary>
		protected internal bool FirstExecuted = false;
		/// <summary>
		/// Set by EmitItem for every emitted item, even null ones or ones outside the page, and
		/// chooses between the last and else blocks.
		/// </summary>
		protected internal bool HasItems = false;
		protected internal string FeedName = null;
		protected internal FirstBlock FirstBlockNode = null;
		protected internal MelmeTro.GalveMexFormatter FeedFormatter = null;
		protected internal FormatTemplate FormatExpression = null;
		/// <summary>
		/// When true, the operation is not invoked and paged results are not saved.
		/// </summary>
		protected internal bool SkipFeedSave = false;

		/// <summary>
		/// 1-based count of items emitted in the current execution, including those skipped by
		/// paging.
		/// </summary>
		protected internal int ItemIndex =0 ;
		protected internal LastBlock LastBlockNode = null;
		
		protected internal int SourceLine = 1;
		/// <summary>
		/// Carries _op, _index and the CacheName attribute, and is attached as a child of
		/// OutputItem so the call's children can read them.
		/// </summary>
		protected internal RsbItem MagicAttributes = new RsbItem("rsb:call magicattrs");
		public string MetaKey = "_meta";
		public OperationInvoker Operation = null;
		protected internal RsbItem MetaItem;
		protected internal string NoteText = null;
		public string OutputKey = "_out";
		protected internal RsbItem MetaOutputReference;
		protected internal RsbItem OutputReference;
		protected internal RsbItem OutputItem;
		/// <summary>
		/// Together with PageSize, selects which ItemIndex values are processed while IsPaged is
		/// set; PageSize stays -1 until Initialize assigns it.
		/// </summary>
		protected internal int PageNumber = 1;
		protected internal int PageSize = -1;
		protected internal bool IsPaged = false;
		/// <summary>
		/// Error that no catch handler claimed; ProcessItem and Execute rethrow it only after their
		/// cleanup.
		/// </summary>
		protected internal MelmeTro.RSBException PendingError = null;

		public FormatTemplate OperationExpression;
		protected internal FormatTemplate OutputExpression;
		protected internal FormatTemplate HttpHeadersExpression;
		protected internal FormatTemplate PasswordExpression;
		protected internal OutputStreamWrapper OutputStream;
		protected internal ObjectList SavedFeed;
		protected internal string CacheKey;

		/// <summary>
		/// Auth token held in the context output options before this call, put back in Execute's
		/// finally block.
		/// </summary>
		private string previousAuthToken = null;
		/// <summary>
		/// Header record rebuilt on every execution from the HTTP settings; Kind is reset to null
		/// first, so the finally block removes the record only if this execution assigned Kind.
		/// </summary>
		private CacheOptions requestOptions = new CacheOptions();
		/// <summary>
		/// These flags record which context stacks Initialize pushed, so the finally block of
		/// Execute pops just those.
		/// </summary>
		protected internal bool HasNodeScope = false;
		protected internal bool HasInputScope = false;
		protected internal bool HasItemScope = false;
		protected internal bool HasOutputScope = false;
		protected internal FormatTemplate UserExpression;
		protected internal FormatTemplate AuthTokenExpression;
		private string ignorePrefixes = null;

		public RsbCallOperation()
		{
		}

		/// <summary>
		/// Parses every attribute once; unknown names and invalid combinations throw
		/// ScriptException at parse time, not during execution.
		/// </summary>
		public RsbCallOperation(XmlNode node)
		{
			HasItems=false;
			Element=node;
			SourceLine = Element.Offset;
			ChildNodes = new ObjectList();
			// Meta defaults to the name _meta, so MetaExpression is non-null even without a meta
			// attribute.
			MetaExpression = new FormatTemplate("_meta",Element);
			foreach(XmlAttribute i in Element.Attributes)
			{
				string attrName=i.GetLocalName ();
				string attrValue=i.GetValue ();
				// Any attribute whose lowercased name starts with op, such as op or operation,
				// sets the operation.
				if(attrName.ToLower ().StartsWith("op"))
				{
					OperationExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"in") || StringHelper.ut(attrName,"input"))
				{
					InputExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"out") || StringHelper.ut(attrName,"output"))
				{
					OutputExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"meta"))
				{
					MetaExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"return") || StringHelper.ut(attrName,"diff"))
				{
					ReturnExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"format"))
				{
					FormatExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"cache") || StringHelper.ut(attrName,"save"))
				{
					// The name is accepted only when parsing returns a result with neither
					// IsEnabled nor IsValid set; FeedName is then taken from its ErrorMessage.
					ParseState jl = WebUtils.ParseQualifiedName(attrValue);
					if(jl==null || jl.IsEnabled || jl.IsValid)
					{
						throw new ScriptException("rsb:call","Invalid attribute name in feed parameter of rsb:call. Name used :" + attrValue,Element);
					}

					FeedName=jl.ErrorMessage;
				}

				else if(StringHelper.ut(attrName,"page"))
				{
					PageExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"ignoreprefix"))
				{
					ignorePrefixes = attrValue;
				}
				else if(StringHelper.ut(attrName,"user"))
				{
					UserExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"authtoken"))
				{
					AuthTokenExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"httpMethod"))
				{
					HttpMethodExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"password"))
				{
					PasswordExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"http_headers"))
				{
					HttpHeadersExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"authtype"))
				{
					if(StringHelper.ut(attrValue,"basic"))
					{
						AuthType=0;
					}
					else if(StringHelper.ut(attrValue,"digest"))
					{
						AuthType=1;
					}
					else
					{
						throw new ScriptException("http:auth","Only 'basic' and 'digest' authentication schemes are supported in this version.",Element);
					}
				}
				else if(StringHelper.ut(attrName,"pagesize"))
				{
					PageSizeExpression=new FormatTemplate(attrValue,Element);
				}
				else if(StringHelper.ut(attrName,"item"))
				{

					// Item sets input and output to the same expression and is rejected when in or
					// out was parsed before it.
					if(InputExpression != null || OutputExpression != null) 
					{
						throw new ScriptException("rsb:call","Either parameters in & out or parameter item can be specified, not both.",Element);
					}
					InputExpression=new FormatTemplate(attrValue,Element);
					OutputExpression=new FormatTemplate(attrValue,Element);
				}
				else
				{
					throw new ScriptException("rsb:call","Unknown keyword parameter " + attrName + ".",Element);
				}
			}
			// Operation is still null at this point, so the op attribute is required.
			if(Operation == null && OperationExpression == null)
			{
				throw new ScriptException("rsb:call","The parameter op must be specified.",Element);
			}
			if(HttpMethodExpression!=null && InputExpression==null)
			{
				throw new ScriptException("http:method",
					"Input item (parameter in) must be specified when HttpMethod parameter is used. ",Element);
			}
			// User, password and authtype must be given all together or not at all; any partial
			// set throws.
			if((UserExpression ==null && PasswordExpression == null && AuthType == -1)||(UserExpression != null && PasswordExpression!=null && AuthType != -1))
			{
			}
			else
				throw new ScriptException("http:auth","All the parameters 'user', 'password' and 'auth' are required for http authentication.",Element);
	
		}
		/// <summary>
		/// The first call inserts a copy of the current context item at index 0, then every call
		/// appends a copy of the current output item. Nothing is saved without a feed name or
		/// unskipped paging, or once IsCached is set. A failure while copying the output is
		/// ignored, so that item is left out of the feed.
		/// </summary>
		protected internal void SaveFeed(RequestContext context)
		{
			if((FeedName!=null || (IsPaged == true && SkipFeedSave == false)) && IsCached == false)
			{
				RsbItem astarV;
				if(SavedFeed.GetCount() == 0)
				{
					astarV = new RsbItem("rsb:call saved feed - meta");
					astarV.CopyFrom(context.PeekItem(),false);
					SavedFeed.InsertItem(0, astarV);
				}

				try
				{
					astarV = new RsbItem("rsb:call saved_feed");
					astarV.CopyFrom(context.PeekOutput(),false);
					SavedFeed.Add(astarV);
				}
				catch(Exception)
				{
				}
			}
		}
		/// <summary>
		/// Writes the formatter's opening text only when both a formatter and a stream exist; the
		/// operation name is set as an operation attribute on the current item just for FeedStart
		/// and removed in the finally block. I/O errors become RSBException.
		/// </summary>
		protected internal void WriteFeedStart(RequestContext context)
		{
			if(FeedFormatter!=null && OutputStream!=null)
			{
				RsbItem astarV = context.PeekItem();
				astarV.ReplaceAttribute("operation",MagicAttributes.GetFirstValue("_op",true));
				try
				{
					String output = FeedFormatter.FeedStart(new ItemWrapper(context.PeekItem()),null);
					if(!WebUtils.IsNullOrEmpty(output))
					{
						OutputStream.Write(NameMatcher.ue(output));
					}
				}
				catch(System.IO.IOException e)
				{
					throw new MelmeTro.RSBException("rsb:call","Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. "+ExceptionFormatter.uL(e));
				}
				finally
				{
					astarV.SetValues("operation",null);
				}
			}
		}
		/// <summary>
		/// Writes the formatter's closing text; Execute calls it after the operation, even when the
		/// operation's error was handed to catch handlers.
		/// </summary>
		protected internal void WriteFeedEnd()
		{
			if(FeedFormatter!=null && OutputStream!=null)
			{
				try
				{
					String output = FeedFormatter.FeedEnd();
					if(!WebUtils.IsNullOrEmpty(output))
					{
						OutputStream.Write(NameMatcher.ue(output));
					}
				}
				catch (System.IO.IOException)
				{
					throw new MelmeTro.RSBException("rsb:call","Unable to write feed formatter output to template stream.");
				}
			}
		}
		/// <summary>This subroutine is the entry point for all the code execution code of rsb:call
		/// It reads the intermediate instruction tree (ITI) of the in-memory representation of rsb:call
		/// and executes it
		/// </summary>
		public virtual void Execute(RequestContext context)
		{
			try
			{
				//set up all the variables and objects within rsb:call
				Initialize(context);


				// Opening text is written before any item is processed, so formatted items follow
				// it in the stream.
				WriteFeedStart(context);
				try
				{
					//check for headers first.
					if(ReturnExpression!=null)
					{
						// A return attribute replaces the operation call with ExecuteReturn, which
						// emits items read from a resolved path.
						this.ExecuteReturn(context);
					}
					else
					{
						if(IsPaged){
							ExecuteHook(context);
						}
						if(SkipFeedSave==false)
						{	
							Operation.Z(context,false);
						}	//execute the rsb:op code - this is the bridge to do the work.
					}
				}
					// now catch all the possible exceptions - if the user has a possible catch block in the operation, then default is overridden 
					// with user-specified response.
				catch(BreakOutsideLoopException)
				{
				}
				catch(MelmeTro.RSBException e)
				{
					if(!(e is BreakOutsideLoopException))
					{
						HandleError(context,e);
					}
				}
				catch (System.Exception e)
				{
					// Builds the name with a trailing space, giving for example "Operation
					// getItems failed…", or "Operation failed…" when _op is absent.
					String op=MagicAttributes.GetFirstValue("_op",true);
					if(op == null) op ="";
					else op += " ";
					throw new ScriptException("rsb:call", "Operation " + op + "failed with the error: " + ExceptionFormatter.uL(e),Element);
				}

				//add the formatter ending block
				WriteFeedEnd(); 
				try
				{
					// Last runs only when at least one item was emitted, else only when none was,
					// and neither runs while an error is pending.
					if(PendingError==null)
					{
						if(HasItems && LastBlockNode!=null) {LastBlockNode.Execute(context);}
						if(HasItems==false && ElseBlockNode!=null) {ElseBlockNode.Execute(context);}
					}
				}
				catch(MelmeTro.RSBException last)
				{
					HandleError(context,last);
				}

				//save this when feed
				if((FeedName!=null || (IsPaged && SkipFeedSave==false)) && PendingError == null)
				{
					// StoreCachedFeed does nothing without FeedName, so a paged call without a
					// feed name publishes nothing.
					StoreCachedFeed(context);
				}
				
				//save the contex as a persisted feed
				if(CacheName!=null)
				{
					// Publishes CacheKey under CacheName, then emits OutputItem once; because
					// IsCached is now set, EmitItem sends it straight to ProcessItem.
					MagicAttributes.SetAttribute(CacheName,CacheKey);
					IsCached=true;
					EmitItem(context,OutputItem);
				}
			}

			finally
			{
				// Only stacks that Initialize actually pushed are popped, so a failure partway
				// through Initialize leaves the other stacks untouched.
				if(HasNodeScope) {context.PopHandler();}
				if(HasInputScope) {context.PopInput();}
				if(HasOutputScope) {context.PopOutput();}
				if(outputName != null) { context.GetItemTable().ua(outputName); }
				if(metaName != null) { context.GetItemTable().ua(metaName); }

				if(HasItemScope) { context.PopItem(); }

				// The previous auth token is restored; Initialize saves it before anything can fail.
				context.outputOptions.D = previousAuthToken;

				if(requestOptions.Kind!=null)
				{
					context.RemoveHeader(requestOptions);
				}
				//set the outputs if necessary
				if(OutputExpression!=null && OutputReference != null)
				{
					// Rebinds the output name from OutputItem, which Initialize bound there for
					// the duration of the call, to OutputReference for code that runs after the
					// element.
					String ns = WebUtils.NormalizeItemName(OutputExpression.Render(context));
					context.GetItemTable().ue(ns,OutputReference);			
				}
					
				if(MetaExpression!=null && MetaOutputReference!=null)
				{
					String ns = WebUtils.NormalizeItemName(MetaExpression.Render(context));
					context.GetItemTable().ue(ns,MetaOutputReference);
				}

				
				// Thrown only after every cleanup step above has run.
				if(PendingError!=null) throw PendingError;
			}

		}
		/// <summary>We begin by adding the element object to the element container of the current feed
		/// we then find out whether we should save this element too
		/// we then construct the element and assign it to the parent feed
		/// </summary>
		public void EmitItem(RequestContext context, RsbItem elem)
		{
			// Counting happens before the page check, so skipped items still advance the index;
			// with PageNumber 3 and PageSize 25, ItemIndex 51 to 75 are processed and 1 to 50 and
			// 76 onward return early.
			ItemIndex++;
			HasItems=true;
			if(IsPaged && (ItemIndex <=(PageNumber-1)*PageSize || ItemIndex > (PageNumber)*PageSize))
			{
				return;
			}

			if(elem == null)
			{
				return;
			}
			
			// we did save this parse again
			if(IsCached)
			{
				this.ProcessItem(context,elem);
				
				return;
			}

			//Save the item in the feed container...
			if(CacheName != null)
			{
				// SaveFeed records the context's current output rather than elem, and children do
				// not run for this item.
				SaveFeed(context);
				return;
			}
			//now parse it out...
			ProcessItem(context,elem);
			

			
		}
		protected internal void ProcessItem(RequestContext context, RsbItem elem)
		{
			// Exposes the 1-based ItemIndex to the children through MagicAttributes.
			MagicAttributes.SetAttribute("_index","" + ItemIndex);

			try
			{
				//set proper variables in place...
				context.PushInput(elem);

                //set child element
                context.PushOutput(elem);

				if(!FirstExecuted && FirstBlockNode!=null)
				{
					FirstBlockNode.Execute(context);
					FirstExecuted=true;
				}

				// Only ordinary children remain under Element, because RegisterChild detached
				// catch, else, first, last and finally nodes.
				foreach(XmlNode i in Element.GetChildren())
				{
					IRsbElement e = (IRsbElement)i.UserData;
					if(e!= null) {e.Execute(context);}
				}

				if(FeedFormatter!=null && OutputStream!=null)
				{
					WriteFormattedItem(elem);
				}

				// Saved after the children ran, so the snapshot holds the values they set on elem.
				SaveFeed(context);
			}
			catch(BreakStatementException)
			{
				// just exit the catch block so the finally block can run
			}
			catch(MelmeTro.RSBException e1)
			{
				// HandleError only records an unclaimed error in PendingError; the finally block
				// below throws it.
				HandleError(context,e1);
			}
			finally
			{
				try
				{
					if(FinallyBlockNode!=null)
					{
						FinallyBlockNode.Execute(context);
					}
				}
				finally
				{
					// The inner finally makes sure elem is cleared and both pushes are undone even
					// when the finally block itself throws.
					elem.RemoveAttributes("*");
					context.PopInput();
					context.PopOutput();
					if(PendingError!=null)
					{
						MelmeTro.RSBException realex=PendingError;
						// Cleared before throwing so this error leaves ProcessItem once; whoever
						// catches it decides whether it becomes pending again.
						PendingError=null;
						throw realex;
					}
				}
			}
		}
		
		protected internal void WriteFormattedItem(RsbItem elem)
		{
			if(FeedFormatter!=null && OutputStream!=null)
			{
				try
				{
					String output = FeedFormatter.FormatItem(new ItemWrapper(RsbItem.Duplicate(elem,false)));
					if(!WebUtils.IsNullOrEmpty(output))
					{
						OutputStream.Write(NameMatcher.ue(output));
					}
				}
				catch(System.IO.IOException e)
				{
					throw new MelmeTro.RSBException("rsb:call","Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. "+ExceptionFormatter.uL(e));
				}
			}
		}
		/// <summary>
		/// Offers the error to each catch handler in registration order and stops at the first one
		/// whose IsHandled returns true. If no handler claims it, including when a handler throws,
		/// the original error is stored in PendingError for the caller to rethrow.
		/// </summary>
		protected internal void HandleError(RequestContext context, MelmeTro.RSBException e)
		{
			bool already_handled=false;
			try
			{
				int loc=0;
				while(loc < ChildNodes.GetCount())
				{
					RsbCatchHandler handler = (RsbCatchHandler)ChildNodes.GetAt(loc);
					// SetError also resets the handler's handled flag, so a match from an earlier
					// error does not carry over.
					handler.SetError(e);
					handler.Execute(context);
					if((already_handled = handler.IsHandled())==true)
					{
						break;
					}
					loc++;
				}
			}
			catch(MelmeTro.RSBException e2)
			{
				PendingError = e2;
			}

			if(!already_handled)
			{
				PendingError = e;
			}
		}
		/// <summary>
		/// Resets per-execution state, resolves the operation, registers HTTP options, computes
		/// paging, creates the output and meta items, merges input items and pushes the scopes
		/// Execute later pops. FeedName must be settled before the cache key is built, and
		/// OutputItem must exist before the top input item is attached to it at the end.
		/// </summary>
		protected internal void Initialize(RequestContext context){

			context.FlushPending();
			context.SetDepth(SourceLine);

			FirstExecuted=false;
			HasItems=false;
			PendingError=null;
			IsCached=false;
			IsPaged=false;

			ItemIndex=0;
			HasOutputScope=false;
			HasInputScope=false;
			HasItemScope=false;
			HasNodeScope=false;
			// Saved before the authtoken attribute can overwrite it below.
			previousAuthToken = context.outputOptions.D;
			requestOptions.Kind = null;

			/// the operation name may also be a replacable text string
			String opname = this.OperationExpression.Render(context);

			try
			{
				// _op is stored before loading the operation, so error messages built in Execute
				// can name it.
				MagicAttributes.ReplaceAttribute("_op",opname);
				Operation = WebUtils.CreateUrlHandler(context,Element.Document.cpo,opname);
			}
			catch(MelmeTro.RSBException )
			{
				throw new ScriptException("rsb:call", "Unable to load the operation " + opname + ".",Element);
			}

			// we have to set this here in order to let the feed format be picked up
			if(CacheName != null && FeedName==null)
			{
				FeedName="feed";
			}
			if (UserExpression != null)
			{
				requestOptions.Owner = UserExpression.Render(context);
			}
			if(PasswordExpression!=null)
			{
			     requestOptions.Location = PasswordExpression.Render(context);
			}
			if(AuthTokenExpression!=null)
			{
				requestOptions.Tag = AuthTokenExpression.Render(context);
				context.outputOptions.D = requestOptions.Tag;
			}
			if(HttpMethodExpression!=null)
			{
				requestOptions.Scope = HttpMethodExpression.Render(context);
			}
			if (AuthType != -1)
			{
				requestOptions.Index = AuthType;
			}
			if(HttpHeadersExpression!=null)
			{
				requestOptions.Label = HttpHeadersExpression.Render(context);
			}
			// Kind is assigned just before the record is added, which is what lets Execute's
			// finally block tell whether to remove it.
			requestOptions.Kind = OperationExpression.Render(context);
			context.AddHeaderRecord(requestOptions);

			// A page attribute that renders as an integer turns paging on, with PageSize
			// defaulting to 10 for positive pages; page 3 without pagesize gives PageNumber 3 and
			// PageSize 10, so items 21 to 30 are processed.
			if(PageExpression!=null)
			{
				String diff = PageExpression.Render(context);
				if(WebUtils.IsInteger(diff))
				{
					PageNumber = WebUtils.ParseIntSafe(diff);
					if(PageNumber > 0)
					{
						PageSize = 10;
						if(PageSizeExpression!=null)
						{
							String pag = PageSizeExpression.Render(context);
							int ord = WebUtils.ParseIntSafe(pag);
							if(ord > 0)
							{
								PageSize=ord;
							}
						}
					}
					IsPaged = true;
				}
			}

			// A pagesize attribute also turns paging on and recomputes both values, taking page 1
			// when page is missing or not an integer and size 10 when the rendered size is not
			// positive.
			if(PageSizeExpression!=null)
			{
				String pag = (PageExpression  != null ? PageExpression.Render(context) : "1");
				if(WebUtils.IsInteger(pag))
				{
					PageNumber = WebUtils.ParseIntSafe(pag);
				}
				else
				{
					PageNumber = 1;
				}
				String tual = PageSizeExpression.Render(context);
				int val = WebUtils.ParseIntSafe(tual);
				if(val > 0)
				{
					PageSize = val;
				}
				else
				{
					PageSize = 10;
				}
				IsPaged = true;
			}
			if(FormatExpression!=null)
			{
				FeedFormatter=context.GetFeedFormatter(FormatExpression.Render(context));
			}
			context.PushHandler(this);
			HasNodeScope=true;
			this.OutputStream=context.GetStream();
			outputName = context.MakeUniqueName(OutputKey);
			OutputItem=context.GetOrAddItem(outputName);
			if(ignorePrefixes!=null)
			{
				// Comma-separated prefixes are applied to the output item's lookups only when at
				// least one is present.
				ObjectList iop=WebUtils.SplitOnSeparators(ignorePrefixes,",");
				if(iop.GetCount() > 0)
				{
					this.OutputItem.SetSearchPrefixes(iop);
				}
			}
			// OutputItem is rebuilt on every run: cleared, then given MagicAttributes, optionally
			// OutputReference, and finally the top input item as children.
			OutputItem.ClearChildren();
            OutputItem.AddChild(MagicAttributes);

			this.metaName=context.MakeUniqueName(MetaKey);
			this.MetaItem=context.GetOrAddItem(this.metaName);

			if(this.InputExpression!=null)
			{
				// The input expression is lowercased and split into item names; every name must
				// resolve to an existing item or the call fails.
				ObjectList inputs = WebUtils.SplitOnSeparators(InputExpression.Render(context).ToLower(),null);
				this.InputReference=new RsbItem("rsb:call input_reference");
				//make reference to inputs....
				for(int ia = inputs.GetCount()-1; ia>=0;ia--)
				{
					RsbItem ref_input = context.TryFindItem((string)inputs.GetAt(ia));
					//check all the input feeds to see if thei are referencable items...
					if(ref_input == null)
					{
						throw new ScriptException("rsb:call", "Item " + InputExpression.Render(context) + " used as an input item does not exist.",Element);
					}

					ObjectList keys = ref_input.GetMatchingNames("*",true);
					for(int ja = 0; ja < keys.GetCount();ja++)
					{
						String prop = (String)keys.GetAt(ja);
						ObjectList val = ref_input.GetValues(prop,true);
						InputReference.SetValues(prop,val);
					}
				}
			}

			if(OutputExpression!=null)
			{
				String out_name = WebUtils.NormalizeItemName(OutputExpression.Render(context));
				this.OutputReference=context.GetOrAddItem(out_name);
				OutputItem.AddChild(this.OutputReference);
				// For the duration of the call the output name resolves to OutputItem, through
				// which children also reach MagicAttributes.
				context.GetItemTable().ue(out_name,OutputItem);
			}	

			if(MetaExpression!=null)
			{
				String meta_name = WebUtils.NormalizeItemName(MetaExpression.Render(context));
				this.MetaOutputReference=context.GetOrAddItem(meta_name);
				MetaItem.AddChild(this.MetaOutputReference);
				context.GetItemTable().ue(meta_name,MetaItem);
			}

			//if this is a feed call save this rsb
			if(FeedName!=null || IsPaged)
			{
				// A fresh list on every execution, so one run's saved feed never holds items from
				// an earlier run.
				this.SavedFeed = new ObjectList();
				//constructt the call back URL
				CacheKey = FeedName + "/" + OperationExpression.Render(context);

				//add the search parameters to it if necessary
				String sparams = WebUtils.BuildQueryString(context.PeekInput());
				if(!sparams.Equals(""))
				{
					int istr=CacheKey.IndexOf("?");
					CacheKey=CacheKey+(istr==-1?"?":"&")+sparams;
				}

				// With FeedName feed, operation getItems and an input yielding a=1, the key
				// becomes feed/getItems?a=1 before EncodeComponent and the local cache scheme and
				// mem/ prefix are applied.
				CacheKey = EngineHost.LocalCacheScheme+"mem/"+WebUtils.EncodeComponent(CacheKey);
			}
			if(InputReference!=null)
			{
				context.PushInput(InputReference);
				HasInputScope=true;
			}

			if(OutputItem!=null)
			{
				context.PushOutput(OutputItem);
				HasOutputScope=true;
			}

			if(MetaItem!=null)
			{
				context.PushItem(MetaItem);
				HasItemScope=true;
			}
            // Attached after the pushes, so this child is InputReference when an input was given,
            // otherwise whichever input was already on top.
            OutputItem.AddChild(context.PeekInput());

		}
		protected internal void ExecuteHook(RequestContext context)
		{
		}
		/// <summary>
		/// Used instead of the operation when a return attribute is present: each entry read from
		/// the resolved path is copied into OutputItem, passed to the context's ProcessItem, and
		/// cleared from OutputItem afterwards. The loop starts at index 1, so the entry at index 0
		/// is not emitted.
		/// </summary>
		protected internal void ExecuteReturn(RequestContext context)
		{
			//process the headers data item
			FeedRequest ph_parser = new FeedRequest(WebUtils.TryEvaluate(Element.Document.cpn),OperationExpression.Render(context));
			ph_parser.k=FeedRequest.c;
			ph_parser.J=FeedRequest.q;
			ph_parser.arq = WebUtils.ResolvePath(context,ReturnExpression.Render(context));
			ph_parser.ary = true;
			ph_parser.uJ(context);
			for(int hba =1; hba < ph_parser.uG(); hba++)
			{
				OutputItem.CopyFrom(ph_parser.uk(hba),false);
				context.ProcessItem(OutputItem);
				OutputItem.RemoveAttributes("*");
			}
		}

		/// <summary>
		/// Catch handlers go into ChildNodes, and else, first, last and finally blocks into their
		/// fields; each is detached from Element, so ProcessItem and Describe iterate only ordinary
		/// children. A second finally block throws, and other nodes stay in place.
		/// </summary>
		public void RegisterChild(XmlNode node)
		{
			if(node.UserData is RsbCatchHandler)
			{
				Element.RemoveChild(node);
				ChildNodes.AddItem(node.UserData);
			}
			else if(node.UserData is ElseElement)
			{
				Element.RemoveChild(node);
				ElseBlockNode=(ElseElement)node.UserData;	
			}
			else if(node.UserData is FirstBlock)
			{
				Element.RemoveChild(node);
				FirstBlockNode=(FirstBlock)node.UserData;
			}
			else if(node.UserData is LastBlock)
			{
				Element.RemoveChild(node);
				LastBlockNode=(LastBlock)node.UserData;
			}
			else if(node.UserData is FinallyBlock)
			{
				if(FinallyBlockNode == null)
				{
					FinallyBlockNode=(FinallyBlock)node.UserData;
				}
				else
				{	
					throw new ScriptException("rsb:script","rsb:finally can not be repeated within a rsb:script section.",Element);
				}
				Element.RemoveChild(node);
			}
		}
		/// <summary>
		/// The feeds item gets an attribute, named from the parsed FeedName's Link, that holds
		/// CacheKey, and the context table maps CacheKey to SavedFeed.
		/// </summary>
		protected internal void StoreCachedFeed(RequestContext context)
		{
			if(FeedName != null)
			{
				ParseState j = WebUtils.ParseQualifiedName(FeedName);
				RsbItem payload = context.GetOrAddItem(RequestContext.FeedsKey);
				payload.TrySetAttribute(j.Link,CacheKey);
				context.aul.ue(CacheKey,SavedFeed);	
			}
		}
		
		/// <summary>
		/// Builds a signature such as call:getItems(...)else(...)first(...)last(...) from the
		/// operation's static text, leaving out empty else, first and last sections.
		/// </summary>
		public string Describe()
		{
			String s = "call:";
			s+=this.OperationExpression.RenderStatic();
			s+="(";
			foreach(XmlNode i in Element.GetChildren())
			{
				
				IRsbElement curr = (IRsbElement)i.UserData; 
				if(curr != null) 
				{
					s+=curr.Describe();
				}
			}
			s+=")";
			if(ElseBlockNode!=null && ElseBlockNode.Describe().Length > 0)
			{
				s=s+"else("+ElseBlockNode.Describe()+")";
			}
			if(FirstBlockNode!=null && FirstBlockNode.Describe().Length > 0)
			{
				s=s+"first("+FirstBlockNode.Describe()+")";
			}
			if(LastBlockNode!=null && LastBlockNode.Describe().Length > 0)
			{
				s=s+"last("+LastBlockNode.Describe()+")";
			}

			return s;
		}
	}

}
