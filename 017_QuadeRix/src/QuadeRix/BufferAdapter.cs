/*
 * BufferAdapter is an NntpClient that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class BufferAdapter : NntpClient
	{
	    public BufferAdapter(object owner, object config) : base(owner, config)
		{
		}
	}
}
