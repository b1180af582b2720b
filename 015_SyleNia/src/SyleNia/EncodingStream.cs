/*
 * Drives a BlockEncoder through a small state machine and counts the bytes handed back to it. On
 * its first call Process creates the encoder and feeds it every byte available from the base
 * input. In the finishing state it calls Finish and moves to state 2. The encoder is built with
 * this instance as its writer, and WriteOrIgnore forwards data to the sink set by SetSink, if any,
 * while adding every length to bytesWritten. Process returns 0 in every branch.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Net.Mail;
namespace SyleNia
{
    internal sealed class EncodingStream : SyleNia.DeflateStreamBase, SyleNia.IBlockChainWriter, SyleNia.IBlockWriter
    {
        #region nested type: BlockState
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct BlockState
        {
            internal int Length;
            internal SyleNia.StreamReaderBase Data;
        }
        #endregion
        private int level;
        private SyleNia.Md5HmacKey.Holder sinkHolder;
        /// <summary>
        /// b is the level given to each BlockEncoder, and state 0 makes the first Process call
        /// create the encoder.
        /// </summary>
        public EncodingStream(int b) : base() {
            this.sinkHolder = default(SyleNia.Md5HmacKey.Holder);
            this.level = 16;
            this.encoder = null;
            this.sinkHolder.Payload = null;
            this.level = b;
            this.state = 0;
            this.bitWriter = new SyleNia.BitWriter();
            this.Initialize();
        }
        static EncodingStream() {
            SyleNia.AsnResolverElement.RegisterResolver();
        }
        /// <summary>
        /// When e is positive it is passed as the encoder's size argument; otherwise 4096 is used.
        /// </summary>
        public override int Process(byte[] b, int c, int e) {
            int f;
            try {
                {
                    int h = state;
                    if (h == 1) {
                        // Creating the encoder here means a stream that never received input still
                        // has Finish called on an encoder.
                        if ((this.encoder == null)) {
                            this.encoder = new BlockEncoder((SyleNia.ByteStream)null, this.level, this, ((e > 0) ? e : 4096));
                        }
                        this.encoder.Finish( );
                        this.state = 2;
                        return 0;
                    }
                    // State 0 falls through into state 3 in the same call, so the first call
                    // already consumes input.
                    if (h == 0) {
                        this.state = 3;
                        this.encoder = new BlockEncoder((SyleNia.ByteStream)null, this.level, this, ((e > 0) ? e : 4096));
                        h = 3;
                    }
                    if (h == 3) {
                        if (!(this.IsInputExhausted(    ))) {
                            // ReadInputByte returns -1 when no byte is left, and each byte goes to
                            // the encoder one at a time.
                            for (; ((f = this.ReadInputByte(   )) != -1); ) {
                                this.encoder.Encode(f);
                            }
                        }
                    }
                    return 0;
                }
            }
            catch (System.Exception) {
                throw new SyleNia.SslChainException(104, "Error encoding data.");
            }
        }
        public void SetSink(SyleNia.IBlockWriter b) {
            SyleNia.EncodingStream h = this;
            h.sinkHolder.Payload = (SyleNia.IBlockWriter)(b);
        }
        public void WriteOrIgnore(byte[] b, int c, int e) {
            // Sink failures are passed on to the caller.
            if ((this.sinkHolder.Payload != null)) {
                this.sinkHolder.Payload.WriteOrIgnore(b, c, e);
            }
            // The count grows even when no sink is set, so bytesWritten reflects what was offered,
            // not what a sink received.
            this.bytesWritten = (this.bytesWritten + ((long)(e)));
        }
        internal static byte[] ReadHashBytes<T0>(T0 algorithm, int check, char seed)
            where T0 : System.Security.Cryptography.HashAlgorithm
        {
            return algorithm.Hash;
        }
    }
}
