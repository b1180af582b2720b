namespace HttpOpsl
{
	/// <summary>
	/// Holders of the operation bases: an attribute's name (w), value (F) and flag (A), as
	/// DsaContext and the attribute lists of MelmeTro.HttpOps.cs set and read them.
	/// </summary>
	internal sealed class ProxyModels
	{
		internal sealed class AttributeData
		{
			internal string w;
			internal string F;
			internal bool A;
		}
	}
}
