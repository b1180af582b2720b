namespace QuadeRix
{
	/// <summary>
	/// The role of the flat wrappers over a message sender (ProtocolConfigurator); nothing calls a
	/// member through it.
	/// </summary>
	internal interface ProtocolBase
	{
	}
}
