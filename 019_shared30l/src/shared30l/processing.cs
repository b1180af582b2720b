/*
 * Turns parsed script elements into runnable operations and formats result items as console text.
 * A ScriptBlock wraps one element. Its constructor reads the method, language and operation
 * attributes. As child tags are met, Dispatch detaches catch, info, cache, restrict and finally
 * children from the element. Process then checks access rules, the request method and the
 * operation name, and either runs the remaining children or sends their literal text to a language
 * executor. ConnectorBlock is a root-only holder of header attributes that refuses to run, and
 * ConsoleResponseWriter writes items and errors to the session's default scope as padded list or
 * table text.
 */
using System;
using System.IO;
using System.Text;

using MelmeTro.FileOps;
using MelmeTro.FeedOps;

namespace shared30l
{
	class ScriptBlock : IProcessor, IDispatcher
	{
		/// <summary>
		/// The wrapped element. Dispatch removes the children it captures, so later walks over
		/// node.ToList() see only the children left to run or render.
		/// </summary>
		private XPathNode node;
		private CacheDirective cache = null;
		/// <summary>
		/// MirorelCatchHandler tags taken out of the element by Dispatch. HandleError tries them in
		/// the order they were added.
		/// </summary>
		private StringList catchHandlers = new StringList();

		/// <summary>
		/// Stays true only when info came from a mirorel:info child. Process sets it to false when
		/// it builds info itself, and only declared info clears the input item before the run.
		/// </summary>
		private bool infoDeclared = true;
		/// <summary>
		/// The value "*" lets a nested block pass the operation-name check in Process whatever the
		/// context name is.
		/// </summary>
		public string Operation = "*";
		/// <summary>
		/// Nested blocks added by Dispatch. Their non-empty method values are joined into info's
		/// method list.
		/// </summary>
		public StringList ChildBlocks = new StringList();
		public string Language = null;
		/// <summary>
		/// Holds only rules whose RestrictMode is 0. AddAccessRule drops any other rule without an
		/// error.
		/// </summary>
		private StringList accessRules = new StringList();
		/// <summary>
		/// When set, Process returns without output if the request's httpmethod attribute differs
		/// from this value.
		/// </summary>
		private string method = null;

		private OperationDocument info = null;
		private TypedValueNode outputSettings = null;

		private FinallyNode finallyNode = null;

		public ScriptBlock()
		{
		}

		/// <summary>
		/// The parent's tag is created before its type is tested. A nested element whose parent tag
		/// is not a ScriptBlock is rejected, while a root element passes this check.
		/// </summary>
		public ScriptBlock(XPathNode element)
		{
			node = element;
			if ( node.GetParent() != null )
			{
				TagParserFactory.CreateTag(node.GetParent());
				// the parent must be a script block
				if ( ! (node.GetParent().Tag is ScriptBlock) )
				{
					throw new RssScriptException("mirorel:script", "mirorel:script can not be used here.", node);
				}
			}

			// Each attribute must match method, the lang prefix check or operation. Any other name
			// ends construction with an exception that quotes the name.
			AttributeEnumerator en = node.Attributes.Enumerate();
			while ( en.MoveNext() )
			{
				PrefixedEntry attribute = (PrefixedEntry) en.GetCurrent();
				string name = attribute.GetName();
				string value = attribute.GetValue();
				if ( AttributeNameMatcher.Matches(name, "method") )
				{
					// Stored after TransformText, and later compared against the request's
					// httpmethod attribute.
					method = EncodedSettingsSequence.TransformText(value, 448, 436);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "lang", 332, 321) )
				{
					Language = value;
				}
				else if ( AttributeNameMatcher.Matches(name, "operation") )
				{
					Operation = value;
				}
				else
				{
					throw new RssScriptException("mirorel:set", "Unknown attribute \"" + name + "\".", node);
				}
			}

			if ( cache != null )
			{
				for ( int i = 0; i < ChildBlocks.GetCount(); i++ )
				{
					ScriptBlock child = (ScriptBlock) ChildBlocks.GetItem(i);
					if ( child.cache == null )
					{
						child.cache = cache;
					}
				}

				if ( ChildBlocks.GetCount() > 0 )
				{
					cache = null;
				}
			}
		}

