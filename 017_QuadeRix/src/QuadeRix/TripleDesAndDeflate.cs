/*
 * Builds a "3des" algorithm with PKCS7 padding and a private copy of the IV, then transforms whole
 * arrays or streamed input, optionally feeding hash algorithms the same input bytes.
 * DeflateCompressor pushes CompressorBase input byte by byte into a DeflateEngine. It moves from
 * NoFlush to FullFlush on the first CompressChunk, and to SyncFlush after a PartialFlush call.
 * DeflateOutputStream sends writes to a ZipWriterCore over a BufferedWriter. It writes a header
 * lazily and, on Close, finishes the writer, trailer and engine in order.
 */
namespace QuadeRix {
    using System;
    using System.IO.Compression;
    using System.Security.Cryptography;
    using System.Collections;
    using System.Security.Cryptography.X509Certificates;
    using MelmeTro;
    using System.IO;
    internal sealed class TripleDesHelper {
        public static byte[] DecryptTripleDes(byte[] data, byte[] key, byte[] iv) {
            Array result;
            object algorithm = CryptoHelper2.CreateSymmetricAlgorithm("3des");
            AddressUtil.ApplyPadding(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 'ǖ', 432);
            // The IV is copied into a new array so the transform is built from its own copy rather
            // than the caller's array; every method below does the same.
            Array ivCopy = new byte[iv.Length];
            ArrayCopier.Copy<Array, Array>(iv, 0, ivCopy as byte[], 0, iv.Length, 437, 'ǐ');
            object transform = BlockDigest128.CreateTransform(algorithm as SymmetricAlgorithm, key, ivCopy as byte[], 'ή', 956);
            // The whole input goes through one TransformFinalBlock call, so padding is handled in
            // that step and data must hold the complete message.
            result = (transform as ICryptoTransform).TransformFinalBlock(data, 0, data.Length);

            return result as byte[];
        }
        /// <summary>
        /// Same steps as DecryptTripleDes, except the transform comes from
        /// CipherRunner.CreateDecryptor instead of BlockDigest128.CreateTransform.
        /// </summary>
        public static byte[] DecryptTripleDesLegacy(byte[] data, byte[] key, byte[] iv) {
            Array result;
            Object algorithm = CryptoHelper2.CreateSymmetricAlgorithm("3des");
            AddressUtil.ApplyPadding(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, '̄', 866);
            Array ivCopy = new byte[iv.Length];
            ArrayCopier.Copy<Array, Array>(iv, 0, ivCopy as byte[], 0, iv.Length, 137, 'ì');
            object transform = CipherRunner.CreateDecryptor(algorithm as SymmetricAlgorithm, key, ivCopy as byte[], '̿', 881);
            result = (transform as ICryptoTransform).TransformFinalBlock(data, 0, data.Length);

            return result as byte[];
        }
        public static void TransformStream(byte[] prefix, InputStream input, InputStream output, byte[] key, byte[] iv, HashAlgorithm[] hashes) {
            object transform;
            Object algorithm = CryptoHelper2.CreateSymmetricAlgorithm("3des");
            AddressUtil.ApplyPadding(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, '6', 80);
            Array ivCopy = new byte[iv.Length];
            ArrayCopier.Copy<Array, Array>(iv, 0, ivCopy as byte[], 0, iv.Length, 606, 'Ȼ');
            transform = BlockDigest128.CreateTransform(algorithm as SymmetricAlgorithm, key, ivCopy as byte[], '|', 110);
            // Both buffers hold 1000 blocks; with an 8-byte block that is 8000 bytes. A full
            // buffer is therefore always a whole number of blocks for TransformBlock.
            Array inBuffer = new byte[(transform as ICryptoTransform).InputBlockSize * 1000];
            Array outBuffer = new byte[(transform as ICryptoTransform).OutputBlockSize * 1000];
            int count = 0;
            int written = 0;
            int read;
            // The prefix is placed at the start of the first chunk, and count starts at its length
            // so reads fill in after it.
            if (prefix.Length > 0) {
                LcmFunction.Copy<Array, Array>(prefix, inBuffer as byte[], prefix.Length, 'ʸ', 652);
                count = prefix.Length;
            }
            // Null entries in hashes are skipped here and in both later loops, so the array may
            // contain gaps.
            for (int p = 0; p < hashes.Length; p++) {
                if (hashes[p] == null) {
                } else {
                    SshClient2.InitializeHash(hashes[p], 165, 'Ý');
                }
            }
            // Reads append after whatever is already in the buffer, so the prefix and stream data
            // fill the first chunk together. The loop ends when a read adds nothing.
            while ((read = input.Read(inBuffer as byte[], count, (inBuffer as byte[]).Length - count)) > 0) {
                count = count + read;
                // Only a completely full buffer goes through TransformBlock. A partial fill is
                // kept and topped up by later reads; what remains at the end is left for
                // TransformFinalBlock.
                if (count == (inBuffer as byte[]).Length) {
                    // written, not count, is passed on because TransformBlock may return fewer
                    // bytes than it was given.
                    written = (transform as ICryptoTransform).TransformBlock(inBuffer as byte[], 0, count, outBuffer as byte[], 0);
                    for (int p = 0; p < hashes.Length; p++) {
                        if (hashes[p] == null) {
                        } else {
                            // Hashes are fed the bytes in inBuffer, which are the transform's
                            // input, not the transformed output in outBuffer.
                            ProviderCommand.TransformChunk(hashes[p], inBuffer as byte[], 0, count, inBuffer as byte[], 0, 999, 927);
                        }
                    }

                    output.Write(outBuffer as byte[], 0, written);
                } else {
                    continue;
                }

                count = 0;
            }

            // Runs even when count is 0, so whatever the final transform still produces, such as
            // padding, is written after input that ends on a buffer boundary.
            output.WriteBuffer((transform as ICryptoTransform).TransformFinalBlock(inBuffer as byte[], 0, count == -1 ? 0 : count));
            for (int p = 0; p < hashes.Length; p++) {
                if (hashes[p] == null) {
                } else {
                    // Each hash is finished with the same tail bytes that went to
                    // TransformFinalBlock, so it covers the whole input including the prefix.
                    hashes[p].TransformFinalBlock(inBuffer as byte[], 0, count == -1 ? 0 : count);
                }
            }
        }
        /// <summary>
        /// Same loop as TransformStream but without prefix or hashes, using
        /// CipherRunner.CreateDecryptor. outBuffer is allocated anew on each pass.
        /// </summary>
        public static void DecryptStream(InputStream input, InputStream output, byte[] key, byte[] iv) {
            Object transform = null;
            Object algorithm = CryptoHelper2.CreateSymmetricAlgorithm("3des");
            AddressUtil.ApplyPadding(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, '̀', 870);
            Array ivCopy = new byte[iv.Length];
            ArrayCopier.Copy<Array, Array>(iv, 0, ivCopy as byte[], 0, iv.Length, 374, 'ē');
            transform = CipherRunner.CreateDecryptor(algorithm as SymmetricAlgorithm, key, ivCopy as byte[], '͇', 777);
            Array inBuffer = new byte[(transform as ICryptoTransform).InputBlockSize * 1000];
            int count = 0;
            // Reads append after bytes already buffered. When the stream ends, the buffered count
            // is kept, so those bytes reach TransformFinalBlock.
            int read;
            while ((read = input.Read(inBuffer as byte[], count, (inBuffer as byte[]).Length - count)) > 0) {
                count = count + read;
                Array outBuffer = new byte[(transform as ICryptoTransform).OutputBlockSize * 1000];
                int written;
                if (count == (inBuffer as byte[]).Length) {
                    written = (transform as ICryptoTransform).TransformBlock(inBuffer as byte[], 0, count, outBuffer as byte[], 0);
                    output.Write(outBuffer as byte[], 0, written);
                    count = 0;
                }
            }

            output.WriteBuffer((transform as ICryptoTransform).TransformFinalBlock(inBuffer as byte[], 0, count));
        }
        /// <summary>
        /// Builds a full transform only to read its InputBlockSize, so key and iv must be
        /// acceptable to the factory.
        /// </summary>
        public static int GetBlockSize(byte[] key, byte[] iv) {
            Object transform = null;
            Object algorithm = CryptoHelper2.CreateSymmetricAlgorithm("3des");
            AddressUtil.ApplyPadding(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, '˛', 701);
            Array ivCopy = new byte[iv.Length];
            ArrayCopier.Copy<Array, Array>(iv, 0, ivCopy as byte[], 0, iv.Length, 79, '*');
            transform = BlockDigest128.CreateTransform(algorithm as SymmetricAlgorithm, key, ivCopy as byte[], 'Ɗ', 408);
            int size = (transform as ICryptoTransform).InputBlockSize;
            return size;
        }
        public TripleDesHelper() {
        }

