/*
 * Implements the element types of an XML script language (select with value branches and a
 * default, set, unset, parameter, throw, try with catch and finally) and an event system that runs
 * event scripts from an events folder. Each element's constructor turns its node's attributes into
 * FormatTemplate objects and throws ScriptException on unknown or conflicting attributes. Its Run
 * renders those templates against a RequestContext; every Run except the parameter element's first
 * flushes pending output and sets the depth from the node offset. The container elements take
 * their default, catch and finally children out of the node tree through AddChild, so the normal
 * child loops skip them. EventManager and EventWorker share one ObjectList queue guarded by lock
 * and monitor wait/pulse: Dispatch enqueues a request and starts a worker thread if needed, the
 * worker takes requests in FIFO order, and failures are reported as "log" events.
 */
using System;

namespace App.Metadata
{
	#region SelectElement internal sealed class
	// Select choose one amount the content provided by the different branches
	internal sealed class SelectElement : IRsbElement, IRsbContainer
	{
		/// <summary>
		/// Accepts exactly one of the value and attr attributes, matched with StringHelper.IsMatch;
		/// any other attribute throws. The two checks after the loop guarantee that exactly one
		/// template is set, which Run relies on because it uses attrTemplate whenever valueTemplate
		/// is null.
		/// </summary>
		public SelectElement(XmlNode node)
		{
			this.node=node;

			ObjectEnumerator attributes=this.node.Attributes.CreateEnumerator();

			while(attributes.HasNext())
			{
				XmlAttribute attribute=((XmlAttribute)(attributes.NextItem()));
				string name=attribute.GetLocalName();
				string value=attribute.GetValue();
				if(StringHelper.IsMatch(name, "value"))
				{
					valueTemplate=new FormatTemplate(value,this.node);
				}
				else if(StringHelper.IsMatch(name, "attr"))
				{
					this.attrTemplate=new FormatTemplate(value,this.node);
				}
				else
					throw new ScriptException("rsb:select","Unknown attribute "+name+".",this.node);
			}
			if(valueTemplate==null && this.attrTemplate==null)
				throw new ScriptException("rsb:select","The parameter value OR attr must be specified for rsb:select.",this.node);

			if(valueTemplate!=null && this.attrTemplate!=null)
				throw new ScriptException("rsb:select","Both value OR attr cannot be specified for rsb:select.",this.node);
		}

		/// <summary>
		/// Resolves one selected string and then runs every ValueElement child whose Matches
		/// accepts it, not only the first. For example, with a rendered value "b" and branches a,
		/// b, b, both b branches run. The default element runs only when nothing matched, which
		/// includes the case where selected is null.
		/// </summary>
		public void Run(RequestContext context)
		{
			bool matched=false;

			context.FlushPending();

			context.SetDepth(node.Offset);

			string selected=null;

			if(valueTemplate!=null)
				selected=valueTemplate.Render(context);
			else
			{
				// IndexOf finds the first dot, so "user.id" reads attribute "id" of the item
				// returned by CreateUserItem("user"), and "a.b.c" reads attribute "b.c" of item
				// "a".
				string attrPath=this.attrTemplate.Render(context);
				// find creator
				int dotIndex=attrPath.IndexOf(".");

				if(dotIndex!=-1)
				{
					// look for scope;
					RsbItem creator=context.CreateUserItem(StringHelper.Substring(attrPath, 0, dotIndex));

					selected=creator.GetAttribute(StringHelper.Substring(attrPath, dotIndex+1));

				}
				else
				{
					// Without a dot the attribute is read from the current input item, and because
					// dotIndex is -1 the substring starts at index 0.
					RsbItem input=context.PeekInput();
					selected=input.GetAttribute(StringHelper.Substring(attrPath, dotIndex+1));
				}
			}

			// A null selection, such as an attribute that is absent, skips the branch loop
			// entirely and falls through to the default.
			if(selected!=null)
			{
				ObjectList children=node.GetChildren();
				ObjectEnumerator enumerator=children.CreateEnumerator();
				while(enumerator.HasNext())
				{
					XmlNode child=((XmlNode)(enumerator.NextItem()));
					if(child.UserData is ValueElement)
					{
						ValueElement valueElement=((ValueElement)(child.UserData));
						if(valueElement!=null	&& valueElement.Matches(selected, context))
						{
							valueElement.Run(context);
							matched=true;
						}
					}
				}
			}
			if(!matched)
			{
				if(this.defaultElement!=null)
					this.defaultElement.Run(context);
			}
		}

