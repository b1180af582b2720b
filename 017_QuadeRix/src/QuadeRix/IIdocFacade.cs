namespace QuadeRix
{
	/// <summary>
	/// The role of the IDoc facade (BusConnection5) toward its users; nothing calls a member through it.
	/// </summary>
	internal interface IIdocFacade
	{
	}
}
