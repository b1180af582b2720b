/*
 * Holds plain descriptive fields for one request, plus a static lookup table.
 */
namespace EltaFen
{
	internal sealed class RequestInfo
	{
		public string Host;
		public string Name;
		public long Size;
		public long Offset;
		public string Url;
		public string Method;
		public string Path;
		public string Query;
		public string Origin;
		public string Code;
		public string Group;
		/// <summary>
		/// Static, so every instance shares this table, which stays null until assigned.
		/// </summary>
		internal static int[] Lookup;

		public RequestInfo()
		{
		}
	}
}
