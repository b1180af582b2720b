namespace FenreNix
{
	/// <summary>
	/// Reads an IP address written as text, and its bytes.
	/// </summary>
	internal static class AddressConverter
	{
		internal static System.Net.IPAddress Resolve(string text) {
			System.Net.IPAddress address;
			if (!System.Net.IPAddress.TryParse(text, out address)) {
				throw new AddressNotFoundException(text);
			}
			return address;
		}

		internal static byte[] GetAddressBytes(System.Net.IPAddress address) {
			return address.GetAddressBytes();
		}
	}
}
