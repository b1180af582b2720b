/*
 * Base for list entries that keep a label, a current index and a width in a ListingState. It also
 * carries fields for a group index, a child list and a separator, which ListItemGroup fills.
 * AppendItems writes the current index into a buffer supplied by the caller.
 */
using System;
namespace QuadeRix
{
internal class ListItem : EdiNodeBase
{
	private MelmeTro.DatabaseOps.ListTemplate.ListingState state;
	internal int groupIndex;
	internal ElementList items;
	internal char separator;
	public ListItem()
	{
		this.state = new MelmeTro.DatabaseOps.ListTemplate.ListingState();
		object z = new TextBuffer2();
		this.state.Row = (TextBuffer2)z;
		int aa = 0;
		this.state.Index = aa;
		int ac = 0;
		this.state.Total = ac;
	}
	/// <summary>
	/// Setting a width also rewinds the index to 0.
	/// </summary>
	public void SetWidth(int z)
	{
		ListItem ad = this;
		int aa = 0;
		ad.state.Index = aa;
		ListItem ae = this;
		int ac = z;
		ae.state.Total = ac;
	}
	public int GetWidth()
	{
		int z = this.state.Total;
		return z;
	}
	public string GetFrameworkLabel()
	{
		System.IConvertible z = this.state.Row.GetText();
		return (object)z as string;
	}
	public void SetLabel(string z)
	{
		this.state.Row.Set(z);
	}
	public int GetOffset()
	{
		int z = this.state.Index;
		return z;
	}
	public void SetOffset(int z)
	{
		ListItem ac = this;
		int aa = z;
		ac.state.Index = aa;
	}
	public void AppendItems(TextBuffer2 z)
	{
		// Writes state.Index into the caller's buffer through EdiHelpers.AppendZeroPadded3.
		EdiHelpers.AppendZeroPadded3(this.state.Index, z);
	}
	internal static string DeviceTypeOf<T0>(T0 entry, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { return entry.szDeviceType; }
}
}
