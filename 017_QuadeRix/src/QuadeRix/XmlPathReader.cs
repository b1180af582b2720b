namespace QuadeRix
{
	internal partial class XmlPathReader
	{
		/// <summary>The operation an operation runner calls: its name (o), its class name (a) and the operation (h).</summary>
		internal struct OperationTarget
		{
			internal string o;
			internal string a;
			internal MelmeTro.RSBOperation h;
		}
	}
}
