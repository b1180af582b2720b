/*
 * Implements block-cipher transforms for ICryptoTransform callers, with ECB, CBC, OFB and CFB
 * chaining and PKCS7, Zeros, ANSIX923 and ISO10126 padding built around a single-block operation.
 * CipherTransformBase holds the shared state (block size, mode, padding, a working block buffer
 * and the running IV) and routes TransformBlock and TransformFinalBlock calls to one of four mode
 * methods. PaddedTransformBase chains blocks for encryption and adds padding in its final block,
 * while DecryptingTransform reverses the chaining and strips padding. Concrete subclasses only
 * supply the single-block step that rewrites buffer in place. The running IV carries the chain
 * across TransformBlock calls and, when an IV was given, is reset to the starting IV after each
 * final block.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using nsoftware.Sys.Internal.Public;

namespace shared30y
{
	#region Classes

	/// <summary>
	/// Concrete transforms derive through either PaddedTransformBase or DecryptingTransform; buffer
	/// is sized to blockSize in the constructor, so every mode method works on one block at a time
	/// in that array.
	/// </summary>
	abstract class CipherTransformBase : ICryptoTransform, IDisposable
	{
	        /// <summary>
	        /// Set true only by the concrete constructors once keys are set up; it backs
	        /// CanTransformMultipleBlocks through Ready.
	        /// </summary>
	        protected bool initialized = false;
	        /// <summary>
	        /// Backs CanReuseTransform; the concrete constructors set it true, which relies on the
	        /// IV reset at the end of each final block.
	        /// </summary>
	        protected bool reusable = false;
	        protected int blockSize = 0;
	        protected int feedbackSize = 0;
	        /// <summary>
	        /// Working block shared with the per-block step: EncryptBlock and ApplyRoundFunction
	        /// read and overwrite it in place.
	        /// </summary>
	        protected byte[] buffer = null;
	        /// <summary>
	        /// Running chain value: CBC, OFB and CFB read it at the start of a call and leave the
	        /// last block state in it at the end, so consecutive TransformBlock calls continue one
	        /// message.
	        /// </summary>
	        protected byte[] iv = null;
	        // The starting IV, put back in iv after a final block so the next message starts the chain again.
	        protected byte[] startIv = null;
	        protected CipherMode mode = CipherMode.ECB;
	        protected PaddingMode padding = PaddingMode.None;
	        protected bool disposed = false;

	        protected CipherTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding)
	        {
	            this.blockSize = blockSize;
	            this.feedbackSize = feedbackSize;
	            this.mode = mode;
	            this.padding = padding;
	            // Both copies are clones, so later changes to the caller's array and updates to iv
	            // here stay apart; a null IV leaves both null, which only ECB can run with.
	            this.iv = (null != iv) ? ((byte[])iv.Clone()) : null;
	            this.startIv = (null != iv) ? ((byte[])iv.Clone()) : null;
	            buffer = new byte[this.blockSize];
	        }

	        public virtual bool IsInitialized()
	        {
	            return initialized;
	        }

	        public virtual bool IsReusable()
	        {
	            return reusable;
	        }

	        public virtual int GetBlockSize()
	        {
	            return blockSize;
	        }

	        public virtual int GetFeedbackSize()
	        {
	            return feedbackSize;
	        }

	        public virtual bool Ready
	        {
	            get
	            {
	                return IsInitialized();
	            }
	        }

	        public virtual bool Reusable
	        {
	            get
	            {
	                return IsReusable();
	            }
	        }

	        public virtual int BlockSize
	        {
	            get
	            {
	                return GetBlockSize();
	            }
	        }

	        public virtual int FeedbackSize
	        {
	            get
	            {
	                return GetFeedbackSize();
	            }
	        }

	        bool ICryptoTransform.CanTransformMultipleBlocks
	        {
	            get
	            {
	                return Ready;
	            }
	        }

	        bool ICryptoTransform.CanReuseTransform
	        {
	            get
	            {
	                return Reusable;
	            }
	        }

	        int ICryptoTransform.InputBlockSize
	        {
	            get
	            {
	                return BlockSize;
	            }
	        }

	        /// <summary>
	        /// Reports the feedback size; every constructor here passes the same value for block
	        /// and feedback size, so it equals the input block size.
	        /// </summary>
	        int ICryptoTransform.OutputBlockSize
	        {
	            get
	            {
	                return FeedbackSize;
	            }
	        }

	        /// <summary>
	        /// Only records disposal, and a second call returns early; the finalizer reaches the
	        /// same flag.
	        /// </summary>
	        protected virtual void Dispose2(bool disposing)
	        {
	            if (disposed)
	            {
	                return;
	            }

	            disposed = true;
	        }

	        ~CipherTransformBase()
	        {
	            Dispose2(false);
	        }

	        public void Dispose()
	        {
	            Dispose2(true);
	        }

	        protected abstract void TransformEcb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	        protected abstract void TransformCbc(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	        protected abstract void TransformOfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	        protected abstract void TransformCfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset);

	        public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int length);

	        /// <summary>
	        /// Bounds are checked against the caller's full length, before any rounding.
	        /// </summary>
	        public int TransformBlock(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            if (inputOffset + length > input.Length)
	            {
	                throw new Exception("Input offset and length combination goes beyond bounds of array.");
	            }

	            if (outputOffset + length > output.Length)
	            {
	                throw new Exception("Output offset and length combination goes beyond bounds of array.");
	            }

	            // For ECB and CBC the length is cut to whole blocks, e.g. 37 bytes with a 16-byte
	            // block gives 32, and the returned 32 tells the caller 5 bytes were left; CFB and
	            // OFB process every byte.
	            if (CipherMode.CFB != mode && CipherMode.OFB != mode)
	            {
	                length = length / blockSize * blockSize;
	            }

	            return TransformBlocksByMode(input, inputOffset, length, output, outputOffset);
	        }

	        /// <summary>
	        /// Dispatches on mode and returns the length it was given, which callers take as the
	        /// count of bytes written.
	        /// </summary>
	        public int TransformBlocksByMode(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            if (CipherMode.ECB == mode)
	            {
	                TransformEcb(input, inputOffset, length, output, outputOffset);
	            }
	            else
	            {
	                if (CipherMode.CBC == mode)
	                {
	                    TransformCbc(input, inputOffset, length, output, outputOffset);
	                }
	                else
	                {
	                    if (CipherMode.OFB == mode)
	                    {
	                        TransformOfb(input, inputOffset, length, output, outputOffset);
	                    }
	                    else
	                    {
	                        if (CipherMode.CFB == mode)
	                        {
	                            TransformCfb(input, inputOffset, length, output, outputOffset);
	                        }
	                    }
	                }
	            }

	            return length;
	        }

	        /// <summary>
	        /// Casts text through object to string, so a non-string T0 throws InvalidCastException
	        /// before encoding.
	        /// </summary>
	        internal static byte[] GetEncodedBytes<T0, T1>(T1 encoding, T0 text, short key, char check) where T0 : class where T1 : Encoding
	        {
	            return encoding.GetBytes((string)(object)text);
	        }

	        /// <summary>
	        /// GetMaxByteCount gives a worst-case byte count for charCount characters, suitable for
	        /// sizing a buffer before encoding.
	        /// </summary>
	        internal static int GetMaxEncodedLength<T0>(T0 encoding, int charCount, int key, short check) where T0 : Encoding
	        {
	            return encoding.GetMaxByteCount(charCount);
	        }

	        internal static WebHeaderCollection GetRequestHeaders<T0>(T0 request, short key, char check) where T0 : WebRequest
	        {
	            return request.Headers;
	        }

	        /// <summary>
	        /// Same cast as GetEncodedBytes; returns files and subdirectories of path together,
	        /// each prefixed with the path as given.
	        /// </summary>
	        internal static string[] ListFileSystemEntries<T0>(T0 path, int key, int check) where T0 : class
	        {
	            return Directory.GetFileSystemEntries((string)(object)path);
	        }
	}

	/// <summary>
	/// Encryption side: each mode feeds blocks through EncryptBlock, and the final block adds
	/// padding before the last pass.
	/// </summary>
	abstract class PaddedTransformBase : CipherTransformBase
	{
	        protected PaddedTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
	        {
	        }

	        protected abstract void EncryptBlock();

	        /// <summary>
	        /// Callers keep length a multiple of blockSize: TransformBlock rounds it down and
	        /// TransformFinalBlock pads or rejects a remainder.
	        /// </summary>
	        protected override void TransformEcb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            while (length > 0)
	            {
	                Buffer.BlockCopy(input, inputOffset, buffer, 0, blockSize);
	                inputOffset += blockSize;

	                EncryptBlock();

	                Buffer.BlockCopy(buffer, 0, output, outputOffset, blockSize);
	                outputOffset += blockSize;

	                length -= blockSize;
	            }
	        }

	        protected override void TransformCbc(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            // buffer starts as the IV and after each pass holds the previous ciphertext block,
	            // so XORing the next plaintext into it is the CBC chaining step without a separate
	            // copy.
	            Buffer.BlockCopy(iv, 0, buffer, 0, blockSize);
	            while (length > 0)
	            {
	                for (int i = 0; i < blockSize; i++)
	                {
	                    buffer[i] ^= input[inputOffset++];
	                }

	                EncryptBlock();

	                Buffer.BlockCopy(buffer, 0, output, outputOffset, blockSize);
	                outputOffset += blockSize;

	                length -= blockSize;
	            }

	            // Saving the last ciphertext block as iv lets the next call continue the chain.
	            Buffer.BlockCopy(buffer, 0, iv, 0, blockSize);
	        }

	        /// <summary>
	        /// OFB encryption: buffer is the keystream, re-encrypted in place each round, so
	        /// plaintext never enters it. A partial tail uses only the first count keystream bytes,
	        /// e.g. 20 bytes with a 16-byte block run rounds of 16 and 4.
	        /// </summary>
	        protected override void TransformOfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            Buffer.BlockCopy(iv, 0, buffer, 0, blockSize);

	            while (length > 0)
	            {
	                EncryptBlock();

	                int count = (int)Math.Min(length, blockSize);

	                for (int i = 0; i < count; i++, length--)
	                {
	                    output[outputOffset++] = (byte)(buffer[i] ^ input[inputOffset++]);
	                }
	            }

	            Buffer.BlockCopy(buffer, 0, iv, 0, blockSize);
	        }

	        /// <summary>
	        /// CFB encryption: each ciphertext byte replaces the keystream byte it came from, so
	        /// the next EncryptBlock runs on the ciphertext just produced. On a partial block only
	        /// the first count bytes are replaced, and that mixed block becomes the saved IV.
	        /// </summary>
	        protected override void TransformCfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            Buffer.BlockCopy(iv, 0, buffer, 0, blockSize);

	            while (length > 0)
	            {
	                EncryptBlock();

	                int count = (int)Math.Min(length, blockSize);

	                for (int i = 0; i < count; i++, length--)
	                {
	                    byte b = (byte)(buffer[i] ^ input[inputOffset++]);
	                    buffer[i] = b;
	                    output[outputOffset++] = b;
	                }
	            }

	            Buffer.BlockCopy(buffer, 0, iv, 0, blockSize);
	        }

	        /// <summary>
	        /// Pads only in ECB and CBC; CFB and OFB pass any length straight through. The padded
	        /// copy replaces input, so the caller's array is never written.
	        /// </summary>
	        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int length)
	        {
	            if (inputOffset + length > input.Length)
	            {
	                throw new Exception("Offset and length combination goes beyond bounds of array.");
	            }

	            int remainder = length % blockSize;

	            if (CipherMode.CFB != mode && CipherMode.OFB != mode)
	            {
	                if (remainder > 0 && PaddingMode.None == padding)
	                {
	                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
	                }

	                if (PaddingMode.None != padding)
	                {
	                    // With no remainder padLength equals blockSize, so a full extra block of
	                    // padding is added (Zeros adds none). For PKCS7 with 32 input bytes and a 16-byte block, 16
	                    // bytes of value 16 are appended. With a 5-byte remainder, 11 bytes of
	                    // value 11 are appended.
	                    int padLength = (remainder == 0 && PaddingMode.Zeros == padding) ? 0 : blockSize - remainder;

	                    if (padLength > 0)
	                    {
	                        byte[] padded = new byte[length + padLength];

	                        Buffer.BlockCopy(input, inputOffset, padded, 0, length);

	                        byte padByte = 0;
	                        switch (padding)
	                        {
	                            case PaddingMode.PKCS7:
	                                padByte = (byte)padLength;
	                                break;
	                            case PaddingMode.Zeros:
	                                padByte = (byte)0x00;
	                                break;
	                            default:
	                                break;
	                        }
	                        for (int i = length; i < length + padLength; i++)
	                        {
	                            padded[i] = padByte;
	                        }
	                        // ANSIX923 and ISO10126 leave the filler bytes at zero and put the pad
	                        // length in the last byte, e.g. a 5-byte remainder with a 16-byte
	                        // block gives ten zeros then 11.
	                        if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
	                        {
	                            padded[length + padLength - 1] = (byte)padLength;
	                        }
	                        input = padded;
	                        inputOffset = 0;
	                        length += padLength;
	                    }
	                }
	            }

	            byte[] result = new byte[length];
	            // In ECB and CBC length is now whole blocks, so the mode methods fill all of
	            // result.
	            TransformBlocksByMode(input, inputOffset, length, result, 0);
	            // Resetting iv to the starting value readies the transform for a new message,
	            // matching CanReuseTransform reporting true.
	            if (startIv != null) Array.Copy(startIv, 0, iv, 0, startIv.Length);
	            return result;
	        }

	        internal static double CeilingValue(double value, short key, char check)
	        {
	            return Math.Ceiling(value);
	        }
	}

	/// <summary>
	/// 16-byte block encryptor whose per-block step calls BlockCipherCore with the round keys and
	/// round count kept here.
	/// </summary>
	sealed class KeyedEncryptor : PaddedTransformBase
	{
	        private wR.KeyState keyState;
	        private uint[] roundKeys;

	        internal KeyedEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
	        {
	            keyState = new wR.KeyState();
	            roundKeys = new uint[64];

	            int rounds = 10;
	            keyState.N = rounds;

	            // roundKeys and a temporary 64-word array are handed to W; only roundKeys is kept,
	            // and W's return value replaces the count stored above and is what EncryptBlock
	            // passes on.
	            int expandedRounds = BlockCipherCore.W(key, roundKeys, new uint[64]);
	            keyState.N = expandedRounds;

	            initialized = true;
	            reusable = true;
	        }

	        protected override void EncryptBlock()
	        {
	            BlockCipherCore.E(buffer, roundKeys, keyState.N);
	        }

	        /// <summary>
	        /// Forwards to ArrayList.RemoveAt, which shifts later items down by one and throws
	        /// ArgumentOutOfRangeException for an index outside the list.
	        /// </summary>
	        internal static void RemoveListItem<T0>(T0 list, int index, char check, int key) where T0 : ArrayList
	        {
	            list.RemoveAt(index);
	        }
	}

	/// <summary>
	/// Decryption side: reverses each mode's chaining and, in the final block, strips padding after
	/// the last pass.
	/// </summary>
	abstract class DecryptingTransform : CipherTransformBase
	{
	        protected DecryptingTransform(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
	        {
	        }

	        protected abstract void ApplyRoundFunction();

	        protected override void TransformEcb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            while (length > 0)
	            {
	                Buffer.BlockCopy(input, inputOffset, buffer, 0, blockSize);
	                inputOffset += blockSize;

	                ApplyRoundFunction();

	                Buffer.BlockCopy(buffer, 0, output, outputOffset, blockSize);
	                outputOffset += blockSize;

	                length -= blockSize;
	            }
	        }

	        /// <summary>
	        /// The block is copied out of input before output is written, and iv takes the
	        /// ciphertext bytes only after they are XORed in, so each plaintext block is the
	        /// decoded block XOR the previous ciphertext, the first using the starting IV; iv ends
	        /// holding the last ciphertext block.
	        /// </summary>
	        protected override void TransformCbc(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            while (length > 0)
	            {
	                Buffer.BlockCopy(input, inputOffset, buffer, 0, blockSize);

	                ApplyRoundFunction();

	                for (int i = 0; i < blockSize; i++)
	                {
	                    buffer[i] ^= iv[i];
	                    iv[i] = input[inputOffset++];
	                }

	                Buffer.BlockCopy(buffer, 0, output, outputOffset, blockSize);
	                outputOffset += blockSize;

	                length -= blockSize;
	            }
	        }

	        /// <summary>
	        /// Same keystream generation as encryption, since OFB decryption XORs the same
	        /// keystream; this depends on ApplyRoundFunction running the forward block operation in
	        /// OFB.
	        /// </summary>
	        protected override void TransformOfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            Buffer.BlockCopy(iv, 0, buffer, 0, blockSize);

	            while (length > 0)
	            {
	                ApplyRoundFunction();

	                int count = (int)Math.Min(length, blockSize);

	                for (int i = 0; i < count; i++, length--)
	                {
	                    output[outputOffset++] = (byte)(buffer[i] ^ input[inputOffset++]);
	                }
	            }

	            Buffer.BlockCopy(buffer, 0, iv, 0, blockSize);
	        }

	        /// <summary>
	        /// CFB decryption: the keystream byte is XORed with the ciphertext byte, then the
	        /// ciphertext byte goes into buffer, so the next block is generated from ciphertext
	        /// exactly as the encryptor did.
	        /// </summary>
	        protected override void TransformCfb(byte[] input, int inputOffset, int length, byte[] output, int outputOffset)
	        {
	            Buffer.BlockCopy(iv, 0, buffer, 0, blockSize);

	            while (length > 0)
	            {
	                ApplyRoundFunction();

	                int count = (int)Math.Min(length, blockSize);

	                for (int i = 0; i < count; i++, length--)
	                {
	                    byte b = (byte)(buffer[i] ^ input[inputOffset]);
	                    buffer[i] = input[inputOffset++];
	                    output[outputOffset++] = b;
	                }
	            }

	            Buffer.BlockCopy(buffer, 0, iv, 0, blockSize);
	        }

	        /// <summary>
	        /// ECB and CBC reject any length that is not whole blocks, since padding is stripped
	        /// only after decryption.
	        /// </summary>
	        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int length)
	        {
	            if (inputOffset + length > input.Length)
	            {
	                throw new Exception("Offset and length combination goes beyond bounds of array.");
	            }

	            if (CipherMode.CFB != mode && CipherMode.OFB != mode)
	            {
	                if (length % blockSize != 0)
	                {
	                    throw new Exception("Length must be a multiple of InputBlockSize.");
	                }
	            }

	            byte[] result = new byte[length];
	            TransformBlocksByMode(input, inputOffset, length, result, 0);
	            // The IV is reset before padding is examined, so a padding error still leaves the
	            // transform at the starting IV.
	            if (startIv != null) Array.Copy(startIv, 0, iv, 0, startIv.Length);

	            if (CipherMode.CFB != mode && CipherMode.OFB != mode)
	            {
	                int padLength = 0;
	                switch (padding)
	                {
	                    case PaddingMode.PKCS7:
	                    case PaddingMode.ANSIX923:
	                    case PaddingMode.ISO10126:
	                        // These three modes take the pad length from the last byte alone, e.g.
	                        // a 32-byte result ending in 0x05 is cut to 27 bytes; an empty result
	                        // gives 0.
	                        padLength = result.Length > 0 ? result[result.Length - 1] : 0;
	                        break;
	                    case PaddingMode.Zeros:
	                        // Counts trailing zero bytes, stopping at the first non-zero byte or
	                        // the start; plaintext that itself ends in zeros loses those bytes
	                        // too.
	                        for (; padLength < result.Length && result[result.Length - (1 + padLength)] == 0; padLength++) ;
	                        break;
	                    default:
	                        break;
	                }

	                // A last byte larger than the result, e.g. 200 in a 32-byte result, cannot be
	                // a pad length and is reported as a CryptographicException.
	                if (padLength > result.Length)
	                {
	                    throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
	                }

	                if (padLength > 0)
	                {
	                    byte[] unpadded = new byte[result.Length - padLength];
	                    Buffer.BlockCopy(result, 0, unpadded, 0, unpadded.Length);
	                    result = unpadded;
	                }
	            }

	            return result;
	        }

	        /// <summary>
	        /// Casts through object, so a T1 that is not a string throws InvalidCastException; null
	        /// passes through as null.
	        /// </summary>
	        internal static void SetAcceptHeader<T0, T1>(T0 request, T1 value, int key, char check) where T0 : HttpWebRequest where T1 : class
	        {
	            request.Accept = (string)(object)value;
	        }
	}

	/// <summary>
	/// 16-byte block decryptor whose key setup and per-block call depend on the mode.
	/// </summary>
	sealed class SecureTransform : DecryptingTransform
	{
	        private uint[] keys;
	        private int rounds;

	        internal SecureTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
	        {
	            keys = new uint[64];
	            rounds = 10;
	            // CFB and OFB decrypt with the forward block operation, so keys is filled through
	            // the same argument KeyedEncryptor fills and then used with E; ECB and CBC fill
	            // keys through the other argument and use j.
	            if (CipherMode.CFB == this.mode || CipherMode.OFB == this.mode)
	            {
	                rounds = BlockCipherCore.W(key, keys, new uint[64]);
	            }
	            else
	            {
	                rounds = BlockCipherCore.W(key, new uint[64], keys);
	            }
	            initialized = true;
	            reusable = true;
	        }

	        protected override void ApplyRoundFunction()
	        {
	            if (CipherMode.CFB == mode || CipherMode.OFB == mode)
	            {
	                BlockCipherCore.E(buffer, keys, rounds);
	            }
	            else
	            {
	                BlockCipherCore.j(buffer, keys, rounds);
	            }
	        }

	        /// <summary>
	        /// structInfoLength is passed by reference so the length set by the callee reaches the
	        /// caller.
	        /// </summary>
	        internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength, short key, int check)
	        {
	            return WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, structInfo, ref structInfoLength);
	        }

	        internal static CERT_REQUEST_INFO CreateCertRequest(byte[] request, char check, int key)
	        {
	            return CertMgrLib.SetCSR(request);
	        }
	}

	/// <summary>
	/// 8-byte block encryptor; its 32-word subkey array is passed to WordCipherCore.G once in the
	/// constructor and to WordCipherCore.X on every block.
	/// </summary>
	sealed class WordTransform : PaddedTransformBase
	{
	        private uint[] subkeys;

	        internal WordTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
	        {
	            subkeys = new uint[32];
	            WordCipherCore.G(key, 0, subkeys);
	            initialized = true;
	            reusable = true;
	        }

	        protected override void EncryptBlock()
	        {
	            WordCipherCore.X(buffer, subkeys);
	        }

	        /// <summary>
	        /// Setting SymmetricAlgorithm.FeedbackSize throws CryptographicException when the
	        /// algorithm does not accept the size.
	        /// </summary>
	        internal static void SetFeedbackSize<T0>(T0 algorithm, int size, int key, int check) where T0 : SymmetricAlgorithm
	        {
	            algorithm.FeedbackSize = size;
	        }

	        /// <summary>
	        /// Maps an index to the standard request header name that HttpWorkerRequest defines for
	        /// it.
	        /// </summary>
	        internal static string GetKnownHeaderName(int index, int key, int check)
	        {
	            return HttpWorkerRequest.GetKnownRequestHeaderName(index);
	        }

	        internal static bool SetCertContextProperty(nint certContext, uint propertyId, uint flags, char[] data, int key, int check)
	        {
	            return WinSSL.CertSetCertificateContextProperty(certContext, propertyId, flags, data);
	        }
	}

	#endregion

}
