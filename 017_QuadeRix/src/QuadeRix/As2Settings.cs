using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Reads the next line of a text reader, as the EDI schema parser and the SFTP listing
	/// reader call it.
	/// </summary>
	internal static class As2Settings
	{
		internal static string ReadLineValue<T0>(T0 reader, int key1, char key2) where T0 : class
		{
			return (reader as TextReader).ReadLine();
		}
	}
}
