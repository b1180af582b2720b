/*
 * Stands in for the request's current input item. Every overridden member fetches that item from
 * the context's PeekInput at the moment of the call, forwards the call with the same arguments and
 * returns the item's result. Nothing is cached, so the proxy acts on whichever item is on top when
 * it is used. An instance therefore follows the input as items are pushed and popped.
 */
using System;

namespace App.Metadata
{
	internal sealed class RequestItemProxy : RsbItem
	{
		/// <summary>
		/// Supplies the target item for every call; it must be non-null before any member is used.
		/// </summary>
		private RequestContext context = null;

		private String separator = "_";

		public RequestItemProxy(RequestContext cxt)
		{
			this.context = cxt;
		}
	
		public override void AddNamespace(String name, String val)
		{
			RsbItem current = this.context.PeekInput();
			current.AddNamespace(name, val);
		}

		/// <summary>
		/// The child is added to the current input item, not to the proxy.
		/// </summary>
		public override void AddChild(RsbItem v)
		{
			RsbItem current = this.context.PeekInput();
			current.AddChild(v);
		}

		public override void AppendAttribute(String name, String val)
		{
			RsbItem current = this.context.PeekInput();
			current.AppendAttribute(name, val);
		}

		public override void RemoveAttributes(String name)
		{
			RsbItem current = this.context.PeekInput();
			current.RemoveAttributes(name);
		}

		public override void ClearChildren()
		{
			RsbItem current = this.context.PeekInput();
			current.ClearChildren();
		}

		/// <summary>
		/// The returned item comes from the current input's own CopyMatching.
		/// </summary>
		public override RsbItem CopyMatching(String name, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			RsbItem val = current.CopyMatching(name, ignoreInternal);
			return val;
		}

		/// <summary>
		/// Copies from val into the current input item; the proxy itself stores nothing.
		/// </summary>
		public override void CopyFrom(RsbItem val, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			current.CopyFrom(val, ignoreInternal);
		}
	
		public override String GetAttr(String name, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			String val = current.GetAttr(name, ignoreInternal);
			return val;
		}
	
		public override String GetAttrValueIndexed(String name, bool ignoreInternal, int count)
		{
			RsbItem current = this.context.PeekInput();
			String val = current.GetAttrValueIndexed(name, ignoreInternal, count);
			return val;
		}
	
		public override int CountValues(String name, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			int val = current.CountValues(name, ignoreInternal);
			return val;
		}

		/// <summary>
		/// The list is returned exactly as the current item gives it, so a null result reaches the
		/// caller unchanged.
		/// </summary>
		public override ObjectList GetValues(String name, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			ObjectList val = current.GetValues(name, ignoreInternal);
			return val;
		}

		public override String GetFirstValue(String name, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			String val = current.GetFirstValue(name, ignoreInternal);
			return val;
		}

		public override ObjectList GetChildItems()
		{
			RsbItem current = this.context.PeekInput();
			ObjectList val = current.GetChildItems();
			return val;
		}

		public override String GetNamespaceUri(String inName)
		{
			RsbItem current = this.context.PeekInput();
			String val = current.GetNamespaceUri(inName);
			return val;
		}

		public override DatePartMap GetNamespaces()
		{
			RsbItem current = this.context.PeekInput();
			DatePartMap val = current.GetNamespaces();
			return val;
		}

		public override ObjectList GetMatchingNames(String filter, bool ignoreInternal)
		{
			RsbItem current = this.context.PeekInput();
			ObjectList val = current.GetMatchingNames(filter, ignoreInternal);
			return val;
		}

		public override void RemoveNamespacePrefixes(int mode)
		{
			RsbItem current = this.context.PeekInput();
			current.RemoveNamespacePrefixes(mode);
		}

		public override void AddNamespacePrefix(String name)
		{
			RsbItem current = this.context.PeekInput();
			current.AddNamespacePrefix(name);
		}

		public override void RemoveNamespace(String name, String val)
		{
			RsbItem current = this.context.PeekInput();
			current.RemoveNamespace(name, val);
		}

		/// <summary>
		/// Returns the current item's own success flag.
		/// </summary>
		public override bool TrySetAttribute(String name, String mapto)
		{
			RsbItem current = this.context.PeekInput();
			bool val = current.TrySetAttribute(name, mapto);
			return val;
		}

		public override void SetAttribute(String name, String val)
		{
			RsbItem current = this.context.PeekInput();
			current.SetAttribute(name, val);
		}

		public override void ReplaceAttribute(String name, String val)
		{
			RsbItem current = this.context.PeekInput();
			current.ReplaceAttribute(name, val);
		}

		/// <summary>
		/// Replaces the named values on the current input item; PeekInput must return non-null here
		/// and in every other member.
		/// </summary>
		public override void SetValues(String name, ObjectList val)
		{
			RsbItem current = this.context.PeekInput();
			current.SetValues(name, val);
		}

		public override void ReplaceChildren(ObjectList list)
		{
			RsbItem current = this.context.PeekInput();
			current.ReplaceChildren(list);
		}
	}
}
