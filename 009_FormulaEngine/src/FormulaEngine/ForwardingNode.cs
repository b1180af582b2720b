/*
 * Presents the feed context's current input item as an AttributeItem of its own. Every override
 * asks the context for its input item at call time, passes the call and its arguments straight
 * through, and returns that item's result unchanged. No item is held here, so when the context
 * moves on to another input item, the same ForwardingNode reads and changes the new one. Only the
 * context reference is kept, and every member depends on it.
 */
using MelmeTro;


namespace FormulaEngine {
/**
 * <strong>ForwardingNode</strong> is a wrapper class of the current status.
 */
internal sealed class ForwardingNode : AttributeItem {
		string  defaultPrefix = "_";
	/** Reference to the current context. */
	private FeedContext context = null;

	/**
	 * Creates a new ForwardingNode instance.
	 * @param context
	 */
	public ForwardingNode(FeedContext context) : base() {
		// The context is set once here and never replaced, so a null context makes every later
		// call throw a NullReferenceException when it asks for the input item.
		this.context = context;
	}

	public override void AddNamespace(string prefix, string uri)
	{
		// The lookup is repeated in each member rather than cached, so two calls in a row may
		// reach different items if the context's input item changes between them.
		AttributeItem item = this.context.GetInputItem();
		item.AddNamespace(prefix, uri);
	}

	public override void AddChild(AttributeItem child)
	{
		AttributeItem item = this.context.GetInputItem();
		item.AddChild(child);
	}

	public override void AppendAttr(string name, string value)
	{
		AttributeItem item = this.context.GetInputItem();
		item.AppendAttr(name, value);
	}

	public override void ClearAttr(string name)
	{
		AttributeItem item = this.context.GetInputItem();
		item.ClearAttr(name);
	}

	public override void ClearChildren()
	{
		AttributeItem item = this.context.GetInputItem();
		item.ClearChildren();
	}

	public override AttributeItem CreateFiltered(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		AttributeItem result   = item.CreateFiltered(name, flag);
		return result;
	}

	/// <summary>
	/// Copying goes into the current input item, so the copied data is seen through later lookups
	/// only while the context still reports that same item.
	/// </summary>
	public override void CopyFrom(AttributeItem source, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		item.CopyFrom(source, flag);
	}

	public override string GetAttr(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		string result = item.GetAttr(name, flag);
		return result;
	}


	/// <summary>
	/// The name, flag and index go to the input item as given, so the index follows the input
	/// item's own numbering.
	/// </summary>
	public override string GetIndexedValue(string name, bool flag, int index)
	{
		AttributeItem item = this.context.GetInputItem();
		string result = item.GetIndexedValue(name, flag, index);
		return result;
	}

	public override int CountAttrValues(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		int result = item.CountAttrValues(name, flag);
		return result;
	}

	public override ObjectList3 FindValues(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		ObjectList3 result = item.FindValues(name, flag);
		return result;
	}

	public override string FindFirstValue(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		string result = item.FindFirstValue(name, flag);
		return result;
	}

	public override ObjectList3 GetChildItems()
	{
		AttributeItem item = this.context.GetInputItem();
		ObjectList3 result = item.GetChildItems();
		return result;
	}

	public override string GetNamespaceUri(string prefix)
	{
		AttributeItem item = this.context.GetInputItem();
		string result   = item.GetNamespaceUri(prefix);
		return result;
	}

	public override ObjectTable GetNamespaceMap()
	{
		AttributeItem item = this.context.GetInputItem();
		ObjectTable result = item.GetNamespaceMap();
		return result;
	}

	public override ObjectList3 ListAttributeNames(string name, bool flag)
	{
		AttributeItem item = this.context.GetInputItem();
		ObjectList3 result = item.ListAttributeNames(name, flag);
		return result;
	}

	/// <summary>
	/// The count reaches the input item unchanged, and any range check on it is left to that item.
	/// </summary>
	public override void TrimPendingValues(int count)
	{
		AttributeItem item = this.context.GetInputItem();
		item.TrimPendingValues(count);
	}

	public override void RemovePendingValue(string name)
	{
		AttributeItem item = this.context.GetInputItem();
		item.RemovePendingValue(name);
	}

	public override void RemoveNamespaceMapping(string prefix, string uri)
	{
		AttributeItem item = this.context.GetInputItem();
		item.RemoveNamespaceMapping(prefix, uri);
	}

	/// <summary>
	/// The success flag is the input item's own answer, passed back unchanged.
	/// </summary>
	public override bool TrySetAttr(string name, string value)
	{
		AttributeItem item = this.context.GetInputItem();
		bool result = item.TrySetAttr(name, value);
		return result;
	}

	public override   void SetAttr(string name, string value)
	{
		AttributeItem item = this.context.GetInputItem();
		item.SetAttr(name, value);
	}

	public override void ReplaceAttr(string name, string value)
	{
		AttributeItem item = this.context.GetInputItem();
		item.ReplaceAttr(name, value);
	}

	public override void ReplaceAttrValues(string name, ObjectList3 values)
	{
		AttributeItem item = this.context.GetInputItem();
		item.ReplaceAttrValues(name, values);
	}

	public override void ReplaceChildren(ObjectList3 children)
	{
		AttributeItem item = this.context.GetInputItem();
		item.ReplaceChildren(children);
	}
}
}
