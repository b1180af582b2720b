using System;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Handles rsb:script, the root keyword of every script and the base class of the compiled
	/// pages. A section may name the HTTP methods it answers (method, a comma-separated list), the
	/// language of its body (language) and the operation it belongs to ("*" for any). Its info,
	/// restrict, cache, catch and finally children are held apart from the body. A compiled page
	/// overrides Exec; a section built in code runs its body callback instead.
	/// </summary>
	internal class HelpPageBase : ISyntaxVisitor, INodeVisitor
	{
		private XPathNode node;
		private string method;
		private string language;
		private string name;
		private string operation = "*";
		private OperationInfo info;
		private CacheKeyword cache;
		private UntypedList accessRules = new UntypedList();
		private UntypedList catchBlocks = new UntypedList();
		private FinallyElement finallyBlock;
		private ItemCallback body;
		private ErrorCallback onError;
		private ItemCallback onFinally;
		private string fileBeingParsed;
		private string workingDirectory;

		public HelpPageBase(XPathNode element)
		{
			node = element;
			// A nested section is allowed only inside another section.
			if (node.GetParent() != null)
			{
				KeywordParser.CreateKeyword(node.GetParent());
				if (!(node.GetParent().pendingValue is HelpPageBase))
				{
					throw new RsbScriptException("rsb:script", "rsb:script can not be used here.", node);
				}
			}
			fileBeingParsed = node.scope.fallbackText;
			workingDirectory = node.scope.defaultPrefix;
			ListCursor cursor = (ListCursor)node.Namespaces.GetIterator();
			while (cursor.HasNext())
			{
				ServerEntry attribute = (ServerEntry)cursor.Next();
				string key = attribute.GetKey();
				string value = attribute.GetExtra();
				if (TextCodec.EqualsIgnoreCase(key, "method"))
				{
					method = value;
				}
				else if (TextCodec.EqualsIgnoreCase(key, "language") || TextCodec.EqualsIgnoreCase(key, "lang"))
				{
					language = value;
				}
				else if (TextCodec.EqualsIgnoreCase(key, "operation"))
				{
					operation = value;
				}
				else if (!key.StartsWith("xmlns"))
				{
					throw new RsbScriptException("rsb:script", "Unknown attribute " + key + ".", node);
				}
			}
		}

		public HelpPageBase(string method, string language, string name, string operation)
		{
			this.method = method;
			this.language = language;
			this.name = name;
			if (operation != null)
			{
				this.operation = operation;
			}
		}

		public HelpPageBase(string method, string language, string name, string operation, ItemCallback body, ErrorCallback onError, ItemCallback onFinally)
			: this(method, language, name, operation)
		{
			this.body = body;
			this.onError = onError;
			this.onFinally = onFinally;
		}

		/// <summary>
		/// Order matters: access is checked first, then the request's HTTP method, then an info
		/// request, and only then the cache and the body. A request that fails an earlier step never
		/// reaches the body; the finally block runs whenever the body was started.
		/// </summary>
		public static void ApplyContext(HelpPageBase page, ScriptContext context)
		{
			// The rules run the authorize and authenticate operations, which would only describe
			// themselves during an info request (the data services' @info calls).
			string action = context.Format.SerialNumber;
			context.Format.SerialNumber = null;
			bool allowed = page.accessRules.CountItems() == 0;
			for (int i = 0; i < page.accessRules.CountItems() && !allowed; i++)
			{
				allowed = ((RestrictKeyword)page.accessRules.GetAt(i)).IsAuthorized(context);
			}
			context.Format.SerialNumber = action;
			// An unauthorized request has already been answered with 401 by the rule.
			if (!allowed)
			{
				return;
			}
			string httpMethod = context.PeekTopItem() == null ? null : context.PeekTopItem().GetAttributeValue("data:httpmethod");
			if (page.method != null && httpMethod != null && !page.AnswersMethod(httpMethod))
			{
				return;
			}
			if (string.Equals(context.Format.SerialNumber, "info"))
			{
				if (page.info == null)
				{
					throw new RSBException("rsb:script", "Info is not available for the called operation.");
				}
				// Clearing the action keeps nested sections from writing the info again.
				page.info.WriteResponse(context);
				context.Format.SerialNumber = null;
				return;
			}
			// The info checks the inputs (required ones, listed values, defaults); a data script
			// (.rsd, .torratia) reads them as the attributes of a table.
			if (page.info != null)
			{
				string path = page.fileBeingParsed == null ? "" : page.fileBeingParsed.ToLower();
				ChannelInfo input = path.EndsWith(".rsd") || path.EndsWith(".torratia")
					? page.info.BuildRequest(context.PeekPrimaryItem(), context)
					: page.info.BuildInfoItem(context.PeekPrimaryItem(), context);
				context.GetOrCreateItem(ScriptContext.Input).CopyFrom(input, false);
			}
			try
			{
				if (page.cache != null)
				{
					page.cache.WriteTo(context);
					if (page.cache.IsCached())
					{
						return;
					}
				}
				try
				{
					page.Exec(context);
				}
				catch (BreakOutsideLoopException)
				{
				}
				catch (RSBException ex)
				{
					page.HandleError(ex, context);
				}
				catch (Exception ex)
				{
					// Other exceptions are wrapped with code "system" so handlers see one type.
					page.HandleError(new RSBException("system", ProtocolException.GetMessage(ex)), context);
				}
				if (page.cache != null)
				{
					page.cache.CloseCacheWriter(context, null);
				}
			}
			catch (Exception ex)
			{
				if (page.cache != null)
				{
					page.cache.CloseCacheWriter(context, ex);
				}
				throw;
			}
			finally
			{
				if (page.finallyBlock != null)
				{
					page.finallyBlock.WriteTo(context);
				}
				if (page.onFinally != null)
				{
					page.onFinally(context);
				}
			}
		}

		/// <summary>
		/// The body of a section: a compiled page overrides this. A section built in code runs its
		/// callback; a parsed section runs its child keywords in order.
		/// </summary>
		protected internal virtual void Exec(ScriptContext context)
		{
			if (body != null)
			{
				body(context);
				return;
			}
			if (node == null)
			{
				return;
			}
			if (language != null)
			{
				RunScriptLanguage(context);
				return;
			}
			UntypedList children = (UntypedList)node.CollectNodes();
			ListCursor cursor = (ListCursor)children.GetIterator();
			while (cursor.HasNext())
			{
				XPathNode child = (XPathNode)cursor.Next();
				ISyntaxVisitor visitor = child.pendingValue as ISyntaxVisitor;
				if (visitor != null)
				{
					visitor.WriteTo(context);
				}
			}
		}

		/// <summary>
		/// A body in another language is handed, as text, to the operation named after the language
		/// ("python" calls pythonExecute; a name with a dot is used as it stands).
		/// </summary>
		private void RunScriptLanguage(ScriptContext context)
		{
			string operationName = language.IndexOf('.') == -1 ? language + "Execute" : language;
			System.Text.StringBuilder script = new System.Text.StringBuilder();
			UntypedList children = (UntypedList)node.CollectNodes();
			ListCursor cursor = (ListCursor)children.GetIterator();
			while (cursor.HasNext())
			{
				XPathNode child = (XPathNode)cursor.Next();
				if (child.pendingValue is PrintElement)
				{
					PrintElement print = (PrintElement)child.pendingValue;
					print.Literal = true;
					script.Append(PrintElement.ResolveText(print, null));
				}
			}
			ChannelInfo input = new ChannelInfo("script_input");
			input.SetAttributeValue("rsb:script", script.ToString());
			input.SetAttributeValue("_rsbfile", fileBeingParsed);
			input.CopyFrom(context.PeekPrimaryItem(), false);
			context.Execute(operationName, input, context.PeekTopService(), null, null);
		}

		/// <summary>
		/// The catch blocks of a compiled page: it returns true when one of them handled the error.
		/// </summary>
		protected internal virtual bool ProcessException(RSBException ex, ScriptContext context)
		{
			return false;
		}

		/// <summary>
		/// A compiled page's catch blocks are asked first, then the error callback, then the catch blocks in the order declared; the first
		/// that handles the error stops the search. An error nobody handles is thrown again.
		/// </summary>
		private void HandleError(RSBException ex, ScriptContext context)
		{
			if (ProcessException(ex, context) || onError != null && onError(ex, context))
			{
				return;
			}
			for (int i = 0; i < catchBlocks.CountItems(); i++)
			{
				CatchStatement handler = (CatchStatement)catchBlocks.GetAt(i);
				handler.SetException(ex);
				handler.WriteTo(context);
				if (handler.HasCaught())
				{
					return;
				}
			}
			throw ex;
		}

		private bool AnswersMethod(string httpMethod)
		{
			foreach (string allowed in method.Split(','))
			{
				if (TextCodec.EqualsIgnoreCase(allowed.Trim(), httpMethod))
				{
					return true;
				}
			}
			return false;
		}

		public void WriteTo(ScriptContext context)
		{
			ApplyContext(this, context);
		}

		/// <summary>
		/// Info, restrict, cache, catch and finally children are detached from the body; a repeated
		/// info, cache or finally is a parse error.
		/// </summary>
		public void AttachChild(XPathNode child)
		{
			object keyword = child.pendingValue;
			if (keyword is InfoElement)
			{
				if (info != null)
				{
					throw new RsbScriptException("rsb:script", "rsb:info can not be repeated within a rsb:script section.", node);
				}
				D(((InfoElement)keyword).GetResult());
			}
			else if (keyword is RestrictKeyword && ((RestrictKeyword)keyword).Mode == RestrictKeyword.RootMode)
			{
				S((RestrictKeyword)keyword);
			}
			else if (keyword is CacheKeyword)
			{
				if (cache != null)
				{
					throw new RsbScriptException("rsb:script", "rsb:cache can not be repeated within a rsb:script section.", node);
				}
				cache = (CacheKeyword)keyword;
			}
			else if (keyword is CatchStatement)
			{
				catchBlocks.Push(keyword);
			}
			else if (keyword is FinallyElement)
			{
				if (finallyBlock != null)
				{
					throw new RsbScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", node);
				}
				finallyBlock = (FinallyElement)keyword;
			}
			else
			{
				return;
			}
			node.RemoveChild(child);
		}

		/// <summary>
		/// Sets the operation info of this section.
		/// </summary>
		public void D(OperationInfo operationInfo)
		{
			info = operationInfo;
		}

		/// <summary>
		/// Adds an access rule; any one rule that authorizes the request lets the section run.
		/// </summary>
		public void S(RestrictKeyword rule)
		{
			accessRules.Push(rule);
		}

		public OperationInfo GetOperationInfo()
		{
			return info;
		}

		public OperationInfo E()
		{
			return info;
		}

		public OperationInfo GetOperation()
		{
			return info;
		}

		public CacheKeyword k()
		{
			return cache;
		}

		/// <summary>
		/// The script file that this section was read from.
		/// </summary>
		public string b()
		{
			return fileBeingParsed;
		}

		public string j()
		{
			return fileBeingParsed;
		}

		public void v(string path)
		{
			fileBeingParsed = path;
			// A compiled page adds its rules before its path is known; they check against it.
			for (int i = 0; i < accessRules.CountItems(); i++)
			{
				if (((RestrictKeyword)accessRules.GetAt(i)).GetSourceName() == null)
					((RestrictKeyword)accessRules.GetAt(i)).SetSourceName(path);
			}
		}

		/// <summary>
		/// The folder that relative includes and calls of this section resolve against.
		/// </summary>
		public string I()
		{
			return workingDirectory;
		}

		public void L(string directory)
		{
			workingDirectory = directory;
		}

		public void Compile(CodeWriter writer)
		{
			writer.q("RSBRootKeyWord", new object[] { method, language, name, operation }).Write(" {").NewLine().Indent();
			c(writer, true);
			writer.Outdent().Write("}.exec(").S().Write(")").EndStatement();
		}

		/// <summary>
		/// Writes the constructor of a compiled page: the section's attributes, then its info and
		/// access rules.
		/// </summary>
		public void n(CodeWriter writer, string className)
		{
			writer.Write("public " + className + "() {").NewLine().Indent();
			writer.q("super", new object[] { method, language, name, operation }).EndStatement();
			if (info != null)
			{
				writer.Write("RSBInfo info = new RSBInfo(").WriteString(info.GetName()).Write(")").EndStatement();
				writer.Write("info.connect(").WriteString(info.BuildRsbInfoXml()).Write(")").EndStatement();
				writer.Write("setInfo(info)").EndStatement();
			}
			for (int i = 0; i < accessRules.CountItems(); i++)
			{
				string rule = ((RestrictKeyword)accessRules.GetAt(i)).CompileInit(writer);
				writer.Write("addRestriction(" + rule + ")").EndStatement();
			}
			writer.Outdent().Write("}").NewLine().NewLine();
		}

		/// <summary>
		/// Writes the cache of a compiled page, when the section has one.
		/// </summary>
		public void L(CodeWriter writer, bool nested)
		{
			if (cache != null)
			{
				writer.Write("setCache(" + cache.BuildCacheKey(writer) + ")").EndStatement().NewLine();
			}
		}

		/// <summary>
		/// Writes the body: the child keywords in order, guarded by the catch and finally blocks.
		/// </summary>
		public void c(CodeWriter writer, bool nested)
		{
			if (!nested)
			{
				writer.Write("protected void exec(RSBIntContext ").S().Write(") throws RSBException {").NewLine().Indent();
			}
			writer.Write("try {").NewLine().Indent();
			UntypedList children = (UntypedList)node.CollectNodes();
			ListCursor cursor = (ListCursor)children.GetIterator();
			while (cursor.HasNext())
			{
				ISyntaxVisitor visitor = ((XPathNode)cursor.Next()).pendingValue as ISyntaxVisitor;
				if (visitor != null)
				{
					visitor.Compile(writer);
				}
			}
			writer.Outdent().Write("} catch(RSBException exr) {").NewLine().Indent();
			writer.Write("boolean caughtEx = false").EndStatement();
			for (int i = 0; i < catchBlocks.CountItems(); i++)
			{
				((CatchStatement)catchBlocks.GetAt(i)).Compile(writer);
			}
			writer.Write("if(!caughtEx) throw exr").EndStatement();
			writer.Outdent().Write("} finally {").NewLine().Indent();
			if (finallyBlock != null)
			{
				finallyBlock.Compile(writer);
			}
			writer.Outdent().Write("}").NewLine();
			if (!nested)
			{
				writer.Outdent().Write("}").NewLine().NewLine();
			}
		}

		/// <summary>
		/// Writes the accessors of a compiled page for the script file and its folder.
		/// </summary>
		public void w(CodeWriter writer, bool nested)
		{
			writer.Write("public String getFileBeingParsed() { return ").WriteString(fileBeingParsed).Write("; }").NewLine();
			writer.Write("public String getWorkingDirectory() { return ").WriteString(workingDirectory).Write("; }").NewLine().NewLine();
		}
	}
}