		/// <summary>
		/// Only DefaultElement children are captured, and they are removed from the node so that
		/// Run and Render do not visit them as ordinary children. A second default overwrites the
		/// first, and all other children stay in the tree.
		/// </summary>
		public void AddChild(XmlNode child)
		{
			if(child.UserData is DefaultElement)
			{
				this.node.RemoveChild(child);
				this.defaultElement=((DefaultElement)(child.UserData));
			}
		}

		/// <summary>
		/// Concatenates the rendering of the remaining children and then appends the default
		/// wrapped in "default(...)". For example, children that render "A" and "B" with a default
		/// that renders "C" give "ABdefault(C)".
		/// </summary>
		public string Render()
		{
			string result="";

			ObjectList children=node.GetChildren();
			ObjectEnumerator enumerator=children.CreateEnumerator();
			while(enumerator.HasNext())
			{
				XmlNode child=((XmlNode)(enumerator.NextItem()));
				IRsbElement action=((IRsbElement)(child.UserData));
				if(action!=null)
					result+=action.Render();

			}
			// now write the range of actions

			if(this.defaultElement!=null)
				result=result+"default("+this.defaultElement.Render()+")";

			string text=result;
			return text;
		}

		private DefaultElement defaultElement;
		private XmlNode node;
		private FormatTemplate valueTemplate;

		private FormatTemplate attrTemplate;
	}
	#endregion

	#region SetElement internal sealed class
	// Sets an attribute or a namespace of an item, or copies another item into it
	internal sealed class SetElement : IRsbElement
	{
		/// <summary>
		/// Attribute names here are compared with string.Equals, which is exact and case-sensitive.
		/// Either attr or item is required, and copyfrom together with attr is rejected. A copy can
		/// therefore happen only when item is given.
		/// </summary>
		public SetElement(XmlNode node)
		{
			this.node=node;

			ObjectEnumerator attributes=this.node.Attributes.CreateEnumerator();

			while(attributes.HasNext())
			{
				XmlAttribute attribute=((XmlAttribute)(attributes.NextItem()));
				string name=attribute.GetLocalName();
				string value=attribute.GetValue();

				if( name.Equals("item") )
				{
					this.itemTemplate=new FormatTemplate(value,this.node);
				}
				else if( name.Equals("attr") )
				{
					this.attrTemplate=new FormatTemplate(value,this.node);
				}
				else	if( name.Equals("value") )
				{
					this.valueTemplate=new FormatTemplate(value,this.node);
				}
				else if( name.Equals("ns") )
				{
					this.nsTemplate=new FormatTemplate(value,this.node);
				}
				else if( name.Equals("copyfrom") )
				{
					this.copyFromTemplate=new FormatTemplate(value,this.node);
				}
				else
					throw new ScriptException("rsb:set","Unknown attribute \"" + name +"\".",this.node);
			}

			if(this.attrTemplate==null && this.itemTemplate==null)
				throw new ScriptException("rsb:set","The 'attr' or the 'item' parameter  must be specified.", this.node);

			if(this.copyFromTemplate!=null && this.attrTemplate!=null)
				throw new ScriptException("rsb:set","You cannot copy an item into an attribute.", this.node);
		}