		public void AddAccessRule(RestrictDirective rule)
		{
			if ( rule.RestrictMode == 0 )
			{
				accessRules.AddItem(rule);
			}
		}

		/// <summary>
		/// Checks run in this order: forwarding to a sole inner block, info registration, access
		/// rules, visibility, request method, operation name, the info action, and then the actual
		/// run.
		/// </summary>
		public virtual void Process(QuerySession session)
		{
			StringList children = node.ToList();

			// A block with no own info whose only child is another block hands the whole call to
			// that child, so its own rules, cache and finally node never run.
			if ( info == null && children.GetCount() == 1 && ((XPathNode) children.GetItem(0)).Tag is ScriptBlock )
			{
				ScriptBlock inner = (ScriptBlock) ((XPathNode) children.GetItem(0)).Tag;
				inner.Process(session);
				return;
			}

			// With no mirorel:info child, an info document named after the resolved context name
			// is created.
			if ( info == null )
			{
				info = new OperationDocument(WebUtils.ResolveItemName(node.Context.Name));
				info.AutoCreated = true;
				infoDeclared = false;
			}

			if ( info.Name == null || StringChecks.AreEqual(info.Name, "", 1002, 905) )
			{
				info.Name = WebUtils.ResolveItemName(node.Context.Name);
			}

			// The info is registered under the resolved name only when no entry exists yet, so an
			// earlier registration is kept.
			if ( session.settings.Operations.Get(WebUtils.ResolveItemName(node.Context.Name)) == null )
			{
				session.settings.Operations.Put(WebUtils.ResolveItemName(node.Context.Name), info);
			}

			session.InvokeErrorHandler();
			session.SetDepth(node.Depth);

			bool allowed = true;
			bool visible = true;
			// The presence of any rule makes access denied by default. The first rule that
			// authorizes the session re-allows it, and the loop stops there.
			if ( accessRules.GetCount() > 0 )
			{
				// access rule match result (true == allow, false == not allow)
				allowed = false;
			}

			string message = "";
			AttributeEnumerator rules = accessRules.Enumerate();
			while ( rules.MoveNext() )
			{
				RestrictDirective rule = (RestrictDirective) rules.GetCurrent();
				if ( rule.IsAuthorized(session) )
				{
					allowed = true;
					break;
				}

				if ( rule.GetUserName() != null && StringChecks.AreEqual(rule.GetUserName(), "", 784, 883) )
				{
					message = rule.GetUserName();
				}

				// Only rules looked at before an authorizing match can hide the block.
				if ( ! rule.isVisible )
				{
					visible = false;
				}
			}

			IFeedNode context = RequestContextFactory.CreateRequestContext();

			// In every denied case the method returns without running children. With no context or
			// no metadata, it returns without throwing and without setting a status.
			if ( ! allowed )  // access restriction, true == allow, false == banned
			{
				if ( context != null && context.GetMetadata() != null )
				{
					// An exception is thrown when the context has a description and either it is
					// enabled or a message was gathered. Otherwise the response is ended with a
					// 401 status.
					if ( context.GetDescription() != null && (context.IsEnabled() || ! StringChecks.AreEqual(message, "", 224, 131)) )
					{
						throw new RssScriptException("mirorel:restrict", "User " + context.GetDescription() + " is not allowed to access to this resource. " + message, node);
					}
					else
					{
						context.GetMetadata().SetStatus(401, "Access denied. " + message);
						context.GetMetadata().End();
					}
				}
				return;
			}

			// A hidden block answers 401 only when the transformed channel key equals the
			// transformed context name. Processing then continues, because this branch has no
			// return.
			if ( ! visible )
			{
				string key = "";
				if ( context != null && context.GetChannel() != null )
				{
					key = EncodedSettingsSequence.TransformText(WebUtils.ResolveItemName(context.GetChannel().GetKey()), 50, 70);
					if ( StringChecks.AreEqual(WebUtils.ResolveItemName(EncodedSettingsSequence.TransformText(node.Context.Name, 443, 463)), key, 75, 40) )
					{
						context.GetMetadata().SetStatus(401, "Access denied");
						context.GetMetadata().End();
					}
				}
			}

			string httpMethod = session.PeekInput().GetAttr(ConfigKeys.DataUriPrefix + "httpmethod");

			// If either side has no method, the block runs. If both are present and they differ,
			// it returns without any output.
			if ( method != null && httpMethod != null && ! StringChecks.AreEqual(method, httpMethod, 665, 762) )
			{
				return;
			}

			string methods = "";
			// Builds a comma-separated list of the child methods. For example, children with
			// methods GET and POST plus one with no method give "GET, POST".
			for ( int i = 0; i < ChildBlocks.GetCount(); i++ )
			{
				ScriptBlock child = (ScriptBlock) ChildBlocks.GetItem(i);

				if ( child.method != null && ! StringChecks.AreEqual(child.method, "", 105, 10) )
				{
					if ( ! StringChecks.AreEqual(methods, "", 427, 456) )
					{
						methods = methods + ", ";
					}

					methods = methods + child.method;
				}
			}

			info.SetMethods(methods);

			// A nested block that is not directly under a connector, and whose Operation is
			// neither "*" nor the context name, stops here. Root blocks always continue.
			if ( node.GetParent() != null && ! StringChecks.AreEqual(node.GetParent().GetLocalName(), "mirorel:connector", 151, 244) && ! StringChecks.AreEqual(Operation, "*", 854, 821) && ! StringChecks.AreEqual(node.Context.Name, Operation, 47, 76) )
			{
				return;
			}

			// For the info action, the info document is written instead of running the children.
			// Action is then cleared, so it is used only once.
			if ( session.settings.Action != null && StringChecks.AreEqual(session.settings.Action, ConfigKeys.Info, 866, 769) )
			{
				if ( info != null )
				{
					info.WriteInfo(session);
				}
				else
				{
					string format = session.settings.Format;

					if ( format != null && (StringChecks.AreEqual(format, "iqy", 454, 421) || StringChecks.AreEqual(format, "wsdl", 548, 583)) )
					{
						OperationDocument fallback = new OperationDocument("rsbscript");
						fallback.WriteInfo(session);
					}
					else
					{
						throw new RssScriptException("mirorel:script", "Info is not available for the called operation.", node);
					}
				}
				session.settings.Action = null;
				return;
			}

			// The outer finally also runs after the early return on a completed cache, so the
			// finally node and the prefix pop still happen.
			try
			{
				try
				{
					if ( cache != null )
					{
						cache.Process(session);
						if ( cache.IsComplete() ) // if true the operation should stop.
						{
							return;
						}
					}

					if ( info != null )
					{
						ItemAttributes input = null;
						// When the context name equals either extension constant, the input is
						// built with BuildSchemaInput instead of BuildInput.
						if ( node.Context.Name != null && (StringChecks.AreEqual(node.Context.Name, ConfigKeys.RsdExtension, 565, 593) || StringChecks.AreEqual(node.Context.Name, ConfigKeys.TorratiaExtension, 1000, 908)) )
						{
							input = info.BuildSchemaInput(session.PeekItem(), session);
						}
						else
						{
							input = info.BuildInput(session.PeekItem(), session);
						}

						ItemAttributes target = session.EnsureItem(QuerySession.InputKey);
						ItemAttributes current = session.PeekInput();
						// Walks the namespace lists from the last index to the first, adding each
						// prefix and URI pair to the current input item.
						for ( int i = info.NamespacePrefixes.GetCount() - 1; i >= 0; i-- )
						{
							string prefix = (string) info.NamespacePrefixes.GetItem(i);
							string uri = (string) info.NamespaceUris.GetItem(i);
							current.AddNamespace(prefix, uri);
						}

						if ( infoDeclared )
						{
							target.ClearAttr(null);
							target.ClearChildren();
						}

						target.RemoveChild(input);
					}

					// Without a language, each remaining child tag is run as an IProcessor in
					// element order. A break exception silently skips the rest, a library
					// exception goes to HandleError, and any other exception is wrapped as a
					// "system" exception first.
					if ( Language == null )
					{
						try
						{
							children = node.ToList();
							AttributeEnumerator en = children.Enumerate();
							while ( en.MoveNext() )
							{
								XPathNode child = (XPathNode) en.GetCurrent();
								IProcessor processor = (IProcessor) child.Tag;

								if ( processor != null )
								{
									processor.Process(session);
								}
							}
						}
						catch (BreakStatementException) // stop by the "break" tag
						{
						}
						catch (MelmeTro.RSBException ex)
						{
							HandleError(ex, session);
						}
						catch (Exception ex)
						{
							MelmeTro.RSBException error = new MelmeTro.RSBException("system", ServiceException.DescribeException(ex));
							HandleError(error, session);
						}
					}
					else
					{
						string operation = Language;
						// a language name without an extension (.) gets "Execute" appended.
						if ( AlternatePacket.FindCharIndex(Language, '.', 833, 845) == -1 )
						{
							operation = Language + "Execute";
						}

						OutputBuffer script = new OutputBuffer();
						children = node.ToList();
						AttributeEnumerator en = children.Enumerate();
						while ( en.MoveNext() )
						{
							XPathNode child = (XPathNode) en.GetCurrent();
							// Only PrintTemplate children count here. Each is rendered in literal
							// mode and appended in order, and all other children are ignored.
							if ( child.Tag is PrintTemplate )
							{
								PrintTemplate template = (PrintTemplate) child.Tag;
								template.LiteralMode = true;
								string text = template.RenderText(null);
								script.Append(text);
							}
						}

						// The executor receives the script text, the session's file path and, when
						// info exists, its default prefix.
						ItemAttributes args = new ItemAttributes();
						args.SetValue("mirorel:script", script.GetText());
						args.SetValue("_rsbfile", session.settings.FilePath);
						if ( info != null )
						{
							args.SetValue("mirorel:defaultprefix", info.GetPrefix());
						}

						ItemAttributes input = session.PeekInput();
						args.RemoveChild(input);
						session.Execute(operation, null, null, null, args);
					}

					// On success FinishCache gets null. The catch below passes the exception to
					// FinishCache and then throws it again.
					if ( cache != null )
					{
						cache.FinishCache(session, null);
					}
				}
				catch (Exception ex)
				{
					if ( cache != null )
					{
						cache.FinishCache(session, ex);
					}
					throw ex;
				}
			}
			finally
			{
				// The nested try makes sure namespace prefixes are popped even if the finally node
				// throws.
				try
				{
					if ( finallyNode != null )
					{
						finallyNode.Process(session);
					}
				}
				finally
				{
					if ( info != null )
					{
						session.PeekOutput().PopPrefixes(info.GetPrefixCount()); // restore a saved namespace after all operations are ended
					}
				}
			}
		}

