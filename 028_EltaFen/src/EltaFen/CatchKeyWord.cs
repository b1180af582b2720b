/*
 * Implements a catch block of a script tree. The constructor accepts only a call, try, render or
 * script parent and reads an optional code attribute, which defaults to "*". A caller supplies the
 * error through SetError before Execute runs. Execute asks TryCatch whether the error matches the
 * evaluated code. On a match, TryCatch pushes an error item carrying description, message, code
 * and details, the children run, and Cleanup pops that item in a finally. Emit writes equivalent
 * generated source around the emitted children, guarded by a caughtEx flag.
 */
using MelmeTro;
using MelmeTro.FeedOps;
namespace EltaFen
{
	internal sealed class CatchKeyWord : ExecutableNode
	{
		private const string ErrorItemName = "_error";

		private Formatter codeFormatter;

		private bool caught;

		private string code;

		private RSBException exception;

		private ConfigNode element;

		private ErrorContext errorContext = new ErrorContext();

		public CatchKeyWord(ConfigNode node)
		{
			caught = false;
			errorContext.o = null;
			element = node;
			ProcessorFactory.CreateProcessor(element.GetParent());
			// The parent's source text is compared with "call", "try", "render" and "script"; any
			// other parent is rejected here, at construction time.
			if (!S3FileService.S3Location.StringEquals(element.GetParent().GetSourceText(), "call", 390, 508) && !S3FileService.S3Location.StringEquals(element.GetParent().GetSourceText(), "try", 286, 356) && !S3FileService.S3Location.StringEquals(element.GetParent().GetSourceText(), "render", 634, 512) && !S3FileService.S3Location.StringEquals(element.GetParent().GetSourceText(), "script", 765, 647))
			{
				throw new LocatedRsbException("rsb:catch", AttributeEncoder.JoinText("rsb:catch is not allowed as a child of ", element.GetParent().GetLocalName(), ".", '˯', 697), element);
			}
			// "*" is the default pattern when no code attribute is present; a code binding below
			// replaces it.
			codeFormatter = new Formatter("*", element);
			ListCursor cursor = (ListCursor)element.bindings.i();
			while (cursor.HasNext())
			{
				Cookie binding = (Cookie)cursor.Next();
				string name = binding.GetName();
				string text = binding.GetValue();
				if (S3FileService.S3Location.StringEquals(name, "code", 938, 976))
				{
					codeFormatter = new Formatter(text, element);
				}
				else
				{
					// Any attribute other than code throws, so a misspelled attribute fails at
					// load time instead of being silently ignored.
					throw new LocatedRsbException("rsb:catch", "Unknown attribute " + name + ".", element);
				}
			}
		}

		public bool IsCaught()
		{
			return caught;
		}

		public void Execute(BusContext context)
		{
			context.NotifyListener();
			context.SetLevel(element.lineNumber);
			// Without a prior SetError nothing is matched and caught stays false, so IsCaught
			// reports false.
			if (exception != null)
			{
				caught = TryCatch(this, exception, context);
				if (caught)
				{
					try
					{
						object children = element.ListChildren();
						ListCursor cursor = (ListCursor)((ObjectList)children).i();
						while (cursor.HasNext())
						{
							ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
							if (child != null)
							{
								child.Execute(context);
							}
						}
					}
					finally
					{
						// The finally makes Cleanup pop the error item pushed by TryCatch even
						// when a child throws.
						Cleanup(this, context);
					}
				}
			}
		}

		public static bool TryCatch(CatchKeyWord keyWord, RSBException error, BusContext context)
		{
			bool result;
			if (error == null)
			{
				result = false;
			}
			else
			{
				// The code is evaluated again on every call when the formatter has dynamic parts;
				// otherwise it is evaluated once and kept in code.
				if (keyWord.codeFormatter.HasFormatters() || keyWord.code == null)
				{
					keyWord.code = keyWord.codeFormatter.EvaluateRuntime(context);
				}
				// When this check fails, the method returns false and leaves the context's item
				// stack untouched.
				if (ValueConverter.dJ(Union.A(error, 201, 137), keyWord.code))
				{
					string message = ProxyChannel.GetErrorMessage(error, 739, 694);
					// The current item is taken off the stack and handed to the error item's qg
					// before the error item is pushed in its place.
					object current = context.PopItem();
					// The item name comes from ReserveUniqueName("_error") and is created once per
					// keyword; later catches by the same keyword reuse and overwrite it.
					if (keyWord.errorContext.D == null || keyWord.errorContext.o == null)
					{
						keyWord.errorContext.o = (string)context.ReserveUniqueName(ErrorItemName);
						keyWord.errorContext.D = (FeedData)context.GetOrAddItem(keyWord.errorContext.o);
					}
					keyWord.errorContext.D.yO("_description", message);
					keyWord.errorContext.D.yO("_message", message);
					keyWord.errorContext.D.yO("_code", Union.A(error, 150, 214));
					keyWord.errorContext.D.yO("_details", ContentTypeHandler.GetErrorDetails(error, 'b', 124));
					keyWord.errorContext.D.qg((FeedData)current);
					context.PushItem(keyWord.errorContext.D);
					result = true;
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public static void Cleanup(CatchKeyWord keyWord, BusContext context)
		{
			// This undoes the PushItem done in TryCatch; call it only after a successful TryCatch,
			// since that is where errorContext.D is set.
			context.TryPopItem();
			keyWord.errorContext.D.qw(null);
			keyWord.errorContext.D.qy();
		}

		/// <summary>
		/// caught is reset so a keyword reused for a new error starts out uncaught.
		/// </summary>
		public void SetError(RSBException error)
		{
			caught = false;
			exception = error;
		}

		public CatchKeyWord(string code)
		{
			caught = false;
			errorContext.o = null;
			if (code != null)
			{
				codeFormatter = new Formatter(code, (ConfigNode)null);
			}
		}

		public void Emit(CodeWriter writer)
		{
			if (element != null)
			{
				writer.WriteLocationComment(element).NewLine();
			}
			string declaration = writer.WriteDeclaration("RSBCatchKeyWord", new object[] { codeFormatter });
			writer.EndStatement();
			// The generated condition skips this block once caughtEx is set, and otherwise calls
			// RSBCatchKeyWord.Exec with the declared keyword and the error variable exr.
			writer.WriteFormat("if (!caughtEx && RSBCatchKeyWord.Exec({0}, exr, {1})) ", new string[] { declaration, writer.GetContents() }).Write("{").NewLine()
				.Indent();
			writer.Write("caughtEx = true").EndStatement();
			writer.Write("try {").NewLine().Indent();
			object children = element.ListChildren();
			ListCursor cursor = (ListCursor)((ObjectList)children).i();
			while (cursor.HasNext())
			{
				ExecutableNode child = (ExecutableNode)((ConfigNode)cursor.Next()).tag;
				if (child != null)
				{
					child.Emit(writer);
				}
			}
			writer.Outdent().Write("} finally {").NewLine().Indent();
			writer.WriteFormat("RSBCatchKeyWord.Cleanup({0}, {1})", new string[] { declaration, writer.GetContents() }).EndStatement();
			writer.Outdent().Write("}").NewLine();
			writer.Outdent().Write("}").NewLine();
		}
	}
}