		/// <summary>
		/// Steps run in a fixed order: resolve the target, set the attribute, add the namespace,
		/// then copy from another item. The target is the item returned by CreateUserItem for the
		/// rendered item name, or else the current output item.
		/// </summary>
		public void Run(RequestContext context)
		{
			context.FlushPending();
			context.SetDepth(node.Offset);

			if(this.itemTemplate!=null)
				target=context.CreateUserItem(this.itemTemplate.Render(context));
			else
				target=context.PeekOutput();

			if(this.attrTemplate!=null)
				attrName=this.attrTemplate.Render(context);

			if(attrName!=null)
			{
				string value="";

				// With no value attribute, the children are run with output redirected into a
				// MemoryBuffer, and the decoded bytes become the value. The finally block restores
				// the previous alternate stream even if a child throws; otherwise later output
				// would keep going into the discarded buffer.
				if(this.valueTemplate==null)
				{
					// the value is embedded we need to figure it out.
					MemoryBuffer buffer=new MemoryBuffer();

					OutputStreamWrapper previous=null;

					try
					{
						previous=context.GetAltStream();
						context.SetStream(buffer);

						ObjectList children=node.GetChildren();
						ObjectEnumerator enumerator=children.CreateEnumerator();
						while(enumerator.HasNext())
						{
							XmlNode child=((XmlNode)(enumerator.NextItem()));
							IRsbElement action=((IRsbElement)(child.UserData));
							if(action!=null)
								action.Run(context);
						}

						value=NameMatcher.Decode(buffer.GetBytes());
					}
					finally
					{
						// stop redirection
						context.SetStream(previous);
					}

				}
				else
					value=this.valueTemplate.Render(context);

				// now find doth of the indexof if there is one.
				int dotIndex=attrName.IndexOf(".");

				// make sure it is not specified twice.
				if (this.itemTemplate != null && dotIndex != -1)
					throw new ScriptException("rsb:set", "You can either specify an item name using the item parameter or as part of the attr not both. Item parameter specified is " + this.itemTemplate.Render(context) + " and attr parameter specified is " + attrName + ".", node);

				// The value has already been computed at this point, so any embedded children have
				// already run even if the conflict check above throws. "cart.total" with value "5"
				// sets attribute "total" on item "cart"; a name without a dot is set on the
				// target.
				if(dotIndex!=-1)
				{
					// look for scope;
					RsbItem item=context.CreateUserItem(StringHelper.Substring(attrName, 0, dotIndex));
					item.SetAttribute(StringHelper.Substring(attrName, dotIndex+1), value);
				}
				else
					target.SetAttribute(attrName, value);
			}

			// The rendered text is parsed into a namespace declaration, and its prefix and URI are
			// added to the target.
			if(this.nsTemplate!=null)
			{
				XmlNamespaceDeclaration declaration=new XmlNamespaceDeclaration(this.nsTemplate.Render(context));
				if (declaration != null)
					target.AddNamespace(declaration.Prefix, declaration.Uri);
				else
					throw new ScriptException("rsb:set", "Invalid namespace: " + this.nsTemplate.Render(context), node);
			}

			// The source is looked up with FindItem by its rendered name and copied into the
			// target with CopyFrom(source, true); a missing source throws a ScriptException.
			if(this.copyFromTemplate!=null)
			{
				RsbItem source=context.FindItem(this.copyFromTemplate.Render(context));
				if (source == null)
					throw new ScriptException("rsb:set", "The item " + this.copyFromTemplate.Render(context) + " does not exist.", node);
				else
					target.CopyFrom(source, true);

			}
		}

		/// <summary>
		/// The set element contributes no text to a render.
		/// </summary>
		public string Render()
		{
			string result="";
			return result;
		}

		private FormatTemplate attrTemplate;
		/// <summary>
		/// Holds the attribute name from the most recent run, where attrTemplate is present; it is
		/// internal, so other code in the assembly can read it.
		/// </summary>
		internal string attrName;
		private FormatTemplate copyFromTemplate;
		private FormatTemplate itemTemplate;

		internal RsbItem outputBag=null;
		/// <summary>
		/// Holds the item that the most recent run wrote to.
		/// </summary>
		internal RsbItem target=null;

		private XmlNode node;
		private FormatTemplate nsTemplate;
		private FormatTemplate valueTemplate;
	}
	#endregion

	#region ParameterElement internal sealed class
	// Parameter declaration; reads its type and value and does nothing at run time.
	internal sealed class ParameterElement : IRsbElement
	{
		/// <summary>
		/// Records the node's line and column and passes the parent node to ParserHelper.SetRoot.
		/// It reads type and value and, unlike the other elements, ignores unknown attributes
		/// without throwing. Run does nothing and Render returns an empty string.
		/// </summary>
		public ParameterElement(XmlNode node)
		{
			this.node=node;
			this.line=this.node.Line;
			this.column=this.node.Column;

			ParserHelper.SetRoot(this.node.GetParent());

			ObjectEnumerator attributes=node.Attributes.CreateEnumerator();

			while(attributes.HasNext())
			{
				XmlAttribute attribute=((XmlAttribute)(attributes.NextItem()));
				string name=attribute.GetLocalName();
				string value=attribute.GetValue();

				if(StringHelper.IsMatch(name, "type"))
				{
					this.type=value;
				}
				else if(StringHelper.IsMatch(name, "value"))
				{
					this.value=value;
				}
			}
		}

