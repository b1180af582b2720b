/*
 * Base for the algorithm classes built on SymmetricAlgorithm. The Read and Write pairs route the
 * block size, feedback size, key size, IV and key through helper calls. WriteKey and WriteIV
 * assign the results to the framework's Key and IV properties, which check them. The Mode override
 * records the requested mode in ModeValue, which AesAlgorithm passes to the transforms it creates.
 * Two static helpers return Path.GetRandomFileName and Encoding.Default, and the nested classes
 * are plain field holders.
 */
namespace ZipOpsc
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    internal abstract class SymmetricAlgorithmBase : SymmetricAlgorithm {

        internal int cachedFlags;

        protected SymmetricAlgorithmBase() {
        }

        public virtual int ReadBlockSize() {
            return AssemblyLoader.ResolveKeyLength<SymmetricAlgorithm>(this, '\u02D4', 742);
        }

        public virtual void WriteBlockSize(int value) {
            TarArchiver.ConfigureKeySize<SymmetricAlgorithm>(this, value, 531, '\u0256');
        }

        public virtual int ReadFeedbackSize() {
            return TeaEncryptor.ResolveBlockSize<SymmetricAlgorithm>(this, 414, 485);
        }

        public virtual void WriteFeedbackSize(int value) {
            QuadeRix.CipherPropertyWriter.l<SymmetricAlgorithm>(this, value, '\u000F', 94);
        }

        public virtual int ReadKeySize() {
            return MelmeTro.SchedulerOps.Update.GetKeySize<SymmetricAlgorithm>(this, '\u02DA', '\u0287');
        }

        public virtual void WriteKeySize(int value) {
            ElGamalParameters.SetKeySize<SymmetricAlgorithm>(this, value, 16, 68);
        }

        public virtual byte[] ReadIV() {
            return (byte[])QuadeRix.DatabaseFeed.GetSymmetricKey<SymmetricAlgorithm>(this, '\u0181', '\u019B');
        }

        public virtual void WriteIV(byte[] value) {
            // The IV setter of SymmetricAlgorithm rejects a value whose length is not BlockSize /
            // 8, so with 128-bit blocks only 16 bytes are accepted.
            IV = (byte[])HmacSha512.CloneValue<Array>(value, 138, 224);
        }

        public virtual byte[] ReadKey() {
            return EncodingGuard.GetSymmetricKey<SymmetricAlgorithm>(this, '\u02D2', 740) as byte[];
        }

        public virtual void WriteKey(byte[] value) {
            // The Key setter of SymmetricAlgorithm accepts only sizes listed in LegalKeySizes and
            // updates KeySizeValue to match. GenerateKey relies on this when the size changes.
            Key = (byte[])HmacSha512.CloneValue<Array>(value, 350, 308);
        }

        public override CipherMode Mode {
            get { return base.Mode; }
            set {
                if (value != CipherMode.CTS && (value < CipherMode.CBC || value > CipherMode.CFB)) {
                    base.Mode = value;
                }
                // ModeValue is written for every value, so transforms created afterwards use the
                // requested mode, CTS and CFB included.
                ModeValue = value;
            }
        }

        internal static string GenerateRandomName(int first, int second) {
            return Path.GetRandomFileName();
        }

        internal static Encoding GetDefaultEncoding(short first, int second) {
            return Encoding.Default;
        }

        internal sealed class StreamState {
            internal int Position;
            internal int Length;
            internal string Name;
            internal bool IsOpen;
            internal int Offset;
            internal long Timestamp;
            internal int Count;
            internal int Index;
            internal int Size;
            internal bool IsValid;
            internal string Label;

            internal StreamState() {
            }
        }

        internal sealed class ContextHolder {
            internal ZipEntryReadStream Context;

            internal ContextHolder() {
            }
        }
    }
}
