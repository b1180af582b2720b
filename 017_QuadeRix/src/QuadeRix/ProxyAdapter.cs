/*
 * ProxyAdapter is an LdapConnection2 that only passes owner and config to its base.
 */
namespace QuadeRix
{
	internal sealed class ProxyAdapter : LdapConnection2
	{
	    public ProxyAdapter(object owner, object config) : base(owner, config)
		{
		}
	}
}
