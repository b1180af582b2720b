namespace QuadeRix
{
	/// <summary>The owner a SecureServerAdapter reports to, kept when its parent is one; it asks for no members.</summary>
	internal interface IStoreSession
	{
	}
}
