namespace QuadeRix
{
	/// <summary>The base the XMPP agent component (XmppAgent2) stands on; it asks for no members.</summary>
	internal abstract class XmppBase
	{
	}
}
