/*
 * Buffers every byte written to it in memory and stores the whole buffer only on Close: into the
 * ASP.NET cache under a key, or into a file through the session's RSBFileService. The key
 * constructor selects memory mode with a duration and priority; the file constructor selects file
 * mode and keeps the session for the file service. Nothing is stored before Close, so the owning
 * TeeStream must close this stream for the cached copy to exist.
 */
using System;
using MelmeTro;
using System.Web.Caching;
using System.IO;

namespace shared30l
{
    internal sealed class CacheWriteStream : ByteStream
    {
        private ByteBuffer buffer = null;
        private int durationMinutes = 0;
        private string priority = "";
        private string cacheKey = null;
        private bool toMemory = true;
        private QuerySession session = null;
        private string filePath = null;
        public CacheWriteStream(string cacheKey, int durationMinutes, string priority)
        {
            this.buffer = new ByteBuffer();
            this.durationMinutes = durationMinutes;
            this.cacheKey = cacheKey;
            this.priority = priority;
        }
        public CacheWriteStream(string filePath, QuerySession session)
        {
            toMemory = false;
            this.buffer = new ByteBuffer();
            this.session = session;
            this.filePath = filePath;
        }
        public override void Close()
        {
            byte[] a = buffer.ToArray();
            MelmeTro.RSBFileService b;
            ByteStream o;
            // In memory mode, a positive duration stores the bytes with an absolute expiration
            // that many minutes after ClockHelper.K. Zero or below stores them with no expiration
            // under the parsed priority.
            bool x = !toMemory;
            if (!x)
            {
                x = durationMinutes <= 0;
                if (!x)
                {
                    Cache aa = WrappedEncoding.GetCache(MelmeTro.BeldeVio.Test.GetHttpContext(905, 955), 558, 599);
                    string ab = cacheKey;
                    byte[] ad = a;
                    System.DateTime y = ClockHelper.K(149, 196);
                    TransformWriteStream.Y(aa, ab, ad, (CacheDependency)null, (shared30l.K.M(ref y, new System.TimeSpan(0, durationMinutes, 0), 104, 118)), Cache.NoSlidingExpiration, 666, 689);
                }
                else
                {
                    SymmetricAlgorithmBase.r(WrappedEncoding.GetCache(MelmeTro.BeldeVio.Test.GetHttpContext(531, 545), 411, 482), cacheKey, a, (CacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, CacheDirective.ParsePriority(priority), (CacheItemRemovedCallback)null, 868, 803);
                }
            }
            else
            {
                b = (RSBFileService)session.CreateFormatter(ConfigKeys.FileService);
                try
                {
                    // File mode writes the whole buffer in one call, and an RSBException from the
                    // file service is rethrown as an IOException with the same message.
                    o = (ByteStream)b.OpenWrite(filePath, "wf", true);
                    o.WriteBytesRange(a, 0, a.Length);
                    o.Close();
                }
                catch (RSBException w)
                {
                    throw new IOException(w.GetMessage());
                }
            }
        }
        public override void WriteBytes(byte[] data)
        {
            this.buffer.AppendBytes(data);
        }
        public override void WriteInt(int value)
        {
            this.buffer.AppendInt(value);
        }
    }
}
