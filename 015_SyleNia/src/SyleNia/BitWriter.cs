/*
 * Packs variable-width bit fields, lowest bit first, into a growable byte buffer and lets the
 * caller drain the finished bytes. WriteBits collects bits in an int and moves them out two bytes
 * at a time once 16 are held. FlushBits pads and stores whatever is left. ReadBytes copies from
 * readPos up to writePos and rewinds both positions to zero once everything is drained, so the
 * same array is reused. The class also carries static one-line helpers that set properties on
 * cryptography and Windows Forms objects, pump the message loop and fetch a certificate issuer
 * blob.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Mail;
namespace SyleNia
{
    internal sealed class BitWriter
    {
        public const int BufferSize = 33068;
        protected internal byte[] buffer;
        /// <summary>
        /// readPos to writePos is the unread byte range, and bitBuffer holds bitCount pending bits,
        /// lowest first. flushThreshold stays 20 below the buffer length, so the two bytes
        /// WriteBits stores fit without a bounds check.
        /// </summary>
        internal int readPos, writePos, bitBuffer, bitCount, flushThreshold;
        public BitWriter() : base() {
            this.buffer = new byte[33068];
            this.flushThreshold = 33048;
        }
        static BitWriter() {
            SyleNia.AsnResolverElement.RegisterResolver();
        }
        public void Reset(   ) {
            this.readPos = 0;
            this.writePos = 0;
            this.bitCount = 0;
        }
        /// <summary>
        /// Doubles capacity, keeps the bytes already written and moves the threshold along: 33068
        /// becomes 66136, with a threshold of 66116.
        /// </summary>
        public void Grow(   ) {
            byte[] b = new byte[(this.buffer.Length * 2)];
            SyleNia.ArrayUtil.Copy(this.buffer, 0, b, 0, this.buffer.Length);
            this.buffer = b;
            this.flushThreshold = (this.buffer.Length - 20);
        }
        /// <summary>
        /// Pads the pending bits with zero bits up to whole bytes. It stores one byte for 1 to 8
        /// pending bits, two bytes for more than 8, and none for zero.
        /// </summary>
        public void FlushBits(   ) {
            if ((this.writePos == this.buffer.Length)) {
                this.Grow(   );
            }
            if ((this.bitCount > 0)) {
                this.buffer[this.writePos++] = ((byte)(this.bitBuffer));
            }
            if ((this.bitCount > 8)) {
                this.buffer[this.writePos++] = ((byte)((this.bitBuffer >> 8)));
            }
            this.bitBuffer = 0;
            this.bitCount = 0;
        }
        /// <summary>
        /// Adds the low c bits of b above the pending bits, so b must have no set bits at or above
        /// c or they leak into later fields. Example: with 3 pending bits 101, WriteBits(0x3FFF,
        /// 14) gives 0x1FFFD and a count of 17. Bytes FD and FF are stored, leaving one pending bit
        /// of value 1.
        /// </summary>
        public void WriteBits(int b, int c) {
            this.bitBuffer = (this.bitBuffer | (b << bitCount));
            this.bitCount = (this.bitCount + c);
            if ((this.bitCount >= 16)) {
                if ((this.writePos > this.flushThreshold)) {
                    this.Grow(   );
                }
                this.buffer[this.writePos++] = ((byte)(this.bitBuffer));
                this.buffer[this.writePos++] = ((byte)((this.bitBuffer >> 8)));
                this.bitBuffer = (this.bitBuffer >> 16);
                this.bitCount = (this.bitCount - 16);
            }
        }
        public bool IsEmpty(   ) {
            bool b = (this.writePos == 0);
            return b;
        }
        /// <summary>
        /// Returns how many bytes went into b from offset c, limited by d. A full byte of pending
        /// bits is first moved into the buffer so it can be read, while fewer than 8 bits stay
        /// pending until FlushBits.
        /// </summary>
        public int ReadBytes(byte[] b, int c, int d) {
            int e;
            if ((this.bitCount >= 8)) {
                this.buffer[this.writePos++] = ((byte)(this.bitBuffer));
                this.bitBuffer = (this.bitBuffer >> 8);
                this.bitCount = (this.bitCount - 8);
            }
            d = SyleNia.LocalAddressHelper.MinOf(d, (this.writePos - this.readPos), 525, 625);
            SyleNia.ArrayUtil.Copy(this.buffer, this.readPos, b, c, d);
            this.readPos = (this.readPos + d);
            // Once the reader catches up, both positions rewind to zero, so later writes reuse the
            // array from the start and IsEmpty reports true.
            if ((this.readPos == this.writePos)) {
                this.readPos = this.writePos = 0;
            }
            e = d;
            return e;
        }
        internal static void ConfigureKeySize<T0>(T0 algorithm, int keySize, char check, char seed)
            where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            algorithm.KeySize = keySize;
        }
        internal static void ConfigurePadding<T0>(T0 algorithm, System.Security.Cryptography.PaddingMode padding, int check, int seed)
            where T0 : System.Security.Cryptography.SymmetricAlgorithm
        {
            algorithm.Padding = padding;
        }
        /// <summary>
        /// DoEvents processes the queued Windows messages of the calling thread before returning.
        /// </summary>
        internal static void PumpMessages(int check, short seed) {
            System.Windows.Forms.Application.DoEvents(   );
        }
        internal static nsoftware.Sys.Internal.Public.CRYPT_BLOB LoadIssuerBlob(nint certificate, int check, short seed) {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetIssuerBlob(certificate);
        }
        internal static void SetItemImage<T0, T1>(T0 item, T1 image, int check, char seed)
            where T0 : System.Windows.Forms.ToolStripItem
            where T1 : System.Drawing.Image
        {
            item.Image = (System.Drawing.Image)(image);
        }
    }
}