		public void Run(RequestContext context)
		{
			return;
		}

		public string Render()
		{
			string result="";

			return result;
		}

		private XmlNode node;
		private string type="";
		private string value=null;
		private int line=-1;
		private int column=-1;
	}
	#endregion

	#region ThrowElement internal sealed class
	// Throws a script exception with the given code, message and details.
	internal sealed class ThrowElement : IRsbElement
	{
		/// <summary>
		/// The code attribute is required, while the others are matched by prefix: any name
		/// starting with "desc" or "mes", such as "description" or "message", sets the message, and
		/// a name starting with "details" sets the details. A missing message or details becomes an
		/// empty template, so Run can render all three templates unconditionally.
		/// </summary>
		public ThrowElement(XmlNode node)
		{
			this.node=node;

			ObjectEnumerator attributes=node.Attributes.CreateEnumerator();

			while(attributes.HasNext())
			{
				XmlAttribute attribute=((XmlAttribute)(attributes.NextItem()));
				string name=attribute.GetLocalName();
				string value=attribute.GetValue();

				if(name.Equals("code"))
				{
					this.codeTemplate=new FormatTemplate(value,this.node);
				}
				else if(name.StartsWith("desc") || name.StartsWith("mes"))
				{
					this.messageTemplate=new FormatTemplate(value,this.node);
				}
				else	if(name.StartsWith("details"))
				{
					this.detailsTemplate=new FormatTemplate(value,this.node);
				}
				else
					throw new ScriptException("rsb:throw","Unknown attribute "+name+".",this.node);
			}

			if(this.codeTemplate==null)
				throw new ScriptException("rsb:throw","Attribute code must be specified.",this.node);

			if(this.messageTemplate==null)
				this.messageTemplate=new FormatTemplate("",this.node);

			if(this.detailsTemplate==null)
				this.detailsTemplate=new FormatTemplate("",this.node);

		}

		/// <summary>
		/// Always ends by throwing, so it never returns normally; the exception carries the
		/// rendered code, message and details.
		/// </summary>
		public void Run(RequestContext context)
		{
			context.FlushPending();
			context.SetDepth(node.Offset);

			ScriptException exception=new ScriptException(this.codeTemplate.Render(context),this.messageTemplate.Render(context),node);
			exception.SetDetails(this.detailsTemplate.Render(context));
			throw exception;
		}

		public string Render()
		{
			string result="";
			return result;
		}

		private FormatTemplate codeTemplate;
		private FormatTemplate detailsTemplate;
		private FormatTemplate messageTemplate;
		private XmlNode node;
	}
	#endregion

	#region TryElement internal sealed class
	// Runs its children, passes errors to the catch handlers and always runs the finally block.
	internal sealed class TryElement : IRsbElement, IRsbContainer
	{
		/// <summary>
		/// Any attribute on the node is rejected. Handlers are kept in an ordered list that
		/// AddChild fills.
		/// </summary>
		public TryElement(XmlNode node)
		{
			this.node=node;

			this.handlers=new ObjectList();

			if(node.Attributes!=null && node.Attributes.GetCount()!=0)
				throw new ScriptException("rsb:try","rsb:try should not have any attributes.", this.node);
		}

		/// <summary>
		/// Runs the children in order. An RSBException goes to the handlers unchanged; any other
		/// exception is first wrapped as an RSBException with code "system" and the formatted
		/// exception text. Because the RSBException catch comes first, script errors are not
		/// wrapped twice. The finally block runs last, including when HandleError rethrows.
		/// </summary>
		public void Run(RequestContext context)
		{
			context.FlushPending();
			context.SetDepth(node.Offset);

			try
			{
				ObjectList children=node.GetChildren();
				ObjectEnumerator enumerator=children.CreateEnumerator();
				while(enumerator.HasNext())
				{
					XmlNode child=((XmlNode)(enumerator.NextItem()));
					IRsbElement action=((IRsbElement)(child.UserData));
					if(action!=null)
						action.Run(context);
				}
			}
			catch(MelmeTro.RSBException error)
			{
				this.HandleError(error, context);
			}
			catch(System.Exception exception)
			{
				MelmeTro.RSBException wrapped=new MelmeTro.RSBException("system",ExceptionFormatter.Format(exception));
				this.HandleError(wrapped, context);
			}
			finally
			{
				if(finallyBlock!=null)
					finallyBlock.Run(context);
			}
		}

