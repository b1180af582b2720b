/*
 * Hashes data from a file path, the bytes in KeyBuffer or a caller-supplied stream, with either a
 * plain digest or a keyed HMAC picked by an integer algorithm id. SetAlgorithm or ResetState
 * builds the algorithm object through CreateAlgorithm, which also resets runState.
 * GetSigningCertificate opens the input, feeds it in chunks to ProcessBlock and finishes with an
 * empty final block, and FinishHash later reformats the stored result. runState ties these
 * together: a finished run leaves state 3 or 4, so the next ProcessBlock reinitializes the
 * algorithm (and re-applies the HMAC key) before hashing new data. Byte counts and percentages go
 * to the optional ProgressSink.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using MelmeTro;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Computes a digest or HMAC over a file, a byte buffer or a supplied stream, tracking a state
    /// in runState that decides which algorithm object is used and whether it must be reinitialized
    /// before the next run.
    /// </summary>
    internal sealed class SecureHashProcessor : SessionBase
    {
        /// <summary>
        /// Algorithm ids accepted by SetAlgorithm; ids 0 to 9 and 17 to 20 select ActiveHash, ids
        /// 10 to 16 select keyedHash.
        /// </summary>
        public const int Sha1 = 0, Sha224 = 1, Sha256 = 2, Sha384 = 3, Sha512 = 4, Md2 = 5, Md4 = 6, Md5 = 7, RipeMd160 = 8, Md5Sha1 = 9, HmacMd5 = 10, HmacSha1 = 11, HmacSha224 = 12, HmacSha256 = 13, HmacSha384 = 14, HmacSha512 = 15, HmacRipeMd160 = 16, Sha3224 = 17, Sha3256 = 18, Sha3384 = 19, Sha3512 = 20;
        /// <summary>
        /// Values of runState: 0 and 4 mean a plain hash is active, 1 to 3 mean an HMAC; 3 and 4 mark a
        /// finished run that needs reinitializing before new data.
        /// </summary>
        private const int StateHashReady = 0, StateHmacNeedsKey = 1, StateHmacReady = 2, StateHmacFinished = 3, StateHashFinished = 4;
        private const int FlagFirst = 1, FlagSecond = 2;
        private int algorithm;
        /// <summary>
        /// Digest object used while runState is 0 or 4; it stays in place when an HMAC id is chosen
        /// later.
        /// </summary>
        protected internal HashAlgorithm ActiveHash;
        /// <summary>
        /// HMAC object used while runState is 1 to 3; it is kept when a plain id is chosen later,
        /// so ResetState may reinitialize a stale one.
        /// </summary>
        private KeyedHashAlgorithm keyedHash;
        protected internal ISizeWriter ProgressSink;
        /// <summary>
        /// Stream read by GetSigningCertificate; when null, OpenInput creates one from TextBuffer
        /// or KeyBuffer.
        /// </summary>
        protected internal StreamWrapper InputSource;
        /// <summary>
        /// Holds a file path; a non-empty value makes OpenInput read that file instead of
        /// KeyBuffer.
        /// </summary>
        protected internal TextBuffer2 TextBuffer;
        protected internal ByteBuffer KeyBuffer;
        /// <summary>
        /// Result of the last final ProcessBlock call, later reformatted by FinishHash.
        /// </summary>
        private TextBuffer2 hashValue;
        /// <summary>
        /// HMAC key bytes, applied to keyedHash whenever ProcessBlock finds runState at 1.
        /// </summary>
        private TextBuffer2 hmacKey;
        /// <summary>
        /// True when this object opened or must close InputSource; CloseInput only acts when it is
        /// set.
        /// </summary>
        private bool closeInput;
        /// <summary>
        /// IsStored carries the CloseInputStreamAfterProcessing option, IsFinal the ready flag,
        /// Start the byte total reported by the input and End the bytes processed so far.
        /// </summary>
        private BlockWriter.BlockHeader status;
        /// <summary>The run state (StateHashReady ... StateHashFinished).</summary>
        private int runState;
        /// <summary>The SHA3 version handed to SHA3 hashes before each run.</summary>
        private int sha3Version;

        public SecureHashProcessor(object sink, object owner) : base(owner)
        {
            this.status = new BlockWriter.BlockHeader();
            this.ProgressSink = null;
            this.InputSource = null;
            this.TextBuffer = new TextBuffer2();
            this.KeyBuffer = new ByteBuffer();
            this.hashValue = new TextBuffer2();
            this.hmacKey = new TextBuffer2();
            this.closeInput = false;
            // Caller-supplied streams are closed after processing unless the option turns this
            // off.
            this.status.IsStored = true;
            // A sink that does not implement ISizeWriter is ignored, leaving progress and result
            // notifications disabled.
            if (sink is ISizeWriter)
                this.ProgressSink = (ISizeWriter)sink;
            // ResetState runs before sha3Version is assigned, so the constructor ends on Sha1 with
            // runState 0.
            this.ResetState();
            // sha3Version holds the SHA3 version passed to SHA3 hashes before each run; it defaults to 1.
            this.sha3Version = 1;
        }

        public byte[] GetKey()
        {
            return (byte[])this.KeyBuffer.o();
        }

        public void SetKey(byte[] value)
        {
            this.KeyBuffer.j(value);
        }

        public string GetText()
        {
            return (string)this.TextBuffer.GetText();
        }

        public void SetText(string value)
        {
            this.TextBuffer.Set(value);
        }

        public byte[] FinishHash()
        {
            // Compares the stored byte count with the digest size in bytes; for SHA-256,
            // GetHashSize gives 256 bits and the expected length is 256 / 8 = 32.
            bool sizeMismatch = this.hashValue.GetLength() != this.GetHashSize() / 8;
            // Only two combinations rewrite hashValue; a ready flag with a wrong length, or no
            // ready flag with the right length, returns the bytes unchanged.
            if (this.status.IsFinal || sizeMismatch)
            {
                // The copy is taken first because hashValue is cleared before the helper writes
                // the new form into it.
                var copy = new TextBuffer2();
                copy.F(this.hashValue.ToArray(), this.hashValue.GetLength());
                if (this.status.IsFinal && !sizeMismatch)
                {
                    this.hashValue.Reset();
                    CryptoHelpers.WriteDigestValue((byte[])copy.ToArray(), copy.GetLength(), this.hashValue);
                }
                else if (!this.status.IsFinal && sizeMismatch)
                {
                    this.hashValue.Reset();
                    CryptoHelpers.WriteAsciiHash(copy.GetText(), this.hashValue);
                }
            }
            return (byte[])this.hashValue.ToArray();
        }

        /// <summary>
        /// Changing the algorithm replaces the algorithm object at once and resets runState to its start
        /// state.
        /// </summary>
        public void SetAlgorithm(int value)
        {
            this.algorithm = value;
            this.CreateAlgorithm();
        }

        public int GetAlgorithm() => this.algorithm;

        public void SetInput(byte[] value)
        {
            this.hmacKey.P(value);
        }

        public byte[] GetInput() => (byte[])this.hmacKey.ToArray();

        public void SetReady(bool value)
        {
            this.status.IsFinal = value;
        }

        public bool IsReady() => this.status.IsFinal;

        /// <summary>
        /// The state decides which object is measured: 0 and 4 measure ActiveHash, 1 to 3 measure
        /// keyedHash.
        /// </summary>
        public int GetHashSize() => (this.runState == 0 || this.runState == 4) ? CryptoHelper.GetHashSize(this.ActiveHash) : CryptoHelper.GetHashSize(this.keyedHash);

        public void GetSigningCertificate()
        {
            // Reads in 256 KiB chunks; each chunk is sliced to the bytes actually read before
            // hashing.
            byte[] buffer = new byte[262144];
            int num = 0;
            // Cleared up front so a failed run leaves no earlier digest behind.
            this.hashValue.Reset();
            this.OpenInput();
            try
            {
                do
                {
                    num = this.InputSource.Read((byte[])buffer);
                    if (num > 0)
                        this.ProcessBlock(EncodingHelper.SliceBytes((byte[])buffer, 0, num), false);
                    // Progress is reported after every read; a zero count is ignored by
                    // AdvanceProgress.
                    this.AdvanceProgress((long)num);
                }
                while (num > 0);
                // The digest is produced only by this empty final block, since every earlier call
                // was non-final.
                this.ProcessBlock(SessionBase.emptyBytes, true);
            }
            catch (IOException ex)
            {
                throw new ConnectionException(104, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 671, 696));
            }
            finally
            {
                // Runs on success and failure, closing the input only when closeInput is set.
                this.CloseInput();
            }
        }

        public byte[] ProcessBlock(byte[] data, bool isFinal)
        {
            int num = data.Length;
            // Each call clears hashValue, so only a final call leaves a digest in it.
            this.hashValue.Reset();
            try
            {
                // A finished run (state 4 or 3) is reinitialized here and moved to its start
                // state, so a following run starts clean.
                if (this.runState == 4)
                {
                    SshClient2.InitializeHash<HashAlgorithm>(this.ActiveHash, 591, '\u0237');
                    this.runState = 0;
                }
                else if (this.runState == 3)
                {
                    SshClient2.InitializeHash<HashAlgorithm>(this.keyedHash, 217, '\u00A1');
                    this.runState = 1;
                }
            }
            catch (CryptographicException ex)
            {
                throw new ConnectionException(ex);
            }
            // Example HMAC run: first block finds state 1, sets the key and moves to 2; middle
            // blocks go through TransformChunk; the final block produces the value and leaves
            // state 3; the next call reinitializes, returns to 1 and sets the key again.
            if (this.runState == 1)
            {
                try
                {
                    CryptoHelper.SetHashKey(this.keyedHash, (byte[])this.hmacKey.ToArray());
                }
                catch (CryptographicException ex)
                {
                    throw new ConnectionException(ex);
                }
                this.runState = 2;
            }
            else if (this.runState == 0)
            {
                // SHA3 ids get sha3Version before every block while runState is 0, which holds for
                // each non-final plain-hash block.
                if (this.algorithm <= SecureHashProcessor.Sha3512 && this.algorithm >= SecureHashProcessor.Sha3224)
                    ((HashAlgorithmWrapper)(object)this.ActiveHash).p(this.sha3Version);
            }
            // Final blocks read the hash value and mark the run finished; non-final blocks only
            // feed data and write into a throwaway output buffer of the same size.
            if (isFinal)
            {
                try
                {
                    if (this.runState == 2)
                    {
                        MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.keyedHash, data, 0, num, 985, 922);
                        this.hashValue.P(CryptoHelper.GetHashValue(this.keyedHash));
                        this.runState = 3;
                    }
                    else
                    {
                        MelmeTro.OpenpgpportOps.AutomationService.TransformData<HashAlgorithm>(this.ActiveHash, data, 0, num, 259, 320);
                        this.hashValue.P(CryptoHelper.GetHashValue(this.ActiveHash));
                        this.runState = 4;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure while hashing is rethrown as ConnectionException with code 0 and
                    // the original message text.
                    throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
                }
            }
            else
            {
                try
                {
                    if (this.runState == 2)
                        ProviderCommand.TransformChunk<HashAlgorithm>(this.keyedHash, data, 0, num, new byte[num], 0, 627, 523);
                    else
                        ProviderCommand.TransformChunk<HashAlgorithm>(this.ActiveHash, data, 0, num, new byte[num], 0, 564, 588);
                }
                catch (Exception ex)
                {
                    throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
                }
            }
            return this.hashValue.ToArray() as byte[];
        }

        public void GetTimeoutValue()
        {
            this.ResetState();
        }

        public void SetInputSource(StreamWrapper source)
        {
            this.InputSource = source;
        }

        protected internal override string ApplyConfigProperty(OptionSet options)
        {
            // HashSize can only be read; a set request for it falls through to the shared empty
            // return.
            if (options.Is("HashSize") && options.IsValueRequest())
                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)"", (object)this.GetHashSize(), 638, 627);
            if (options.Is("SHA3Version"))
            {
                if (options.IsValueRequest())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)"", (object)this.sha3Version, 366, 355);
                // The new version takes effect on the next block of a SHA3 run.
                this.sha3Version = options.AsInt();
            }
            else if (options.Is("CloseInputStreamAfterProcessing"))
            {
                if (options.IsValueRequest())
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)"", (object)this.status.IsStored, 867, 878);
                this.status.IsStored = options.AsBool();
            }
            else if (options.Is("UseFIPSCompliantAPI"))
            {
                if (options.IsValueRequest())
                    return base.ApplyConfigProperty(options);
                // The algorithm is rebuilt only when the FIPS setting actually changes, after the
                // base class has stored it; rebuilding resets runState and drops any run in
                // progress.
                if (SessionBase.useFipsCompliant != options.AsBool())
                {
                    base.ApplyConfigProperty(options);
                    this.CreateAlgorithm();
                }
            }
            else
                return base.ApplyConfigProperty(options);
            // Handled set requests return an empty string.
            return "";
        }

        protected internal void ResetState()
        {
            // Resetting always falls back to Sha1 regardless of the previous id.
            this.algorithm = 0;
            try
            {
                this.CreateAlgorithm();
                if (this.ActiveHash != null)
                    SshClient2.InitializeHash<HashAlgorithm>(this.ActiveHash, 160, '\u00D8');
                if (this.keyedHash != null)
                    SshClient2.InitializeHash<HashAlgorithm>(this.keyedHash, 787, '\u036B');
            }
            catch (CryptographicException)
            {
                // Any cryptographic failure during setup is reported as error 101.
                throw new ConnectionException(101, "Initialization error");
            }
            this.hmacKey.Reset();
            this.KeyBuffer.y();
            this.TextBuffer.Reset();
            this.hashValue.Reset();
            // Closes the input only if this object owns it, then zeroes the progress counters and
            // raises the ready flag.
            this.CloseInput();
            this.status.Start = this.status.End = 0L;
            this.runState = 0;
            this.status.IsFinal = true;
        }

        protected internal void CreateAlgorithm()
        {
            try
            {
                // Plain ids replace ActiveHash and set runState 0; HMAC ids replace keyedHash and
                // set runState 1 so the key is applied before the first block.
                switch (this.algorithm)
                {
                    case 0:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha1");
                        this.runState = 0;
                        break;
                    case 1:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha224");
                        this.runState = 0;
                        break;
                    case 2:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha256");
                        this.runState = 0;
                        break;
                    case 3:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha384");
                        this.runState = 0;
                        break;
                    case 4:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha512");
                        this.runState = 0;
                        break;
                    case 5:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("md2");
                        this.runState = 0;
                        break;
                    case 6:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("md4");
                        this.runState = 0;
                        break;
                    case 7:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("md5");
                        this.runState = 0;
                        break;
                    case 8:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("ripemd160");
                        this.runState = 0;
                        break;
                    case 9:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("md5sha1");
                        this.runState = 0;
                        break;
                    case 10:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacmd5");
                        this.runState = 1;
                        break;
                    case 16:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacripemd160");
                        this.runState = 1;
                        break;
                    case 11:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha1");
                        this.runState = 1;
                        break;
                    case 13:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha256");
                        this.runState = 1;
                        break;
                    case 14:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha384");
                        this.runState = 1;
                        break;
                    case 15:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha512");
                        this.runState = 1;
                        break;
                    case 12:
                        this.keyedHash = CryptoHelper.CreateKeyedHashAlgorithm("hmacsha224");
                        this.runState = 1;
                        break;
                    case 17:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha3_224");
                        this.runState = 0;
                        break;
                    case 18:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha3_256");
                        this.runState = 0;
                        break;
                    case 19:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha3_384");
                        this.runState = 0;
                        break;
                    case 20:
                        this.ActiveHash = CryptoHelper.CreateHashTransform("sha3_512");
                        this.runState = 0;
                        break;
                    default:
                        this.runState = 0;
                        // runState is set before throwing so the state stays on the plain-hash path.
                        throw new ConnectionException(101, "Unsupported algorithm");
                }
            }
            catch (CryptographicException)
            {
                // Failures creating an algorithm object are reported with the same code and text
                // as an unknown id.
                throw new ConnectionException(101, "Unsupported algorithm");
            }
        }

        private void OpenInput()
        {
            this.status.End = this.status.Start = 0L;
            this.closeInput = false;
            // Without a caller stream, a non-empty TextBuffer is opened as a file; otherwise the
            // KeyBuffer bytes are hashed from memory, and either stream is owned and closed here.
            if (this.InputSource == null)
            {
                this.closeInput = true;
                if (this.TextBuffer.GetLength() > 0)
                {
                    try
                    {
                        this.InputSource = new FileReadStream(this.TextBuffer.GetText());
                    }
                    catch (FileNotFoundException ex)
                    {
                        throw new ConnectionException(SessionBase.CodeReadError, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 920, 959));
                    }
                }
                else
                    this.InputSource = new ByteArrayStream(this.KeyBuffer.o());
            }
            else
                this.closeInput = this.status.IsStored;
            try
            {
                this.status.Start = this.InputSource.GetAvailable();
            }
            catch (IOException)
            {
                // An unknown size (-1) makes AdvanceProgress report -1 instead of a percentage.
                this.status.Start = -1L;
            }
        }

        private void CloseInput()
        {
            try
            {
                if (this.closeInput && this.InputSource != null)
                {
                    this.InputSource.Flush();
                    this.InputSource.Close();
                    // Clearing the field makes the next OpenInput rebuild the stream from
                    // TextBuffer or KeyBuffer.
                    this.InputSource = null;
                }
            }
            catch (IOException)
            {
                // Flush or close failures become error 304.
                throw new ConnectionException(304, "Error writing data.");
            }
        }

        public void AdvanceProgress(long amount)
        {
            if (amount <= 0L)
                return;
            this.status.End = this.status.End + amount;
            int progress = -1;
            // Example: Start 1000 and End 250 give 25; End beyond Start is capped at 100, and a
            // Start of 0 or -1 leaves -1.
            if (this.status.Start > 0L)
            {
                progress = (int)(this.status.End * 100L / this.status.Start);
                if (progress > 100)
                    progress = 100;
            }
            this.NotifyProgress(this.status.End, progress);
        }

        public override void OnResult(int code, string message)
        {
            if (this.ProgressSink == null)
                return;
            this.ProgressSink.SetSource(code, message);
        }

        public void NotifyProgress(long bytesProcessed, int percent)
        {
            if (this.ProgressSink == null)
                return;
            this.ProgressSink.WriteRange(bytesProcessed, percent);
        }
    }
}
