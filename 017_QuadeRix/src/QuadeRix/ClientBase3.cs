namespace QuadeRix
{
	/// <summary>The base of the LDAP client component LdapClient (its engine reports through IEventDispatcher and IClientSession); it holds nothing of its own.</summary>
	internal abstract class ClientBase3
	{
	}
}
