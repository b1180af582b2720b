namespace FenreNix
{
    using System.IO;
    using System.Net;

    internal class DeflaterEngine
    {
        protected internal ZipCryptoEngine Cipher;
        protected internal CodecBase Deflater;
        protected internal IBufferStream OutputStream;
        private byte[] workBuffer;
        internal string Passphrase;
        internal AesKeyDerivation Header;
        internal TrackedArrayList Checksum;
        internal ChecksumState Metadata;

        public DeflaterEngine(IBufferStream stm, CodecBase deflater)
        {
            this.Cipher = null;
            this.Deflater = null;
            this.OutputStream = stm;
            this.workBuffer = new byte[4096];
            this.Deflater = deflater;
        }

        public DeflaterEngine(IBufferStream stm) : this(stm, new PassThroughDeflater())
        {
        }

        public void PassThroughByte(int codecType)
        {
            if (this.Deflater is PassThroughDeflater)
            {
                ((PassThroughDeflater) this.Deflater).t(codecType);
            }
        }

        private int RawRead()
        {
            // Each pass produces at most 4096 bytes, the size of the work buffer, and returns how
            // many it produced.
            int num = this.Deflater.ProcessBytes(this.workBuffer, 0, this.workBuffer.Length);
            EncryptAndWrite(this.workBuffer, num);
            return num;
        }

        public void EncryptAndWrite(byte[] buffer, int count)
        {
            if (this.Cipher != null)
            {
                int index = 0;
                while (index < count)
                {
                    // The keystream byte must be taken before UpdateKeys, and the keys advance on
                    // the plaintext byte, so these two calls cannot swap. The buffer is
                    // overwritten in place.
                    byte num2 = (byte) (buffer[index] ^ this.Cipher.GetKeystreamByte());
                    this.Cipher.UpdateKeys(buffer[index]);
                    buffer[index] = num2;
                    index++;
                }
            }
            if (count > 0)
            {
                this.OutputStream.WriteSpan(buffer, 0, count);
            }
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // Input goes to the deflater in slices of at most 1000 bytes, e.g. 2500 bytes go
                // in as 1000, 1000 and 500.
                int length = (count < 1000) ? count : 1000;
                this.Deflater.SetInputRange(buffer, offset, length);
                while (!this.Deflater.IsInputExhausted())
                {
                    // A pass that produces no output while input is still pending would loop
                    // forever, so it raises an error instead.
                    if (this.RawRead() <= 0 && !this.Deflater.IsInputExhausted())
                    {
                        throw new IOException("Failed to deflate input.");
                    }
                }
                offset += length;
                count -= length;
            }
        }

        public virtual void Flush()
        {
            this.Deflater.BeginWriting();
            while (!this.Deflater.IsFinishing())
            {
                this.RawRead();
            }
            this.OutputStream.Start();
        }

        public virtual void WriteCentralDirectory()
        {
            this.Deflater.EndStream();
            while (!this.Deflater.IsAtStart())
            {
                if (this.RawRead() <= 0 && !this.Deflater.IsAtStart())
                {
                    throw new CodecException(0xc7, "Unable to deflate all input.");
                }
            }
            // Whatever the deflater still holds after draining is copied out and written without
            // going through the cipher.
            int count = this.Deflater.FlushAndCopy(this.workBuffer, 0, this.workBuffer.Length);
            if (count > 0)
            {
                this.OutputStream.WriteSpan(this.workBuffer, 0, count);
            }
            this.OutputStream.Start();
        }

        public virtual void Close()
        {
            this.OutputStream.Stop();
        }

        protected internal void WriteInt16(int v)
        {
            // Low byte first, so 0x1234 goes out as 0x34 then 0x12.
            this.OutputStream.SetTimeout((byte) v);
            this.OutputStream.SetTimeout((byte) (v >> 8));
        }

        protected internal void WriteInt32(int i)
        {
            this.WriteInt16(i);
            this.WriteInt16(i >> 0x10);
        }

        protected internal void WriteInt64(long l)
        {
            // Low 32 bits go before high 32 bits, keeping the whole value little-endian.
            this.WriteInt32((int) l);
            this.WriteInt32((int) (l >> 0x20));
        }

        internal static string ObjectToString<T>(T o, char c2, int st)
        {
            return ((object) o).ToString();
        }

        internal static IPAddress EndPointToAddress<T>(T o, int value, int start) where T : IPEndPoint
        {
            return o.Address;
        }
    }
}
