/*
 * ForwardingAdapter is an FtpClient2 that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class ForwardingAdapter : FtpClient2
	{
	    public ForwardingAdapter(object owner, object config) : base(owner, config)
		{
		}
	}
}
