namespace QuadeRix
{
	/// <summary>The kind of server SecureServerAdapter is (a host that secures its connections); it asks for no members.</summary>
	internal interface ISecureServer
	{
	}
}