		/// <summary>
		/// Handlers are tried in the order they were added: each one receives the error and
		/// executes, and the loop stops at the first handler that reports IsHandled. If no handler
		/// accepts the error, including when there are no handlers, the original error is rethrown.
		/// </summary>
		private void HandleError(MelmeTro.RSBException error, RequestContext context)
		{
			bool handled=false;

			for(int index=0;index<this.handlers.GetCount();index++)
			{
				RsbCatchHandler handler=((RsbCatchHandler)(this.handlers.GetAt(index)));
				handler.SetError(error);
				handler.Execute(context);
				if((handled=handler.IsHandled()))
					break;
			}

			if(!handled)
				throw(error);
		}

		/// <summary>
		/// Catch handlers are appended in document order and removed from the tree. Only one
		/// finally block is allowed; a second one throws. Any other child stays in the node to be
		/// run normally.
		/// </summary>
		public void AddChild(XmlNode child)
		{
			if(child.UserData is RsbCatchHandler)
			{
				this.node.RemoveChild(child);
				this.handlers.AddItem(child.UserData);
			}
			else
			{
				if(child.UserData is FinallyBlock)
				{
					if(this.finallyBlock==null)
						this.finallyBlock=((FinallyBlock)(child.UserData));
					else
						throw new ScriptException("rsb:script","rsb:finally can not be repeated within a rsb:script section.", node);
					this.node.RemoveChild(child);
				}
			}
		}

		/// <summary>
		/// Only the remaining children are rendered, so handlers and the finally block, which
		/// AddChild removed, do not appear.
		/// </summary>
		public string Render()
		{
			string result="";

			ObjectList children=node.GetChildren();
			ObjectEnumerator enumerator=children.CreateEnumerator();
			while(enumerator.HasNext())
			{
				XmlNode child=((XmlNode)(enumerator.NextItem()));
				IRsbElement action=((IRsbElement)(child.UserData));
				if(action!=null)
					result+=action.Render();

			}
			string text=result;
			return text;
		}

		private ObjectList handlers;
		private XmlNode node;
		private FinallyBlock finallyBlock=null;
	}
	#endregion

	#region UnsetElement internal sealed class
	// Removes an attribute or a namespace of an item, or the item itself
	internal sealed class UnsetElement : IRsbElement
	{
		/// <summary>
		/// All three attributes are optional, so a node with none of them is accepted at
		/// construction and its Run does nothing.
		/// </summary>
		public UnsetElement(XmlNode node)
		{
			this.node=node;

			ObjectEnumerator attributes=this.node.Attributes.CreateEnumerator();

			while(attributes.HasNext())
			{
				XmlAttribute attribute=((XmlAttribute)(attributes.NextItem()));
				string name=attribute.GetLocalName();
				string value=attribute.GetValue();

				if(StringHelper.IsMatch(name, "item"))
				{
					this.itemTemplate=new FormatTemplate(value,this.node);
				}
				else if(StringHelper.IsMatch(name, "attr"))
				{
					this.attrTemplate=new FormatTemplate(value,this.node);
				}
				else if(StringHelper.IsMatch(name, "ns"))
				{
					this.nsTemplate=new FormatTemplate(value,this.node);
				}
				else
					throw new ScriptException("rsb:unset","Unknown attribute \""+name+"\".",this.node);
			}
		}

