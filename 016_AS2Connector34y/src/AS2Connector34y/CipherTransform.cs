/*
 * Abstract base whose subclasses turn a byte buffer plus a count into a byte array and carry a
 * Label. It also nests a plain record of one transfer's payload, addressing and content details,
 * and a signed/encrypted flag pair.
 */
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
	internal abstract class CipherTransform
	{
		public abstract byte[] Transform(byte[] data, int count);

		internal string Label;

		internal sealed class TransferContext
		{
			internal byte[] Payload;

			internal int Length;

			internal string FileName;

			internal string Recipient;

			internal string Sender;

			internal string Endpoint;

			internal string MessageId;

			internal string Url;

			internal string ContentType;

			internal SegmentArrayList Profile;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct OptionFlags
		{
			internal bool IsSigned;

			internal bool IsEncrypted;
		}
	}
}
