namespace QuadeRix
{
	internal partial class XmlPathReader
	{
		/// <summary>The operation an operation runner calls: its name, its class name and the operation.</summary>
		internal struct OperationTarget
		{
			internal string Name;
			internal string ClassName;
			internal MelmeTro.RSBOperation Operation;
		}
	}
}