		/// <summary>
		/// Unlike set, the target is looked up with TryFindItem, so no item is created and a
		/// missing item leaves the target null and the run silent. The target is the named item or,
		/// without an item attribute, the current output item.
		/// </summary>
		public void Run(RequestContext context)
		{
			context.FlushPending();
			context.SetDepth(node.Offset);

			int dotIndex;

			if(this.itemTemplate!=null)
				target=context.TryFindItem(this.itemTemplate.Render(context));
			else
				target=context.PeekOutput();

			// A dotted attr replaces the target: "cart.total" makes item "cart" the target and
			// "total" the attribute name, even when an item attribute was also given.
			if(this.attrTemplate!=null)
			{
				attrName=this.attrTemplate.Render(context);

				// find doth of the indexof.
				if((dotIndex=attrName.IndexOf("."))!=-1)
				{
					// actually walk through the doth thing.
					target=context.TryFindItem(StringHelper.Substring(attrName, 0, dotIndex));
					attrName=StringHelper.Substring(attrName, dotIndex+1);
				}
			}

			// Namespace removal runs only when a target was found.
			if(this.nsTemplate!=null && target!=null)
			{
				XmlNamespaceDeclaration declaration=new XmlNamespaceDeclaration(this.nsTemplate.Render(context));
				if(declaration!=null)
					target.RemoveNamespace(declaration.Prefix, declaration.Uri);
				else
					throw new ScriptException("rsb:unset","Invalid namespace declaration: "+this.nsTemplate.Render(context),node);
			}

			// If an attribute name is set, the attributes with that name are removed and the item
			// survives. Otherwise the whole named item is removed through context.RemoveItem.
			if(target!=null)
			{
				if(attrName!=null)
					target.RemoveAttributes(attrName);
				else
				{
					// Names beginning with an underscore are protected: item "_session" throws,
					// while item "cart" is removed.
					if(this.itemTemplate!=null)
					{
						// prevent item to be deleted
						if(this.itemTemplate.Render(context).StartsWith("_"))
							throw new ScriptException("rsb:unset","You cannot delete an item whose name start with _ :"+this.itemTemplate.Render(context),node);

						context.RemoveItem(this.itemTemplate.Render(context));
					}

				}
			}

		}

		public string Render()
		{
			string result="";
			return result;
		}

		internal RsbItem target=null;
		internal string attrName;

		private FormatTemplate attrTemplate;
		private FormatTemplate itemTemplate;
		private FormatTemplate nsTemplate;

		private XmlNode node;
	}
	#endregion

	#region EventWorker class
	/// <summary>
	/// Runs on a background thread started by EventManager.Dispatch and drains the queue it shares
	/// with that manager, calling each event script in order.
	/// </summary>
	internal sealed class EventWorker
	{
		public EventWorker(EngineHost host, ObjectList queue, string logScriptPath)
		{
			this.host=host;
			this.queue=queue;
			this.logScriptPath=logScriptPath;
		}

		/// <summary>
		/// The worker exits after 20 consecutive empty polls, each waiting up to 100 ms, so it
		/// stops after about 2 seconds idle. Dispatch starts a new worker when the old one is no
		/// longer alive or is exiting.
		/// </summary>
		public void Process()
		{
			// While the host is not available, the loop sleeps for 500 ms without counting idle
			// rounds, so it can wait indefinitely until stopRequested is set; an exception during
			// the sleep ends the worker.
			int idleCount = 0;
			while (!this.stopRequested && idleCount < 20)
			{
				EventRequest firedEvent=null;
				// wait until the host is available
				if (this.host.GetHost() == null)
				{
					try
					{
						System.Threading.Thread.Sleep(500);
					}
					catch (System.Exception)
					{
						// nothing should happen with the thread here
						return;
					}
					continue;
				}

				// Under the queue lock the worker takes the head request. If the queue is empty,
				// it waits up to 100 ms, which releases the lock so Dispatch can enqueue; new
				// items reset the idle count. On the twentieth empty round it sets exiting while
				// still holding the lock, so Dispatch, which checks the flag under the same lock,
				// knows to start a new thread.
				lock (this.queue)
				{
					if (this.queue.GetCount() > 0)
					{
						firedEvent = ((EventRequest)(this.queue.GetItem(0)));
						this.queue.RemoveAtIndex(0);
					}
					else
					{
						idleCount++;
						MonitorHelper.Wait(this.queue,100);
						if (this.queue.GetCount() > 0)
							idleCount = 0;
						else if (idleCount >= 20)
							this.exiting = true;
					}
					MonitorHelper.PulseAll(this.queue);
				}


				if (firedEvent == null)
					continue;

				// Each event gets a fresh CallContext that collects results and a context in event
				// mode. The event's arguments are applied as an item, the script is called, and
				// the collected results are passed to the optional callback.
				idleCount = 0;
				try
				{
					CallContext callContext = new CallContext(null);
					callContext.SetCollectResults(true);

					// fire it
					MelmeTro.RSBContext rsbContext = this.host.CreateContext(callContext, null, null);

					((OperationContext)(object)rsbContext).GetContext().outputOptions.eventMode = true;

					this.host.ApplyItem(rsbContext, new ItemWrapper(firedEvent.arguments));
					rsbContext.Call(firedEvent.scriptPath);

					ObjectList result = callContext.GetResults();

					if (firedEvent.callback != null)
						firedEvent.callback.OnResult(result);

				}
				catch (System.Exception exception)
				{
					// On failure the callback receives null, so a caller waiting for a result is
					// still answered.
					if (firedEvent.callback != null)
						firedEvent.callback.OnResult(null);

					// The failure is queued as a "log" event for the log script unless the failing
					// event is itself "log" or no log path exists; this stops a failing log script
					// from requeueing itself forever.
					if (!(firedEvent.eventName.ToLower().Equals("log") || this.logScriptPath == null || this.logScriptPath.Equals("")))
					{
						RsbItem newEvent = new RsbItem();
						newEvent.ReplaceAttribute("message", "Exception caused when trying to execute the event " + firedEvent.scriptPath + ".\n" + ExceptionFormatter.Format(exception));
						newEvent.ReplaceAttribute("type", "error");
						newEvent.ReplaceAttribute("timestamp", TimeUtil.GetTimestamp());
						// note: logging to the log file can not provide any further
						//       error report. If this happens then the file can not
						//       be written to anyway ...
						EventRequest logEvent = new EventRequest(this.logScriptPath, "log", newEvent, null);

						lock (this.queue)
						{
							this.queue.Add(logEvent);
							MonitorHelper.PulseAll(this.queue);
						}
					}
				}
			}
		}

