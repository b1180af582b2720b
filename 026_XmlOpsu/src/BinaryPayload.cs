/*
 * Pairs a byte array, null until assigned, with an integer count that starts at zero.
 */
namespace XmlOpsu {
	internal sealed class BinaryPayload
	{
		internal byte[] Bytes;
		internal int Count = 0;
	}
}
