/*
 * Small holder for a read offset plus an end-of-input flag, which starts cleared.
 */
namespace FenreNix
{
	internal sealed class ConnectionState2
	{
		internal int readOffset;
		internal bool isEof;
		internal ConnectionState2(int offset)
		{
			this.isEof = false;
			this.readOffset = offset;
		}
	}
}