		private EngineHost host;

		private ObjectList queue = null;

		private string logScriptPath = null;

		/// <summary>
		/// Set by EventManager.Stop and checked only at the top of the loop, so the event in
		/// progress finishes first.
		/// </summary>
		public bool stopRequested = false;

		/// <summary>
		/// Cleared by Dispatch when it starts a replacement thread. The old thread still leaves its
		/// loop because its local idle count has already reached 20.
		/// </summary>
		internal bool exiting = false;
	}
	#endregion

	#region EventRequest class
	/// <summary>
	/// Holds one queued event: the resolved script path, the event name (compared against "log"),
	/// the arguments and an optional callback.
	/// </summary>
	internal sealed class EventRequest
	{
		public EventRequest(string scriptPath, string eventName, RsbItem arguments, ResultCallback callback)
		{
			this.scriptPath=scriptPath;
			this.arguments=arguments;
			this.eventName=eventName;
			this.callback=callback;
		}

		public string scriptPath;
		public RsbItem arguments;
		public ResultCallback callback;

		public string eventName="";
	}
	#endregion

	#region EventManager internal sealed class
	// Runs event scripts, directly or queued on a worker thread
	internal sealed class EventManager
	{
		/// <summary>
		/// The events folder is resolved from the server path as "~/events", otherwise from the
		/// host root, otherwise from the current directory. The log script is "log.rsb" inside that
		/// folder. The worker object is created here, but no thread exists until the first
		/// Dispatch.
		/// </summary>
		public EventManager(EngineHost host)
		{
			ServerPath serverPath=AppContext.GetServerPath();

			if (serverPath != null)
				this.eventsPath=serverPath.MapPath("~/"+FolderName);
			else
			if (host.GetRootPath()!=null)
				this.eventsPath=WebUtils.MapPath(host.GetRootPath(), FolderName);
			else
				this.eventsPath=WebUtils.MapPath(".",FolderName);

			this.host=host;

			this.queue=new ObjectList();

			string logPath=WebUtils.MapPath(this.eventsPath, "log.rsb");

			this.worker=new EventWorker(host, this.queue, logPath);

		}

		/// <summary>
		/// Only sets the flag, under the queue lock, and neither waits nor pulses. The worker stops
		/// after its current wait, sleep or event.
		/// </summary>
		public void Stop()
		{
			lock(this.queue)
			{
				worker.stopRequested=true;
			}
		}

		/// <summary>
		/// Adds the ".rsb" suffix when it is missing, so "orders" checks for "orders.rsb" in the
		/// events folder.
		/// </summary>
		public bool ScriptExists(string name)
		{
			string file=WebUtils.MapPath(this.eventsPath, name);
			if (!file.EndsWith(".rsb"))
				file += ".rsb";

			if (System.IO.File.Exists(file))
				return true;
			else
				return false;
		}

