/*
 * Turns a call tag into a runnable step that loads a named operation and streams the items it is
 * handed through the tag's child tags and an optional feed formatter, with optional caching,
 * paging and replay. The tag-node constructor checks the tag attributes and turns them into
 * Formatter expressions. The long constructor takes the same values plus delegates, and EmitCode
 * writes them in that same order. Execute calls RunCall, which first runs LoadOperation to reset
 * per-call state and push items onto the context, then drives the operation or a replay.
 * ProcessItem pages each item it gets and passes it to WriteItem. RunCall's finally block pops
 * what the Flush flags say was pushed, then rethrows any PendingException left by HandleException.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using System.Web.Caching;
using MelmeTro;

namespace EltaFen {
	/// <summary>
	/// Represents a &lt;rsb:call&gt; tag.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The &lt;rsb:call&gt; tag calls a operation, provides the input item
	/// and other relevant information to the operation.
	/// The operation then processes the current item in memory and provides
	/// output as well as status of the operation.
	/// </para>
	/// </remarks>
	internal sealed class CallKeyword : ExecutableNode, IExecutable, FeedBase
	{
		/// <summary>
		/// Page length used when a page is requested but pagesize is missing, not numeric or not
		/// positive.
		/// </summary>
		protected internal const int DefaultPageSize = 10;
		/// <summary>
		/// Attribute name under which WriteItem stores the separator for the current item; it holds
		/// an empty string for the first item.
		/// </summary>
		private const string SeparatorKey = "_separator";

		/// <summary>
		/// Unique item names reserved in LoadOperation for the meta and output feeds; RunCall's
		/// finally removes each one that is set from the context items.
		/// </summary>
		protected internal string MetaFeedName;
		protected internal string OutputFeedName;
		protected internal Formatter AuthTypeExpression;
		protected internal ObjectList ExceptionHandlers;
		protected internal FinallyElement FinallySectionRef;
		public string SourceName;
		/// <summary>
		/// Set just before RunCall hands the whole OutputFeed to ProcessItem for a source name.
		/// Until then ProcessItem only caches items, and SaveFeedToCache stops once it is set.
		/// </summary>
		protected internal bool FeedSaved;
		protected internal Formatter ReturnExpression;
		protected internal ExecutableNode ElseSection;
		protected internal Formatter PageExpression;
		protected internal Formatter PageSizeExpression;
		/// <summary>
		/// True once ProcessItem has been called in this run, even for a null or off-page item;
		/// RunCall runs the last section when true and the else section when false.
		/// </summary>
		protected internal bool ChildrenRendered;
		/// <summary>
		/// False until the first item is written, which lets WriteItem run the first section once
		/// and drop the leading separator.
		/// </summary>
		protected internal bool SeparatorWritten;
		protected internal string CacheKeyAttribute;
		protected internal FirstElement FirstSectionRef;
		protected internal GalveMexFormatter FeedFormatter;
		protected internal Formatter FormatExpression;
		/// <summary>
		/// Set by ReplayCachedItems when a cached feed was found; RunCall then skips the operation
		/// and stores no new cache entry.
		/// </summary>
		protected internal bool CachedFeedLoaded;
		protected internal FeedData InputReferences;
		protected internal Formatter InputExpression;
		/// <summary>
		/// One-based count of items passed to ProcessItem in this run, null items included; it
		/// drives the paging window and the _index attribute.
		/// </summary>
		protected internal int ItemIndex;
		protected internal LastProcessor LastSectionRef;
		/// <summary>
		/// Replaced in the constructor by the tag node's lineNumber value, and passed to
		/// context.SetLevel on each Execute.
		/// </summary>
		protected internal int IndentLevel = 1;
		/// <summary>
		/// Call-level attributes such as _op, _index, the separator and a source-name entry;
		/// LoadOperation passes them to OutputFeed.qg.
		/// </summary>
		protected internal FeedData OperationAttributes = new FeedData("rsb:call magicattrs");
		public string MetaKey = "_meta";
		protected internal FeedData MetaFeed;
		protected internal Formatter MetaExpression;
		protected internal Formatter HttpMethodExpression;
		protected internal ConfigNode Node;
		protected internal FeedData MetaItem;
		protected internal FeedData OutputItem;
		protected internal FeedData OutputFeed;
		protected internal Formatter OutputExpression;
		public LoaderBase Operation;
		protected internal string PendingKey;
		public Formatter OpExpression;
		protected internal Formatter HttpHeadersExpression;
		public string OutputKey = "_out";
		/// <summary>
		/// PageCount is the one-based page and PageLength the items per page; together they select
		/// items (PageCount-1)*PageLength+1 through PageCount*PageLength.
		/// </summary>
		protected internal int PageCount = 1;
		protected internal int PageLength = -1;
		protected internal bool PagingEnabled;
		protected internal Formatter PasswordExpression;
		/// <summary>
		/// Exception no catch section resolved. WriteItem and RunCall rethrow it after their
		/// cleanup, and while it is set RunCall skips the last, else and cache-entry steps.
		/// </summary>
		protected internal RSBException PendingException;
		/// <summary>
		/// Each flag records that LoadOperation pushed onto a context stack, so RunCall's finally
		/// pops only what was pushed. LoadOperation clears all four first, so a failed load pops
		/// nothing it did not push.
		/// </summary>
		protected internal bool FlushOnExit;
		protected internal bool FlushOnItem;
		protected internal bool FlushOnFinish;
		protected internal bool FlushOnScript;
		protected internal StreamAdapter2 OutputStream;
		/// <summary>
		/// Cache entries for this run: element 0 is the meta item and each later element is one
		/// item. ReplayCachedItems reads the same layout back.
		/// </summary>
		protected internal ObjectList SavedFeeds;
		/// <summary>
		/// Cache key that LoadOperation builds from the cache key, the op name and the current
		/// query string; SaveCacheEntry registers SavedFeeds under it.
		/// </summary>
		protected internal string CacheUrl;
		protected internal Formatter UserExpression;
		protected internal Formatter AuthTokenExpression;
		private string IgnorePrefix;
		private Formatter SeparatorExpression;
		private string WorkingDirectory;
		private Formatter ProxyHostExpression;
		private Handler FirstHandler;
		private Handler LastHandler;
		private Handler ElseHandler;
		private Handler ChildrenHandler;
		private ExceptionFilter ExceptionCallback;
		/// <summary>
		/// Per-run connection settings. store collects credential, proxy and op values and is bound
		/// to the context; key keeps the context option that RunCall restores; path is the parsed
		/// file; enabled is the saved flag. The proxy Formatters sit in its writer fields.
		/// </summary>
		private CacheTeeStream.CacheState State = new CacheTeeStream.CacheState();

		/// <summary>
		/// Constructs an instance of <code>CallKeyword</code> using a supplied tag node.
		/// </summary>
		/// <remarks>
		/// This function will throw an exception if the tag supplied is not
		/// a valid &lt;rsb:call&gt; tag.
		/// </remarks>
		public CallKeyword(ConfigNode node)
		{
			// Created before parsing because the proxy attribute branches below and LoadOperation
			// both write into it.
			State.store = new ConnectionOptions();

			Node = node;
			// Overrides the field default of 1 with the tag node's lineNumber value.
			IndentLevel = Node.lineNumber;
			WorkingDirectory = Node.source.anb;
			State.path = Node.source.ana as string;

			ExceptionHandlers = new ObjectList();
			// Default, so the meta feed is published under "_meta" unless a meta attribute
			// replaces it.
			MetaExpression = new Formatter("_meta", Node);

			// Each binding is one tag attribute. Most names match case-insensitively in full; op
			// and sep are prefix tests. Any other name throws "Unknown keyword parameter".
			ListCursor cursor = (ListCursor)node.bindings.i();
			while (cursor.HasNext()) {
				Cookie attribute = (Cookie)cursor.Next();
				string attrName = attribute.GetName();
				string attrValue = attribute.GetValue();

				// Attributes whose value ValueConverter.b flags are skipped, so they set no
				// expression and are never reported as unknown.
				if (ValueConverter.b(attrValue))
					continue;

				// Lowercased prefix test, so any name that starts with "op", such as "operation"
				// or "OP", sets the operation expression.
				if (CertificateCodec2.StartsWithText<string, string>(ObjectStack.ToLowerText<string>(attrName, 284, 289), "op", 857, 855)) {
					OpExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "in") || ByteConverter.EqualsIgnoreCase(attrName, "input")) {
					InputExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "out") || ByteConverter.EqualsIgnoreCase(attrName, "output")) {
					OutputExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "meta")) {
					MetaExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "return") || ByteConverter.EqualsIgnoreCase(attrName, "diff")) {
					// diff is another name for return; a return expression makes RunCall replay
					// items from a cache file instead of running the operation.
					ReturnExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "format")) {
					FormatExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "cache") || ByteConverter.EqualsIgnoreCase(attrName, "save")) {
					// The value must convert to a StreamInfo that is neither ready nor closed, or
					// the tag is refused. Its Text becomes the cache key, and SaveCacheEntry
					// converts that key again to read its Tag.
					object obj = ValueConverter.bj(attrValue);
					if (!(obj is StreamInfo && !((StreamInfo)obj).IsReady && !((StreamInfo)obj).IsClosed)) {
						throw new LocatedRsbException("rsb:call", EventDispatcher.JoinPair<string, string>("Invalid attribute name in feed parameter of rsb:call. Name used :", attrValue, 748, 680), Node);
					}

					CacheKeyAttribute = ((StreamInfo)obj).Text;
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "page")) {
					PageExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "ignoreprefix")) {
					IgnorePrefix = attrValue;
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "user")) {
					UserExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "authtoken")) {
					AuthTokenExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "httpMethod")) {
					HttpMethodExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "password")) {
					PasswordExpression = new Formatter(attrValue, Node);
				}
				else if (CertificateCodec2.StartsWithText<string, string>(attrName, "sep", 669, 659)) {
					SeparatorExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "http_headers")) {
					HttpHeadersExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "authtype")) {
					AuthTypeExpression = new Formatter(attrValue, Node);

					// A literal must be basic or digest. A value with formatters passes here and
					// is checked again in LoadOperation once it is evaluated.
					if (!(AuthTypeExpression.HasFormatters() || ByteConverter.EqualsIgnoreCase(attrValue, "basic") || ByteConverter.EqualsIgnoreCase(attrValue, "digest")))
						throw new LocatedRsbException("http:auth",
								"Only 'basic' and 'digest' authentication schemes are supported in this version.", Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "pagesize")) {
					PageSizeExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "item")) {
					// item is shorthand for one name used as both input and output. It is refused
					// when in or out was already read earlier in the attribute list.
					if ((InputExpression != null) || (OutputExpression != null))
						throw new LocatedRsbException("rsb:call",
								"Either parameters in & out or parameter item can be specified, not both.", Node);
					InputExpression = new Formatter(attrValue, Node);
					OutputExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxyHost")) {
					ProxyHostExpression = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxyPort")) {
					// Proxy port, user, password, auth type and SSL type are kept on State;
					// LoadOperation evaluates them into State.store.
					State.headerWriter = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxyuser")) {
					State.contentWriter = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxyPassword")) {
					State.footerWriter = new Formatter(attrValue, Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxyAuthType")) {
					State.bodyWriter = new Formatter(attrValue, Node);

					if (!(State.bodyWriter.HasFormatters() || ByteConverter.EqualsIgnoreCase(attrValue, "basic") || ByteConverter.EqualsIgnoreCase(attrValue, "digest")))
						throw new LocatedRsbException("proxy:auth",
								"Only 'basic' and 'digest' authentication schemes are supported in this version.", Node);
				}
				else if (ByteConverter.EqualsIgnoreCase(attrName, "proxySSLType")) {
					State.trailerWriter = new Formatter(attrValue, Node);

					// Lowercased and prefix-matched, so "automatic" passes as auto and "Never" as
					// never; a value with formatters is checked only at run time.
					string sslType = ObjectStack.ToLowerText<string>(attrValue, 57, 4);

					if (!(State.trailerWriter.HasFormatters()
						  || CertificateCodec2.StartsWithText<string, string>(sslType, "auto", 845, 835)
						  || CertificateCodec2.StartsWithText<string, string>(sslType, "always", 40, 38)
						  || CertificateCodec2.StartsWithText<string, string>(sslType, "never", 225, 239)
						  || CertificateCodec2.StartsWithText<string, string>(sslType, "tunnel", 909, 899)))
						throw new LocatedRsbException("proxy:ssl",
								"Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", Node);
				}
				else {
					throw new LocatedRsbException("rsb:call", AttributeEncoder.JoinText<string, string, string>("Unknown keyword parameter ", attrName, ".", 'ɧ', 561), Node);
				}
			}

			// Operation is never set by this constructor, so the op attribute is what satisfies
			// this check.
			if ((Operation == null) && (OpExpression == null))
				throw new LocatedRsbException("rsb:call", "The parameter op must be specified.", Node);

			// An HTTP method needs an input item, because the input supplies what the request
			// carries.
			if ((HttpMethodExpression != null) && (InputExpression == null))
				throw new LocatedRsbException("http:method",
						"Input item (parameter in) must be specified when HttpMethod parameter is used. ", Node);

			// user, password and authtype must come together or not at all; for example, user and
			// password without authtype throw.
			if (!(((UserExpression == null) && (PasswordExpression == null) && (AuthTypeExpression == null))
						|| ((UserExpression != null) && (PasswordExpression != null) && (AuthTypeExpression != null))))
				throw new LocatedRsbException("http:auth",
						"All the parameters 'user', 'password' and 'auth' are required for http authentication.",
						Node);

			// Proxy authentication
			if (!(((State.contentWriter == null) && (State.footerWriter == null) && (State.bodyWriter == null))
					|| ((State.contentWriter != null) && (State.footerWriter != null) && (State.bodyWriter != null))))
				throw new LocatedRsbException("proxy:auth",
						"All the parameters 'proxyuser', 'password' and 'proxyauth' are required for proxy authentication.",
						Node);
		}

		/// <summary>
		/// Stores a feed in the cache.
		/// </summary>
		/// <param name="context"></param>
		protected internal void SaveFeedToCache(BusContext context)
		{
			// Runs only while FeedSaved is false, and only when a cache key is set or paging is on
			// without a cache hit. With a cache key, the first item writes a meta entry and then
			// the item, leaving two entries.
			if (!((CacheKeyAttribute == null && (!PagingEnabled || CachedFeedLoaded)) || FeedSaved))
			{
				// The meta entry is added once per run, as the first element, so ReplayCachedItems
				// finds it at index 0.
				if (SavedFeeds.t() == 0)
				{
					FeedData meta = new FeedData("rsb:call saved feed - meta");
					meta.ye(context.PopOutput(), false);
					SavedFeeds.c(0, meta);
				}
				try
				{
					// Each later entry is filled from context.PopScope(); in WriteItem that scope
					// is the item being written.
					FeedData item = new FeedData("rsb:call saved_feed");
					item.ye(context.PopScope(), false);
					ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(SavedFeeds, item, 76, 74);
				}
				catch (Exception) {
					// do not throw. unsuccessful feed caching should not turn a RSB page into an error page.
				}
			}
		}

		/// <summary></summary>
		/// <param name="value"></param>
		public void SetSavedFlag(bool value) {
			// The flag lives in State.enabled. When it is true, RunChildren passes the scope to
			// context.NotifyCurrentResponder after the child tags run.
			State.enabled = value;
		}

		/// <summary></summary>
		/// <returns></returns>
		public bool GetSavedFlag() {
			return State.enabled;
		}

		/// <summary></summary>
		/// <param name="node"></param>
		public void RegisterElement(ConfigNode node) {
			// Appends to the tag node's children, which RunChildren executes and EmitCode writes
			// out.
			Node.AppendChild(node);
		}

		/// <summary>
		/// Writes the start of the feed through the feed formatter.
		/// </summary>
		/// <param name="context"></param>
		protected internal void WriteFeedStart(BusContext context)
		{
			// Does nothing unless a format attribute produced a formatter and LoadOperation
			// captured an output stream.
			if ((FeedFormatter != null) && (OutputStream != null)) {
				FeedData output = context.PopOutput();
				// The op name is shown to the formatter as the operation attribute only during
				// FeedStart; finally clears it even when the write fails.
				output.yV("operation", OperationAttributes.yC("_op", true));
				try {
					try {
						string text = FeedFormatter.FeedStart(new RssBusItem(context.PopOutput()), (string[])null);
						// Blank formatter text is not written; an IO failure becomes an
						// RSBException carrying the cause text.
						if (!ValueConverter.b(text))
							OutputStream.Write(CertificateCodec.EncodeDefaultBytes(text));
					}
					catch (IOException x) {
						throw new RSBException("rsb:call",
							EventDispatcher.JoinPair<string, string>("Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. ", ArchiveException.k(x), 163, 231));
					}
				}
				finally {
					output.yV("operation", (ObjectList)null);
				}
			}
		}

		/// <summary>
		/// Writes the end of the feed through the feed formatter.
		/// </summary>
		protected internal void WriteFeedEnd()
		{
			// Same guard as WriteFeedStart and blank text is skipped too, but an IO failure is
			// reported without the cause text.
			if ((FeedFormatter != null) && (OutputStream != null)) {
				try {
					string text = FeedFormatter.FeedEnd();
					if (!ValueConverter.b(text))
						OutputStream.Write(CertificateCodec.EncodeDefaultBytes(text));
				}
				catch (IOException) {
					throw new RSBException("rsb:call", "Unable to write feed formatter output to template stream.");
				}
			}
		}

		/// <summary></summary>
		/// <param name="context"></param>
		public void Execute(BusContext context) {
			// Notifies the context listener and sets the context level from IndentLevel, then runs
			// the shared static path.
			context.NotifyListener();
			context.SetLevel(IndentLevel);
			RunCall(this, context);
		}

		/// <summary>
		/// Loads and runs the operation of the call tag, then executes the
		/// sections of the tag and restores the context.
		/// </summary>
		/// <param name="call"></param>
		/// <param name="context"></param>
		public static void RunCall(CallKeyword call, BusContext context) {
			// Steps run in this order: load, feed start, items, feed end, last or else, cache
			// entry, source replay. The finally block undoes the context changes whatever happens.
			try {
				call.LoadOperation(context);
				call.WriteFeedStart(context);
				try {
					// With a return expression, items come from a cache file and the operation is
					// skipped. Otherwise a paged call first tries the web cache and runs the
					// operation only if that found nothing.
					if (call.ReturnExpression != null) {
						call.ReplayItems(context);
					} else {
						if (call.PagingEnabled)
							call.ReplayCachedItems(context);
						if (!call.CachedFeedLoaded)
							call.Operation.yU(context, false);
					}
				}
				catch (BreakException2) {
				}
				catch (RSBException x) {
					// The catch sections get the exception first; one they do not catch is kept in
					// PendingException and rethrown at the end of finally.
					call.HandleException(x, context);
				}
				catch (Exception x) {
					// Other exceptions are wrapped with the op name. Op "list" gives "Operation
					// list failed with the error: " plus the cause text; with no op name the text
					// reads "Operation failed with the error: ".
					string opName = call.OperationAttributes.yC("_op", true);
					if (opName == null)
						opName = "";
					else
						opName = EventDispatcher.JoinPair<string, string>(opName, " ", 309, 369);
					throw new LocatedRsbException("rsb:call", MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>("Operation ", opName, "failed with the error: ", ArchiveException.k(x), 580, 'ɋ'), call.Node);
				}

				// Reached after a handled RSBException as well, so the formatter output still gets
				// its end; a wrapped exception skips it.
				call.WriteFeedEnd();

				try {
					// Skipped while an exception is pending. ChildrenRendered is read again after
					// the last section runs, so the else section runs only if it is still false.
					if (call.PendingException == null) {
						if (call.ChildrenRendered)
							call.ExecuteLast(context);
						if (!call.ChildrenRendered)
							call.ExecuteElse(context);
					}
				}
				catch (RSBException x) {
					call.HandleException(x, context);
				}

				// Same test as SaveFeedToCache, except that a pending exception, not FeedSaved,
				// blocks it, so a failed run registers no cache entry.
				if (!((call.CacheKeyAttribute == null && (!call.PagingEnabled || call.CachedFeedLoaded)) || call.PendingException != null))
					call.SaveCacheEntry(context);

				// For a source name, the cache URL is stored under that name among the call
				// attributes, then the whole OutputFeed is written as one item, because FeedSaved
				// now makes ProcessItem write instead of cache.
				if (call.SourceName != null) {
					call.OperationAttributes.yO(call.SourceName, call.CacheUrl);
					call.FeedSaved = true;
					call.ProcessItem(context, call.OutputFeed);
				}
			}
			finally {
				// Each pop happens only if LoadOperation set the matching flag, so an early
				// failure leaves other stacks untouched.
				if (call.FlushOnExit)
					context.TryPopResponder();
				if (call.FlushOnItem)
					context.TryPopItem();
				if (call.FlushOnScript)
					context.TryPopScope();
				// Frees the unique names reserved for the output and meta feeds.
				if (call.OutputFeedName != null)
					context.GetItems().J(call.OutputFeedName);
				if (call.MetaFeedName != null)
					context.GetItems().J(call.MetaFeedName);
				if (call.FlushOnFinish)
					context.TryPopOutput();

				// Puts back the option LoadOperation saved, which an authtoken value may have
				// replaced.
				context.Options.boe = call.State.key;

				// Password is set only just before SetBinding, so the binding is removed only when
				// it was really added.
				if (call.State.store.Password != null)
					context.RemoveBinding(call.State.store);

				// Points the output and meta names back at the caller's own items, replacing the
				// feeds LoadOperation put under those names; both expressions are evaluated again
				// here.
				if (call.OutputExpression != null && call.OutputItem != null) {
					string name = ValueConverter.bw(call.OutputExpression.EvaluateRuntime(context)) as string;
					context.GetItems().p(name, call.OutputItem);
				}

				if (call.MetaExpression != null && call.MetaItem != null) {
					string name = ValueConverter.bw(call.MetaExpression.EvaluateRuntime(context)) as string;
					context.GetItems().p(name, call.MetaItem);
				}

				// Thrown last, so every cleanup step above has already run.
				if (call.PendingException != null)
					throw call.PendingException;
			}
		}

		/// <summary>
		/// If the first delegate has been set, then this method invokes the delegate,
		/// else it executes the rsb:first section.
		/// </summary>
		/// <param name="context"></param>
		protected internal void ExecuteFirst(BusContext context) {
			// A delegate passed to the long constructor takes precedence over a section that
			// AddChild collected.
			if (FirstHandler != null) {
				FirstHandler(context);
			} else {
				if (FirstSectionRef != null)
					FirstSectionRef.Execute(context);
			}
		}

		/// <summary>
		/// If the last delegate has been set, then this method invokes the delegate,
		/// else it executes the rsb:last section.
		/// </summary>
		/// <param name="context"></param>
		protected internal void ExecuteLast(BusContext context) {
			if (LastHandler != null) {
				LastHandler(context);
			} else {
				if (LastSectionRef != null)
					LastSectionRef.ExecuteLast(context);
			}
		}

		/// <summary>
		/// If the else delegate has been set, then this method invokes the delegate,
		/// else it executes the rsb:else section.
		/// </summary>
		/// <param name="context"></param>
		protected internal void ExecuteElse(BusContext context) {
			if (ElseHandler != null) {
				ElseHandler(context);
			} else {
				if (ElseSection != null)
					ElseSection.qI(context);
			}
		}

		/// <summary>
		/// If the children delegate has been set, then this method invokes the delegate,
		/// else it executes the child tags.
		/// </summary>
		/// <param name="context"></param>
		protected internal void RunChildren(BusContext context) {
			if (ChildrenHandler != null) {
				ChildrenHandler(context);
			} else {
				// Node is null for objects built by the long constructor, so there only the
				// delegate runs. Child tags that are not an ExecutableNode are skipped, and catch,
				// else, first, last and finally tags are absent because AddChild removed them.
				if (Node != null) {
					ObjectList children = (ObjectList)Node.ListChildren();
					ListCursor cursor = (ListCursor)children.i();
					while (cursor.HasNext()) {
						ConfigNode child = (ConfigNode)cursor.Next();
						ExecutableNode executable = child.tag as ExecutableNode;
						if (executable != null)
							executable.qI(context);
					}
				}

				// With the saved flag set, the current scope (the item WriteItem pushed) goes to
				// NotifyCurrentResponder after the children ran.
				if (State.enabled)
					context.NotifyCurrentResponder(context.PopScope());
			}
		}

		/// <summary>
		/// Handles an item returned by the operation.
		/// </summary>
		/// <param name="context"></param>
		/// <param name="item"></param>
		public void ProcessItem(BusContext context, FeedData item) {
			ItemIndex++;
			ChildrenRendered = true;

			// Paging window: with PageCount 2 and PageLength 10, items 11 to 20 pass. Item 10
			// fails because 10 > 10 is false, and item 21 fails because 21 > 20. Items outside the
			// window still count and still mark the run rendered.
			if (!PagingEnabled || (ItemIndex > (PageCount - 1) * PageLength && !(ItemIndex > PageCount * PageLength))) {
				// A null item still advances ItemIndex and sets ChildrenRendered, but nothing is
				// written for it.
				if (item == null)
					return;

				// Until RunCall sets FeedSaved, a source-name run only caches items and writes
				// none.
				if (SourceName != null && !FeedSaved)
					SaveFeedToCache(context);
				else
					WriteItem(context, item);
			}
		}

		/// <summary></summary>
		/// <param name="context"></param>
		/// <param name="item"></param>
		protected internal void WriteItem(BusContext context, FeedData item) {
			// _index holds the one-based ItemIndex as text, so child tags can read the item
			// position.
			OperationAttributes.yO("_index", RandomAccessFile.ConcatStrings<object, object>("", ItemIndex, 'ǅ', 491));

			try {
				try {
					// Three items with the default separator get "", "," and ",", because the
					// first item resets it to empty.
					string separator = ",";
					if (SeparatorExpression != null)
						separator = SeparatorExpression.EvaluateRuntime(context);

					// Item and scope are pushed before the first section runs, so that section,
					// the child tags, the formatter and SaveFeedToCache all see the current item.
					context.PushItem(item);
					context.PushScope(item);

					if (!SeparatorWritten) {
						ExecuteFirst(context);
						separator = "";
					}
					SeparatorWritten = true;

					OperationAttributes.yV(SeparatorKey, separator);
					RunChildren(context);

					if ((FeedFormatter != null) && (OutputStream != null))
						FormatItem(item);

					SaveFeedToCache(context);
				}
				catch (BreakException) {
				}
				catch (RSBException x) {
					// A handled exception leaves PendingException null; an unhandled one is
					// rethrown in the inner finally below.
					HandleException(x, context);
				}
			}
			finally {
				try {
					// The finally section runs for every item, even after a break or a handled
					// exception.
					if (FinallySectionRef != null)
						FinallySectionRef.Execute(context);
				} finally {
					// Clears every value of the item ("*") and pops both stacks, even if the
					// finally section throws.
					item.qw("*");
					context.TryPopItem();
					context.TryPopScope();
					// The pending exception is cleared before it is rethrown, so RunCall's finally
					// does not throw it a second time.
					if (PendingException != null) {
						RSBException x = PendingException;
						PendingException = null;
						throw x;
					}
				}
			}
		}

		/// <summary></summary>
		/// <param name="item"></param>
		protected internal void FormatItem(FeedData item)
		{
			if ((FeedFormatter != null) && (OutputStream != null)) {
				try
				{
					// The formatter gets the result of FeedData.d(item, false) wrapped in
					// RssBusItem. Blank text is skipped, and an IO failure carries the cause text.
					string text = FeedFormatter.FormatItem(new RssBusItem(FeedData.d(item, false)));

					if (!ValueConverter.b(text))
						OutputStream.Write(CertificateCodec.EncodeDefaultBytes(text));
				}
				catch (IOException x) {
					throw new RSBException("rsb:call",
						EventDispatcher.JoinPair<string, string>("Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. ", ArchiveException.k(x), 160, 228));
				}
			}
		}

		/// <summary>
		/// If the exception delegate has been set, then this method invokes the delegate,
		/// else it passes the exception to the rsb:catch sections.
		/// </summary>
		/// <param name="exr"></param>
		/// <param name="context"></param>
		protected internal bool HandleException(RSBException exr, BusContext context) {
			// A delegate from the long constructor replaces the catch sections, and its result is
			// returned unchanged.
			if (ExceptionCallback != null) {
				return ExceptionCallback(exr, context);
			} else {
				bool caughtEx = false;

				try {
					// Catch sections run in the order AddChild collected them. Each gets the error
					// and runs, and the loop stops at the first that reports it as caught.
					for (int index = 0; index < ExceptionHandlers.t(); index++) {
						CatchKeyWord handler = (CatchKeyWord)ExceptionHandlers.v(index);
						handler.SetError(exr);
						handler.Execute(context);

						if ((caughtEx = handler.IsCaught()))
							break;
					}
				}
				catch (RSBException x) {
					// a previous exception might have happened!
					PendingException = x;
				}

				// If no section caught it, the original exception becomes pending, and WriteItem
				// or RunCall rethrows it after cleanup.
				if (!caughtEx) {
					PendingException = exr;
				}

				// Always true on this path; callers check PendingException, not the result.
				return true;
			}
		}

		/// <summary>
		/// Resets the per call state, loads the operation and resolves the attributes of the tag.
		/// </summary>
		/// <param name="context"></param>
		protected internal void LoadOperation(BusContext context)
		{
			// Every per-run field is reset because one instance can run many times.
			SeparatorWritten = false;
			ChildrenRendered = false;
			PagingEnabled = false;
			PendingException = null;
			CachedFeedLoaded = false;
			FeedSaved = false;
			ItemIndex = 0;
			FlushOnScript = false;
			FlushOnItem = false;
			FlushOnFinish = false;
			FlushOnExit = false;
			// Saves the current context option before anything can fail or the auth token
			// overrides it. RunCall restores it in finally.
			State.key = context.Options.boe;
			State.store.Password = null;

			string opName = OpExpression.EvaluateRuntime(context);

			try {
				// _op is recorded before loading, so the feed start and error text can show it. A
				// load failure is rethrown with the op name and the loader's message.
				OperationAttributes.yV("_op", opName);
				Operation = ValueConverter.H(context, WorkingDirectory, opName);
			}
			catch (RSBException x) {
				throw new LocatedRsbException("rsb:call", MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>("Unable to load the operation ", opName, ".", ProxyChannel.GetErrorMessage<RSBException>(x, 325, 272), 623, 'ɠ'), Node);
			}

			// A source name without a cache attribute falls back to the "feed" key, so its items
			// are cached.
			if (SourceName != null && CacheKeyAttribute == null)
				CacheKeyAttribute = "feed";

			if (UserExpression != null)
				State.store.Database = UserExpression.EvaluateRuntime(context);

			if (PasswordExpression != null)
				State.store.Token = PasswordExpression.EvaluateRuntime(context);

			if (AuthTokenExpression != null) {
				State.store.Server = AuthTokenExpression.EvaluateRuntime(context);
				context.Options.boe = State.store.Server;
			}

			if (HttpMethodExpression != null)
				State.store.UserName = HttpMethodExpression.EvaluateRuntime(context);

			if (AuthTypeExpression != null) {
				string authScheme = AuthTypeExpression.EvaluateRuntime(context);

				// basic maps to 0 and digest to 1 in Retries. Any other evaluated value throws,
				// which catches formatter values the constructor could not check.
				if (ByteConverter.EqualsIgnoreCase(authScheme, "basic"))
					State.store.Retries = 0;
				else {
					if (ByteConverter.EqualsIgnoreCase(authScheme, "digest"))
						State.store.Retries = 1;
					else {
						throw new LocatedRsbException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Node);
					}
				}
			}

			if (HttpHeadersExpression != null)
				State.store.Host = HttpHeadersExpression.EvaluateRuntime(context);

			if (ProxyHostExpression != null)
				State.store.ConnectionString = ProxyHostExpression.EvaluateRuntime(context);

			if (State.headerWriter != null)
				State.store.Mode = ValueConverter.bm(State.headerWriter.EvaluateRuntime(context));

			if (State.contentWriter != null)
				State.store.Path = State.contentWriter.EvaluateRuntime(context);

			if (State.footerWriter != null)
				State.store.Protocol = State.footerWriter.EvaluateRuntime(context);

			if (State.bodyWriter != null) {
				string proxyAuthScheme = State.bodyWriter.EvaluateRuntime(context);

				// Same mapping for the proxy scheme, stored in MaxRows.
				if (ByteConverter.EqualsIgnoreCase(proxyAuthScheme, "basic"))
					State.store.MaxRows = 0;
				else {
					if (ByteConverter.EqualsIgnoreCase(proxyAuthScheme, "digest"))
						State.store.MaxRows = 1;
					else {
						throw new LocatedRsbException("proxy:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Node);
					}
				}
			}

			if (State.trailerWriter != null) {
				string proxySSLType = State.trailerWriter.EvaluateRuntime(context);
				// auto, always, never and tunnel map to 0, 1, 2 and 3 in PageSize, each matched by
				// prefix after lowercasing.
				proxySSLType = ObjectStack.ToLowerText<string>(proxySSLType, 289, 284);

				if (CertificateCodec2.StartsWithText<string, string>(proxySSLType, "auto", 46, 32)) {
					State.store.PageSize = 0;
				}
				else if (CertificateCodec2.StartsWithText<string, string>(proxySSLType, "always", 795, 789)) {
					State.store.PageSize = 1;
				}
				else if (CertificateCodec2.StartsWithText<string, string>(proxySSLType, "never", 503, 505)) {
					State.store.PageSize = 2;
				}
				else if (CertificateCodec2.StartsWithText<string, string>(proxySSLType, "tunnel", 940, 930)) {
					State.store.PageSize = 3;
				} else {
					throw new LocatedRsbException("proxy:ssl", "Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", Node);
				}
			}

			// Set only after every check above passed; RunCall's finally uses a non-null value to
			// decide whether to remove the binding.
			State.store.Password = OpExpression.EvaluateRuntime(context);
			context.SetBinding(State.store);

			// A numeric page value sets PageCount and turns paging on. For a positive page,
			// PageLength starts at 10 and takes any positive pagesize. Page "3" with pagesize "25"
			// selects items 51 to 75.
			if (PageExpression != null) {
				string sPageStart = PageExpression.EvaluateRuntime(context);

				if (ValueConverter.bN(sPageStart)) {
					PageCount = ValueConverter.bm(sPageStart);

					if (PageCount > 0) {
						PageLength = DefaultPageSize;

						if (PageSizeExpression != null) {
							string sPageSize = PageSizeExpression.EvaluateRuntime(context);
							int pageSize = ValueConverter.bm(sPageSize);

							if (pageSize > 0)
								PageLength = pageSize;
						}
					}

					PagingEnabled = true;
				}
			}

			// A pagesize alone also turns paging on. PageCount comes from page or defaults to "1",
			// and a non-numeric page gives 1; a size that is not positive gives 10. Pagesize "5"
			// with no page selects items 1 to 5.
			if (PageSizeExpression != null) {
				string sPageStart = (PageExpression != null) ? PageExpression.EvaluateRuntime(context) : "1";

				if (ValueConverter.bN(sPageStart))
					PageCount = ValueConverter.bm(sPageStart);
				else
					PageCount = 1;

				string sPageSize = PageSizeExpression.EvaluateRuntime(context);
				int pageSize = ValueConverter.bm(sPageSize);

				if (pageSize > 0)
					PageLength = pageSize;
				else
					PageLength = DefaultPageSize;

				PagingEnabled = true;
			}

			if (FormatExpression != null) {
				// WriteFeedStart, FormatItem and WriteFeedEnd each write only when this formatter
				// was set.
				FeedFormatter = context.GetFeedFormatter(FormatExpression.EvaluateRuntime(context));
			}

			// Pushed and flagged straight away, so RunCall pops it even if a later step throws.
			context.PushResponder(this);
			FlushOnExit = true;

			OutputStream = context.GetScope();

			// setup the session Output item
			OutputFeedName = context.ReserveUniqueName(OutputKey);
			// A unique name keeps this run's "_out" item apart from other calls in the same
			// context; the meta feed below works the same way.
			OutputFeed = context.GetOrAddItem(OutputFeedName);

			// A comma-separated ignoreprefix list is passed to OutputFeed.s only when it has
			// entries.
			if (IgnorePrefix != null) {
				ObjectList outFeedList = (ObjectList)ValueConverter.di(IgnorePrefix, ",");

				if (outFeedList.t() > 0)
					OutputFeed.s(outFeedList);
			}

			OutputFeed.qy();
			OutputFeed.qg(OperationAttributes);

			MetaFeedName = context.ReserveUniqueName(MetaKey);
			MetaFeed = context.GetOrAddItem(MetaFeedName);

			if (InputExpression != null) {
				// Input names are lowercased and split, then visited from last to first. Every key
				// and its values from each found item go into one InputReferences item. A missing
				// name throws, quoting the whole evaluated input text.
				ObjectList inputNames = (ObjectList)ValueConverter.di(ObjectStack.ToLowerText<string>(InputExpression.EvaluateRuntime(context), 731, 742), null);
				InputReferences = new FeedData("rsb:call input_reference");

				for (int i = inputNames.t() - 1; i >= 0; i--) {
					FeedData inFeed = context.TryFindItem((string)inputNames.v(i)) as FeedData;
					if (inFeed == null)
						throw new LocatedRsbException("rsb:call", AttributeEncoder.JoinText<string, string, string>("Item ", InputExpression.EvaluateRuntime(context), " used as an input item does not exist.", 'ė', 321), Node);

					ObjectList keys = (ObjectList)inFeed.yF("*", true);
					for (int j = 0; j < keys.t(); j++) {
						string key = (string)keys.v(j);
						ObjectList values = (ObjectList)inFeed.yw(key, true);
						InputReferences.yV(key, values);
					}
				}
			}

			// The named output item is passed to OutputFeed.qg, and the name points at OutputFeed
			// during the run; RunCall's finally points it back at OutputItem. The meta block does
			// the same.
			if (OutputExpression != null) {
				string name = ValueConverter.bw(OutputExpression.EvaluateRuntime(context)) as string;
				OutputItem = context.GetOrAddItem(name);
				OutputFeed.qg(OutputItem);
				context.GetItems().p(name, OutputFeed);
			}

			if (MetaExpression != null) {
				string name = ValueConverter.bw(MetaExpression.EvaluateRuntime(context)) as string;
				MetaItem = context.GetOrAddItem(name);
				MetaFeed.qg(MetaItem);
				context.GetItems().p(name, MetaFeed);
			}

			// SavedFeeds is new per run. The cache URL is key, "/", op, then the query from
			// context.PopItem() after "?", or after "&" if a "?" is already present. Key "feed",
			// op "list" and query "a=1" give "feed/list?a=1", which then goes through
			// ValueConverter.bT and gets the fixed cache prefix.
			if (CacheKeyAttribute != null || PagingEnabled) {
				SavedFeeds = new ObjectList();

				CacheUrl = AttributeEncoder.JoinText<string, string, string>(CacheKeyAttribute, "/", OpExpression.EvaluateRuntime(context), '͆', 784);

				string query = ValueConverter.Y(context.PopItem()) as string;
				if (!S3FileService.S3Location.StringEquals<string, string>(query, "", 781, 887)) {
					int iPath = ItemFilter.IndexOfChar<string>(CacheUrl, '?', 838, 844);
					CacheUrl = AttributeEncoder.JoinText<string, string, string>(CacheUrl, (iPath == -1) ? "?" : "&", query, 'ȧ', 625);
				}

				CacheUrl = EventDispatcher.JoinPair<string, string>("rsbcache://local/mem/", ValueConverter.bT(CacheUrl), 66, 6);
			}

			if (InputReferences != null) {
				// Each push sets its flag right away, so RunCall's finally pops exactly the stacks
				// used here.
				context.PushItem(InputReferences);
				FlushOnItem = true;
			}

			if (OutputFeed != null) {
				context.PushScope(OutputFeed);
				FlushOnScript = true;
			}

			if (MetaFeed != null) {
				context.PushOutput(MetaFeed);
				FlushOnFinish = true;
			}

			OutputFeed.qg(context.PopItem());
		}

		/// <summary>
		/// Replays the items of a feed that is present in the web cache.
		/// </summary>
		/// <param name="context"></param>
		protected internal void ReplayCachedItems(BusContext context)
		{
			// Does nothing unless ConfigLookup.P yields a value; the list is read from the web
			// cache under CacheUrl.
			if (ConfigLookup.P(1019, 1019) != null) {
				ObjectList cached = (ObjectList)CacheAccess.x<Cache, string>(ResourceExecutor.J<HttpContext>(ConfigLookup.P(486, 486), 741, '˳'), CacheUrl, 742, 763);

				// Needs more than one entry, the meta at index 0 plus at least one item, which is
				// the layout SaveFeedToCache stores.
				if (cached != null && cached.t() > 1) {
					CachedFeedLoaded = true;
					try {
						FeedData meta = new FeedData();
						// The stored meta is passed to a new FeedData via qg and pushed as output
						// for the replay, then popped in finally.
						meta.qg((FeedData)cached.v(0));
						context.PushOutput(meta);

						for (int i = 1; i < cached.t(); i++) {
							FeedData feed = (FeedData)cached.v(i);
							// Each cached item is inserted at position 0 of OutputFeed.ql() only
							// for its NotifyResponder call and removed in finally, so items do not
							// pile up in the feed.
							OutputFeed.ql().u(feed, 0);
							try {
								context.NotifyResponder(OutputFeed);
							} finally {
								OutputFeed.ql().s(0);
							}
						}
					} finally {
						context.TryPopOutput();
					}
				}
			}
		}

		/// <summary>
		/// Replays the items of a feed stored in a cache file.
		/// </summary>
		/// <param name="context"></param>
		protected internal void ReplayItems(BusContext context)
		{
			// A file-based FeedCache for the op, built from the parsed file path in State.path,
			// with the file name taken from the return expression.
			FeedCache cache = new FeedCache(ValueConverter.bb(State.path), OpExpression.EvaluateRuntime(context));
			cache.feedMode = FeedCache.ModeNone;
			cache.cacheMode = FeedCache.ModeFileBased;
			cache.cacheFileName = ValueConverter.dV(context, ReturnExpression.EvaluateRuntime(context));
			cache.isDynamic = true;
			cache.Merge(context);

			// Starts at index 1, so the entry at index 0 is not replayed. Each item fills
			// OutputFeed for one NotifyResponder call and is cleared ("*") afterwards.
			for (int i = 1; i < cache.GetCount(); i++) {
				OutputFeed.ye(cache.GetItemAt(i), false);
				context.NotifyResponder(OutputFeed);
				OutputFeed.qw("*");
			}
		}

		/// <summary></summary>
		/// <param name="child"></param>
		public void AddChild(ConfigNode child) {
			// Catch, else, first, last and finally tags move out of the node's children into
			// fields, so RunChildren and EmitCode do not run them as ordinary children. Catch tags
			// are appended in order, and a repeated else, first or last replaces the earlier one;
			// other tags stay as children.
			if ( child.tag is CatchKeyWord ) {
				Node.RemoveChild( child );
				ExceptionHandlers.c( child.tag );
			} else if ( child.tag is ElseElement ) {
				Node.RemoveChild( child );
				ElseSection = (ElseElement)child.tag;
			} else if ( child.tag is FirstElement ) {
				Node.RemoveChild( child );
				FirstSectionRef = (FirstElement)child.tag;
			} else if ( child.tag is LastProcessor ) {
				Node.RemoveChild( child );
				LastSectionRef = (LastProcessor)child.tag;
			} else if ( child.tag is FinallyElement ) {
				if ( FinallySectionRef == null ) {
					FinallySectionRef = (FinallyElement)child.tag;
				} else {
					throw new LocatedRsbException( "rsb:script", "rsb:finally can not be repeated within a rsb:script section.", Node );
				}
				Node.RemoveChild( child );
			}
		}

		/// <summary>
		/// Registers the saved feed in the feeds item and in the registry.
		/// </summary>
		/// <param name="context"></param>
		protected internal void SaveCacheEntry(BusContext context) {
			if (CacheKeyAttribute != null) {
				// The cache key is converted again to read its Tag. The _feeds item maps that tag
				// to CacheUrl, and the context registry holds SavedFeeds under CacheUrl.
				StreamInfo info = (StreamInfo)ValueConverter.bj(CacheKeyAttribute);
				FeedData feeds = context.GetOrAddItem("_feeds");
				feeds.yP(info.Tag, CacheUrl);
				context.Registry.p(CacheUrl, SavedFeeds);
			}
		}

		/// <summary></summary>
		public CallKeyword(string op, string input, string output, string meta, string returnFeed,
			string format, string cache, string page, string ignorePrefix, string user, string authToken,
			string httpMethod, string password, string separator, string httpHeaders,
			string authType, string pageSize, string workingDirectory, string fileName, string proxyHost,
			string proxyPort, string proxyUser, string proxyPassword, string proxyAuthType, string proxySSLType,
			bool enabled,
			Handler execFirst, Handler execChildren, Handler execLast, Handler execElse,
			ExceptionFilter processException) {
			// Built without a tag node, so Node stays null and none of the tag constructor's
			// attribute checks run; the delegates replace the first, children, last, else and
			// catch sections.
			State.store = new ConnectionOptions();

			FirstHandler = execFirst;
			ChildrenHandler = execChildren;
			LastHandler = execLast;
			ElseHandler = execElse;
			ExceptionCallback = processException;

			ExceptionHandlers = new ObjectList();
			MetaExpression = new Formatter("_meta", Node);

			WorkingDirectory = workingDirectory;
			State.path = fileName;
			// Taken as the key text directly, without the StreamInfo check the tag constructor
			// makes; fileName becomes the path ReplayItems reads.
			CacheKeyAttribute = cache;
			State.enabled = enabled;

			if (op != null)
				OpExpression = new Formatter(op, (ConfigNode)null);

			if (input != null)
				InputExpression = new Formatter(input, (ConfigNode)null);

			if (output != null)
				OutputExpression = new Formatter(output, (ConfigNode)null);

			if (meta != null)
				MetaExpression = new Formatter(meta, (ConfigNode)null);

			if (returnFeed != null)
				ReturnExpression = new Formatter(returnFeed, (ConfigNode)null);

			if (format != null)
				FormatExpression = new Formatter(format, (ConfigNode)null);

			if (page != null)
				PageExpression = new Formatter(page, (ConfigNode)null);

			if (ignorePrefix != null)
				IgnorePrefix = ignorePrefix;

			if (user != null)
				UserExpression = new Formatter(user, (ConfigNode)null);

			if (authToken != null)
				AuthTokenExpression = new Formatter(authToken, (ConfigNode)null);

			if (httpMethod != null)
				HttpMethodExpression = new Formatter(httpMethod, (ConfigNode)null);

			if (password != null)
				PasswordExpression = new Formatter(password, (ConfigNode)null);

			if (separator != null)
				SeparatorExpression = new Formatter(separator, (ConfigNode)null);

			if (httpHeaders != null)
				HttpHeadersExpression = new Formatter(httpHeaders, (ConfigNode)null);

			if (pageSize != null)
				PageSizeExpression = new Formatter(pageSize, (ConfigNode)null);

			if (authType != null)
				AuthTypeExpression = new Formatter(authType, (ConfigNode)null);

			if (proxyHost != null)
				ProxyHostExpression = new Formatter(proxyHost, (ConfigNode)null);

			if (proxyPort != null)
				State.headerWriter = new Formatter(proxyPort, (ConfigNode)null);

			if (proxyUser != null)
				State.contentWriter = new Formatter(proxyUser, (ConfigNode)null);

			if (proxyPassword != null)
				State.footerWriter = new Formatter(proxyPassword, (ConfigNode)null);

			if (proxyAuthType != null)
				State.bodyWriter = new Formatter(proxyAuthType, (ConfigNode)null);

			if (proxySSLType != null)
				State.trailerWriter = new Formatter(proxySSLType, (ConfigNode)null);
		}

		/// <summary>
		/// Generates the code that constructs and executes this tag.
		/// </summary>
		/// <param name="writer"></param>
		public void EmitCode(CodeWriter writer) {
			if (Node != null)
				writer.WriteLocationComment(Node).NewLine();

			CodeWriter call = writer.Write("RSBCallKeyWord.Exec(");
			string className = "RSBCallKeyWord";
			// The 26 arguments follow the long constructor's parameters in order, op through
			// enabled. Slots 17 and 18 are code text that supplies the working directory and
			// parsed file when the generated code runs.
			object[] args = new object[26];
			args[0] = OpExpression;
			args[1] = InputExpression;
			args[2] = OutputExpression;
			args[3] = MetaExpression;
			args[4] = ReturnExpression;
			args[5] = FormatExpression;
			args[6] = CacheKeyAttribute;
			args[7] = PageExpression;
			args[8] = IgnorePrefix;
			args[9] = UserExpression;
			args[10] = AuthTokenExpression;
			args[11] = HttpMethodExpression;
			args[12] = PasswordExpression;
			args[13] = SeparatorExpression;
			args[14] = HttpHeadersExpression;
			args[15] = AuthTypeExpression;
			args[16] = PageSizeExpression;
			args[17] = "getWorkingDirectory()";
			args[18] = "getFileBeingParsed()";
			args[19] = ProxyHostExpression;
			args[20] = State.headerWriter;
			args[21] = State.contentWriter;
			args[22] = State.footerWriter;
			args[23] = State.bodyWriter;
			args[24] = State.trailerWriter;
			args[25] = State.enabled;
			call.WriteCall(className, args);

			ObjectList children = (ObjectList)Node.ListChildren();

			// When any section exists, Backtrack(1) removes the last written character and a block
			// follows with one member per delegate slot (first, children, last, else,
			// processException), matching the long constructor's Handler order. An absent section
			// gets a null marker.
			if (FirstSectionRef != null || children.t() > 0 || LastSectionRef != null || ElseSection != null || ExceptionHandlers.t() > 0) {
				writer.Backtrack(1).Write("/*@*/) {/*@*/").NewLine().Indent();

				if (FirstSectionRef != null) {
					writer.Write("/*@*/protected void execFirst/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
					FirstSectionRef.WriteXml(writer);
					writer.Outdent().Write("}").NewLine();
					writer.CurrentContextName();
				} else {
					writer.Write("/*#, null#*/");
				}

				if (children.t() > 0) {
					writer.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
					ListCursor cursor = (ListCursor)children.i();
					while (cursor.HasNext()) {
						ConfigNode child = (ConfigNode)cursor.Next();
						ExecutableNode executable = child.tag as ExecutableNode;
						if (executable != null)
							executable.qh(writer);
					}
					writer.Outdent().Write("}").NewLine();
					writer.CurrentContextName();
				} else {
					writer.Write("/*#, null#*/");
				}

				if (LastSectionRef != null) {
					writer.Write("/*@*/protected void execLast/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
					LastSectionRef.EmitLast(writer);
					writer.Outdent().Write("}").NewLine();
					writer.CurrentContextName();
				} else {
					writer.Write("/*#, null#*/");
				}

				if (ElseSection != null) {
					writer.Write("/*@*/protected void execElse/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
					ElseSection.qh(writer);
					writer.Outdent().Write("}").NewLine();
					writer.CurrentContextName();
				} else {
					writer.Write("/*#, null#*/");
				}

				if (ExceptionHandlers.t() > 0) {
					// The generated handler runs the catch sections in order, like
					// HandleException, but throws the error at once when none caught it instead of
					// keeping it pending.
					writer.Write("/*@*/protected boolean processException/*@*//*#, delegate#*/(RSBException exr, RSBIntContext ").Write(writer.NextContextName()).Write(") throws RSBException {").NewLine().Indent();
					writer.Write("boolean caughtEx = false").EndStatement();
					writer.Write("/*##if !OFFICE365#*/").NewLine();
					for (int index = 0; index < ExceptionHandlers.t(); index++) {
						CatchKeyWord handler = (CatchKeyWord)ExceptionHandlers.v(index);
						handler.Emit(writer);
					}
					writer.Write("/*##endif#*/").NewLine();
					writer.Write("if(!caughtEx) throw exr").EndStatement();
					writer.Write("return true").EndStatement();
					writer.Outdent().Write("}").NewLine().NewLine();
					writer.CurrentContextName();
				} else {
					writer.Write("/*#, null#*/");
				}

				writer.Outdent().Write("/*@*/}/*@*//*#)#*/");
			} else {
				// With no sections, five null markers fill the five delegate slots and close the
				// call.
				writer.Backtrack(1).Write("/*#, null, null, null, null, null#*/)");
			}

			// The value from writer.GetContents() is written as the final argument of the
			// generated call.
			writer.Write(", ").Write(writer.GetContents()).Write(")").EndStatement();
		}
	}
}
