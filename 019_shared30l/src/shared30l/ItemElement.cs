/*
 * Script element that removes an attribute or a whole item from the running session, and can drop
 * a namespace declaration from the target item. The constructor accepts only the item, attr and ns
 * attributes; any other attribute fails with an rsb:unset error. Process evaluates them at run
 * time to pick the target and then clears it.
 */
using System;
using shared30l;
using MelmeTro;

namespace shared30l
{
	internal sealed class ItemElement : IProcessor
	{
		private FormatString attribute;

		internal string variableName;

		private FormatString item;

		private XPathNode node;

		private FormatString namespaceDeclaration;

		/// <summary>
		/// Item the element acts on, set on each Process call.
		/// </summary>
		internal ItemAttributes targetScope = null;

		public ItemElement(XPathNode node)
		{
			this.node = node;
			AttributeEnumerator enumerator = this.node.Attributes.nt();
			while (enumerator.nl())
			{
				PrefixedEntry entry = (PrefixedEntry)enumerator.nU();
				string name = entry.GetName();
				string attributeValue = entry.GetValue();
				if (AttributeNameMatcher.rr(name, "item"))
				{
					item = new FormatString(attributeValue, this.node);
				}
				else if (AttributeNameMatcher.rr(name, "attr"))
				{
					attribute = new FormatString(attributeValue, this.node);
				}
				else if (AttributeNameMatcher.rr(name, "ns"))
				{
					namespaceDeclaration = new FormatString(attributeValue, this.node);
				}
				else
				{
					throw new RssScriptException("rsb:unset", RandomSource.JoinParts("Unknown attribute \"", name, "\".", 45, 88), this.node);
				}
			}
		}

		/// <summary>
		/// The target is the named item, or the current top output item when no item is given. An
		/// attr is cleared from that target. With no attr, the named item itself is cleared. When
		/// the target cannot be found, nothing is cleared.
		/// </summary>
		public void Process(QuerySession session)
		{
			session.InvokeErrorHandler();
			session.SetDepth(node.Depth);
			int separatorIndex;
			if (item != null)
			{
				targetScope = session.FindItem(item.EvaluateAtRuntime(session));
			}
			else
			{
				targetScope = session.PeekOutput();
			}
			if (attribute != null)
			{
				variableName = attribute.EvaluateAtRuntime(session);
				separatorIndex = 0;
				// A dotted attr switches target: "user.name" clears attribute "name" of item
				// "user", taking the text before and after the first dot.
				if ((separatorIndex = IndexFinder.M(variableName, ".", 695, 742)) != -1)
				{
					targetScope = session.FindItem(AttributeNameMatcher.o(variableName, 0, separatorIndex));
					variableName = AttributeNameMatcher.rm(variableName, separatorIndex + 1);
				}
			}
			if (namespaceDeclaration != null && targetScope != null)
			{
				NamespaceDeclaration declaration = new NamespaceDeclaration(namespaceDeclaration.EvaluateAtRuntime(session));
				if (declaration != null)
				{
					targetScope.RemoveNamespace(declaration.Prefix, declaration.Uri);
				}
				else
				{
					throw new RssScriptException("rsb:unset", CryptoParameters.ConcatStrings("Invalid namespace declaration: ", namespaceDeclaration.EvaluateAtRuntime(session), 701, 674), node);
				}
			}
			if (targetScope == null)
			{
				return;
			}
			if (variableName != null)
			{
				targetScope.ClearAttr(variableName);
			}
			else if (item != null)
			{
				// Items whose names start with "_" cannot be deleted; an attempt fails with an
				// rsb:unset error.
				if (HmacHelper.StartsWithPrefix(item.EvaluateAtRuntime(session), "_", 348, 337))
				{
					throw new RssScriptException("rsb:unset", CryptoParameters.ConcatStrings("You cannot delete an item whose name start with _ :", item.EvaluateAtRuntime(session), 652, 659), node);
				}
				session.ClearItem(item.EvaluateAtRuntime(session));
			}
		}

		public string GetProcessName()
		{
			string result = "";
			return result;
		}

		internal static IntPtr GetCertificateChain(IntPtr handle, int b, int h)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChain(handle);
		}
	}
}
