/*
 * Wraps one named operation, whose name and attributes are parsed from a query string at
 * construction, and runs it against a QuerySession. Load builds and caches an OperationDocument
 * for it, and Open stores a suffix that Commit appends to the query before reparsing. Commit
 * either calls an AssemblyOperationInfo directly, with the attributes pushed onto the session's
 * item stack, or executes the operation through an RssScriptContext, wrapping most exceptions in
 * RSBException.
 */
using System;
using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l {
	internal sealed class CachedFeedRunner : IContentStore
	{
		private string operationName;
		private RSBOperation operation;
		private string query = "";
		private string suffix = "";
		private ItemAttributes attributes = new ItemAttributes();
		private OperationDocument document = null;

		public CachedFeedRunner(string source)
		{
			query = source;

			// ParseQuery fills attributes and writes the operation name into the single slot of
			// args.
			string[] args = new string[1];
			WebUtils.ParseQuery(source, attributes, args);
			operationName = args[0];

		}

		public OperationDocument Load(QuerySession session)
		{
			// The document is built once and reused on later calls, even from a different session.
			if (document == null)
			{
				document = new OperationDocument(operationName);
				operation = session.GetOperation(operationName);
				string Q = operation.Info();
				if (Q != null)
					document.nl(Q);
			}

			return document;
		}

		public void Open(string value)
		{
			suffix = value;
		}

		public void Commit(QuerySession session, bool flag)
		{
			// The operation and attributes are rebuilt on every call, so the suffix is joined to
			// the original query and is not added twice.
			operation = session.GetOperation(operationName);
			attributes = new ItemAttributes();
			WebUtils.ParseQuery(CryptoParameters.ConcatStrings(query, suffix, 302, 305), attributes, null);

			if (operation is AssemblyOperationInfo)
			{
				AssemblyOperationInfo u = (operation as AssemblyOperationInfo);
				attributes.RemoveChild(session.PeekItem());
				// The finally block pops the pushed item even if m throws, which keeps the
				// session's item stack balanced.
				try
				{
					session.PushItem(attributes);
					u.m(session, flag);
				}
				finally
				{
					session.PopItem();
				}
				return;
			}

			if (document == null)
			{
				document = new OperationDocument(operationName);
				string Q = operation.Info();
				if (Q != null)
					document.nl(Q);
			}

			if (Union.TextComparer.M(session.settings.n, ConfigKeys.Info, 811, 822))
			{
				document.nt(session);
				return;
			}

			attributes.RemoveChild(session.PeekItem());
			ItemAttributes result = document.MM(attributes, session);
			if (!document.coi)
				result.RemoveChild(attributes);
			RssItemWrapper main = new RssItemWrapper(result);
			RssItemWrapper catalog = new RssItemWrapper(session.PeekOutput());
			RssItemWrapper dialog = new RssItemWrapper(session.PeekInput());
			ItemAttributes state = session.PeekInput();
			NamespaceDeclaration bag = new NamespaceDeclaration();
			StringList mappedTable = document.C();
			StringList scopeTable = document.o();

			// Pushes a() namespace prefixes onto the output, which the finally block pops by the
			// same count.
			if (document.a() > 0)
				catalog.SetNamespacePrefix(document.y());

			try
			{
				state.SetValue("_path", (string)(session.keyStack.nB()));
				operation.Exec(new RssScriptContext(session, main, catalog, dialog, session.PeekHandler()));
			}
			catch (Exception ex_)
			{
				// These exception types pass through unchanged. Other exceptions are reported
				// under the operation's property name.
				if (ex_ is RssScriptException)
					throw ex_;

				if (ex_ is ReadOnlyItemException)
					throw ex_;

				if (ex_ is RSBException)
				{
					if (Sort.ReadErrorField((RSBException)ex_, 168, 249) == null || StringChecks.e(Sort.ReadErrorField((RSBException)ex_, 708, 661), 431, 460) == 0)
						throw new RSBException(WebUtils.ToPropertyName(operationName), ServiceException.ExtractMessage((RSBException)ex_, 542, 513), Sort.ReadErrorField((RSBException)ex_, 128, 210));
					else
						throw ex_;
				}
				else
					throw new RSBException(WebUtils.ToPropertyName(operationName), ex_.Message, ex_.StackTrace);
			}
			finally
			{
				// Runs whether Exec succeeds or throws.
				state.SetValues("_path", null);
				session.PeekOutput().PopPrefixes(document.a());
			}
		}
	}
}
