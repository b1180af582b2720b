/*
 * Compresses bytes through a DeflaterBase and sends the output to a StreamBase, first passing each
 * block through an optional KeyState byte cipher. Write feeds the deflater input in slices and
 * drains it into one 4096-byte buffer through CompressBlock, which calls EncryptAndWrite. Finish
 * and Flush each signal the deflater, drain it the same way, then call Output.lx. The cipher is
 * updated for every byte, so output must pass through it in stream order.
 */
using System.IO;

namespace EltaFen
{
    internal class DeflateWriter
    {
        internal bool IsFinished;

        internal string Label;

        internal AesKeyMaterial Owner;

        internal ObjectList Context;
        /// <summary>
        /// When null, EncryptAndWrite writes the deflater output unchanged.
        /// </summary>
        protected internal KeyState Cipher = null;
        /// <summary>
        /// Reused by every CompressBlock call and by Flush's WriteHeader call, so each block is
        /// written out before the next one overwrites it.
        /// </summary>
        private byte[] buffer = null;
        protected internal DeflaterBase Deflater = null;
        protected internal StreamBase Output = null;

        public DeflateWriter(StreamBase output, DeflaterBase deflater)
        {
            Output = output;
            this.buffer = new byte[4096];
            this.Deflater = deflater;
        }

        public DeflateWriter(StreamBase output)
            : this(output, new DeflateCompressor())
        {
        }

        /// <summary>
        /// Does nothing when Deflater is not a DeflateCompressor.
        /// </summary>
        public void SetCompressionLevel(int level)
        {
            bool isCompressor = this.Deflater is DeflateCompressor;
            if (isCompressor)
            {
                ((DeflateCompressor)this.Deflater).SetLevel(level);
            }
        }

        private int CompressBlock()
        {
            int length = this.Deflater.Process(this.buffer, 0, this.buffer.Length);
            this.EncryptAndWrite(this.buffer, length);
            return length;
        }

        /// <summary>
        /// Changes data in place. Each byte is XORed with the next cipher byte, and UpdateKeys
        /// receives the byte as it was before the XOR, which is why the result goes to a temporary
        /// first. A length of zero writes nothing.
        /// </summary>
        public void EncryptAndWrite(byte[] data, int length)
        {
            if (this.Cipher != null)
            {
                for (int i = 0; i < length; i++)
                {
                    byte encrypted = (byte)(data[i] ^ this.Cipher.DecryptByte());
                    this.Cipher.UpdateKeys(data[i]);
                    data[i] = encrypted;
                }
            }
            if (length > 0)
            {
                Output.e(data, 0, length);
            }
        }

        public virtual void Write(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                // Feeds at most 1000 bytes at a time, so a count of 2500 goes in as 1000, 1000 and
                // 500.
                int chunk = count < 1000 ? count : 1000;
                this.Deflater.SetInputRange(data, offset, chunk);
                while (!this.Deflater.IsInputEmpty())
                {
                    // A block that produced no output while input remains would repeat forever, so
                    // the method throws instead.
                    if (CompressBlock() <= 0 && !this.Deflater.IsInputEmpty())
                    {
                        throw new System.IO.IOException("Failed to deflate input.");
                    }
                }
                offset = offset + chunk;
                count = count - chunk;
            }
        }

        public virtual void Finish()
        {
            this.Deflater.BeginFlush();
            while (!this.Deflater.IsStreaming())
            {
                CompressBlock();
            }
            Output.lx();
        }

        public virtual void Flush()
        {
            this.Deflater.MarkFinished();
            while (!this.Deflater.IsIdle())
            {
                if (CompressBlock() <= 0 && !this.Deflater.IsIdle())
                {
                    throw new ArchiveException(199, "Unable to deflate all input.");
                }
            }
            // Once the deflater is idle, whatever WriteHeader places in the buffer goes out
            // through the same cipher path.
            int length = this.Deflater.WriteHeader(this.buffer, 0, this.buffer.Length);
            if (length > 0)
            {
                this.EncryptAndWrite(this.buffer, length);
            }
            Output.lx();
        }

        public virtual void Close()
        {
            Output.lD();
        }

        /// <summary>
        /// Low byte first, so 0x1234 is written as 0x34 then 0x12.
        /// </summary>
        protected internal void WriteShort(int value)
        {
            Output.lV((byte)value);
            Output.lV((byte)(value >> 8));
        }

        /// <summary>
        /// Writes the low 16 bits, then the high 16 bits, giving four little-endian bytes.
        /// </summary>
        protected internal void WriteInt(int value)
        {
            this.WriteShort(value);
            this.WriteShort(value >> 16);
        }

        protected internal void WriteLong(long value)
        {
            WriteInt((int)value);
            WriteInt((int)(value >> 32));
        }
    }
}
