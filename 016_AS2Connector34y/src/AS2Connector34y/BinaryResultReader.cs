/*
 * Exposes the wrapper's ToArray result as a byte array.
 */
namespace AS2Connector34y {
	internal sealed class BinaryResultReader:StreamWrapper {

		public byte[] GetBytes() {
			object a = ToArray();
			return (byte[])a;
		}
		public BinaryResultReader() {
		}
	}
}
