/*
 * Compresses data with a deflate encoder and passes the output on. DeflaterBase holds the input
 * slice, a state code and a BitBuffer of pending output, and leaves ProcessBlock to subclasses.
 * BitBuffer packs bit fields, least significant bit first, into a growable byte array.
 * DeflatePipeline feeds input in slices, drains output through an optional ByteScrambler and
 * writes it to an IConnectionState sink. State 1 requests a sync flush that the pipeline waits to
 * see end at 2, and state 3 requests a finish that must return to 0; no method here sets 2, and
 * only Reset sets 0.
 */
using System;
using nsoftware.Sys.Internal.Public;
using MelmeTro;

namespace SFTPConnector10U 
{
    internal abstract class DeflaterBase
    {
         internal byte[] window;

         internal int matchStart;

         internal int blockStart;

         internal byte[] inputBuffer;

         internal int inputPos;

         internal int inputEnd;

         internal long totalIn;

         internal BitBuffer pending;

         internal int state;

         internal int[] heads;
        public abstract int ProcessBlock(byte[] p0, int p1, int p2);

        public virtual void Reset()
        {
            // Returns to the idle state 0 and empties pending; matchStart and blockStart restart
            // at 1, not 0.
            state = 0;
            totalIn = 0L;
            pending.Reset();
            matchStart = 1;
            blockStart = 1;
        }

        public bool IsInputConsumed()
        {
            // Input counts as consumed only once its slice is used up and pending holds no unread
            // bytes, so the pipeline keeps calling ProcessBlock until the output is drained as
            // well.
            bool a = (inputPos == inputEnd && pending.IsEmpty());
return a;
        }

        public bool IsFlushComplete()
        {
            bool a = (state == 2 && pending.IsEmpty());
return a;
        }

        public bool IsIdle()
        {
            bool a = (state == 0 && pending.IsEmpty());
return a;
        }

        public int ReadOutput(byte[] a, int b, int c)
        {
            int d = pending.ReadBytes(a, b, c);
            // totalIn grows by the number of bytes handed out here, not by the input read.
            totalIn += d;
            int e = d;
return e;
        }

        public int ReadFinalBlock(byte[] a, int b, int c)
        {
            int d;
            // Leftover bits are closed with an empty stored block: 3 zero header bits, padding to
            // a byte boundary, then LEN 0 and NLEN 65535, which appear as bytes 00 00 FF FF. With
            // no leftover bits, only the bytes already pending are returned.
            if ( pending.bitCount > 0)
                {
                pending.WriteBits(0, 3);
            pending.FlushBits();
            pending.WriteBits(0, 16);
            pending.WriteBits(65535, 16);
                }
            d = pending.ReadBytes(a, b, c);
return d;
        }

        public void SetInput(byte[] a, int b, int c)
        {
            inputBuffer = a;
            inputPos = b;
            // Only the reference to the caller's array is kept, so the array must stay unchanged
            // until IsInputConsumed is true.
            inputEnd = b + c;
        }

        public void SetSyncFlushState()
        {
            state = 1;
        }

        public void SetFinishState()
        {
            state = 3;
        }
        
protected DeflaterBase()
{
    
}
        internal static short NotSet = (-1);
    }
    internal sealed class BitBuffer
    {

        protected internal byte[] buffer = null;

        internal int readPos;

        internal int writePos;

        internal int bitAccumulator;

        internal int bitCount;

        internal int flushThreshold;
        public BitBuffer()
        {
            // The threshold sits 20 bytes below the end so WriteBits can check it before writing
            // its two bytes; GrowBuffer keeps that gap after doubling, for example 66136 bytes
            // with a threshold of 66116.
            buffer = new byte[33068];
            flushThreshold = 33048;
        }

        public void Reset()
        {
            this.readPos = 0;
            writePos = 0;
            bitCount = 0;
        }

        public void GrowBuffer()
        {
            byte[] b = new byte[buffer.Length * 2];
            NetworkHelpers.CopyArray(buffer, 0, (byte[])b, 0, buffer.Length);
            buffer = (byte[])b;
            flushThreshold = buffer.Length - 20;
        }

        public void FlushBits()
        {
            if (writePos == buffer.Length)
                {
                GrowBuffer();
                }
            // Writes one byte for 1 to 8 leftover bits and two bytes for 9 or more, padding the
            // last byte with zeros.
            if ( bitCount > 0)
                {
                buffer[writePos++] = (byte)bitAccumulator;
                }
            if ( bitCount > 8)
                {
                buffer[writePos++] = (byte)(bitAccumulator >> 8);
                }
            bitAccumulator = 0;
            bitCount = 0;
        }

