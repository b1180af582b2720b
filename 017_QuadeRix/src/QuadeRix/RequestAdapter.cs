/*
 * RequestAdapter is an RssFeed that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class RequestAdapter : RssFeed
	{
	    public RequestAdapter(object owner, object config) : base(owner, config)
		{
		}
	}
}