		/// <summary>
		/// Uses the same forwarding rule as Process, but keyed on this block having no cache of its
		/// own.
		/// </summary>
		public virtual CacheDirective GetCache()
		{
			StringList children = node.ToList();
			CacheDirective result;

			if ( cache == null && children.GetCount() == 1 && ((XPathNode) children.GetItem(0)).Tag is ScriptBlock )
			{
				ScriptBlock inner = (ScriptBlock) ((XPathNode) children.GetItem(0)).Tag;
				result = inner.GetCache();
			}
			else
			{
				result = cache;
			}

			return result;
		}

		/// <summary>
		/// Forwards to a sole inner block only when this block has no output settings node.
		/// </summary>
		public virtual TypedValueNode GetOutputSettings()
		{
			StringList children = node.ToList();
			TypedValueNode result;

			if ( outputSettings == null && children.GetCount() == 1 && ((XPathNode) children.GetItem(0)).Tag is ScriptBlock )
			{
				ScriptBlock inner = (ScriptBlock) ((XPathNode) children.GetItem(0)).Tag;
				result = inner.GetOutputSettings();
			}
			else
			{
				result = outputSettings;
			}

			return result;
		}

		/// <summary>
		/// Outside the forwarding case, it recomputes info's method list from the child blocks
		/// before returning info. The result can be null if no mirorel:info was dispatched and
		/// Process has not run yet.
		/// </summary>
		public virtual OperationDocument GetInfo()
		{
			StringList children = node.ToList();
			OperationDocument result;
			if ( info == null && children.GetCount() == 1 && ((XPathNode) children.GetItem(0)).Tag is ScriptBlock )
			{
				ScriptBlock inner = (ScriptBlock) ((XPathNode) children.GetItem(0)).Tag;
				result = inner.GetInfo();
			}
			else
			{
				string methods = "";
				for ( int i = 0; i < ChildBlocks.GetCount(); i++ )
				{
					ScriptBlock child = (ScriptBlock) ChildBlocks.GetItem(i);

					if ( child.method != null && ! StringChecks.AreEqual(child.method, "", 600, 571) )
					{
						if ( ! StringChecks.AreEqual(methods, "", 914, 1009) )
						{
							methods = methods + ", ";
						}

						methods = methods + child.method;
					}
				}

				if ( info != null )
				{
					info.SetMethods(methods);
				}

				result = info;
			}

			return result;
		}

