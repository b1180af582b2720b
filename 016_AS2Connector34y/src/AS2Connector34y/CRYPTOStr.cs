/*
 * Compresses written bytes and passes the result to an output sink. DeflateOutputStream runs its
 * PrepareWrite hook once and hands bytes to DeflaterCore, which feeds a DeflaterEngine slices of
 * at most 1000 bytes, drains what it produces, runs each byte through an optional Transform and
 * writes it to Output. PendingBuffer packs the engine's bit fields into bytes until they are read.
 * ByteArrayStream is an appendable in-memory buffer read from the front, which StreamAdapter fills
 * on write and reads back through a dt built over it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
    /// <summary>
    /// A true IsOpen marks the stream as closed: the constructor clears it, Close sets it, and
    /// writes and Flush are refused once it is set. Output and Core start null and must be assigned
    /// before any write, Flush or Close.
    /// </summary>
    class DeflateOutputStream
        : EdiStream
    {
        internal Adler32Checksum Checksum;

        protected internal dP Output = null;

        /// <summary>
        /// Lets PrepareWrite run once, before the first bytes reach Core, or during Close for a
        /// stream that was never written to.
        /// </summary>
        protected internal bool Flushed = false;

        protected internal DeflaterCore Core = null;

        internal bool IsOpen = true;

        public DeflateOutputStream()
        {
            this.Output = null;

            this.Core = null;

            this.IsOpen = false;
        }

        protected internal virtual void PrepareWrite() { }

        protected internal virtual void OnFinish() { }

        public override void Write(int value)
        {
            byte[] single = new byte[1];

            single[0] = (byte)value;

            this.WriteBytes(single, 0, 1);
        }

        public override void Write(byte[] buffer)
        {
            this.WriteBytes(buffer, 0, buffer.Length);
        }

        public override void WriteBytes(byte[] buffer, int offset, int count)
        {
            if (this.IsOpen)
              throw new IOException("Output stream was already closed.");

            if ((offset < 0) || (offset + count > buffer.Length))
              throw new Exception("Array index out of bounds.");

            if (!this.Flushed)
            {
              this.PrepareWrite();
              this.Flushed = true;
            }

            this.Core.Write(buffer, offset, count);
        }

        /// <summary>
        /// A second Close returns at once. PrepareWrite comes first so the hook runs even without
        /// writes, then Core.Finish drains the engine, OnFinish runs, and only then are j and C
        /// called on Output.
        /// </summary>
        public override void Close()
        {
            if (this.IsOpen)
              return;

            if (!this.Flushed)
              this.PrepareWrite();

            this.Core.Finish();

            this.OnFinish();

            this.Output.j();

            this.Output.C();

            this.IsOpen = true;
        }

        /// <summary>
        /// Runs the core's Close path, not Finish: state 3, drained back to state 0, trailing bits
        /// appended, then j on Output; the stream stays writable.
        /// </summary>
        public override void Flush()
        {
            if (this.IsOpen)
              throw new IOException("Output stream was already closed.");

            this.Core.Close();

            this.Output.j();
        }

        internal static Object CloneValue<T0>(T0 value, char key, int check)
        {
            return (value as ICloneable).Clone();
        }
    }

    /// <summary>
    /// ReadBytes needs a prior WriteBytes, since state.B stays null until the first write. Every
    /// IOException is rethrown wrapped in ConnectorException2.
    /// </summary>
    sealed class StreamAdapter
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct StreamPair
        {
            internal EdiComponent2 Source;

            internal dw Target;
        }

        private TbsCertificateEncoder.StreamState state;

        private dH output;

        public StreamAdapter()
        {
            this.state = new TbsCertificateEncoder.StreamState();

            this.state.h = (MemoryStream)null;

            this.state.x = null as ByteArrayStream;

            this.output = null;

            this.state.B = null as dt;

            this.state.N = 4;
        }

        public void WriteBytes(byte[] buffer, int offset, int count)
        {
            try
            {
              // The first write builds x from the slice and wraps it in a new dt, calling C(true)
              // and j(true); later writes append to the same x that B reads from.
              if (this.state.x == null)
              {
                  this.state.x = new ByteArrayStream(CertificateCodec.SliceBytes(buffer, offset, count));

                  this.state.B = new dt(this.state.x);

                  this.state.B.C(true);

                  this.state.B.j(true);
              }

              else
                  this.state.x.WriteBytes(buffer, offset, count);
            }

            catch (IOException e)
            {
              throw new ConnectorException2(e);
            }
        }

        internal sealed class StreamState
        {
            internal TypedArrayList<string> Errors;
        }

        public int ReadBytes(byte[] buffer, int offset, int count)
        {
            try
            {
              return this.state.B.ReadBytes(buffer, offset, count);
            }

            catch (IOException e)
            {
              throw new ConnectorException2(e);
            }
        }

        public void Flush()
        {
            try
            {
              if (this.output != null)
                  this.output.Close();

              if (this.state.B != null)
                  this.state.B.Close();
            }

            catch (IOException e)
            {
              throw new ConnectorException2(e);
            }
        }
    }

    /// <summary>
    /// Unread data runs from Position to the end of Data; writes append at the end and reads
    /// consume from Position, giving first-in, first-out order.
    /// </summary>
    sealed class ByteArrayStream
        : EdiStream
    {
        internal int Position = 0;

        internal byte[] Data = null;

        public ByteArrayStream(byte[] data)
        {
            this.Data = data;
        }

        public override void Write(byte[] buffer)
        {
            this.WriteBytes(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// With 10 bytes held, a 5-byte write allocates 15 bytes, copies the old 10 and places the
        /// new bytes at indexes 10 to 14.
        /// </summary>
        public override void WriteBytes(byte[] buffer, int offset, int count)
        {
            int end = this.Data.Length;

            if (count > 0)
            {
              byte[] previous = new byte[this.Data.Length];

              TimeUtilities.CopyArray(this.Data, 0, previous, 0, this.Data.Length);

              this.Data = new byte[count + end];

              TimeUtilities.CopyArray(previous, 0, this.Data, 0, previous.Length);
            }

            // Bytes are appended after the existing data. Position itself is not moved by
            // writing.
            TimeUtilities.CopyArray(buffer, offset, this.Data, end, count);
        }

        internal sealed class CompressorState
        {
            internal ContentSource Input;

            internal SegmentArrayList Output;

            internal HeaderEntry Cache;

            internal HeaderEntry Pending;

            internal HeaderEntry Window;
        }

        /// <summary>
        /// Once more than 65536 bytes are consumed, the read part is dropped: with Position 65537
        /// and 70000 bytes held, Data shrinks to the 3463 unread bytes and Position returns to 0.
        /// </summary>
        public override int ReadByte()
        {
            if (this.Position > 65536)
            {
              byte[] compacted = new
                byte[this.Data.Length - this.Position];

              TimeUtilities.CopyArray(this.Data, this.Position, compacted, 0,
                this.Data.Length - this.Position);

              this.Data = compacted;

              this.Position = 0;
            }

            int value = ((this.Position < this.Data.Length) ?
              (this.Data[this.Position++] & 0xff) : -1);

            return value;
        }

        public override int FillBuffer(byte[] buffer)
        {
            int read = this.ReadBytes(buffer, 0, buffer.Length);

            return read;
        }

        /// <summary>
        /// Stops at count bytes or at the end of the data and returns the number consumed; with a
        /// null buffer the bytes are skipped but still consumed.
        /// </summary>
        public override int ReadBytes(byte[] buffer, int offset, int count)
        {
            int read;

            int value;

            for (read = 0;
                (read < count) &&
                ((value = this.ReadByte()) != -1);
                ++read)
            {
              if (buffer != null)
                  buffer[offset + read] = (byte)value;
            }

            return read;
        }
    }

    /// <summary>
    /// BeginFlush sets State to 1, BeginFinish to 3 and Reset to 0, while IsStarted and IsFlushed
    /// test for 0 and 2 with Pending empty. Pending is not created here and must be assigned before
    /// use.
    /// </summary>
    abstract class DeflaterEngine
    {
        protected DeflaterEngine() { }

        internal static short DefaultLevel = -1;

        internal int State;

        internal PendingBuffer Pending;

        internal long TotalBytes;

        internal byte[] Input;

        internal int InputPos;

        internal int InputEnd;

        internal int Level;

        internal int BlockStart;

        internal byte[] InputBuffer;

        public virtual void Reset()
        {
            this.State = 0;

            this.TotalBytes = 0;

            this.Pending.Reset();

            this.Level = (this.BlockStart = 1);
        }

        /// <summary>
        /// True only when all input given to SetInput is consumed and Pending holds no unread
        /// bytes; DeflaterCore.Write drains until this holds.
        /// </summary>
        public bool InputExhausted()
        {
            bool exhausted = (this.InputPos == this.InputEnd && this.Pending.IsEmpty());

            return exhausted;
        }

        public bool IsFlushed()
        {
            bool flushed = (this.State == 2 && this.Pending.IsEmpty());

            return flushed;
        }

        public bool IsStarted()
        {
            bool started = (this.State == 0 && this.Pending.IsEmpty());

            return started;
        }

        public int ReadPending(byte[] buffer, int offset, int count)
        {
            int read = this.Pending.ReadBytes(buffer, offset, count);

            this.TotalBytes += read;

            int result = read;

            return result;
        }

        public abstract int Process(byte[] buffer, int offset,
          int count);

        /// <summary>
        /// When bits are buffered, appends three zero bits, byte-aligns, then 16 zero bits and 16
        /// one bits, an empty stored block in the Deflate format. It then returns as many pending
        /// bytes as fit.
        /// </summary>
        public int FinishOutput(byte[] buffer, int offset, int count)
        {
            if (this.Pending.BitCount > 0)
            {
              this.Pending.WriteBits(0, 3);

              this.Pending.FlushBits();

              this.Pending.WriteBits(0, 16);

              this.Pending.WriteBits(0xffff, 16);
            }

            return this.Pending.ReadBytes(buffer, offset, count);
        }

        public void SetInput(byte[] buffer, int offset, int count)
        {
             this.Input = buffer;

             this.InputPos = offset;

             this.InputEnd = offset + count;
        }

        public void BeginFlush()
        {
            this.State = 1;
        }

        public void BeginFinish()
        {
            this.State = 3;
        }
    }

    /// <summary>
    /// Output bytes wait between ReadStart and WriteEnd; bit fields are packed least-significant
    /// bit first into BitBuffer, whose low BitCount bits are valid. Limit stays 20 bytes under the
    /// array length so WriteBits can store two bytes after one check.
    /// </summary>
    sealed class PendingBuffer
    {
        protected internal byte[] Buffer;

        internal int ReadStart;

        internal int WriteEnd;

        internal int BitBuffer;

        internal int BitCount;

        internal int Limit;

        public PendingBuffer()
        {
            this.Buffer = new byte[0x812C];

            this.Limit = 0x812C - 20;
        }

        public void Reset()
        {
            this.ReadStart = 0;

            this.WriteEnd = 0;

            this.BitCount = 0;
        }

        public void Grow()
        {
            byte[] grown = new byte[this.Buffer.Length << 1];

            TimeUtilities.CopyArray(this.Buffer, 0, grown, 0, this.Buffer.Length);

            this.Buffer = grown;

            this.Limit = this.Buffer.Length - 20;
        }

        /// <summary>
        /// Byte-aligns the output: 1 to 8 held bits write one byte, 9 to 15 write two, then the bit
        /// state clears.
        /// </summary>
        public void FlushBits()
        {
            if (this.WriteEnd == this.Buffer.Length)
              this.Grow();

            if (this.BitCount > 0)
            {
              this.Buffer[this.WriteEnd++] = (byte)this.BitBuffer;
            }

            if (this.BitCount > 8)
            {
              this.Buffer[this.WriteEnd++] = (byte)(this.BitBuffer >> 8);
            }

            this.BitBuffer = 0;

            this.BitCount = 0;
        }

        /// <summary>
        /// The value must fit in bits. Example: with 14 bits held, writing 3 makes 17, so two bytes
        /// are stored and 1 bit remains. Holding under 16 bits between calls keeps a 16-bit field
        /// within the int.
        /// </summary>
        public void WriteBits(int value, int bits)
        {
            this.BitBuffer |= value << this.BitCount;
            this.BitCount += bits;

            if (this.BitCount >= 16)
            {
              if (this.WriteEnd > this.Limit)
              {
                  this.Grow();
              }
              this.Buffer[this.WriteEnd++] = (byte)this.BitBuffer;
              this.Buffer[this.WriteEnd++] = (byte)(this.BitBuffer >> 8);
              this.BitBuffer >>= 16;
              this.BitCount -= 16;
            }
        }

        public bool IsEmpty()
        {
            bool empty = this.WriteEnd == 0;

            return empty;
        }

        /// <summary>
        /// First moves one whole byte out of BitBuffer when 8 or more bits wait, then copies up to
        /// count unread bytes; once drained, both indices return to 0, so IsEmpty turns true and
        /// the space is reused.
        /// </summary>
        public int ReadBytes(byte[] buffer, int offset, int count)
        {
            if (this.BitCount >= 8)
            {
              this.Buffer[this.WriteEnd++] = (byte)this.BitBuffer;
              this.BitBuffer >>= 8;
              this.BitCount -= 8;
            }

            count = Math.Min(count, (this.WriteEnd - this.ReadStart));

            TimeUtilities.CopyArray(this.Buffer, ReadStart, buffer, offset, count);

            this.ReadStart += count;

            if (this.ReadStart == this.WriteEnd)
            {
              this.ReadStart = (this.WriteEnd = 0);
            }

            int read = count;

            return read;
        }

        internal static void SetBlocking<T0>(T0 socket, bool blocking, char key,
          short check) where T0 : System.Net.Sockets.Socket
        {
            socket.Blocking = blocking;
        }
    }

    /// <summary>
    /// Each round the engine fills chainBuffer.Chain, so that array's length caps what one round
    /// yields; every produced chunk passes through ApplyTransform, which also writes it to Output.
    /// </summary>
    sealed class DeflaterCore
    {
        protected internal dP Output;

        protected internal DeflaterEngine Engine;

        protected internal KeyChecker Transform;

        private BlockDecryptor.ChainBuffer chainBuffer;

        private int DeflateChunk()
        {
            int produced = this.Engine.Process(this.chainBuffer.Chain, 0, this.chainBuffer.Chain.Length);

            this.ApplyTransform(this.chainBuffer.Chain, produced);

            int result = produced;

            return result;
        }

        /// <summary>
        /// H is read before e is given the byte, and e gets the byte as it was before the XOR; the
        /// buffer changes in place, and Output.F runs only for a positive count.
        /// </summary>
        public void ApplyTransform(byte[] buffer, int count)
        {
            if (Transform != null)
            {
              int index;
              for (index = 0; index < count;
                index += 1)
              {
                byte transformed = (byte)(buffer[index] ^
                  this.Transform.H());

                this.Transform.e(buffer[index]);

                buffer[index] = transformed;

              }
            }

            if (count > 0)
              this.Output.F(buffer, 0, count);
        }

        /// <summary>
        /// A 2500-byte write runs slices of 1000, 1000 and 500, each drained until consumed; a
        /// round yielding nothing while input remains throws IOException instead of looping.
        /// </summary>
        public void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
              int chunk = (count < 1000) ? count : 1000;

              this.Engine.SetInput(buffer, offset, chunk);

              while (!this.Engine.InputExhausted())
              {
                  if (this.DeflateChunk() <= 0 && !this.Engine.InputExhausted())
                    throw new IOException("Failed to deflate input.");
              }

              offset += chunk;

              count -= chunk;
            }
        }

        /// <summary>
        /// Sets state 1 and drains until state 2 with nothing pending; here a round yielding
        /// nothing does not end the loop.
        /// </summary>
        public void Finish()
        {
            this.Engine.BeginFlush();

            while (!this.Engine.IsFlushed())
              this.DeflateChunk();

            this.Output.j();
        }

        /// <summary>
        /// Sets state 3 and drains until state 0 with nothing pending, failing with code 199 on a
        /// round without progress; FinishOutput then adds the trailing bits, and at most one Chain
        /// array of bytes goes to Output before j.
        /// </summary>
        public void Close()
        {
            this.Engine.BeginFinish();

            while (!this.Engine.IsStarted())
            {
              if (this.DeflateChunk() <= 0 && !this.Engine.IsStarted())
                  throw new ConnectorException2(199,
                    "Unable to deflate all input.");
            }

            int remaining = this.Engine.FinishOutput(this.chainBuffer.Chain, 0, this.chainBuffer.Chain.Length);

            if (remaining > 0)
              this.Output.F(this.chainBuffer.Chain, 0, remaining);

            this.Output.j();
        }

        public void Flush()
        {
            this.Output.C();
        }

        internal static X509Certificate2 SelectCertificate<T0>(T0 certificates, int index,
          short key, char check) where T0 : X509Certificate2Collection
        {
            return certificates[index];
        }
    }
}
