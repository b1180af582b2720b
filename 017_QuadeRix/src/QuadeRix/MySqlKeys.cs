/*
 * Holds the MySQL provider name and the setting keys that MySqlConnection reads, plus small static
 * wrappers over an enumerator, Marshal.ReadInt32 and a RAS entry field.
 */
namespace QuadeRix
{
	public class MySqlKeys
	{
		public const string MySqlProviderName = "MySQL";

		public const string ServerNameKey = "servername";

		public const string PortKey = "port";

		public const string DatabaseKey = "database";

		public MySqlKeys()
		{
		}

		internal static System.Collections.IEnumerator GetItemEnumerator<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			return list.GetEnumerator();
		}

		/// <summary>
		/// Reads a 32-bit integer at pointer plus offset bytes; key1 and key2 are ignored.
		/// </summary>
		internal static int ReadInt32At(System.IntPtr pointer, int offset, int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.ReadInt32(pointer, offset);
		}
		internal static void SetFramingProtocol<T0>(T0 entry, int value, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { entry.dwFramingProtocol = value; }
	}
}
