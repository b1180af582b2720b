/*
 * Runs Triple DES transforms over byte arrays and ByteSink streams, and wraps streams in gzip,
 * zlib or plain codec streams chosen by a mode value. Each TripleDesCrypto method builds a fresh
 * "3des" algorithm with PKCS7 padding and a private IV array, then either transforms one buffer or
 * pumps a source through the cipher in 1000-block chunks. CipherStreamAdapter picks the codec
 * stream class from Mode and round-trips whole byte arrays through a MemoryStream. CodecBase and
 * CompressionEncoder hold a small state machine: state 0 feeds input into a BlockWriter,
 * BeginWriting moves to state 1 so the next ProcessBytes finishes, and the output is drained
 * through a shared BitBuffer.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelmeTro.core;
  namespace FenreNix { 
    internal sealed class TripleDesCrypto
    {
        /// <summary>
        /// Transforms all of data in one TransformFinalBlock call, so the result carries the PKCS7
        /// padding for the last block; a new algorithm and transform are built on every call.
        /// </summary>
        public static byte[] TripleDesTransformBlock(byte[] data, byte[] key, byte[] iv)
        {
            IDisposable algorithm = CryptoHelper.CreateAlgorithm("3des");
            CryptoSettings.SetPadding<SymmetricAlgorithm>((SymmetricAlgorithm)(object)algorithm, PaddingMode.PKCS7, 762, 701);
            byte[] ivCopy = new byte[iv.Length];
            // The transform receives ivCopy, a new array of the same length, rather than the
            // caller's iv array.
            ZipArchive.M<Array, Array>(iv, 0, ivCopy, 0, iv.Length, 993, 1010);
            IDisposable transform = TransformSettings.CreateEncryptor<SymmetricAlgorithm>((SymmetricAlgorithm)(object)algorithm, key, ivCopy, 298, 'ă');
            object result = ((ICryptoTransform)(object)transform).TransformFinalBlock(data, 0, data.Length);
            return (byte[])result;
        }
        /// <summary>
        /// Same steps as TripleDesTransformBlock, but the transform is obtained through
        /// CHTTPContextWrapper.j instead of TransformSettings.CreateEncryptor.
        /// </summary>
        public static byte[] TripleDesTransformBlockDirect(byte[] data, byte[] key, byte[] iv)
        {
            object algorithm = CryptoHelper.CreateAlgorithm("3des");
            CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 627, 564);
            byte[] ivCopy = new byte[iv.Length];
            ZipArchive.M<Array, Array>(iv, 0, ivCopy, 0, iv.Length, 700, 687);
            object transform = CHTTPContextWrapper.j<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, ivCopy, 526, 'ɍ');
            Array result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
            return result as byte[];
        }
        /// <summary>
        /// Pumps source through the cipher into target. Each hash in hashes sees the same bytes
        /// that enter the cipher, including prefix. Null entries in hashes are skipped throughout.
        /// </summary>
        public static void TransformStreamWithHashes(byte[] prefix, ByteSink source, ByteSink target, byte[] key, byte[] iv, HashAlgorithm[] hashes)
        {
            object algorithm = CryptoHelper.CreateAlgorithm("3des");
            CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 652, 715);
            byte[] ivCopy = new byte[iv.Length];
            ZipArchive.M<Array, Array>(iv, 0, ivCopy, 0, iv.Length, 184, 171);
            ICryptoTransform transform = (ICryptoTransform)(object)TransformSettings.CreateEncryptor<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, ivCopy, 906, 'Σ');
            // Both buffers hold 1000 cipher blocks; with the 8-byte Triple DES block that is 8000
            // bytes each.
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
            int count = 0;
            int written = 0;
            if (prefix.Length > 0)
            {
                ExtendedKeyUsage.U<Array, Array>(prefix, inBuffer, prefix.Length, 1008, 1001);
                // Starting count at the prefix length makes the first Read append after the
                // prefix, so the prefix is enciphered and hashed with the first chunk.
                count = prefix.Length;
            }
            for (int index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    // Hashes are reset first, so any earlier state on the passed-in objects does
                    // not leak into this run.
                    PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(hashes[index], 394, 394);
                }
            }
            // Only completely filled buffers go through TransformBlock; a short fill leaves the
            // loop with its bytes still in inBuffer. Example: 20000 source bytes give two full
            // 8000-byte chunks, then 4000 bytes that fall through to the final block.
            while ((count = count + Math.Max(source.Read(inBuffer, count, inBuffer.Length - count), 0)) > 0)
            {
                if (count != inBuffer.Length)
                {
                    break;
                }
                written = transform.TransformBlock(inBuffer, 0, count, outBuffer, 0);
                for (int index = 0; index < hashes.Length; index++)
                {
                    if (hashes[index] != null)
                    {
                        // The hash is fed the same count bytes that were just transformed, before
                        // count is reset for the next chunk.
                        BufferedTransform.TransformSegment<HashAlgorithm>(hashes[index], inBuffer, 0, count, inBuffer, 0, 'Ͷ', 848);
                    }
                }
                target.Write(outBuffer, 0, written);
                count = 0;
            }
            // The leftover bytes, or none when the input ended on a chunk boundary, go to
            // TransformFinalBlock, which applies the PKCS7 padding step.
            target.WriteAll(transform.TransformFinalBlock(inBuffer, 0, count == -1 ? 0 : count));
            for (int index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    // Each hash is closed with the same leftover bytes, so its digest covers every
                    // input byte once.
                    hashes[index].TransformFinalBlock(inBuffer, 0, count == -1 ? 0 : count);
                }
            }
        }
        /// <summary>
        /// Copies source to target through a transform obtained from CHTTPContextWrapper.j, using
        /// ReadBuffer to fill whole 1000-block chunks.
        /// </summary>
        public static void CopyDecryptedStream(ByteSink source, ByteSink target, byte[] key, byte[] iv)
        {
            object algorithm = CryptoHelper.CreateAlgorithm("3des");
            CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 6, 65);
            byte[] ivCopy = new byte[iv.Length];
            ZipArchive.M<Array, Array>(iv, 0, ivCopy, 0, iv.Length, 592, 579);
            ICryptoTransform transform = (ICryptoTransform)(object)CHTTPContextWrapper.j<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, ivCopy, 734, 'ʝ');
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            int count = 0;
            // A ReadBuffer result of zero or less ends the loop; the final call maps -1 to an
            // empty final block.
            while ((count = source.ReadBuffer(inBuffer)) > 0)
            {
                byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
                // A partial read stops the loop, and those count bytes are handled by
                // TransformFinalBlock below.
                if (count != inBuffer.Length)
                {
                    break;
                }
                int written = transform.TransformBlock(inBuffer, 0, count, outBuffer, 0);
                target.Write(outBuffer, 0, written);
            }
            target.WriteAll(transform.TransformFinalBlock(inBuffer, 0, count == -1 ? 0 : count));
        }
        /// <summary>
        /// Builds a full transform only to report its InputBlockSize; for Triple DES this is 8. The
        /// key and IV have to be valid for the transform to be created.
        /// </summary>
        public static int GetTripleDesBlockSize(byte[] key, byte[] iv)
        {
            object algorithm = CryptoHelper.CreateAlgorithm("3des");
            CryptoSettings.SetPadding<SymmetricAlgorithm>((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7, 70, 1);
            byte[] ivCopy = new byte[iv.Length];
            ZipArchive.M<Array, Array>(iv, 0, ivCopy, 0, iv.Length, 752, 739);
            object transform = TransformSettings.CreateEncryptor<SymmetricAlgorithm>((SymmetricAlgorithm)algorithm, key, ivCopy, 255, 'Ö');
            int result = ((ICryptoTransform)transform).InputBlockSize;
            return result;
        }

        /// <summary>
        /// Returns the local current time.
        /// </summary>
        internal static DateTime GetTimestamp(char seed, short salt)
        {
            return DateTime.Now;
        }
        /// <summary>
        /// Returns the byte-order mark that encoding writes, which may be empty.
        /// </summary>
        internal static byte[] GetEncodingPreamble<T0>(T0 encoding, int seed, char salt) where T0 : Encoding
        {
            return encoding.GetPreamble();
        }
        /// <summary>
        /// Passes the store and certificate context handles straight to the WinSSL
        /// CertAddCertificateContextToStore wrapper and returns its success flag.
        /// </summary>
        internal static bool AddCertificateToStore(IntPtr store, IntPtr context, int disposition, char seed, char salt)
        {
            return nsoftware.Sys.Internal.Public.WinSSL.CertAddCertificateContextToStore(store, context, disposition);
        }

        /// <summary>
        /// Reads the registry value called name from key, returning defaultValue when the value is
        /// absent; key and name are cast to RegistryKey and string.
        /// </summary>
        internal static object g<T0, T1, T2>(T1 key, T0 name, T2 defaultValue, int key1, int key2) where T0 : class where T1 : class {
        	return ((Microsoft.Win32.RegistryKey) (object) key).GetValue((string) (object) name, defaultValue);
        }
    }
    /// <summary>
    /// Chooses a codec stream class from Mode and carries two settings into it: the autoFlush flag
    /// and the value held in base.retryCount.
    /// </summary>
    internal sealed class CipherStreamAdapter : ExpectSession
    {
        public int Mode;
        private KeyAlgorithm.OperationState autoFlush;
        public CipherStreamAdapter(object owner, object settings) : base(settings)
        {
            this.autoFlush = new KeyAlgorithm.OperationState();
            this.Mode = 0;
            // retryCount starts at 4; CreateDecoratedStream passes it to EncodeByte on the
            // compressor, and GetState and SetState read and write it.
            base.retryCount = 4;
            this.autoFlush.IsSet = false;
        }
        public int GetState()
        {
            int result = base.retryCount;
            return result;
        }
        public void SetState(int value)
        {
            base.retryCount = value;
        }
        /// <summary>
        /// The autoFlush flag is handed to SetCloseSource and ApplyEndMark, and it also decides
        /// whether the helper methods dispose their MemoryStream.
        /// </summary>
        public bool GetAutoFlush()
        {
            bool result = this.autoFlush.IsSet;
            return result;
        }
        public void SetSynchronizeEvents(bool value)
        {
            this.autoFlush.IsSet = value;
        }
        public int GetMode()
        {
            int result = this.Mode;
            return result;
        }
        public void SetMode(int value)
        {
            this.Mode = value;
        }
        public void FlushBuffers()
        {
        }
        public void ReleaseBuffers()
        {
        }
        /// <summary>
        /// Wraps stream for reading: ModeWriter expects a gzip header, which is read at once,
        /// ModeReader uses zlib inflate, and ModeNone uses a plain CompressionInputStream. If Mode
        /// matches none of them, input stays null.
        /// </summary>
        public Stream CreateWrappedStream(Stream stream)
        {
            ByteSink source = (ByteSink)stream;
            try
            {
                ByteSink input = null;
                if (this.Mode == CipherStreamAdapter.ModeWriter)
                {
                    GZipInputStream gzipInput = new GZipInputStream(source);
                    // The gzip header is consumed here, so a bad header surfaces as an IOException
                    // and becomes a CodecException before any data is read.
                    gzipInput.ReadHeader();
                    input = gzipInput;
                }
                else if (this.Mode == CipherStreamAdapter.ModeReader)
                {
                    input = new ZlibInflateStream(source);
                }
                else if (this.Mode == CipherStreamAdapter.ModeNone)
                {
                    input = new CompressionInputStream(source);
                }
                // SetCloseSource is applied only when the chosen input is a
                // CompressionInputStream.
                if (input as CompressionInputStream != null)
                {
                    (input as CompressionInputStream).SetCloseSource(this.autoFlush.IsSet);
                }
                object reader = new CodecStreamReader(input as CompressionInputStream);
                return (Stream)reader;
            }
            catch (IOException ex)
            {
                throw new CodecException(ex);
            }
        }
        /// <summary>
        /// Wraps stream for writing, choosing the gzip writer, the zlib deflate stream or a plain
        /// CompressionOutputStream by the same Mode values as CreateWrappedStream.
        /// </summary>
        public Stream CreateDecoratedStream(Stream stream)
        {
            ByteSink target = (ByteSink)stream;
            object output = null;
            if (this.Mode == CipherStreamAdapter.ModeWriter)
            {
                output = new GzipWriter(target);
            }
            else if (this.Mode == CipherStreamAdapter.ModeReader)
            {
                output = new ZlibDeflateStream(target);
            }
            else if (this.Mode == CipherStreamAdapter.ModeNone)
            {
                output = new CompressionOutputStream(target);
            }
            if ((CompressionOutputStream)output != null)
            {
                CompressionOutputStream compressor = (CompressionOutputStream)output;
                // The end-mark flag and the retryCount value are applied before the stream is
                // handed out, so they are in place before any data is written.
                compressor.ApplyEndMark(this.autoFlush.IsSet);
                compressor.EncodeByte(base.retryCount);
            }
            object writer = new WriteOnlyStream((CompressionOutputStream)output);
            return writer as Stream;
        }
        /// <summary>
        /// Writes data through a decorated stream into memory, disposes the decorated stream to end
        /// it, and returns the memory contents.
        /// </summary>
        public byte[] TransformBytes(byte[] data)
        {
            try
            {
                MemoryStream memory = new MemoryStream();
                Stream stream = this.CreateDecoratedStream(memory);
                PrimitiveElement.WriteBytes<Stream>(stream, data, 0, data.Length, 718, 'ˈ');
                DsaKeyDecoder.DisposeStream<Stream>(stream, 557, 575);
                // The MemoryStream is disposed here only when autoFlush is false; StreamToBytes
                // then reads the bytes from it.
                if (!this.autoFlush.IsSet)
                {
                    DsaKeyDecoder.DisposeStream<Stream>(memory, 987, 969);
                }
                object result = NamedBlob.StreamToBytes<MemoryStream>(memory, 'ʨ', 712);
                return (byte[])result;
            }
            catch (IOException ex)
            {
                throw new CodecException(ex);
            }
        }
        /// <summary>
        /// Reads data back through a wrapped stream in 2000-byte pieces until a read returns 0,
        /// collecting every positive read in a ByteBuffer.
        /// </summary>
        public byte[] ReadThroughStream(byte[] data)
        {
            try
            {
                MemoryStream memory = new MemoryStream(data);
                Stream stream = this.CreateWrappedStream(memory);
                byte[] buffer = new byte[2000];
                ByteBuffer collected = new ByteBuffer();
                int read;
                while ((read = AttributeWriter.t<Stream>(stream, buffer, 0, buffer.Length, 820, 855)) != 0)
                {
                    // A negative read is skipped without ending the loop; only 0 ends it.
                    if (read > 0)
                    {
                        collected.AppendRange(buffer, 0, read);
                    }
                }
                DsaKeyDecoder.DisposeStream<Stream>(stream, 130, 144);
                if (!this.autoFlush.IsSet)
                {
                    DsaKeyDecoder.DisposeStream<Stream>(memory, 746, 760);
                }
                object result = collected.ToArray();
                return (byte[])result;
            }
            catch (IOException ex)
            {
                throw new CodecException(ex);
            }
        }
        /// <summary>
        /// Mode values shared by CreateWrappedStream and CreateDecoratedStream; the same number
        /// picks the matching reader and writer.
        /// </summary>
        public static int ModeNone = 0;
        public static int ModeReader = 1;
        public static int ModeWriter = 2;
    }
    /// <summary>
    /// Shared state for a codec: an input slice given by SetInputRange, a BitBuffer of pending
    /// output, a byte counter and the State value that ProcessBytes switches on.
    /// </summary>
    internal abstract class CodecBase
    {
        

        internal const int StateIdle = 0;

        internal const int StateBegin = 1;

        internal const int StateFinish = 2;

        internal const int StateEnd = 3;

        internal const int MaxUInt16 = 65535;

        internal const short NoValue = -1;

        internal const int EndOfBlock = 257;

        public const int MaxBlockCount = 1000;

        internal byte[] WorkBuffer;

        internal int HeadPosition;

        internal int TailPosition;

        internal byte[] Input;

        internal int InputIndex;

        internal int InputEnd;

        internal long TotalBytes;

        internal BitBuffer Bits;

        internal int State;

        internal int WindowBits;

        internal BlockWriter Encoder;

        internal IBlockWriter Listener;

        internal int[] CodeLengths;

        public abstract int ProcessBytes(byte[] outbuf, int outoff, int outlen);
        /// <summary>
        /// Returns to state 0 with an empty bit buffer and TotalBytes at zero; Bits has to exist
        /// before this is called.
        /// </summary>
        public virtual void Reset()
        {
            
            this.State = 0;
            
            this.TotalBytes = 0L;
            
            this.Bits.Clear();
            
            // Both positions restart at 1, not 0.
            this.HeadPosition = 1;
            
            this.TailPosition = 1;
        }
        public long GetTotalBytes()
        {
            long result = this.TotalBytes;
            return result;
        }
        /// <summary>
        /// True only when every input byte has been consumed and the bit buffer holds no written
        /// bytes.
        /// </summary>
        public bool IsInputExhausted()
        {
            bool result = this.InputIndex == this.InputEnd && this.Bits.IsEmpty();
            return result;
        }
        public bool IsFinishing()
        {
            bool result = this.State == 2 && this.Bits.IsEmpty();
            return result;
        }
        public bool IsAtStart()
        {
            bool result = this.State == 0 && this.Bits.IsEmpty();
            return result;
        }
        /// <summary>
        /// Drains pending output into inbuf, despite the name, and adds the count actually copied
        /// to TotalBytes.
        /// </summary>
        public int CopyOut(byte[] inbuf, int inoff, int inlen)
        {
            int result = this.Bits.ReadBytes(inbuf, inoff, inlen);
            this.TotalBytes += (long)result;
            return result;
        }
        /// <summary>
        /// Writes the 3-bit header of a final stored block, aligns to a byte, then a zero length
        /// and its complement 65535: the empty block that ends the stream. The bytes are then
        /// copied to outbuf.
        /// </summary>
        public int FlushAndCopy(byte[] outbuf, int outoff, int outlen)
        {
            // Trace: value 1 in 3 bits sets the final-block bit with type 00; FlushBits writes
            // that partial byte as 0x01; then 0 in 16 bits gives 00 00 and 65535 in 16 bits gives
            // FF FF.
            this.Bits.WriteBits(1, 3);
            this.Bits.FlushBits();
            this.Bits.WriteBits(0, 16);
            this.Bits.WriteBits(65535, 16);
            // Only up to outlen bytes leave here; the rest stay in Bits for a later CopyOut.
            int result = this.Bits.ReadBytes(outbuf, outoff, outlen);
            return result;
        }
        public void SetInput(byte[] b)
        {
            this.SetInputRange(b, 0, b.Length);
        }
        /// <summary>
        /// Keeps a reference to input and sets InputEnd to offset plus length; ReadByte reads from
        /// this slice until InputIndex reaches InputEnd.
        /// </summary>
        public void SetInputRange(byte[] input, int inputOffset, int length)
        {
            this.Input = input;
            this.InputIndex = inputOffset;
            this.InputEnd = inputOffset + length;
        }
        /// <summary>
        /// State 1 tells the next ProcessBytes call to finish the encoder and move to state 2.
        /// </summary>
        public void BeginWriting()
        {
            this.State = 1;
        }
        public void EndStream()
        {
            this.State = 3;
        }
        /// <summary>
        /// Returns the next input byte as 0 to 255, masked so negative sbyte-like values never
        /// appear, or -1 once the slice is used up.
        /// </summary>
        internal int ReadByte()
        {
            int result;
            if (this.InputIndex >= this.InputEnd)
            {
                result = -1;
            }
            else
            {
                result = (int)this.Input[this.InputIndex++] & 255;
            }
            return result;
        }

        /// <summary>
        /// Returns the certificate's NotAfter time, which is local time.
        /// </summary>
        internal static DateTime GetExpiryDate<T0>(T0 certificate, short seed, short salt) where T0 : X509Certificate2
        {
            return certificate.NotAfter;
        }

        internal sealed class ResultHolder
        {
            internal object Value;
            internal Exception Error;
        }
    }

    /// <summary>
    /// State 0 builds the BlockWriter, moves to 3 and feeds all input; state 1 finishes the writer
    /// and moves to 2. Encoded blocks come back through WriteBlock.
    /// </summary>
    internal sealed class CompressionEncoder : CodecBase, IBlockChannel, IBlockWriter
    {
        public CompressionEncoder(int b)
        {
            this.WindowBits = 16;
            this.Encoder = null;
            this.Listener = null;
            
            // The window size passed in replaces the default of 16 set above.
            this.WindowBits = b;
            
            base.State = 0;
            
            // Bits must be created before Reset, because Reset clears it.
            base.Bits = new BitBuffer();
            
            this.Reset();
        }
        public override int ProcessBytes(byte[] outbuf, int outoff, int outlen)
        {
            int result;
            try
            {
                switch (this.State)
                {
                    case 0:
                        base.State = 3;
                        // The encoder writes to no sink and reports to this object; its buffer
                        // size is outlen, or 4096 when outlen is zero or negative.
                        this.Encoder = new BlockWriter((ByteSink)null, this.WindowBits, (IBlockWriter)this, (outlen > 0) ? outlen : 4096);
                        // Falls into state 3 so the first call both creates the encoder and feeds
                        // the current input.
                        goto case 3;
                    case 3:
                        while (!this.IsInputExhausted())
                        {
                            int value = this.ReadByte();
                            if (value == -1)
                            {
                                break;
                            }
                            this.Encoder.WriteByte(value);
                        }
                        result = 0;
                        break;
                    case 1:
                        if (this.Encoder == null)
                        {
                            // Creates the encoder here when BeginWriting comes before any input
                            // was processed, so Finish still has an encoder to call.
                            this.Encoder = new BlockWriter((ByteSink)null, this.WindowBits, (IBlockWriter)this, (outlen > 0) ? outlen : 4096);
                        }
                        this.Encoder.Finish();
                        base.State = 2;
                        result = 0;
                        break;
                    default:
                        result = 0;
                        break;
                }
            }
            catch (Exception)
            {
                // Any failure, including a null encoder or listener error, is rethrown as
                // CodecException 104 and the original exception is not kept.
                throw new CodecException(104, "Error encoding data.");
            }
            return result;
        }
        public void Chain(IBlockWriter listener)
        {
            this.Listener = listener;
        }
        /// <summary>
        /// Forwards each encoded block to the chained listener, if one is set, and counts its
        /// length in TotalBytes either way.
        /// </summary>
        public void WriteBlock(byte[] buffer, int offset, int len)
        {
            if (this.Listener != null)
            {
                this.Listener.WriteBlock(buffer, offset, len);
            }
            base.TotalBytes += (long)len;
        }
        /// <summary>
        /// Decodes count bytes from index into characters with the given encoding.
        /// </summary>
        internal static char[] DecodeChars<T0>(T0 encoding, byte[] bytes, int index, int count, short seed, char salt) where T0 : Encoding
        {
            return encoding.GetChars(bytes, index, count);
        }
        internal static void CollectMemory(short seed, short salt)
        {
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Packs variable-width bit fields into bytes, least significant bit first, in a growable
    /// array; bytes are read out from ReadIndex up to WriteIndex.
    /// </summary>
    internal sealed class BitBuffer
    {
        

        public const int MaxSize = 33068;

        protected internal byte[] Data;

        internal int ReadIndex;

        internal int WriteIndex;

        internal int Accumulator;

        internal int BitCount;

        internal int FlushThreshold;
        public BitBuffer()
        {
            
            this.Data = new byte[33068];
            
            // The threshold sits 20 bytes below the array end, so WriteBits can store its two
            // bytes without checking the length each time.
            this.FlushThreshold = 33048;
        }
        public void Clear()
        {
            
            this.ReadIndex = 0;
            
            this.WriteIndex = 0;
            
            this.BitCount = 0;
        }
        /// <summary>
        /// Doubles the array, keeps the written bytes, and moves the threshold to 20 bytes below
        /// the new end.
        /// </summary>
        public void Grow()
        {
            byte[] array = new byte[this.Data.Length * 2];
            ByteHelper.CopyArray(this.Data, 0, array, 0, this.Data.Length);
            this.Data = array;
            this.FlushThreshold = this.Data.Length - 20;
        }
        /// <summary>
        /// Writes the 1 or 2 bytes that still hold bits, padding the last with zero bits. Example:
        /// 3 pending bits give one byte and 11 bits give two.
        /// </summary>
        public void FlushBits()
        {
            if (this.WriteIndex == this.Data.Length)
            {
                this.Grow();
            }
            if (this.BitCount > 0)
            {
                this.Data[this.WriteIndex++] = (byte)this.Accumulator;
            }
            if (this.BitCount > 8)
            {
                this.Data[this.WriteIndex++] = (byte)(this.Accumulator >> 8);
            }
            this.Accumulator = 0;
            this.BitCount = 0;
        }
        public void WriteBits(int b, int c)
        {
            // New bits go above the ones already pending. Example: pending 3 bits, then
            // WriteBits(5, 4) places 5 at bits 3 to 6.
            this.Accumulator |= b << this.BitCount;
            this.BitCount += c;
            // Once 16 bits are pending, two bytes are stored low byte first and the rest stay in
            // the accumulator.
            if (this.BitCount >= 16)
            {
                if (this.WriteIndex > this.FlushThreshold)
                {
                    this.Grow();
                }
                this.Data[this.WriteIndex++] = (byte)this.Accumulator;
                this.Data[this.WriteIndex++] = (byte)(this.Accumulator >> 8);
                this.Accumulator >>= 16;
                this.BitCount -= 16;
            }
        }
        /// <summary>
        /// Only WriteIndex is checked, so bits still in the accumulator do not count as content.
        /// </summary>
        public bool IsEmpty()
        {
            bool result = this.WriteIndex == 0;
            return result;
        }
        public int ReadBytes(byte[] outBuf, int outOff, int length)
        {
            // One whole byte still in the accumulator is moved into Data first, so it can be read
            // out with the rest.
            if (this.BitCount >= 8)
            {
                this.Data[this.WriteIndex++] = (byte)this.Accumulator;
                this.Accumulator >>= 8;
                this.BitCount -= 8;
            }
            // The length is limited with ClampToLimit against the WriteIndex - ReadIndex bytes
            // that are pending.
            length = DecryptStream.ClampToLimit(length, this.WriteIndex - this.ReadIndex, 'ʯ', 698);
            ByteHelper.CopyArray(this.Data, this.ReadIndex, outBuf, outOff, length);
            this.ReadIndex += length;
            // When everything written has been read, both indices return to 0, so the array is
            // reused from its start.
            if (this.ReadIndex == this.WriteIndex)
            {
                this.ReadIndex = (this.WriteIndex = 0);
            }
            int result = length;
            return result;
        }
        /// <summary>
        /// Returns the table's dictionary enumerator.
        /// </summary>
        internal static IDictionaryEnumerator GetHashtableEnumerator<T0>(T0 table, int seed, char salt) where T0 : Hashtable
        {
            return table.GetEnumerator();
        }

        /// <summary>
        /// Copies the file at path source to path destination, replacing an existing file only when
        /// overwrite is true.
        /// </summary>
        internal static void CopyFile<T0, T1>(T0 source, T1 destination, bool overwrite, char seed, short salt) where T0 : class where T1 : class
        {
            File.Copy((string)(object)source, (string)(object)destination, overwrite);
        }
    }
}
