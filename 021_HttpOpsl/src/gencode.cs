/*
 * Declares an abstract asymmetric-algorithm base, whose subclasses must export and import key
 * material as a DsaKeyBlob, and the blob type itself. The blob holds key components as byte arrays
 * plus a nested holder of three big numbers. Neither type does more than store fields, and each
 * blob array starts null until a caller fills it.
 */
namespace HttpOpsl
{
    
    internal abstract class DsaAlgorithmBase: System.Security.Cryptography.AsymmetricAlgorithm
    {
        internal static int[] SizeTable;

        internal byte[] KeyBytes;

        internal int KeyLength;

        internal bool UseFips;

        internal bool IsInitialized;

        internal int BlockLength;

        internal System.Security.Cryptography.PaddingMode Padding;

        internal int Rounds;

        internal bool IsDirty;

        internal int Iterations;

        internal byte[] PublicKeyBytes;

        internal byte[] SignatureBytes;

        internal byte[] ParameterBytes;

        /// <summary>
        /// The base class gives the boolean argument no meaning; each implementing subclass decides
        /// it.
        /// </summary>
        public abstract DsaKeyBlob ExportKeyData(bool b);

        public abstract void ImportKeyData(DsaKeyBlob b);

        protected DsaAlgorithmBase () {}
    }

    internal sealed class DsaKeyBlob {

        public int Version;

        public byte[] Prime = null;

        public byte[] Generator = null;

        public byte[] Subgroup = null;

        public CurveInfo Seed = null;

        public byte[] PrivateKey = null;

        public byte[] PublicKey = null;

        public DsaKeyBlob () {}

        internal sealed class KeyNumbers {
            internal BigNumber Modulus;

            internal BigNumber Exponent;

            internal BigNumber Result;

            internal KeyNumbers() {}
        }
    }
}
