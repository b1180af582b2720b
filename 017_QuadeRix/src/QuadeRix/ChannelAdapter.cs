/*
 * ChannelAdapter is an AtomFeed built from owner and config, with a nested ChannelState holding
 * one IRowWriter3 reference.
 */
namespace QuadeRix
{
	internal sealed class ChannelAdapter : AtomFeed
	{
	    public ChannelAdapter(object owner, object config) : base(owner, config)
		{
		}
	
	    #region Nested Types
	
	    internal sealed class ChannelState
		{
		    internal IRowWriter3 Owner;
	
		    internal ChannelState()
		    {
		    }
		}
	    #endregion
	}
}
