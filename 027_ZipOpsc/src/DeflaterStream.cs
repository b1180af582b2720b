/*
 * Wraps a compression coder so that each encoded block lands in a 4096-byte buffer, is optionally
 * XOR-encrypted and is then written to an archive sink. Write feeds input to the coder in chunks,
 * and DeflateToOutput drains coded bytes through EncryptBuffer to the sink. Flush and Finish drive
 * the coder through its end states and then call Finish on the sink. WriteShort, WriteInt and
 * WriteLong split values into bytes, low byte first.
 */
namespace ZipOpsc
{
    #region Namespace imports.
    using System.IO;
    #endregion

    /// <summary>Output wrapper for a deflater.</summary>
    internal class DeflaterStream
    {

        /// <summary>Create deflater with output wrapper</summary>
        /// <param name="a">Write Stream for zip file</param>
        /// <param name="c">Compression settings</param>
        public DeflaterStream(IArchiveSink a, CoderBase c)
        {
            // The scratch buffer is reused for every encode pass, so each pass yields at most 4096
            // bytes.
            this.outputBuffer = new Jp.ByteHolder();
            // With Cipher left null, EncryptBuffer writes bytes unchanged until a cipher is
            // assigned.
            this.Cipher = null;
            object e = null;
            this.outputBuffer.Bytes = e as byte[];
            this.Deflater = null;
            this.Output = null;
            this.Output = a;
            object f = new byte[4096];
            this.outputBuffer.Bytes = f as byte[];
            this.Deflater = c;
        }

        /// <summary>Create deflater with output wrapper</summary>
        /// <param name="a">Write Stream for zip file</param>
        public DeflaterStream(IArchiveSink a)
            : this(a, new DeflateCompressor())
        {
        }

        /// <summary>Set compression level. Take effect next time deflate is called.</summary>
        public void SetLevel(int a)
        {
            // Only a DeflateCompressor accepts a level; any other coder keeps its own settings.
            if (this.Deflater is DeflateCompressor)
            {
                ((DeflateCompressor)this.Deflater).SetLevel(a);
            }
        }

        /// <summary>Send compressed output to stream</summary>
        private int DeflateToOutput()
        {
            // Returns the count of bytes produced so callers can tell a stalled pass (zero) from
            // progress.
            int a = this.Deflater.Encode(this.outputBuffer.Bytes, 0, this.outputBuffer.Bytes.Length);
            this.EncryptBuffer(this.outputBuffer.Bytes, a);
            int c = a;
            return c;
        }

        /// <summary>Handles encryption and output stream</summary>
        public void EncryptBuffer(byte[] a, int c)
        {
            if (this.Cipher != null)
            {
                for (int e = 0; e < c; e++)
                {
                    // The key update below uses the plain byte, so it must run before a[e] is
                    // overwritten with the encrypted byte.
                    byte f = (byte)(a[e] ^ this.Cipher.DecryptByte());
                    this.Cipher.UpdateKeys(a[e]);
                    a[e] = f;
                }
            }

            // A zero count writes nothing, which keeps empty passes from reaching the sink.
            if (c > 0)
            {
                this.Output.WriteData(a, 0, c);
            }
        }

        /// <summary>Allows client to pass a byte array for input, avoiding the need to read input data from a stream.</summary>
        /// <param name="a">Input buffer.</param>
        /// <param name="c">Offset in buffer.</param>
        /// <param name="e">Length.</param>
        public virtual void Write(byte[] a, int c, int e)
        {
            while (e > 0)
            {
                // Input goes to the coder in slices of at most 1000 bytes: 2500 bytes become 1000,
                // 1000 and 500. A zero or negative length skips the loop.
                int f = ((e < 1000) ? e : 1000);
                this.Deflater.SetInput(a, c, f);
                while (!this.Deflater.IsInputEmpty())
                {
                    // A pass that yields no output while input remains would loop forever, so it
                    // raises an error instead.
                    if (this.DeflateToOutput() <= 0 && !this.Deflater.IsInputEmpty())
                    {
                        throw new IOException("Failed to deflate input.");
                    }
                }

                c = c + f;
                e -= f;
            }
        }

        public virtual void Flush()
        {
            this.Deflater.StartEncoding();

            // Keeps draining coded bytes until the coder reports IsFinishing.
            while (!this.Deflater.IsFinishing())
            {
                this.DeflateToOutput();
            }

            this.Output.Finish();
        }

        public virtual void Finish()
        {
            this.Deflater.FinishEncoding();

            while (!this.Deflater.IsStarted())
            {
                // Same stall guard as Write, raised as ZipException 199.
                if (this.DeflateToOutput() <= 0 && !this.Deflater.IsStarted())
                {
                    throw new ZipException(199, "Unable to deflate all input.");
                }
            }

            // Collects the bytes the coder still holds after the loop, which then go through
            // encryption and out like any other block.
            int a = this.Deflater.ReadAligned(this.outputBuffer.Bytes, 0, this.outputBuffer.Bytes.Length);
            if (a > 0)
            {
                this.EncryptBuffer(this.outputBuffer.Bytes, a);
            }

            this.Output.Finish();
        }

        public virtual void FlushOutput()
        {
            this.Output.Reset();
        }

        protected internal void WriteShort(int a)
        {
            // Sends the low byte first, then the next byte; for 0x1234 that is 0x34 then 0x12.
            this.Output.SetBufferSize((byte)a);
            this.Output.SetBufferSize((byte)(a >> 8));
        }

        protected internal void WriteInt(int a)
        {
            this.WriteShort(a);
            // Little-endian order: the low 16 bits first, then the high 16 bits.
            this.WriteShort(a >> 16);
        }

        protected internal void WriteLong(long a)
        {
            this.WriteInt((int)a);
            this.WriteInt((int)(a >> 32));
        }

        internal bool IsFinished;
        internal string Comment;
        internal AesKeyMaterial Checksum;
        internal ZipEntry Header;

        protected internal ZipCryptoEngine Cipher;
        protected internal CoderBase Deflater;
        protected internal IArchiveSink Output;

        private Jp.ByteHolder outputBuffer;
    }
}
