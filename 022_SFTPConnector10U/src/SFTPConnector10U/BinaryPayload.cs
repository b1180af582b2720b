/*
 * Declares a SequenceEncoder subclass with no members of its own, plus a nested holder whose only
 * field is a byte array.
 */
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class BinaryPayload : SequenceEncoder
    {
        public BinaryPayload()
        {
        }

        internal sealed class PayloadBuffer
        {
            internal byte[] Data;

            internal PayloadBuffer()
            {
            }
        }
    }
}
