/*
 * Wraps a ByteStream as a forward-only, write-only System.IO.Stream, so code that writes to a
 * Stream fills the ByteStream. Write, WriteByte, Close and Flush are forwarded to it, and reading,
 * seeking, Length and Position throw NotSupportedException. Two static helpers pass on a cache
 * insert and an ArrayList element assignment.
 */
namespace shared30l {
    internal partial class WriteStreamAdapter : System.IO.Stream
    {
        /// <summary>
        /// Keeps the ByteStream that receives every byte written through this adapter.
        /// </summary>
        internal WriteStreamAdapter(ByteStream stream)
        {
            this.fib = stream;
        }
        public override bool CanRead 
        { 
            get { bool v = false; return v;} 
        }
        public override bool CanWrite 
        { 
            get { bool v = true; return v;} 
        }
        public override bool CanSeek 
        { 
            get { bool v = false; return v;} 
        }
        public override long Length 
        {
            get { throw new System.NotSupportedException("Length property not supported."); }
        }
        public override long Position
        {
            get { throw new System.NotSupportedException("Position property not supported.");}
            set { throw new System.NotSupportedException("Length property not supported."); }
        }
        public override void Close()
        {
            this.fib.Close();
        }
        public override void Flush()
        {
            this.fib.Flush();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new System.NotSupportedException("Reading not supported.");
        }
        public override int ReadByte()
        {
            throw new System.NotSupportedException("Reading not supported.");
        }
        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new System.NotSupportedException("Seeking not supported.");
        }
        public override void SetLength(long value)
        {
            throw new System.NotSupportedException("SetLength not supported.");
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Offset and count are handed on as given, so for offset 2 and count 3 the range meant
            // is buffer[2] through buffer[4], as Stream.Write defines it.
            this.fib.WriteBytesRange(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            // The byte is widened to int for WriteInt, so the value passed always lies between 0
            // and 255.
            this.fib.WriteInt(value);
        }
        internal static void InsertCacheEntry(System.Web.Caching.Cache cache, string key, object value, System.Web.Caching.CacheDependency dependency, System.DateTime absoluteExpiration, System.TimeSpan slidingExpiration, int keyA, int keyB)
        {
            // Cache.Insert replaces any existing entry under the same key rather than failing on a
            // duplicate.
            cache.Insert(key, value, dependency, absoluteExpiration, slidingExpiration);
        }
        internal static void SetListItem(System.Collections.ArrayList list, int index, object value, int keyA, int keyB)
        {
            // The ArrayList indexer throws ArgumentOutOfRangeException when index is negative or
            // not below Count; it never grows the list.
            list[index] = value;
        }
    }
}
