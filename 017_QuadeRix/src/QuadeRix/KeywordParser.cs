/*
 * Turns parsed script nodes into keyword objects, and runs operations and nested scripts against a
 * shared ScriptContext. KeywordParser.CreateKeyword maps the name of an "rsb:" element to a
 * keyword object, stores it in the node's pendingValue and attaches the node to its parent when
 * the parent's keyword is an INodeVisitor. LastKeyword is one such keyword: it checks where it
 * sits and replays its children. OperationRunner and ScriptSource are ITransferHandler
 * implementations. The first runs an RSBOperation with inputs parsed from a URI query; the second
 * loads a script chosen by URI scheme, runs it and receives the items it reports through AddItem.
 */
using System;
using System.Resources;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography;
using MelmeTro;
using System.Web;
using System.Collections;

namespace QuadeRix
{
	internal sealed class KeywordParser
	{
		internal static byte[] parseTable;
        /// <summary>
        /// Builds a keyword only when the node's pendingValue is still null. A second call for the
        /// same node builds nothing and returns null, so callers that need an already built keyword
        /// read it from pendingValue instead.
        /// </summary>
        public static ISyntaxVisitor CreateKeyword(XPathNode information)
		{
			Object obj = null;
			Object param = information.GetQualifiedName();
			if (information.pendingValue == null)
			{
				// Only names that pass the "rsb:" check reach the dispatch below; any other name
				// falls to the rsb:parse exception at the outer else.
				if (TextHelper2.Matches(information.GetName(), "rsb:", 722, 746))
				{
					// param is the node's qualified name, and each branch compares it without
					// regard to case, so "SET" and "set" both give a SetTag. Some classes answer
					// to several names, for example select and switch, or exist, exists and
					// notnull.
					if (TextCodec.EqualsIgnoreCase(param as string, "info"))
					{
						obj = new InfoElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "set"))
					{
						obj = new SetTag(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "setc"))
					{
						obj = new SetCodeTag(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "setm"))
					{
						obj = new SetMultiTag(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "call"))
					{
						obj = new RSBCallKeyWord(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "check"))
					{
						obj = new CheckStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "enum"))
					{
						obj = new EnumKeyword(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "first"))
					{
						obj = new FirstHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "last"))
					{
						obj = new LastKeyword(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "unset"))
					{
						obj = new UnsetElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "restrict"))
					{
						obj = new RestrictKeyword(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "include"))
					{
						obj = new IncludeHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "includec"))
					{
						obj = new IncludeFileHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "map"))
					{
						obj = new MapElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "cache"))
					{
						obj = new CacheKeyword(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "select") || TextCodec.EqualsIgnoreCase(param as string, "switch"))
					{
						obj = new SelectTag(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "case"))
					{
						obj = new CaseStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "render"))
					{
						obj = new TemplateRenderer(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "else"))
					{
						obj = new ElseElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "equal") || TextCodec.EqualsIgnoreCase(param as string, "equals"))
					{
						obj = new EqualsHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "exist") || TextCodec.EqualsIgnoreCase(param as string, "exists") || TextCodec.EqualsIgnoreCase(param as string, "notnull"))
					{
						obj = new NotNullHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "notexist") || TextCodec.EqualsIgnoreCase(param as string, "notexists") || TextCodec.EqualsIgnoreCase(param as string, "null"))
					{
						obj = new NullHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "notequal") || TextCodec.EqualsIgnoreCase(param as string, "notequals"))
					{
						obj = new NotEqualsHandler(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "if"))
					{
						obj = new IfStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "throw"))
					{
						obj = new ThrowElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "finally"))
					{
						obj = new FinallyElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "try"))
					{
						obj = new TryElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "print"))
					{
						obj = new PrintElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "catch"))
					{
						obj = new CatchStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "break"))
					{
						obj = new BreakStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "push"))
					{
						// rsb:push becomes a saved RSBCallKeyWord when any attribute key, after
						// passing through EncodeValue, matches "op". Otherwise it becomes a plain
						// PushElement. The loop stops at the first match.
						var flag = false;
						var enumerator = information.Namespaces.GetIterator();
						while (enumerator.HasNext())
						{
							var current = enumerator.Next();
							var key = ((ServerEntry)current).GetKey();
							if (TextHelper2.Matches(TransferEventsBase.EncodeValue<string>((string)key, '\u031a', 769), "op", 769, 825))
							{
								flag = true;
								break;
							}
						}
						if (flag)
						{
							var item = new RSBCallKeyWord(information);
							item.SetSaved(true);
							obj = item;
						}
						else
						{
							obj = new PushElement(information);
						}
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "match"))
					{
						obj = new MatchElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "continue"))
					{
						obj = new ContinueStatement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "default"))
					{
						obj = new DefaultCaseElement(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "script"))
					{
						obj = new HelpPageBase(information);
					}
					else if (TextCodec.EqualsIgnoreCase(param as string, "validate") || TextCodec.EqualsIgnoreCase(param as string, "assert"))
					{
						obj = new ValidateElement(information);
					}
					else if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(RsbConnection2.GetOperationSettings(), (string)param, 223, '\u0084'))
					{
						obj = new KeywordBinding(information);
					}
					else
					{
						// The throw happens before pendingValue is assigned, so a node with an
						// unknown keyword stays unbuilt.
						throw new RsbScriptException("rsb:parse", TransferPump.ReplaceText(
							"Could not recognize the keyword '", (param as string), 
							"'. Please verify the keyword name.", '\u01f9', '\u01f2'), information);
					}
					// Keyword constructors run before this assignment. A constructor that calls
					// CreateKeyword on its parent, as LastKeyword does, therefore gets the parent
					// built and cached first, and the child is attached only after that.
					information.pendingValue = (ISyntaxVisitor)obj;
					// A parent keyword that is not an INodeVisitor gets no AttachChild call, and
					// the child is not registered anywhere by this method.
					if (information.GetParent() != null && information.GetParent().pendingValue is INodeVisitor)
					{
						((INodeVisitor)information.GetParent().pendingValue).AttachChild(information);
					}
				}
				else
				{
					throw new RsbScriptException("rsb:parse", "Could not recognize the keyword '" + information.GetName() + "'. Please verify the keyword name.", information);
				}
			}
			// Returns null when the node was already built, as well as when the cast fails.
			return obj as ISyntaxVisitor;
		}
	}
	/// <summary>
	/// Keyword for rsb:last. Its constructor accepts it only as a direct child of rsb:call or
	/// rsb:enum and only with no attributes.
	/// </summary>
	internal sealed class LastKeyword : ISyntaxVisitor
	{
		private XPathNode node;

		public LastKeyword(XPathNode a)
		{
			node = a;
			// Builds the parent's keyword first so the type check below can see it. If the parent
			// was already built, the call returns null, but pendingValue still holds the parent's
			// keyword.
			KeywordParser.CreateKeyword(node.GetParent());
			if (!(node.GetParent().pendingValue is RSBCallKeyWord || node.GetParent().pendingValue is EnumKeyword))
			{
				throw new RsbScriptException("rsb:last", "rsb:last can only be within rsb:call or rsb:enum.", node);
			}
			// Namespaces is the attribute collection here, the same one rsb:push scans for an "op"
			// key. A null collection counts as having no attributes.
			if (a.Namespaces != null && a.Namespaces.CountItems() != 0)
			{
				throw new RsbScriptException("rsb:last", "rsb:last should not have any attributes.", node);
			}
		}

		/// <summary>
		/// Calls Finish and SetLevel on the context before any child runs, then runs each child's
		/// keyword in the order CollectNodes gives. Children whose node has no keyword in
		/// pendingValue are skipped.
		/// </summary>
		public void WriteTo(ScriptContext a)
		{
			a.Finish();
			a.SetLevel(node.Position);
			ArrayList al = node.CollectNodes();
			var enumerator = ((UntypedList)al).GetIterator();
			while (enumerator.HasNext())
			{
				var child = (enumerator.Next() as XPathNode);
				var keyword = ((ISyntaxVisitor)child.pendingValue);
				if (keyword != null)
				{
					keyword.WriteTo(a);
				}
			}
		}

		/// <summary>
		/// Writes the "rsb:last" header line, then compiles each built child in CollectNodes order,
		/// skipping unbuilt ones just as WriteTo does.
		/// </summary>
		public void Compile(CodeWriter a)
		{
			a.WriteLine("rsb:last").NewLine();
			ArrayList al = node.CollectNodes();
			var enumerator = ((UntypedList)al).GetIterator();
			while (enumerator.HasNext())
			{
				var child = (enumerator.Next() as XPathNode);
				var keyword = ((ISyntaxVisitor)child.pendingValue);
				if (keyword != null)
				{
					keyword.Compile(a);
				}
			}
		}

		internal sealed class HandleSlot
		{
            internal CertificateRecord issuerCertificate;
			internal HandleSlot()
			{
			}
			internal nint handle;
        }
		internal static int ComputeHash<T0>(T0 entry, char key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { return entry.dwCountryCode; }
	}
	/// <summary>
	/// Runs one RSBOperation. The operation is either given directly or looked up by name from the
	/// context the first time it is needed.
	/// </summary>
	internal sealed class OperationRunner : ITransferHandler
	{
		private XmlPathReader.OperationTarget target;

		/// <summary>
		/// Stays empty when the runner is built from an RSBOperation; ReadFile parses query inputs
		/// only when it is non-empty.
		/// </summary>
		private string uri = "";

		/// <summary>
		/// Set by SetContent and joined onto uri on every ReadFile. It is kept until SetContent is
		/// called again.
		/// </summary>
		private string extraQuery = "";

		private ChannelInfo inputs = new ChannelInfo();

		/// <summary>
		/// Built lazily from the operation's Info() text and then reused by both GetInfo and
		/// Execute.
		/// </summary>
		private OperationInfo info = null;

		/// <summary>
		/// ParseQueryParameters fills inputs from the URI and puts the operation name into
		/// array[0]. That name also serves as the class name for OperationInfo.
		/// </summary>
		public OperationRunner(string a)
		{
			uri = a;
			string[] array = new string[1];
			RsbUtilities.ParseQueryParameters(a, inputs, array);
			target.Name = array[0];
			target.ClassName = target.Name;
		}

		public OperationRunner(RSBOperation rsb_oper)
		{
			target.Operation = rsb_oper;
			target.Name = RsbUtilities.GetOperationName(rsb_oper);
			target.ClassName = "RSBOperation";
		}

		/// <summary>
		/// Resolves the operation by name on first use. If Info() returns null, the OperationInfo
		/// is returned without any Connect call.
		/// </summary>
		public OperationInfo GetInfo(ScriptContext a)
		{
			if (target.Operation == null)
			{
				target.Operation = (RSBOperation)a.GetOperation(target.Name);
			}
			if (info == null)
			{
				info = new OperationInfo(target.ClassName);
				var text = target.Operation.Info();
				if (text != null)
				{
					info.Connect(text);
				}
			}
			return info;
		}

		public void SetContent(string a)
		{
			extraQuery = a;
		}

		/// <summary>
		/// Inputs are rebuilt from the URI plus any extra query on every run when the runner was
		/// built from a URI. When the operation was given directly, inputs are left empty.
		/// </summary>
		public void ReadFile(ScriptContext a, bool suppress)
		{
			inputs = new ChannelInfo();
			if (target.Operation == null)
			{
				target.Operation = (RSBOperation)a.GetOperation(target.Name);
			}
			if (!RsbUtilities.IsNullOrEmpty(uri))
			{
				RsbUtilities.ParseQueryParameters(PathAndCryptoSupport.JoinPaths<string, string>(uri, extraQuery, 266, 301), inputs, null);
			}
			// Runs the operation resolved above with the freshly parsed inputs.
			Execute(target.Operation, a);
		}

		/// <summary>
		/// When the connection has an operation index, a copy of all input attributes ("*") is
		/// stored at that index instead of calling Exec. Each item stored at the index is then
		/// copied into the output item and pushed, so three stored items give three PushItem calls.
		/// </summary>
		private void RunOperation(RSBOperation rsbOper, OperationContext a)
		{
			int num = RsbConnection2.FindOperationIndex(rsbOper);
			if (num != -1)
			{
				Object obj = new ItemWrapper((a.GetInputItem() as ItemWrapper).GetRecord().CopyAttributes("*", true));
				RsbConnection2.SetItemAt((RSBItem)(obj as ItemWrapper), num);
				var array = RsbConnection2.GetItemsAt(num);
				var i = 0;
				while (i < array.Length)
				{
					Object outputItem = a.GetOutputItem();
					(outputItem as RSBItem).CopyFrom(array[i]);
					a.PushItem();
					i++;
				}
			}
			else
			{
				rsbOper.Exec(a);
			}
		}

		/// <summary>
		/// Builds info the same way GetInfo does, but from the operation passed in, because
		/// ReadFile may reach here before any GetInfo call.
		/// </summary>
		public void Execute(RSBOperation rsbOper, ScriptContext a)
		{
			if (info == null)
			{
				info = new OperationInfo(target.ClassName);
				var text = rsbOper.Info();
				if (text != null)
				{
					info.Connect(text);
				}
			}
			// When Format.G matches "info", only the info response is written and the operation
			// never runs.
			if (a.Format.G != null && TextHelper2.Matches(a.Format.G, "info", 490, 477))
			{
				info.WriteResponse(a);
				return;
			}
			inputs.RemoveChild(a.PeekPrimaryItem());
			Object obj = info.BuildInfoItem(inputs, a);
			// The raw inputs are applied to the built item a second time only when info is not
			// Strict.
			if (!info.Strict)
			{
				(obj as ChannelInfo).RemoveChild(inputs);
			}
			// Wraps the built input, the context's extra item and its top item; the three wrappers
			// become the OperationContext's items below.
			Object obj2 = new ItemWrapper(obj as ChannelInfo);
			Object obj3 = new ItemWrapper(a.PeekExtraItem());
			Object obj4 = new ItemWrapper(a.PeekTopItem());
			var topItem = a.PeekTopItem();
			var label = info.GetLabel();
			// A non-empty label from info becomes the prefix of the extra item wrapper.
			if (!RsbUtilities.IsNullOrEmpty(label as string))
			{
				(obj3 as ItemWrapper).SetPrefix(label as string);
			}
			// The "_path" attribute on the top item lives only for this run. The finally block
			// clears it even when the operation throws.
			try
			{
				try
				{
					(topItem as ChannelInfo).AddAttribute("_path", (string)a.separators.A());
					var b = new OperationContext(a, (ItemWrapper)obj2, (ItemWrapper)obj3, (ItemWrapper)obj4, a.PeekTopService());
					RunOperation(rsbOper, b);
				}
				catch (Exception ex)
				{
					// RsbScriptException and ReadOnlyItemException pass through unchanged. An
					// RSBException without details is rebuilt under the entity name of target.Name
					// with its message kept. Any other exception becomes an RSBException carrying
					// its message and stack trace.
					if (ex is RsbScriptException)
					{
						throw (RsbScriptException)ex;
					}
					if (ex is ReadOnlyItemException)
					{
						throw (ReadOnlyItemException)(ex as Exception);
					}
					if (ex is RSBException)
					{
						if ((ex as RSBException).GetDetails() == null || (ex as RSBException).GetDetails().Length == 0)
						{
							throw new RSBException(RsbUtilities.ToEntityName(target.Name), (ex as RSBException).Message, (ex as RSBException).GetDetails());
						}
						throw (RSBException)ex;
					}
					else
					{
						throw new RSBException(RsbUtilities.ToEntityName(target.Name), (ex as Exception).Message, (ex as Exception).StackTrace);
					}
				}
			}
			finally
			{
				(topItem as ChannelInfo).SetAttributeValues("_path", (UntypedList)null);
			}
		}
	}
	/// <summary>
	/// Loads a script named by a URI whose scheme prefix picks the loader, runs it in a cloned
	/// context, and acts as the IItemReporter for the items that script produces.
	/// </summary>
	internal class ScriptSource : ITransferHandler, IItemReporter
	{
		private string path;

		/// <summary>
		/// Set once AddItem pushes an item onto the saved caller context, so ReadFile's finally
		/// block knows to pop it.
		/// </summary>
		private bool itemPushed;

		private IItemReporter parentReporter = null;

		private ChannelInfo extraItem = null;

		protected internal IKeywordResolver root = null;

		protected internal UntypedList results = new UntypedList();

		protected internal ChannelInfo inputs = new ChannelInfo();

		/// <summary>
		/// Names[0] receives the script name from the query parse and Names[1] an optional value
		/// for Format.B. Low, High and Kind save the caller's primary item, top item and context
		/// during ReadFile.
		/// </summary>
		private AcoshFunction.PowerState state = new AcoshFunction.PowerState();

		/// <summary>
		/// Left null in this class; NestedScriptSource fills it with the service that was on top
		/// before it pushed itself.
		/// </summary>
		internal IItemReporter next = null;

		public ScriptSource(ScriptContext a, string uri, string charSet)
		{
			state.Names = new string[2];
			bool flag = false;
			bool flag3 = false;
			bool flag4 = false;
			bool flag5 = false;
			itemPushed = false;
			path = "";
			if (TextHelper2.Matches(uri, "resource://", 196, 252))
			{
				path = TextCodec.TailOfString(uri, EncodeStream.GetStringLength<string>("resource://", 930, 917));
				flag = true;
			}
			else if (TextHelper2.Matches(uri, "jar://", 960, 1016))
			{
				path = TextCodec.TailOfString(uri, EncodeStream.GetStringLength<string>("jar://", 193, 246));
			}
			else if (TextHelper2.Matches(uri, "compiled://", 456, 496))
			{
				path = TextCodec.TailOfString(uri, EncodeStream.GetStringLength<string>("compiled://", 512, 567));
				flag3 = true;
			}
			else if (TextHelper2.Matches(uri, "database://", 42, 18))
			{
				path = TextCodec.TailOfString(uri, EncodeStream.GetStringLength<string>("database://", 104, 95));
				flag4 = true;
			}
			else if (TextHelper2.Matches(uri, "template://", 651, 691))
			{
				path = TextCodec.TailOfString(uri, EncodeStream.GetStringLength<string>("template://", 684, 667));
				flag5 = true;
			}
			else
			{
				path = uri;
			}
			RsbUtilities.ParseQueryParameters(path, inputs, state.Names);
			// A non-template URI whose script name ends in ".xlsx" is still loaded as a template.
			if (!flag5 && state.Names[0] != null && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(state.Names[0], ".xlsx", 80, 'M'))
			{
				flag5 = true;
			}
			// Priority is compiled, then database, then template, then plain file.
			if (flag3)
			{
				root = new FileScript(state.Names[0], charSet);
			}
			else if (flag4)
			{
				root = new RsbScript((string)null);
				((RsbScript)root).Parse(null, state.Names[0], RsbUtilities.LoadScriptFromDatabase(path), null, null);
			}
			else if (flag5)
			{
				root = new RichTemplate(state.Names[0], charSet);
				((RichTemplate)root).Reset();
			}
			else if (!flag)
			{
				// An existing file is loaded as source. Otherwise, if the processor can resolve a
				// type named from the application path, a compiled FileScript is used; failing
				// that, loading the source is attempted anyway.
				if (new FileInfoWrapper(state.Names[0]).Exists())
				{
					// An empty or null charSet selects the constructor without a character set.
					if (RsbUtilities.IsNullOrEmpty(charSet))
					{
						root = new RsbScript(state.Names[0]);
					}
					else
					{
						root = new RsbScript(state.Names[0], charSet);
					}
					((RsbScript)root).LoadFile();
				}
				else
				{
					string appPath = RsbUtilities.ResolveAppPath(state.Names[0]);
					if (a.GetProcessor().ResolveType(TransferPump.ReplaceText<string, string, string>(CodeWriter.ToClassNameSimple(appPath), ".", CodeWriter.ToClassNameFromFile(appPath), '\u014b', '\u0140'), 5) != null)
					{
						root = new FileScript(appPath, charSet);
					}
					else
					{
						if (RsbUtilities.IsNullOrEmpty(charSet))
						{
							root = new RsbScript(state.Names[0]);
						}
						else
						{
							root = new RsbScript(state.Names[0], charSet);
						}
						((RsbScript)root).LoadFile();
					}
				}
			}
		}

		public ScriptSource(ScriptContext a, string uri)
			: this(a, uri, (string)null)
		{
		}

		/// <summary>
		/// Unlike OperationRunner.ReadFile, ReadFile here does not rebuild inputs, so what this
		/// method parses stays in use until the next SetContent.
		/// </summary>
		public void SetContent(string a)
		{
			inputs = new ChannelInfo();
			RsbUtilities.ParseQueryParameters(PathAndCryptoSupport.JoinPaths<string, string>(path, a, 794, 829), inputs, null);
		}

		public virtual void ReadFile(ScriptContext a, bool suppress)
		{
			// Must run first: a FileScript root has no keyword until Load, and GetRootKeyWord
			// below needs one.
			EnsureLoaded(a);
			object source = null;
			object field = null;
			// Saves the caller's items, top service and context; AddItem reads them later while
			// the cloned context is running.
			extraItem = a.PeekExtraItem();
			state.Low = a.PeekPrimaryItem();
			parentReporter = a.PeekTopService();
			state.High = a.PeekTopItem();
			state.Kind = a;
			// Paired with the argument-less P call in the finally block, so both calls happen even
			// when the script throws.
			state.Kind.Format.Validity.P((object)root.GetRootKeyWord());
			// With suppress, the caller's config source and field go into the clone and are copied
			// back afterwards, so changes the script makes to them reach the caller.
			if (suppress)
			{
				source = a.configSource;
				field = a.GetConfigField();
			}
			ScriptContext context = (ScriptContext)state.Kind.Clone(this, (InputStream)source, (InputStream)field);
			// The clone shares the caller's Format object, so the Format.B assignment below is
			// visible to the caller as well.
			context.Format = state.Kind.Format;
			// For each name listed in the shared Format, an entry found in the caller's objects is
			// copied into the clone under the same name.
			for (int k = 0; k < context.Format.A.CountItems(); k++)
			{
				string name = (string)state.Kind.Format.A.PeekAt(k);
				if (state.Kind.objects.k(name) != null)
				{
					context.objects.b(name, state.Kind.objects.k(name));
				}
			}
			if (state.Names[1] != null)
			{
				context.Format.B = state.Names[1];
			}
			// The "_input" item gets the parsed inputs first and then the caller's primary item.
			var obj = context.GetOrCreateItem("_input");
			(obj as ChannelInfo).RemoveChild(inputs);
			(obj as ChannelInfo).RemoveChild(state.Low);
			context.ApplyFormatOptions();
			context.closed = a.closed;
			results = new UntypedList();
			try
			{
				root.ExecRSB(context);
				// Results are collected by AddItem while the script runs and are handed to the
				// root keyword's handler only when at least one was collected.
				if (results != null && results.CountItems() > 0)
				{
					root.GetRootKeyWord().k().StoreResult(a, results);
				}
			}
			finally
			{
				if (itemPushed)
				{
					state.Kind.PopItem();
				}
				state.Kind.Format.Validity.P();
				if (suppress)
				{
					a.configSource = context.configSource;
					a.SetConfigField(context.GetConfigField());
				}
			}
		}
		/// <summary>
		/// Clears and refills the saved extra item with b, pushes the base item onto the caller
		/// context and forwards the item to the saved reporter. When the root keyword's handler is
		/// an active CacheKeyword that is not yet cached, copies are also collected. The empty-list
		/// check puts a copy of the saved top item ahead of the first item.
		/// </summary>
		public virtual void AddItem(ScriptContext a, ChannelInfo b)
		{
			extraItem.RemoveAttribute(null);
			extraItem.CopyFrom(b, false);
			Object obj = a.PeekBaseItem();
			Object obj2 = a.PeekTopItem();
			if (obj != obj2)
			{
				(obj as ChannelInfo).RemoveChild(obj2 as ChannelInfo);
			}
			state.Kind.PushItem(obj as ChannelInfo);
			itemPushed = true;
			parentReporter.AddItem(state.Kind, extraItem);
			extraItem.RemoveAttribute(null);
			if (root.GetRootKeyWord() != null && root.GetRootKeyWord().k() != null)
			{
				var jij = root.GetRootKeyWord().k();
				if (!(jij as CacheKeyword).IsCached() && (jij as CacheKeyword).IsActive)
				{
					if (results.CountItems() == 0)
					{
						SessionHandler.CollectState<ArrayList, Object>(results, ChannelInfo.Copy(state.High, false), 969, 940);
					}
					SessionHandler.CollectState<ArrayList, Object>(results, ChannelInfo.Copy(b, false), 260, 353);
				}
			}
		}

		/// <summary>
		/// Reads the info from the root keyword after EnsureLoaded, so FileScript roots are loaded
		/// before being read.
		/// </summary>
		public OperationInfo GetInfo(ScriptContext a)
		{
			EnsureLoaded(a);
			IFolderWriter anObj = root.GetRootKeyWord().E();
			return (OperationInfo)(object)anObj;
		}

		/// <summary>
		/// Only FileScript roots load lazily, and HasRoot keeps Load to a single call per instance.
		/// </summary>
		private void EnsureLoaded(ScriptContext a)
		{
			if (root is FileScript)
			{
				var script = (FileScript)root;
				if (!script.HasRoot())
				{
					script.Load(a);
				}
			}
		}
	}
	/// <summary>
	/// Runs the script in the caller's own context instead of a clone, placing itself on top of the
	/// service stack for the run.
	/// </summary>
	internal sealed class NestedScriptSource : ScriptSource
	{
		/// <summary>
		/// Counts every AddItem call on this instance; it is never reset.
		/// </summary>
		private int itemCount = 0;

		public NestedScriptSource(ScriptContext a, string uri, string charSet)
			: base(a, uri, charSet)
		{
			next = null;
		}

		public NestedScriptSource(ScriptContext a, string uri)
			: base(a, uri)
		{
			next = null;
		}

		public override void ReadFile(ScriptContext a, bool suppress)
		{
			a.Format.Validity.P((object)root.GetRootKeyWord());
			var anObj = a.GetOrCreateItem("_input");
			(anObj as ChannelInfo).RemoveChild(inputs);
			results = new UntypedList();
			try
			{
				next = a.PeekTopService();
				a.PushService(this);
				// A primary item with an "@info" attribute sets Format.G to "info", the value
				// OperationRunner.Execute checks before writing only an info response.
				if (a.PeekPrimaryItem() != null && a.PeekPrimaryItem().GetAttributeValue("@info") != null)
				{
					a.Format.G = "info";
				}
				root.ExecRSB(a);
				if (results != null && results.CountItems() > 0)
				{
					root.GetRootKeyWord().k().StoreResult(a, results);
				}
			}
			finally
			{
				// Popping in finally keeps the service stack balanced even when the script throws.
				a.PopService();
				a.Format.Validity.P();
			}
		}

		/// <summary>
		/// Forwards each item to the service that was on top before this one. The cache collection
		/// matches the base class, except that the leading copy is taken from the context's current
		/// top item.
		/// </summary>
		public override void AddItem(ScriptContext a, ChannelInfo b)
		{
			itemCount++;
			if (next != null)
			{
				next.AddItem(a, b);
			}
			if (root.GetRootKeyWord() != null && root.GetRootKeyWord().k() != null)
			{
				var jij = root.GetRootKeyWord().k();
				if (!(jij as CacheKeyword).IsCached() && (jij as CacheKeyword).IsActive)
				{
					if (results.CountItems() == 0)
					{
						SessionHandler.CollectState<ArrayList, Object>(results, ChannelInfo.Copy(a.PeekTopItem(), false), 737, 644);
					}
					SessionHandler.CollectState<ArrayList, Object>(results, ChannelInfo.Copy(b, false), 777, 876);
				}
			}
		}
	}
	/// <summary>
	/// Delegates to a resolver fetched from the context by a class name derived from the file name.
	/// GetRootKeyWord and ExecRSB need Load to have run first, because they dereference entry.Kind.
	/// </summary>
	internal sealed class FileScript : IKeywordResolver
	{
		private string fileName;
		private NamedExtension.NameEntry entry;

		public FileScript(string a, string b)
		{
			entry.Kind = null;
			fileName = a;
			entry.Text = b;
			// Builds the class name the same way ScriptSource does when it checks whether a
			// compiled type exists.
			entry.Type = TransferPump.ReplaceText<string, string, string>(CodeWriter.ToClassNameSimple(a), ".", CodeWriter.ToClassNameFromFile(a), '\u027a', '\u0271');
		}

		public bool HasRoot()
		{
			return entry.Kind != null;
		}

		public void Load(ScriptContext a)
		{
			Object obj = a.GetFilter(entry.Type);
			entry.Kind = (obj as IKeywordResolver);
			// entry.Text, the second constructor argument, is passed as c and fileName as d.
			AttachRoot(a, entry.Kind, entry.Text, fileName);
		}

		public HelpPageBase GetRootKeyWord()
		{
			ISyntaxVisitor anObj = entry.Kind.GetRootKeyWord();
			return (HelpPageBase)(object)anObj;
		}

		public void ExecRSB(ScriptContext a)
		{
			entry.Kind.ExecRSB(a);
		}

		/// <summary>
		/// d becomes the resolved path with forward slashes and c its directory. For example,
		/// "scripts/sub/a.rsb" gives c = "scripts/sub". A slash at index 0, or no slash at all,
		/// gives an empty c. If resolution throws, both keep the values passed in, and the root
		/// keyword still receives them.
		/// </summary>
		public static void AttachRoot(ScriptContext a, IKeywordResolver b, string c, string d)
		{
			try
			{
				d = RsbUtilities.ToForwardSlashes(RsbUtilities.ResolvePath(a, c, d));
				var num = d.LastIndexOf("/");
				if (num > 0)
				{
					c = TextCodec.Substring(d, 0, num);
				}
				else
				{
					c = "";
				}
			}
			catch (Exception)
			{
			}
			b.GetRootKeyWord().L(c);
			b.GetRootKeyWord().v(d);
		}
	}
}
