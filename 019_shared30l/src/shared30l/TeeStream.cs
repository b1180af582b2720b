/*
 * Copies everything written to it into two streams: the response output and a cache stream, which
 * CacheDirective supplies as a CacheWriteStream. Each write goes to the output first. When
 * ignoreErrors is true (the default), a failing cache write is logged and the cache side is
 * dropped, so later data reaches only the output and this stream never closes that cache side.
 * Close ends both sides, while ToArray closes only the cache side, which lets FinishCache commit
 * the copy without closing the response.
 */
using MelmeTro;
using System;

namespace shared30l
{
    internal sealed class TeeStream : ByteStream
    {
        private QuerySession session = null;
        public bool ignoreErrors = true;
        private ByteStream output = null;
        private ByteStream cache = null;
        public TeeStream(ByteStream output, ByteStream cache, QuerySession session)
        {
            this.output = output;
            this.cache = cache;
            this.session = session;
        }
        public override void Close()
        {
            bool a = output == null;
            if (!a)
            {
                output.Close();
                // Each side is set to null after closing, so a second Close or a later ToArray
                // leaves it alone.
                output = null;
            }
            a = cache == null;
            if (!a)
            {
                cache.Close();
                cache = null;
            }
        }
        public void ToArray()
        {
            bool a = cache == null;
            if (!a)
            {
                cache.Close();
                cache = null;
            }
        }
        public override void Flush()
        {
            bool a = output == null;
            if (!a)
            {
                output.Flush();
            }
            a = cache == null;
            if (!a)
            {
                cache.Flush();
            }
        }
        public override void WriteBytes(byte[] data)
        {
            bool b = output == null;
            if (!b)
            {
                output.WriteBytes(data);
            }
            b = cache == null;
            if (!b)
            {
                // When ignoreErrors is false, a cache exception propagates after the output has
                // already received the data.
                b = ignoreErrors;
                if (!b)
                {
                    cache.WriteBytes(data);
                }
                else
                {
                    try
                    {
                        cache.WriteBytes(data);
                    }
                    catch (Exception a)
                    {
                        session.userContext.m("Could not write to cache stream.", a);
                        cache = null;
                    }
                }
            }
        }
        public override void WriteInt(int value)
        {
            bool b = output == null;
            if (!b)
            {
                output.WriteInt(value);
            }
            b = cache == null;
            if (!b)
            {
                b = ignoreErrors;
                if (!b)
                {
                    cache.WriteInt(value);
                }
                else
                {
                    try
                    {
                        cache.WriteInt(value);
                    }
                    catch (Exception a)
                    {
                        session.userContext.m("Could not write to cache stream.", a);
                        cache = null;
                    }
                }
            }
        }
    }
}