		public virtual string GetDefaultPrefix()
		{
			string prefix = node.Context.Name;

			return prefix;
		}

		/// <summary>
		/// Each handler gets the error and runs in turn. The first one that reports it handled
		/// stops the loop. If no handler handles it, including when there are none, the original
		/// error is thrown.
		/// </summary>
		private void HandleError(MelmeTro.RSBException error, QuerySession session)
		{
			bool handled = false;
			for ( int i = 0; i < catchHandlers.GetCount(); i++ )
			{
				MirorelCatchHandler handler = (MirorelCatchHandler) catchHandlers.GetItem(i);
				handler.SetError(error);
				handler.Process(session);

				// handled takes the handler's result before the test, so the check after the loop
				// sees the last handler's answer.
				if ( handled = handler.IsHandled() )
				{
					break;
				}
			}

			if ( ! handled )
			{
				throw error;
			}
		}

		/// <summary>
		/// Captured catch, info, cache, restrict and finally children are detached so Process does
		/// not run them as ordinary children. Nested blocks and typed value nodes stay in the
		/// element, and other tags are ignored.
		/// </summary>
		public virtual void Dispatch(XPathNode child)
		{
			if ( child.Tag is MirorelCatchHandler )
			{
				node.RemoveChild(child);
				catchHandlers.AddItem(child.Tag);
			}
			else if ( child.Tag is InfoSectionSource )
			{
				// Repeating mirorel:info, mirorel:cache or mirorel:finally in one block throws. A
				// later typed value node replaces an earlier one without an error.
				if ( info != null )
				{
					throw new RssScriptException("mirorel:script", "mirorel:info can not be repeated within a mirorel:script section.", node);
				}
				info = ((InfoSectionSource) child.Tag).GetDocument();

				node.RemoveChild(child);
			}
			else if ( child.Tag is ScriptBlock )
			{
				ScriptBlock block = (ScriptBlock) child.Tag;
				ChildBlocks.AddItem(block);
			}
			else if ( child.Tag is TypedValueNode )
			{
				outputSettings = (TypedValueNode) child.Tag;
			}
			else if ( child.Tag is CacheDirective )
			{
				if ( cache != null )
				{
					throw new RssScriptException("mirorel:script", "mirorel:cache can not be repeated within a mirorel:script section.", node);
				}
				cache = (CacheDirective) child.Tag;

				node.RemoveChild(child);
			}
			else if ( child.Tag is RestrictDirective )
			{
				this.AddAccessRule((RestrictDirective) child.Tag);
				node.RemoveChild(child);
			}
			else if ( child.Tag is FinallyNode )
			{
				if ( finallyNode != null )
				{
					throw new RssScriptException("mirorel:script", "mirorel:finally can not be repeated within a mirorel:script section.", node);
				}
				finallyNode = (FinallyNode) child.Tag;

				node.RemoveChild(child);
			}
		}