		/// <summary>
		/// Runs an event synchronously on the caller's thread and returns the collected results. It
		/// returns null for an empty name, a missing host or a missing script file. On an exception
		/// it runs a "log" event with the error details unless the failing event is "log", which
		/// limits the recursion to one level, and then returns null.
		/// </summary>
		public ObjectList RunEvent(string name, RsbItem arguments)
		{
			try
			{
				if (name == null || name.Length < 1 || this.host == null)
					return null;

				CallContext callContext = new CallContext(null);
				callContext.SetCollectResults(true);

				MelmeTro.RSBContext rsbContext = this.host.CreateContext(callContext, null, null);

				RequestContext requestContext=((OperationContext)(object)rsbContext).GetContext();

				string inFile = WebUtils.MapContextPath(requestContext, this.eventsPath, name);

				if (!inFile.EndsWith(".rsb"))
					inFile += ".rsb";

				if (System.IO.File.Exists(inFile))
				{
					requestContext.outputOptions.eventMode = true;

					this.host.ApplyItem(rsbContext, new ItemWrapper(arguments));
					rsbContext.Call( inFile );
					return callContext.GetResults();
				}
				else
					return null;
			}
			catch (System.Exception exception)
			{

				if (!name.ToLower().Equals("log"))
				{
					RsbItem newEvent = new RsbItem();

					newEvent.ReplaceAttribute("message", "Exception caused when trying to execute the event " + name + ".\n" + ExceptionFormatter.Format(exception));
					newEvent.ReplaceAttribute("type","error");
					newEvent.ReplaceAttribute("timestamp", TimeUtil.GetTimestamp());
					// note: logging to the log file can not provide any further
					//       error report. If this happens then the file can not
					//       be written to anyway ...
					this.RunEvent("log", newEvent);
				}
				return null;
			}
		}

		/// <summary>
		/// Queues an event for the worker thread instead of running it. For an empty name or a
		/// missing host the callback gets null at once; when the script file does not exist,
		/// nothing is queued and the callback is not called.
		/// </summary>
		public void Dispatch(string name, RsbItem arguments, ResultCallback callback)
		{
			if (WebUtils.AlwaysFalse())
				return;

			try
			{
				if (name == null || name.Length < 1 || this.host == null)
				{
					callback.OnResult(null);
					return;
				}

				CallContext callContext = new CallContext(null);

				MelmeTro.RSBContext rsbContext = this.host.CreateContext(callContext, null, null);

				RequestContext requestContext=((OperationContext)(object)rsbContext).GetContext();

				string inFile = WebUtils.MapContextPath(requestContext, this.eventsPath, name);

				if (!inFile.EndsWith(".rsb"))
					inFile += ".rsb";

				if (System.IO.File.Exists(inFile))
				{

					EventRequest request = new EventRequest(inFile, name, arguments, callback);

					lock(this.queue)
					{
						// put the event in the stack
						this.queue.Add(request);

						// A thread is started when none exists, when it has ended, or when the
						// running one has flagged exiting. Enqueueing and this check share the
						// worker's lock, so a request cannot be lost between the worker's last
						// empty poll and its exit.
						if (this.workerThread == null || !this.workerThread.IsAlive || this.worker.exiting)
						{
							this.worker.exiting = false;
							this.workerThread = new System.Threading.Thread(new System.Threading.ThreadStart(this.worker.Process));
							this.workerThread.Start();
						}
						// Wakes a worker that is blocked in its 100 ms wait so it picks up the new
						// request at once.
						MonitorHelper.PulseAll(this.queue);

					}
				}
			}
			catch (System.Exception exception)
			{
				// A dispatch failure is itself dispatched as a "log" event with the same callback,
				// unless the failing event is already "log".
				if (!name.ToLower().Equals("log"))
				{
					RsbItem newEvent = new RsbItem();

					newEvent.ReplaceAttribute("message", "Exception caused when trying to execute the event " + name + ".\n" + ExceptionFormatter.Format(exception));
					newEvent.ReplaceAttribute("type","error");
					newEvent.ReplaceAttribute("timestamp", TimeUtil.GetTimestamp());
					// note: logging to the log file can not provide any further
					//       error report. If this happens then the file can not
					//       be written to anyway ...
					this.Dispatch("log", newEvent, callback);

				}
			}
		}

		private string eventsPath;

		public EngineHost host=null;

		private EventWorker worker=null;

		private ObjectList queue=null;

		private System.Threading.Thread workerThread=null;

		/// <summary>
		/// Read only by the constructor, so a change affects only managers created afterwards.
		/// </summary>
		public static string FolderName = "events";
	}
	#endregion
}
