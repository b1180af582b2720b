namespace QuadeRix
{
	/// <summary>
	/// The role shared by the XML readers, feeds and sessions (XmlParser keeps one as its listener's details); nothing calls a member through it.
	/// </summary>
	internal interface ConnectionBase2
	{
	}
}
