/*
 * EventAdapter is an ODataClient that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class EventAdapter : ODataClient
	{
	    public EventAdapter(object owner, object config) : base(owner, config)
		{
		}
	}
}
