using System;
using MelmeTro;
namespace App.Feeds
{
	/// <summary>
	/// Runs one rsb:call element. The constructor reads and validates the element's attributes.
	/// Execute then drives Initialize, the operation run, per-record processing through Emit and
	/// ProcessRecord, and the handlers and cleanup that follow. Most fields are per-run state, and
	/// Initialize resets them so the same instance can be executed again.
	/// </summary>
	internal class CallOperation : IElement, PZ, IDynamicValues
	{
		public CallOperation()
		{
		}

		/// <summary>
		/// Constructs a new RSBCallExtension with the given RSBTemplate
		/// </summary>
		/// <param name="template">The RSBTemplate that owns the extension</param>
		public CallOperation(ElementNode template)
		{
			// Each attribute is matched in turn, and an unknown name throws, so a template with a
			// misspelled attribute fails when it is built rather than being silently ignored. The
			// output metadata argument defaults to "_meta" unless a meta attribute replaces it.
			ItemMatched = false;
			Context = template;
			SchemaVersion = Context.cqd;
			CatchHandlers = new ItemList();
			MetaItem = new IFormatterArgument("_meta", Context);
			KeyEnumerator attributes = template.cpw.cZ();
			while (attributes.cJ())
			{
				ParsedAttribute attribute = (ParsedAttribute)attributes.cr();
				string attribute_name = attribute.Hb();
				string attribute_value = attribute.HH();
				// Matching here uses a lowercase prefix rather than StringHelper.cS, so "op", "OP"
				// and "operation" all set the operation argument.
				if (attribute_name.ToLower().StartsWith("op"))
				{
					this.OperationItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "in") || StringHelper.cS(attribute_name, "input"))
				{
					InputItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "out") || StringHelper.cS(attribute_name, "output"))
				{
					OutputItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "meta"))
				{
					this.MetaItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "return") || StringHelper.cS(attribute_name, "diff"))
				{
					ReturnItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "format"))
				{
					FormatterItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "cache") || StringHelper.cS(attribute_name, "save"))
				{
					// A cache or save name is parsed first and rejected when PathHelper.cH returns
					// null or flags aiy or aiz; otherwise only its c part is kept as FeedName.
					FormatTarget target = PathHelper.cH(attribute_value);
					if (target == null || target.aiy || target.aiz)
					{
						throw new TemplateException("rsb:call", "Invalid attribute name in feed parameter of rsb:call. Name used :" + attribute_value, Context);
					}
					FeedName = target.c;
				}
				else if (StringHelper.cS(attribute_name, "page"))
				{
					this.PageItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "ignoreprefix"))
				{
					this.ignoreprefix = attribute_value;
				}
				else if (StringHelper.cS(attribute_name, "user"))
				{
					this.UserItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "authtoken"))
				{
					this.AuthTokenItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "httpMethod"))
				{
					this.HttpMethodItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "password"))
				{
					this.PasswordItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "http_headers"))
				{
					this.HttpHeadersItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "authtype"))
				{
					// Only "basic" (0) and "digest" (1) are accepted; AuthType keeps -1 when no
					// authtype attribute is given, and the checks below rely on that value.
					if (StringHelper.cS(attribute_value, "basic"))
					{
						this.AuthType = 0;
					}
					else if (StringHelper.cS(attribute_value, "digest"))
					{
						this.AuthType = 1;
					}
					else
					{
						throw new TemplateException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Context);
					}
				}
				else if (StringHelper.cS(attribute_name, "pagesize"))
				{
					this.PageSizeItem = new IFormatterArgument(attribute_value, Context);
				}
				else if (StringHelper.cS(attribute_name, "item"))
				{
					// The item attribute sets both input and output to the same value, so it
					// conflicts with in or out already read from the earlier attributes.
					if (InputItem != null || OutputItem != null)
					{
						throw new TemplateException("rsb:call", "Either parameters in & out or parameter item can be specified, not both.", Context);
					}
					else
					{
						InputItem = new IFormatterArgument(attribute_value, Context);
						OutputItem = new IFormatterArgument(attribute_value, Context);
					}
				}
				else
				{
					throw new TemplateException("rsb:call", "Unknown keyword parameter " + attribute_name + ".", Context);
				}
			}
			// Operation is still null at this point, so this throws whenever no op attribute was
			// given.
			if (Operation == null && OperationItem == null)
			{
				throw new TemplateException("rsb:call", "The parameter op must be specified.", Context);
			}
			else if (HttpMethodItem != null && InputItem == null)
			{
				throw new TemplateException("http:method", "Input item (parameter in) must be specified when HttpMethod parameter is used. ", Context);
			}
			else if ((UserItem == null && PasswordItem == null && this.AuthType == -1) || (UserItem != null && PasswordItem != null && this.AuthType != -1))
			{
				// everything is OK if either (the "user", "password" and "auth" are all null or all not null)
			}
			else
			{
				throw new TemplateException("http:auth", "All the parameters 'user', 'password' and 'auth' are required for http authentication.", Context);
			}
		}

		protected internal ItemList CatchHandlers;

		protected internal IFormatterArgument ReturnItem;
		protected internal IFormatterArgument PageItem;
		protected internal IFormatterArgument PageSizeItem;
		protected internal bool ItemMatched;
		protected internal ItemBuilder InputReference;
		protected internal IFormatterArgument InputItem;
		protected internal ItemBuilder MetaOutputRecord;
		protected internal IFormatterArgument MetaItem;
		protected internal IFormatterArgument HttpMethodItem;
		protected internal ElementNode Context;
		protected internal ItemBuilder MetaRecord;
		protected internal ItemBuilder OutputItemRecord;
		protected internal ItemBuilder OutputRecord;
		protected internal IFormatterArgument OutputItem;
		public IFormatterArgument OperationItem;
		protected internal IFormatterArgument HttpHeadersItem;
		protected internal IFormatterArgument PasswordItem;
		protected internal bool HasStartedScope;
		protected internal bool HasInputScope;
		protected internal bool HasHeaderScope;
		protected internal bool HasMetaScope;
		protected internal IFormatterArgument UserItem;
		protected internal IFormatterArgument AuthTokenItem;
		private string ignoreprefix;
		protected internal string MetaName = null;
		protected internal string OutputName = null;
		protected internal int AuthType = -1;
		/// <summary>
		/// Set through RegisterChild. It runs after every processed record, even when the record's
		/// children fail.
		/// </summary>
		protected internal ly FinallyScript = null;
		/// <summary>
		/// When set, records are collected into the saved feed first, and only after the run is
		/// OutputRecord emitted once with this key set to SavedFeedUrl.
		/// </summary>
		public string CacheKey = null;
		protected internal bool CacheSaved = false;
		protected internal IElement ElseHandler = null;
		protected internal bool FirstApplied = false;
		protected internal string FeedName = null;
		protected internal lq FirstHandler = null;
		protected internal MelmeTro.GalveMexFormatter FeedFormatter = null;
		protected internal IFormatterArgument FormatterItem = null;
		protected internal bool SkipPaging = false;
		/// <summary>
		/// One-based count of records seen in this run. It feeds the paging window in Emit and the
		/// _index attribute in ProcessRecord.
		/// </summary>
		protected internal int ItemIndex = 0;
		protected internal xx LastHandler = null;
		protected internal int SchemaVersion = 1;
		/// <summary>
		/// Holds _op and _index and is merged into OutputRecord in Initialize.
		/// </summary>
		protected internal ItemBuilder MagicAttributes = new ItemBuilder("rsb:call magicattrs");
		public string MetaKeyName = "_meta";
		public Po Operation = null;
		protected internal string OperationLabel = null;
		public string OutputKey = "_out";
		protected internal int PageNumber = 1;
		protected internal int PageSize = -1;
		protected internal bool IsPaged = false;
		/// <summary>
		/// Error waiting to be rethrown. HandleError sets it, and ProcessRecord or the finally
		/// block of Execute raises it.
		/// </summary>
		protected internal MelmeTro.RSBException PendingError = null;
		protected internal PD TemplateStream = null;
		protected internal ItemList SavedFeedItems = null;
		protected internal string SavedFeedUrl = null;
		/// <summary>
		/// Value of t.auh.D captured in Initialize and put back in the finally block of Execute,
		/// because an authtoken attribute overwrites it for the duration of the call.
		/// </summary>
		private string orig_stream = null;
		private Pb currentcall = new Pb();

		protected internal void SaveFeed(RequestContext t)
		{
			// Saving happens only while a feed is being built (a FeedName, or active paging) and
			// before the cached result has been emitted.
			if ((FeedName != null || (IsPaged && !SkipPaging)) && !CacheSaved)
			{
				// The first save puts a meta packet built from t.HG() at index 0, so later record
				// packets always follow it.
				if (SavedFeedItems.cr() == 0)
				{
					ItemBuilder meta = new ItemBuilder("rsb:call saved feed - meta");
					meta.cF(t.HG(), false);
					SavedFeedItems.cu(0, meta);
				}
				try
				{
					// A failure while copying the record is swallowed, so that record is simply
					// left out of the saved feed.
					ItemBuilder packet = new ItemBuilder("rsb:call saved_feed");
					packet.cF(t.HP(), false);
					SavedFeedItems.Add(packet);
				}
				catch (Exception)
				{
					// Just do not proceed putting in the packet
				}
			}
		}

		protected internal void WriteFeedStart(RequestContext t)
		{
			// Output is written only when a formatter attribute produced a FeedFormatter and a
			// template stream is available. The same guard is used in WriteFeedEnd and
			// WriteFormattedItem.
			if (FeedFormatter != null && TemplateStream != null)
			{
				ItemBuilder pkt = t.HG();
				// The _op value is exposed as "operation" on the packet only while FeedStart runs;
				// the finally block sets it back to null even if the write fails.
				pkt.ca("operation", MagicAttributes.cn("_op", true));
				try
				{
					string format = FeedFormatter.FeedStart(new ItemWrapper(t.HG()), null);
					if (!PathHelper.q(format))
					{
						TemplateStream.J(ResponseFormatter.cV(format));
					}
				}
				catch (System.IO.IOException ex)
				{
					// IO failures become RSBException, so the caller in Execute routes them to its
					// general exception branch, which rethrows them as a TemplateException.
					throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + ExceptionHelper.cy(ex));
				}
				finally
				{
					pkt.ca("operation", (ItemList)null);
				}
			}
		}

		protected internal void WriteFeedEnd()
		{
			if (FeedFormatter != null && TemplateStream != null)
			{
				try
				{
					string format = FeedFormatter.FeedEnd();
					if (!PathHelper.q(format))
					{
						TemplateStream.J(ResponseFormatter.cV(format));
					}
				}
				catch (System.IO.IOException)
				{
					throw new MelmeTro.RSBException("rsb:call", "Unable to write feed formatter output to template stream.");
				}
			}
		}

		/// <summary>Evaluates the expression</summary>
		/// <param name="t">The context within which the expression is to be evaluated</param>
		public virtual void Execute(RequestContext t)
		{
			// Initialize binds context and scopes, and the outer finally undoes them. It runs even
			// when Initialize throws partway, which is why each scope has its own Has… flag.
			try
			{
				Initialize(t);
				WriteFeedStart(t);
				try
				{
					// A return attribute replaces the normal operation run: results are fetched
					// through EmitReturnRecords instead of Operation.Z.
					if (ReturnItem != null)
					{
						EmitReturnRecords(t);
					}
					else
					{
						if (IsPaged)
						{
							PrepareCall(t);
						}
						if (!SkipPaging)
						{
							Operation.Z(t, false);
						}
					}
				}
				catch (nx)
				{
				}
				catch (MelmeTro.RSBException e)
				{
					HandleError(t, e);
				}
				catch (Exception ex)
				{
					string opname = MagicAttributes.cn("_op", true);
					if (opname == null)
					{
						opname = "";
					}
					else
					{
						opname += " ";
					}
					throw new TemplateException("rsb:call", "Operation " + opname + "failed with the error: " + ExceptionHelper.cy(ex), Context);
				}
				WriteFeedEnd();
				try
				{
					// The last and else handlers run only when no error is pending: last when at
					// least one record was emitted, else when none was.
					if (PendingError == null)
					{
						if (ItemMatched && LastHandler != null)
						{
							LastHandler.o(t);
						}
						if (!ItemMatched && ElseHandler != null)
						{
							ElseHandler.o(t);
						}
					}
				}
				catch (MelmeTro.RSBException e)
				{
					HandleError(t, e);
				}
				// The cache is stored unless there is nothing to store (no FeedName and no
				// effective paging) or an error is pending. For example, paging with SkipPaging
				// false stores the cache even without FeedName.
				if (!(FeedName == null && (!IsPaged || SkipPaging) || PendingError != null))
				{
					StoreFeedCache(t);
				}
				// Only at this point is CacheSaved set, so this Emit call goes through
				// ProcessRecord. It advances ItemIndex and is subject to the paging window like
				// any other record.
				if (CacheKey != null)
				{
					MagicAttributes.cq(CacheKey, SavedFeedUrl);
					CacheSaved = true;
					Emit(t, OutputRecord);
				}
			}
			finally
			{
				// Scopes are popped only if Initialize pushed them, then the output and meta names
				// are released from t.Hb().
				if (HasStartedScope)
				{
					t.Hn();
				}
				if (HasInputScope)
				{
					t.Hl();
				}
				if (HasMetaScope)
				{
					t.Hy();
				}
				if (this.OutputName != null)
				{
					t.Hb().cn(this.OutputName);
				}
				if (this.MetaName != null)
				{
					t.Hb().cn(this.MetaName);
				}
				if (HasHeaderScope)
				{
					t.Hx();
				}
				t.auh.D = orig_stream;
				// currentcall.F is reset to null at the start of Initialize, so the call is passed
				// to t.cP only if Initialize got far enough to push it.
				if (currentcall.F != null)
				{
					t.cP(currentcall);
				}
				// The output and meta item names are rebound to their own records here, replacing
				// the combined records bound during Initialize.
				if (OutputItem != null && OutputItemRecord != null)
				{
					string n = PathHelper.cF(OutputItem.cP(t));
					t.Hb().cV(n, OutputItemRecord);
				}
				if (MetaItem != null && MetaRecord != null)
				{
					string n = PathHelper.cF(MetaItem.cP(t));
					t.Hb().cV(n, MetaRecord);
				}
				// Raising the pending error last ensures all of the cleanup above has run before
				// it propagates.
				if (PendingError != null)
				{
					throw PendingError;
				}
			}
		}

		public void Emit(RequestContext t, ItemBuilder resultsource)
		{
			// The index is counted before the paging check, so skipped records still advance the
			// window. With PageNumber 2 and PageSize 10, only records 11 through 20 get past it.
			ItemIndex++;
			ItemMatched = true;
			// No more output packets to be written after the one requested for
			if (IsPaged)
			{
				if (!(ItemIndex > ((PageNumber - 1) * PageSize) && ItemIndex <= (PageNumber * PageSize)))
				{
					return;
				}
			}
			if (resultsource == null)
			{
				return;
			}
			// While a cache key is being built, records are only collected; they are processed
			// after the run, when Execute emits OutputRecord.
			if (CacheKey != null && !CacheSaved)
			{
				SaveFeed(t);
			}
			else
			{
				ProcessRecord(t, resultsource);
			}
		}

		protected internal void ProcessRecord(RequestContext t, ItemBuilder resultsource)
		{
			// Stores the one-based position as a string for the children to read.
			MagicAttributes.cq("_index", ItemIndex + string.Empty);
			try
			{
				try
				{
					t.cD(resultsource);
					t.ck(resultsource);
					// The first handler runs once per Execute, because FirstApplied is reset in
					// Initialize.
					if (FirstHandler != null && !FirstApplied)
					{
						FirstHandler.o(t);
						FirstApplied = true;
					}
					// Each child node of the call element whose cqg is non-null is executed
					// against the record in turn.
					KeyEnumerator children = Context.HP().cZ();
					while (children.cJ())
					{
						ElementNode node = (ElementNode)children.cr();
						IElement child = (IElement)node.cqg;
						if (child != null)
						{
							child.o(t);
						}
					}
					if (FeedFormatter != null && TemplateStream != null)
					{
						// Now everything is fine and we have the results, stream them now
						WriteFormattedItem(resultsource);
					}
					SaveFeed(t);
				}
				catch (ny)
				{
				}
				catch (MelmeTro.RSBException e)
				{
					HandleError(t, e);
				}
			}
			finally
			{
				try
				{
					if (FinallyScript != null)
					{
						FinallyScript.o(t);
					}
				}
				finally
				{
					// The record is cleared and the two scopes pushed above are popped even when
					// the finally script throws.
					resultsource.cb("*");
					t.Hl();
					t.Hy();
					if (PendingError != null)
					{
						// The pending error is cleared before it is thrown, so the finally block
						// of Execute does not raise the same error again.
						MelmeTro.RSBException ex = PendingError;
						PendingError = null;
						throw ex;
					}
				}
			}
		}

		protected internal void WriteFormattedItem(ItemBuilder resultsource)
		{
			if (FeedFormatter != null && TemplateStream != null)
			{
				// Now everything is fine and we have the results, stream them now
				try
				{
					// The record is passed to FormatItem through ItemBuilder.cw with false, and
					// only non-empty formatter output is written.
					string format = FeedFormatter.FormatItem(new ItemWrapper(ItemBuilder.cw(resultsource, false)));
					if (!PathHelper.q(format))
					{
						TemplateStream.J(ResponseFormatter.cV(format));
					}
				}
				catch (System.IO.IOException ex)
				{
					throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + ExceptionHelper.cy(ex));
				}
			}
		}


		protected internal void HandleError(RequestContext t, MelmeTro.RSBException e)
		{
			bool handled = false;
			#region Use standard method of catch
			// Catch handlers are tried in registration order, and the first one reporting IsCaught
			// stops the loop.
			try
			{
				for (int i = 0; i < CatchHandlers.cr(); i++)
				{
					CatchHandler t_catch = (CatchHandler)CatchHandlers.cx(i);
					t_catch.SetError(e);
					t_catch.Execute(t);
					handled = t_catch.IsCaught();
					if (handled)
					{
						break;
					}
				}
			}
			catch (MelmeTro.RSBException rbex)
			{
				// If a catch handler itself throws, that error is stored; but handled is still
				// false at that point, so the check below then replaces it with e.
				PendingError = rbex;
			}
			if (!handled)
			{
				PendingError = e;
			}
			#endregion
		}

		protected internal void Initialize(RequestContext t)
		{
			// Per-run state is reset first, so a repeated Execute starts with no matches, no
			// pending error and no scopes recorded.
			orig_stream = t.auh.D;
			currentcall.F = null;
			t.cJ();
			t.Hb(SchemaVersion);
			FirstApplied = false;
			ItemMatched = false;
			PendingError = null;
			CacheSaved = false;
			IsPaged = false;
			ItemIndex = 0;
			HasMetaScope = false;
			HasInputScope = false;
			HasHeaderScope = false;
			HasStartedScope = false;
			string target = OperationItem.cP(t);
			try
			{
				MagicAttributes.ca("_op", target);
				// Any RSBException while loading the operation becomes a TemplateException that
				// names the operation.
				Operation = PathHelper.F(t, Context.cqh.crr, target);
			}
			catch (MelmeTro.RSBException)
			{
				throw new TemplateException("rsb:call", "Unable to load the operation " + target + ".", Context);
			}
			// A cache key without a feed name still needs a feed to collect into, so "feed" is
			// used.
			if (CacheKey != null && FeedName == null)
			{
				FeedName = "feed";
			}
			if (UserItem != null)
			{
				currentcall.m = UserItem.cP(t);
			}
			if (PasswordItem != null)
			{
				currentcall.c = PasswordItem.cP(t);
			}
			if (AuthTokenItem != null)
			{
				currentcall.G = AuthTokenItem.cP(t);
				// The token also replaces t.auh.D; Execute restores the original value in its
				// finally block.
				t.auh.D = currentcall.G;
			}
			if (HttpMethodItem != null)
			{
				currentcall.H = HttpMethodItem.cP(t);
			}
			if (AuthType != -1)
			{
				currentcall.b = AuthType;
			}
			if (HttpHeadersItem != null)
			{
				currentcall.akg = HttpHeadersItem.cP(t);
			}
			// Push the current call in the context; it is restored each time when rsb:call ends.
			currentcall.F = OperationItem.cP(t);
			t.cG(currentcall);
			if (PageItem != null)
			{
				string pagenostr = PageItem.cP(t);
				// When the page string passes PathHelper.cb, paging is on. A positive page number
				// gets PageSize 10, or a positive parsed pagesize instead. For example, page "3"
				// with pagesize "25" gives records 51 through 75.
				if (PathHelper.cb(pagenostr))
				{
					PageNumber = PathHelper.T(pagenostr);
					if (PageNumber > 0)
					{
						PageSize = 10;
						if (PageSizeItem != null)
						{
							int parsedpoolsize = PathHelper.T(PageSizeItem.cP(t));
							if (parsedpoolsize > 0)
							{
								PageSize = parsedpoolsize;
							}
						}
					}
					IsPaged = true;
				}
			}
			// A pagesize alone also turns paging on, starting at page 1. A non-positive pagesize
			// falls back to 10.
			if (PageSizeItem != null)
			{
				// If not specified, by default it is 1
				string startpage = PageItem != null ? PageItem.cP(t) : "1";
				if (PathHelper.cb(startpage))
				{
					PageNumber = PathHelper.T(startpage);
				}
				else
				{
					// Default value 1
					PageNumber = 1;
				}
				string pagesizestr = this.PageSizeItem.cP(t);
				int parsedpoolsize = PathHelper.T(pagesizestr);
				if (parsedpoolsize > 0)
				{
					PageSize = parsedpoolsize;
				}
				else
				{
					// Default value 10
					PageSize = 10;
				}
				IsPaged = true;
			}
			if (FormatterItem != null)
			{
				FeedFormatter = t.cl(FormatterItem.cP(t));
			}
			t.cI(this);
			HasStartedScope = true;
			TemplateStream = t.HH();
			OutputName = t.cS(OutputKey);
			OutputRecord = t.ca(OutputName);
			// A comma-separated ignoreprefix list is applied to OutputRecord with cn only when it
			// yields at least one entry.
			if (ignoreprefix != null)
			{
				ItemList s = PathHelper.cb(ignoreprefix, ",");
				if (s.cr() > 0)
				{
					OutputRecord.cn(s);
				}
			}
			OutputRecord.co();
			OutputRecord.Z(this.MagicAttributes);
			MetaName = t.cS(MetaKeyName);
			MetaOutputRecord = t.ca(MetaName);
			if (InputItem != null)
			{
				#region Handle Multiple input Item and Their bindings
				ItemList inputs_spec = PathHelper.cb(InputItem.cP(t).ToLower(), (string)null);
				// An atom to store the reference of the map of input atoms
				InputReference = new ItemBuilder("rsb:call input_reference");
				// Every atom of each named input item is copied into one InputReference record.
				// The list is walked from last to first, and a missing item throws with the full
				// input attribute value.
				for (int i = inputs_spec.cr() - 1; i >= 0; i--)
				{
					string inputspec = (string)inputs_spec.cx(i);
					ItemBuilder reqpacketmap = t.cE(inputspec);
					if (reqpacketmap == null)
					{
						throw new TemplateException("rsb:call", "Item " + InputItem.cP(t) + " used as an input item does not exist.", Context);
					}
					ItemList atoms = reqpacketmap.cl("*", true);
					for (int j = 0; j < atoms.cr(); j++)
					{
						string atom = (string)atoms.cx(j);
						ItemList atomvals = reqpacketmap.cP(atom, true);
						InputReference.ca(atom, atomvals);
					}
				}
				#endregion
			}
			if (OutputItem != null)
			{
				// OutputRecord takes in OutputItemRecord through Z, and the output item's name is
				// bound to OutputRecord for the duration of the run.
				string outref = PathHelper.cF(OutputItem.cP(t));
				OutputItemRecord = t.ca(outref);
				OutputRecord.Z(OutputItemRecord);
				t.Hb().cV(outref, OutputRecord);
			}
			if (MetaItem != null)
			{
				string metaref = PathHelper.cF(MetaItem.cP(t));
				MetaRecord = t.ca(metaref);
				MetaOutputRecord.Z(MetaRecord);
				t.Hb().cV(metaref, MetaOutputRecord);
			}
			if (FeedName != null || IsPaged)
			{
				SavedFeedItems = new ItemList();
				// The saved-feed URL combines the feed name and operation, plus any query string.
				// For example, FeedName "feed", operation "list" and query "a=1" give
				// "feed/list?a=1", which then gets the XmlNamespaces.F "mem/" prefix after
				// PathHelper.J.
				this.SavedFeedUrl = FeedName + "/" + OperationItem.cP(t);
				// For every query string parameter passed to this feed, we append to the fragment name
				string querystring = PathHelper.u(t.Hm());
				if (!querystring.Equals(string.Empty))
				{
					int idx = SavedFeedUrl.IndexOf("?");
					SavedFeedUrl = SavedFeedUrl + ((idx == -1) ? '?' : '&') + querystring;
				}
				SavedFeedUrl = XmlNamespaces.F + "mem/" + PathHelper.J(SavedFeedUrl);
			}
			if (InputReference != null)
			{
				// Each scope pushed here sets its own flag so that the finally block of Execute
				// pops exactly what was pushed.
				t.cD(InputReference);
				HasInputScope = true;
			}
			if (OutputRecord != null)
			{
				t.ck(OutputRecord);
				HasMetaScope = true;
			}
			if (MetaOutputRecord != null)
			{
				t.cJ(MetaOutputRecord);
				HasHeaderScope = true;
			}
			// Pass down new context from the input packet after a new request packet is set
			OutputRecord.Z(t.Hm());
		}

		protected internal void PrepareCall(RequestContext t)
		{
		}

		protected internal void EmitReturnRecords(RequestContext t)
		{
			ln callatom = new ln(PathHelper.o(Context.cqh.crq), OperationItem.cP(t));
			callatom.P = ln.F;
			callatom.G = ln.b;
			callatom.ark = PathHelper.k(t, ReturnItem.cP(t));
			callatom.ars = true;
			callatom.cG(t);
			// Index 0 of the call result is skipped. Each remaining entry is copied into
			// OutputRecord, passed to t.cT, and then cleared so values do not carry over to the
			// next entry.
			int i = 1;
			while (i < callatom.O())
			{
				OutputRecord.cF(callatom.cP(i), false);
				t.cT(OutputRecord);
				// Make sure we clear them
				OutputRecord.cb("*");
				i++;
			}
		}

		protected internal void StoreFeedCache(RequestContext t)
		{
			// Nothing is stored without a FeedName, even when Execute calls this because of
			// paging.
			if (FeedName != null)
			{
				FormatTarget feedrelparsed = PathHelper.cH(FeedName);
				ItemBuilder feedref = t.ca(RequestContext.aub);
				// The feed's name, taken from its parsed H part, is bound to SavedFeedUrl in the
				// RequestContext.aub record. The collected items are stored in t.auf under the
				// same URL.
				feedref.cy(feedrelparsed.H, SavedFeedUrl);
				t.auf.cV(SavedFeedUrl, SavedFeedItems);
			}
		}

		/// <summary>Gets the string representation of the expression</summary>
		/// <remarks>Used primarily for debugging purposes</remarks>
		/// <returns>A string representation of the expression</returns>
		public string Describe()
		{
			// Builds text such as "call:list(child…)else(…)"; the else, first and last parts
			// appear only when their own description is non-empty.
			string ret = "call:";
			ret += this.OperationItem.cT();
			ret += "(";
			ItemList tpu = Context.HP();
			KeyEnumerator con = tpu.cZ();
			while (con.cJ())
			{
				ElementNode pn = (ElementNode)con.cr();
				IElement call = (IElement)pn.cqg;
				if (call != null)
				{
					ret += call.ca();
				}
			}
			ret += ")";
			if (ElseHandler != null && ElseHandler.ca().Length > 0)
			{
				ret = ret + "else(" + ElseHandler.ca() + ")";
			}
			if (FirstHandler != null && FirstHandler.ca().Length > 0)
			{
				ret = ret + "first(" + FirstHandler.ca() + ")";
			}
			if (LastHandler != null && LastHandler.ca().Length > 0)
			{
				ret = ret + "last(" + LastHandler.ca() + ")";
			}
			return ret;
		}
		/// <summary>
		/// Takes a child expression (rsb:catch, else, first, last or finally) of the call
		/// </summary>
		/// <param name="templ">The node holding the child expression</param>
		public void RegisterChild(ElementNode templ)
		{
			// Recognized child types are passed to Context.co and recorded. A catch handler is
			// appended, so several can exist, while else, first and last keep only the latest one.
			if (templ.cqg is CatchHandler)
			{
				Context.co(templ);
				CatchHandlers.cn(templ.cqg);
			}
			else if (templ.cqg is ElseElement)
			{
				Context.co(templ);
				ElseHandler = (ElseElement)templ.cqg;
			}
			else if (templ.cqg is lq)
			{
				Context.co(templ);
				FirstHandler = (lq)templ.cqg;
			}
			else if (templ.cqg is xx)
			{
				Context.co(templ);
				LastHandler = (xx)templ.cqg;
			}
			else if (templ.cqg is ly)
			{
				// A second finally is rejected before co is called, so Context is unchanged when
				// it throws.
				if (FinallyScript == null)
				{
					FinallyScript = (ly)templ.cqg;
				}
				else
				{
					throw new TemplateException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", Context);
				}
				Context.co(templ);
			}
		}
	}
}
namespace App.Feeds
{
	/// <summary>
	/// Handles the rsb:catch syntax expression
	/// </summary>
	internal sealed class CatchHandler : IElement
	{
		/// <summary>
		/// Constructs a new RSBCallCatch
		/// </summary>
		/// <param name="template">The RSBTemplate that owns this extension</param>
		public CatchHandler(ElementNode template)
		{
			// The parent element name must be call, try, render or script. The exception code
			// pattern defaults to "*" unless a code attribute sets it.
			this.templateExtension = template;
			this.errors = false;
			ElementValidator.cG(templateExtension.Hm());
			if (!(templateExtension.Hm().HH().Equals("call") || templateExtension.Hm().HH().Equals("try") || templateExtension.Hm().HH().Equals("render") || templateExtension.Hm().HH().Equals("script")))
			{
				throw new TemplateException("rsb:catch", "rsb:catch is not allowed as a child of " + templateExtension.Hm().Hb() + ".", templateExtension);
			}
			this.exceptioncode = new IFormatterArgument("*", templateExtension);
			KeyEnumerator attributes = templateExtension.cpw.cZ();
			while (attributes.cJ())
			{
				ParsedAttribute attribute = (ParsedAttribute)attributes.cr();
				string attribute_name = attribute.Hb();
				string attribute_value = attribute.HH();
				// Only the exact, case-sensitive name "code" is accepted; any other attribute
				// throws.
				if (attribute_name.Equals("code"))
				{
					this.exceptioncode = new IFormatterArgument(attribute_value, templateExtension);
				}
				else
				{
					throw new TemplateException("rsb:catch", "Unknown attribute " + attribute_name + ".", templateExtension);
				}
			}
		}
		private bool errors;
		private IFormatterArgument exceptioncode;
		private string myccode;
		private ItemBuilder RESULTERRORATOM;
		private MelmeTro.RSBException exception;
		private ElementNode templateExtension;
		private string CCKEY = null;
		/// <summary>
		/// If the error was handled by this rsb:catch instance, returns true; otherwise false.
		/// </summary>
		public bool IsCaught()
		{
			// Reports only the most recent Execute, because SetError resets the flag for each new
			// error.
			bool retval = errors;
			return retval;
		}
		/// <summary>
		/// Evaluates the RSBExpression
		/// </summary>
		/// <param name="t">The context within which to evaluate the expression</param>
		public void Execute(RequestContext t)
		{
			// The context calls run even when no error has been set.
			t.cJ();
			t.Hb(templateExtension.cqd);
			if (exception == null)
			{
				return;
			}
			// The code pattern from exceptioncode.cP is cached in myccode and read again only when
			// exceptioncode.cJ() is true.
			if (exceptioncode.cJ() || myccode == null)
			{
				myccode = exceptioncode.cP(t);
			}
			// A code that PathHelper.cH does not match against the pattern leaves errors false, so
			// HandleError tries the next catch handler.
			if (!PathHelper.cH(exception.GetCode(), this.myccode))
			{
				return;
			}
			errors = true;
			// The first thing to do is to put an error packet, with the exception included
			string message = exception.GetMessage();
			ItemBuilder resultsmap = t.Hm();
			// The error record and its key are created once and reused on later errors. The fields
			// are overwritten each time and the record is cleared after the children run.
			if (RESULTERRORATOM == null || this.CCKEY == null)
			{
				// Bind the results to the RESULT map
				this.CCKEY = t.cS(CATCH_ERROR);
				RESULTERRORATOM = t.ca(this.CCKEY);
			}
			RESULTERRORATOM.cq("_description", message);
			RESULTERRORATOM.cq("_message", message);
			RESULTERRORATOM.cq("_code", exception.GetCode());
			RESULTERRORATOM.cq("_details", exception.GetDetails());
			RESULTERRORATOM.Z(resultsmap);
			// The error record is pushed for the catch children and popped in the finally block,
			// even when a child throws.
			t.cD(RESULTERRORATOM);
			try
			{
				KeyEnumerator children = templateExtension.HP().cZ();
				while (children.cJ())
				{
					ElementNode node = (ElementNode)children.cr();
					IElement child = (IElement)node.cqg;
					if (child != null)
					{
						child.o(t);
					}
				}
			}
			finally
			{
				t.Hl();
				RESULTERRORATOM.cb((string)null);
				RESULTERRORATOM.co();
			}
		}
		/// <summary>
		/// Gets the string representation of the rsb:catch
		/// </summary>
		/// <returns>A string representation of the RSBCallCatch</returns>
		public string Describe()
		{
			string ret = "";
			return ret;
		}
		/// <summary>
		/// Put the exception to be caught to the rsb:catch instance
		/// </summary>
		/// <param name="e">The error object caught by rsb:call</param>
		public void SetError(MelmeTro.RSBException e)
		{
			// Clears the caught flag so each error is judged afresh by the next Execute.
			errors = false;
			exception = e;
		}
		private static string CATCH_ERROR = "_error";
	}
}
