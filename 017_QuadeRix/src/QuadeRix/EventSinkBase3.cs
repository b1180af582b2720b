namespace QuadeRix
{
	/// <summary>Holder of the directory client LdapConnection adapts and of its listener.</summary>
	internal sealed class EventSinkBase3
	{
		internal sealed class Context
		{
			internal LdapConnection2 H;
			internal IFieldWriter y;
		}
	}
}
