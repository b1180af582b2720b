namespace QuadeRix
{
	/// <summary>
	/// The role shared by the connection wrappers ConnectionWrapper2 and SolviTiaion3; nothing calls a member through it.
	/// </summary>
	internal interface ConnectionBase4
	{
	}
}
