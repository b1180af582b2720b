namespace QuadeRix
{
internal sealed class ListItemGroup : ListItem
{
	/// <summary>
	/// A new group has an empty child list, group index 1, width 1 and offset 0.
	/// </summary>
	public ListItemGroup()
	{
		this.items = new ElementList();
		this.groupIndex = 1;
		this.SetWidth(1);
	}
	public int GetIndex()
	{
		int z = this.groupIndex;
		return z;
	}
	public void SetIndex(int z)
	{
		this.groupIndex = z;
	}
	public ElementList GetItems()
	{
		object z = this.items;
		return z as ElementList;
	}
	/// <summary>
	/// AlgorithmValidator items and nested groups go into the same list, so readers must check each
	/// item's type.
	/// </summary>
	public void AddItem(AlgorithmValidator z)
	{
		SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, z, 592, 565);
	}
	public void AddItemGroup(ListItemGroup z)
	{
		SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, z, 22, 115);
	}
	/// <summary>
	/// Acts only when the group holds at least two items and the first is an AlgorithmValidator. It
	/// then calls v(true) on that item and, if this group's label is still empty, copies the item's
	/// H() text as the label. With zero or one item nothing happens.
	/// </summary>
	public void GetLookupText()
	{
		object z;
		bool aa = this.items.GetCount() <= 1;
		if (!aa)
		{
			z = this.items.GetItem(0);
			aa = !(z is AlgorithmValidator);
			if (!aa)
			{
				((AlgorithmValidator)z).v(true);
				aa = !(EncodeStream.GetStringLength<string>(this.GetFrameworkLabel(), 986, 1005) == 0);
				if (!aa)
				{
					this.SetLabel(((AlgorithmValidator)z).H());
				}
			}
		}
	}
}
}
