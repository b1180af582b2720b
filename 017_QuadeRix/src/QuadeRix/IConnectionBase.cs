namespace QuadeRix
{
	/// <summary>
	/// The role BusConnection3 takes as the owner of its client, and the type RfcConnection2 keeps
	/// its function handle owner under; nothing is called through it.
	/// </summary>
	internal interface IConnectionBase
	{
	}
}
