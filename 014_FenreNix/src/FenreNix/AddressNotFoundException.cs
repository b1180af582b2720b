namespace FenreNix
{
	/// <summary>
	/// An address written as text that is no IP address.
	/// </summary>
	internal sealed class AddressNotFoundException : System.Exception
	{
		public AddressNotFoundException(string address) : base("Address not found: " + address) {
		}
	}
}
