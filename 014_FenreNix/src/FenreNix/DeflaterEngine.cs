namespace FenreNix
{
    using System.IO;
    using System.Net;

    internal class DeflaterEngine
    {
        protected internal ZipCryptoEngine ZipCrypto;
        protected internal CodecBase Compressor;
        protected internal IBufferStream Output;
        private byte[] workBuffer;
        internal string ArchiveComment;
        internal AesKeyDerivation KeyDerivation;
        internal TrackedArrayList WrittenEntries;
        internal ChecksumState Crc;

        public DeflaterEngine(IBufferStream stm, CodecBase deflater)
        {
            this.ZipCrypto = null;
            this.Compressor = null;
            this.Output = stm;
            this.workBuffer = new byte[4096];
            this.Compressor = deflater;
        }

        public DeflaterEngine(IBufferStream stm) : this(stm, new PassThroughDeflater())
        {
        }

        public void PassThroughByte(int codecType)
        {
            if (this.Compressor is PassThroughDeflater)
            {
                ((PassThroughDeflater) this.Compressor).t(codecType);
            }
        }

        private int RawRead()
        {
            // Each pass produces at most 4096 bytes, the size of the work buffer, and returns how
            // many it produced.
            int num = this.Compressor.ProcessBytes(this.workBuffer, 0, this.workBuffer.Length);
            EncryptAndWrite(this.workBuffer, num);
            return num;
        }

        public void EncryptAndWrite(byte[] buffer, int count)
        {
            if (this.ZipCrypto != null)
            {
                int index = 0;
                while (index < count)
                {
                    // The keystream byte must be taken before UpdateKeys, and the keys advance on
                    // the plaintext byte, so these two calls cannot swap. The buffer is
                    // overwritten in place.
                    byte num2 = (byte) (buffer[index] ^ this.ZipCrypto.GetKeystreamByte());
                    this.ZipCrypto.UpdateKeys(buffer[index]);
                    buffer[index] = num2;
                    index++;
                }
            }
            if (count > 0)
            {
                this.Output.WriteSpan(buffer, 0, count);
            }
        }

        protected internal void WriteBlockData(byte[] buffer, int count)
        {
            this.EncryptAndWrite(buffer, count);
        }

        public virtual void Write(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                // Input goes to the deflater in slices of at most 1000 bytes, e.g. 2500 bytes go
                // in as 1000, 1000 and 500.
                int length = (count < 1000) ? count : 1000;
                this.Compressor.SetInputRange(buffer, offset, length);
                while (!this.Compressor.IsInputExhausted())
                {
                    // A pass that produces no output while input is still pending would loop
                    // forever, so it raises an error instead.
                    if (this.RawRead() <= 0 && !this.Compressor.IsInputExhausted())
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
            this.Compressor.BeginWriting();
            while (!this.Compressor.IsFinishing())
            {
                this.RawRead();
            }
            this.Output.Start();
        }

        public virtual void WriteCentralDirectory()
        {
            this.Compressor.EndStream();
            while (!this.Compressor.IsAtStart())
            {
                if (this.RawRead() <= 0 && !this.Compressor.IsAtStart())
                {
                    throw new CodecException(0xc7, "Unable to deflate all input.");
                }
            }
            // Whatever the deflater still holds after draining is copied out and written through
            // the cipher.
            int count = this.Compressor.FlushAndCopy(this.workBuffer, 0, this.workBuffer.Length);
            if (count > 0)
            {
                this.EncryptAndWrite(this.workBuffer, count);
            }
            this.Output.Start();
        }

        public virtual void Close()
        {
            this.Output.Stop();
        }

        protected internal void WriteShort(int v)
        {
            // Low byte first, so 0x1234 goes out as 0x34 then 0x12.
            this.Output.SetTimeout((byte) v);
            this.Output.SetTimeout((byte) (v >> 8));
        }

        protected internal void WriteInt(int i)
        {
            this.WriteShort(i);
            this.WriteShort(i >> 0x10);
        }

        protected internal void WriteLong(long l)
        {
            // Low 32 bits go before high 32 bits, keeping the whole value little-endian.
            this.WriteInt((int) l);
            this.WriteInt((int) (l >> 0x20));
        }

        internal static string ObjectToString<T>(T o, char c2, int st)
        {
            return ((object) o).ToString();
        }

        internal static IPAddress EndPointToAddress<T>(T o, int value, int start) where T : IPEndPoint
        {
            return o.Address;
        }

        internal static string E<T>(T o, char c2, int st) {
        	return ObjectToString(o, c2, st);
        }

        internal static string ToText<T>(T o, char c2, int st) {
        	return ObjectToString(o, c2, st);
        }
    }
}