        public void WriteBits(int b, int c)
        {
            // Bits are packed from the least significant end: WriteBits(5, 3) followed by
            // WriteBits(0x1FFF, 13) fills 16 bits as 0xFFFD and emits FD, then FF. One 16-bit
            // drain per call keeps bitCount below 16 only while each call adds at most 16 bits.
            bitAccumulator |= b << bitCount;
            bitCount += c;
            if ( bitCount >= 16)
                {
                if ( writePos > flushThreshold)
                    {
                    GrowBuffer();
                    }
                buffer[writePos++] = (byte)bitAccumulator;
                buffer[writePos++] = (byte)(bitAccumulator >> 8);
                bitAccumulator >>= 16;
                bitCount -= 16;
                }
        }

        public bool IsEmpty()
        {
            // Bits still in the accumulator are ignored. Because ReadBytes resets both positions
            // to 0 once everything is read, a writePos of 0 means no unread bytes.
            bool b = writePos == 0;
return b;
        }

        public int ReadBytes(byte[] b, int c, int d)
        {
            int f;
            if ( bitCount >= 8)
                {
                // Moves one whole byte out of the accumulator first, so a read can return output
                // that WriteBits has not yet emitted.
                buffer[writePos++] = (byte)bitAccumulator;
                bitAccumulator >>= 8;
                bitCount -= 8;
                }
            // Util.GetMinimum caps d at the unread count, writePos - readPos.
            d = MelmeTro.SftpconnectorOps.Util.GetMinimum(d, writePos - this.readPos, 218, '\u009A');
            NetworkHelpers.CopyArray(buffer, this.readPos, b, c, d);
            this.readPos += d;
            if ( this.readPos == writePos)
                {
                // Rewinding both positions once the buffer is drained reuses it from the start and
                // makes IsEmpty true.
                this.readPos = (writePos = 0);
                }
            f = d;
            return f;
        }

        internal static double RandomDouble<T0>(T0 random, char salt1, int salt2) where T0 : System.Random
        {
            return random.NextDouble();
        }
        internal sealed class CodeTable
        {
            
            internal uint[] codes;
            internal CodeTable()
            {
                
            }
        }
    }
    internal sealed class DeflatePipeline
    {
        protected internal ByteScrambler scrambler;

        protected internal DeflaterBase deflater;

        protected internal IConnectionState sink;

        private ContentTypeAttribute.EncodedPayload outputChunk;

        private int DeflateChunk()
        {
            int a = deflater.ProcessBlock(outputChunk.Bytes, 0, outputChunk.Bytes.Length);
            ScrambleAndWrite(outputChunk.Bytes, a);
            int b = a;
return b;
        }

        public void ScrambleAndWrite(byte[] a, int b)
        {
            int c;
            byte d;
            if ( scrambler != null)
                {
                for (c = 0; c < b; c++)
                    {
                    // The mask is taken before UpdateKeys sees the original byte, so key updates
                    // follow the unscrambled data; the array is overwritten in place.
                    d = (byte)(a[c] ^ scrambler.NextMask());
                    scrambler.UpdateKeys(a[c]);
                    a[c] = d;
                    }
                }
            if ( b > 0)
                {
                sink.Write(a, 0, b);
                }
        }

        public void WriteInput(byte[] a, int b, int c)
        {
            while (c > 0)
                {
                // Input reaches the deflater at most 1000 bytes at a time: 2500 bytes go in as
                // 1000, 1000 and 500.
                int d = c < 1000 ? c : 1000;
                deflater.SetInput(a, b, d);
                while (!deflater.IsInputConsumed())
                    {
                    // A chunk that yields no output while input remains would repeat forever, so
                    // that case ends in an IOException instead.
                    if (DeflateChunk() <= 0)
                        {
                        if ( !deflater.IsInputConsumed())
                            {
                            throw new System.IO.IOException("Failed to deflate input.");
                            }
                        }
                    }
                b += d;
                c -= d;
                }
        }

        public void SyncFlush()
        {
            deflater.SetSyncFlushState();
            while (!deflater.IsFlushComplete())
                {
                DeflateChunk();
                }
            sink.Flush();
        }

        public void FinishStream()
        {
            deflater.SetFinishState();
            while (!deflater.IsIdle())
                {
                if (DeflateChunk() <= 0)
                    {
                    if ( !deflater.IsIdle())
                        {
                        throw new SftpException2(199, "Unable to deflate all input.");
                        }
                    }
                }
            // Once the deflater is idle, the trailing block from ReadFinalBlock goes straight to
            // sink without passing through the scrambler.
            int a = deflater.ReadFinalBlock(outputChunk.Bytes, 0, outputChunk.Bytes.Length);
            if ( a > 0)
                {
                sink.Write(outputChunk.Bytes, 0, a);
                }
            sink.Flush();
        }

        public void CloseSink()
        {
            sink.Close();
        }

        internal static void SetTimeout<T0>(T0 request, int timeout, char salt1, int salt2) where T0 : System.Net.HttpWebRequest
        {
            request.ReadWriteTimeout = timeout;
        }

        internal static System.DateTime FromFileTime(long fileTime, char salt1, int salt2)
        {
            return System.DateTime.FromFileTimeUtc(fileTime);
        }
    }
}