		/// <summary>
		/// Without a language, this joins the children's process names. With a language, it joins
		/// the rendered literal text of PrintTemplate children, leaving out any template whose
		/// rendering throws.
		/// </summary>
		public string GetProcessName()
		{
			string name = "";
			if ( Language == null )
			{
				StringList children = node.ToList();
				AttributeEnumerator en = children.Enumerate();
				while ( en.MoveNext() )
				{
					XPathNode child = (XPathNode) en.GetCurrent();
					IProcessor processor = (IProcessor) child.Tag;

					if ( processor != null )
					{
						name += processor.GetProcessName();
					}
				}
			}
			else
			{
				StringList children = node.ToList();
				AttributeEnumerator en = children.Enumerate();
				while ( en.MoveNext() )
				{
					XPathNode child = (XPathNode) en.GetCurrent();
					if ( child.Tag is PrintTemplate )
					{
						PrintTemplate template = (PrintTemplate) child.Tag;
						template.LiteralMode = true;
						try
						{
							// catch exception. function calling from the externally won't work.
							name += template.RenderText(null);
						}
						catch (Exception) {}
					}
				}
			}
			return name;
		}
	}

	/// <summary>
	/// Root-only container for operation blocks. It collects header attributes and passes its
	/// language down to child blocks, but it cannot be processed itself.
	/// </summary>
	sealed class ConnectorBlock : ScriptBlock, IProcessor, IDispatcher
	{
		/// <summary>
		/// Assigned by this constructor. Base-class methods keep reading the base class's own field
		/// instead.
		/// </summary>
		private XPathNode node;
		public AttributeMap Headers = new AttributeMap();

		/// <summary>
		/// The base parameterless constructor runs first. Attributes map to Headers keys,
		/// lang-prefixed names set Language, and any other name throws.
		/// </summary>
		public ConnectorBlock(XPathNode element)
		{
			node = element;
			if ( node.GetParent() != null )
			{
				throw new RssScriptException("mirorel:connector", "mirorel:connector should be the root CXMLElement.", node);
			}

			AttributeEnumerator en = node.Attributes.Enumerate();
			while ( en.MoveNext() )
			{
				PrefixedEntry attribute = (PrefixedEntry) en.GetCurrent();
				string name = attribute.GetName(); // attribute name
				string value = attribute.GetValue(); // attribute value
				if ( AttributeNameMatcher.Matches(name, "version") )
				{
					this.Headers.Put("version", value);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "lang", 448, 461) )
				{
					Language = value;
				}
				else if ( StringChecks.AreEqual(name, "company", 332, 303) )
				{
					this.Headers.Put("company", value);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "copy", 960, 973) )
				{
					this.Headers.Put("copyright", value);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "trade", 1002, 999) )
				{
					this.Headers.Put("trademark", value);
				}
				else if ( StringChecks.AreEqual(name, "title", 784, 883) )
				{
					this.Headers.Put("title", value);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "key", 224, 237) )
				{
					this.Headers.Put("keywords", value);
				}
				else if ( HmacHelper.StartsWithPrefix(name, "desc", 60, 49) )
				{
					this.Headers.Put("description", value);
				}
				else if ( StringChecks.AreEqual(name, "url", 594, 561) )
				{
					this.Headers.Put("url", value);
				}
				else
				{
					throw new RssScriptException("mirorel:connector", "Unknown attribute \"" + name + "\".", node);
				}
			}
		}

		/// <summary>
		/// Always throws, so a connector can only run through the operations it contains.
		/// </summary>
		public override void Process(QuerySession session)
		{
			throw new MelmeTro.RSBException("mirorel:script_connector", "MelmeTro connectors cannot be executed by themselves, execute the operation inside.");
		}

		/// <summary>
		/// Keeps only ScriptBlock children. When the connector has a language, it overwrites each
		/// child block's own Language with it.
		/// </summary>
		public override void Dispatch(XPathNode child)
		{
			if ( child.Tag is ScriptBlock )
			{
				ScriptBlock block = (ScriptBlock) child.Tag;
				ChildBlocks.AddItem(block);
				if ( Language != null )
				{
					block.Language = Language;
				}
			}
		}

		/// <summary>
		/// The two int parameters are not used. It returns the next byte, or -1 at the end of the
		/// stream.
		/// </summary>
		internal static int ReadStreamByte(Stream stream, int seed, int key)
		{
			return stream.ReadByte();
		}

		/// <summary>
		/// The int parameters are not used. Path.GetExtension returns the extension including its
		/// period, or an empty string when there is none.
		/// </summary>
		internal static string GetFileExtension(string path, int seed, int key)
		{
			return Path.GetExtension(path);
		}
	}

	/// <summary>
	/// Formats each item as it arrives and writes it straight to the session's default scope, as a
	/// per-item block in list mode or as rows under one header in table mode.
	/// </summary>
	sealed class ConsoleResponseWriter : IPhaseHandler, IApplier
	{
		/// <summary>
		/// Column width in characters. Finish may change it and keeps it at 10 or more, and Pad
		/// uses it for truncation and padding.
		/// </summary>
		private int width = 20;
		/// <summary>
		/// 0 gives the list layout with left-aligned padding. Finish sets 1 for the table layout
		/// with right-aligned padding.
		/// </summary>
		private int tableMode = 0;
		private int columnCount = 0;
		/// <summary>
		/// Set from the first item in table mode. Every later item prints these same columns in the
		/// same order.
		/// </summary>
		private StringList columnNames = null;
		private OutputBuffer buffer = new OutputBuffer();
		private int itemCount = 0;
		private string header = "";
		private string body = "";

		public ConsoleResponseWriter()
		{
		}

		/// <summary>
		/// Attribute names are sorted first. In list mode, only names with a registry entry are
		/// printed, one padded name and value line each.
		/// </summary>
		private void FormatItem(ItemAttributes item)
		{
			StringList attributes = item.ListAttrNames(null, false);
			string[] names = new string[attributes.GetCount()];
			for ( int i = 0; i < attributes.GetCount(); i++ )
			{
				names[i] = (string) attributes.GetItem(i);
			}

			Array.Sort<string>(names);

			if ( tableMode == 0 )
			{
				body = body + "\n  ##### Item " + itemCount + "#####\n";
				for ( int i = 0; i < names.Length; i++ )
				{
					string name = names[i];
					RegistryEntry entry = WebUtils.LookupEntry(name);
					if ( entry != null )
					{
						body = body + "\n" + Pad(name) + " : " + JoinValues(item.GetValues(name, true));
					}
				}
			}
			else if ( columnNames == null )
			{
				columnNames = new StringList();
				for ( int i = 0; i < names.Length; i++ )
				{
					string name = names[i];
					RegistryEntry entry = WebUtils.LookupEntry(name);
					if ( entry != null && (entry.Link == null || ! StringChecks.AreEqual(entry.Link, "rss", 960, 931)) )
					{
						Asn1Object.AddOrIndexOf(columnNames, name, 1002, 998);
						header = header + Pad(entry.Description);
						body = body + Pad(JoinValues(item.GetValues(name, true)));
						columnCount++;
					}
				}

				// If that rule finds no columns, any name with a registry entry is used instead.
				if ( columnCount == 0 )
				{
					for ( int i = 0; i < names.Length; i++ )
					{
						string name = names[i];
						RegistryEntry entry = WebUtils.LookupEntry(name);
						if ( entry == null )
							continue;
						Asn1Object.AddOrIndexOf(columnNames, name, 60, 48);
						header = header + Pad(entry.Description);
						body = body + Pad(JoinValues(item.GetValues(name, true)));
						columnCount++;
					}
				}
			}
			else
			{
				for ( int i = 0; i < columnNames.GetCount(); i++ )
				{
					string name = (string) columnNames.GetItem(i);
					body += Pad(JoinValues(item.GetValues(name, true)));
				}
			}
		}

		/// <summary>
		/// columnCount, header and body are reset for each item, but columnNames persists. The
		/// header is written only with the first item, so three items give one header line and
		/// three body lines.
		/// </summary>
		public void Apply(QuerySession session, ItemAttributes item)
		{
			columnCount = 0;
			itemCount++;
			header = "";
			body = "";
			FormatItem(item);
			if ( itemCount == 1 )
			{
				buffer.Append(header + "\n");
			}
			buffer.Append(body + "\n");
			Flush(session);
		}

		public void Start(QuerySession session)
		{
			Flush(session);
		}

		/// <summary>
		/// When there is no default scope, the text is dropped, because the buffer is replaced
		/// whether or not it was written. Any write failure is rethrown wrapped in the library's
		/// exception type.
		/// </summary>
		private void Flush(QuerySession session)
		{
			try
			{
				byte[] data = ArraySlicer.GetBytes(buffer.GetText());
				if ( session.defaultScope != null )
				{
					session.defaultScope.Write(data);
					session.defaultScope.Flush();
				}
				buffer = new OutputBuffer();
			}
			catch (Exception ex)
			{
				throw new MelmeTro.RSBException("mirorel:console_repsonse", "Unable to write to the console.The write failed because of the following error." + ServiceException.DescribeException(ex));
			}
		}

		/// <summary>
		/// A null or empty list gives "". A single value is returned unchanged. Several values are
		/// joined with commas after commas inside each value become '/', so ["a,b","c"] gives
		/// "a/b,c".
		/// </summary>
		private string JoinValues(StringList values)
		{
			string result = "";
			if ( values != null )
			{
				if ( values.GetCount() == 1 )
				{
					result = (string) values.GetItem(0);
				}
				else
				{
					for ( int i = 0; i < values.GetCount(); i++ )
					{
						if ( i != 0 )
						{
							result = result + ',';
						}
						result = result + WebUtils.ReplaceChars((string) values.GetItem(i), new char[] { ',' }, '/');
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Text longer than width-1 is cut to its first width-6 characters plus " ...". With width
		/// 20, a 25-character text becomes 18 characters, which are then padded to 20.
		/// </summary>
		private string Pad(string text)
		{
			if ( StringChecks.GetLength(text, 427, 456) > width - 1 )
			{
				text = AttributeNameMatcher.Slice(text, 0, width - 6) + " ...";
			}

			string format = "{0,";
			if ( tableMode == 0 )
			{
				format = format + "-";
			}
			format = string.Concat(format, width, "}");
			return string.Format(format, text);
		}

		/// <summary>
		/// The error code and description are appended after any buffered text and flushed
		/// immediately.
		/// </summary>
		public void Fail(QuerySession session, MelmeTro.RSBException error)
		{
			string description = "";
			description = description + ServiceException.ExtractMessage(error, 151, 136);
			buffer.Append("Error Code: " + MelmeTro.FeedOps.Sort.ReadErrorField(error, 47, 126) + "\n");
			buffer.Append("Error Description: " + description);
			Flush(session);
		}

		/// <summary>
		/// TableOutput switches to table mode. A parsed ColumnWidth of 0 keeps the current width,
		/// and any width below 10 is raised to 10, so "5" gives 10.
		/// </summary>
		public void Finish(QuerySession session)
		{
			if ( session.settings.TableOutput )
			{
				tableMode = 1;
			}

			string value = session.settings.ColumnWidth;
			if ( value != null )
			{
				int parsed = WebUtils.TryParseInt(value);
				if ( parsed != 0 )
				{
					width = parsed;
				}

				if ( width < 10 )
				{
					width = 10;
				}
			}
		}

		/// <summary>
		/// The int parameters are not used. It only reports whether the stream supports writing.
		/// </summary>
		internal static bool StreamCanWrite(Stream stream, int seed, int key)
		{
			return stream.CanWrite;
		}
	}
}