        /// <summary>
        /// Returns GetRawCertData, which is the certificate's whole encoded form, not only key
        /// bytes.
        /// </summary>
        internal static byte[] GetCertificateKeyData<T0>(T0 certificate, int seed, short salt) where T0 : X509Certificate{
            Array data;
            data = certificate.GetRawCertData();

            return (byte[])data;
        }

        internal static void ClearTable<T0>(T0 table, short seed, char salt) where T0 : Hashtable{
            table.Clear();
        }

    }

    /// <summary>
    /// CompressChunk feeds input bytes one at a time to a DeflateEngine that is given this object.
    /// Bytes passed to WriteQuietly go to an optional attached writer and are counted in
    /// totalBytesRead.
    /// </summary>
    internal sealed class DeflateCompressor : CompressorBase, IByteChain, IByteWriter {
        private int level;
        private Holders.WriterHolder callbacks;
        public DeflateCompressor(int level) {
            this.callbacks = new Holders.WriterHolder();
            // level is set to 16 and then overwritten by the argument. outputBuffer is created
            // before Reset because Reset calls ResetPositions on it.
            this.level = 16;
            engine = null;
            object none = null;
            this.callbacks.Writer = none as IByteWriter;
            this.level = level;
            state = NoFlush;
            outputBuffer = new OutputBuffer();
            this.Reset();
        }
        public override int CompressChunk(byte[] data, int offset, int length) {
            int m;
            try {
                switch (state) {
                case NoFlush:
                    // The first call creates the engine and moves to FullFlush, so later calls
                    // take the FullFlush branch and reuse it. The size hint is length, or 0x1000
                    // when length is 0 or less.
                    state = FullFlush;
                    engine = new DeflateEngine((InputStream)null, level, this, length > 0 ? length : 0x1000);
                    if (!NeedsInput()) {
                        while (true) {
                            m = ReadByte();
                            if (m == -1) {
                                break;
                            }

                            engine.AddByte(m);
                        }
                    }

                    m = 0;
                    break;
                case FullFlush:
                    if (!NeedsInput()) {
                        while (true) {
                            m = ReadByte();
                            if (m == -1) {
                                break;
                            }

                            engine.AddByte(m);
                        }
                    }

                    m = 0;
                    break;
                // Creates an engine if none exists yet, flushes it, then sets state 2 (SyncFlush).
                // IsFinished then turns true once the output buffer is empty.
                case PartialFlush:
                    if (engine == null) {
                        engine = new DeflateEngine((InputStream)null, level, this, length);
                    }

                    engine.Flush();
                    state = 2;
                    m = 0;
                    break;
                default:
                    m = 0;
                    break;
                }
            } catch(Exception i) {
                throw new ProtocolException(104, "Error encoding data.");
            }

            return m;
        }
        public void SetCallbacks(IByteWriter a) {
            callbacks.Writer = a as IByteWriter;
        }
        /// <summary>
        /// Failures from the attached writer are passed on. totalBytesRead grows by length even
        /// when there is no writer.
        /// </summary>
        public void WriteQuietly(byte[] data, int offset, int length) {
            if (callbacks.Writer != null) {
                callbacks.Writer.WriteQuietly(data, offset, length);
            }

            totalBytesRead += length;
        }
    }

