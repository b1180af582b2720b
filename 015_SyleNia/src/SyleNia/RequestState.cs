/*
 * Abstract base for per-request state: buffers, cursors, header, body and trailer bytes, and
 * protocol details. It adds cloning on top of PlatformInfo's shared constants.
 */
namespace SyleNia
{
	internal abstract class RequestState : PlatformInfo, System.ICloneable
	{
		internal PathNode ReadBuffer;
		internal PathNode WriteBuffer;
		internal int ReadLength;
		internal int ReadOffset;
		internal XmlTreeNode ReadCursor;
		internal XmlTreeNode WriteCursor;
		internal int WriteLength;
		internal bool IsComplete;
		internal ServerAddress Encoding;
		internal bool IsChunked;
		internal string Text;
		internal byte[] HeaderBytes;
		internal byte[] BodyBytes;
		internal byte[] TrailerBytes;
		internal string Method;
		internal int StatusCode;
		internal ObjectList Headers;
		internal IFileSystemGateway Parser;
		internal bool IsReady;
		internal bool IsClosed;
		internal string Version;
		internal bool IsKeepAlive;
		internal bool IsEmpty;
		internal int ChunkSize;
		internal string Protocol;
		internal int Retries;
		public virtual object Clone()
		{
			// MemberwiseClone makes a shallow copy, so the clone shares its buffers, byte arrays
			// and Headers list with the original.
			var c = MemberwiseClone();
			return c;
		}
		public override bool Equals(object c)
		{
			// PlatformInfo does not override Equals, so equality and the hash code stay by
			// reference.
			bool d = base.Equals(c);
			return d;
		}
		public override int GetHashCode()
		{
			int c = base.GetHashCode();
			return c;
		}
	}
}
