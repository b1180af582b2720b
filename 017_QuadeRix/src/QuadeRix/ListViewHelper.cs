/*
 * ListViewHelper is an SnppPagerClient that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class ListViewHelper : SnppPagerClient
	{
	    public ListViewHelper(object owner, object config) : base(owner, config)
		{
		}
	}
}
