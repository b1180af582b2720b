namespace QuadeRix
{
	/// <summary>
	/// The state OpcPackage keeps: the package's archive (Context), its XML parser (Session), the
	/// signature parts found (Principal), the signing data (Payload) and whether the signatures
	/// were found valid.
	/// </summary>
	internal sealed class RoleCheckState
	{
		internal ZipArchiver Context;
		internal XmlParser Session;
		internal ElementList Principal;
		internal byte[] Payload;
		internal bool IsValid;
	}
}