    /// <summary>
    /// IsClosed is true once the stream is closed. Write and Flush throw when it is true.
    /// </summary>
    internal class DeflateOutputStream : InputStream {
        internal Crc32Calculator sink;
        protected internal ZipWriterCore Writer = null;
        protected internal IReadBuffer Engine = null;
        protected internal bool HeaderWritten = false;
        internal bool IsClosed = true;
        /// <summary>
        /// Leaves Engine and Writer null, so a subclass using this constructor must set them before
        /// SetLevel, Write, Flush or Close.
        /// </summary>
        public DeflateOutputStream() {
            Engine = null;
            Writer = null;
            this.IsClosed = false;
        }
        public DeflateOutputStream(InputStream a) {
            Engine = new BufferedWriter(a, null);
            Writer = new ZipWriterCore(Engine);
            HeaderWritten = false;
            this.IsClosed = false;
        }
        internal void SetFlushMode(bool a) {
            if (Engine != null) {
                Engine.SetCloseInner(a);
            }
        }
        internal void SetLevel(int a) {
            Writer.SetLevel(a);
        }
        protected internal virtual void WriteHeader() {
        }
        protected internal virtual void WriteTrailer() {
        }
        /// <summary>
        /// The int is cut to its low byte, so 0x1FF is written as 0xFF.
        /// </summary>
        public override void WriteByte(int a) {
            Array m = new byte[1];
            (m as byte[])[0] = unchecked((byte)a);
            this.Write(m as byte[], 0, 1);
        }
        public override void WriteBuffer(byte[] a) {
            this.Write(a, 0, a.Length);
        }
        public override void Write(byte[] l, int r, int z) {
            if (this.IsClosed) {
                throw new System.IO.IOException("Output stream was already closed.");
            }

            // A bad range throws a plain Exception, not IOException, so callers that catch only
            // IOException see it unwrapped.
            if (r < 0 || r + z > l.Length) {
                throw new System.Exception("Array index out of bounds.");
            }

            // WriteHeader runs once, just before the first data, so a subclass header comes before
            // all compressed bytes.
            if (!HeaderWritten) {
                this.WriteHeader();
                HeaderWritten = true;
            }

            Writer.Write(l, r, z);
        }
        /// <summary>
        /// Order matters: a header if none was written, then Writer.Finish, then the trailer so it
        /// follows all compressed data, then engine output is finished and flushed. Later calls do
        /// nothing.
        /// </summary>
        public override void Close() {
            if (!this.IsClosed) {
                if (!HeaderWritten) {
                    this.WriteHeader();
                }

                Writer.Finish();
                WriteTrailer();
                Engine.FinishOutput();
                Engine.FlushInner();
                this.IsClosed = true;
            }
        }
        /// <summary>
        /// Flushes the writer and finishes the engine output but, unlike Close, does not call
        /// FlushInner.
        /// </summary>
        public override void Flush() {
            if (this.IsClosed) {
                throw new System.IO.IOException("Output stream was already closed.");
            }

            Writer.Flush();
            Engine.FinishOutput();
        }
        /// <summary>
        /// Each of these three writes its argument through Writer as a 16-, 32- or 64-bit value,
        /// skipping the closed check and header step that Write performs. Nothing is stored as a
        /// setting.
        /// </summary>
        protected internal void SetStrategy(int a) {
            Writer.WriteInt16(a);
        }
        protected internal void SetMemoryLevel(int a) {
            Writer.WriteInt32(a);
        }
        protected internal void SetWindowSize(int a) {
            Writer.WriteInt64(a);
        }
    }
}
