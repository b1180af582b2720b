namespace QuadeRix
{
	/// <summary>
	/// Port configuration type for ARIS, the port the SellanexOps operations send through; its
	/// settings are read by name through GetValue.
	/// </summary>
	public class SellaNex : PendingFoldersPort
	{
		public SellaNex(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
			SetPortType("ARIS");
		}
	}
}
