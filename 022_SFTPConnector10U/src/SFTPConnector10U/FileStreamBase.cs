using System;

namespace SFTPConnector10U
{
	/// <summary>
	/// Subclasses fix the byte order; callers choose one subclass and use it for both reading and
	/// writing.
	/// </summary>
	internal abstract class FileStreamBase
	{
		protected FileStreamBase()
		{
		}

		// Writes the value into the given bytes of the buffer.
		public abstract void Write(long p0, byte[] p1, int p2, int p3);

		// Reads an unsigned integer from the given bytes of the buffer.
		public abstract Int64 Read(byte[] p0, int p1, int p2);

        /// <summary>
        /// Per-transfer state; the shown code never sets these fields.
        /// </summary>
        internal sealed class TransferState
		{
			internal TransferState()
			{
			}

			internal long Offset;

			internal bool IsDirty;

			internal long Length;

			internal long Position;

			internal ChainedStream Attributes;

			internal HttpDateTime Handle;

			internal byte[] Buffer;

			internal string FileName;
		}
	}
}
