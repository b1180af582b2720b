/*
 * Holds the string fields that describe one cached operation, each of them empty rather than null
 * by default.
 */
namespace shared30l
{
	sealed class OperationEntry
	{
		public string Label = "";
		public string MapKey = "";
		public string TypeName = "";
		public string AssemblyName = "";
		public string Summary = "";
	}
}
