/*
 * Declares an abstract AsymmetricAlgorithm base that keeps key bytes, a curve context, a checksum,
 * a buffer and several status flags in internal fields, and requires subclasses to export and
 * import key material as KeyData. A nested Record struct groups signature, digest and naming
 * values.
 */
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace SmtpOpsu
{
	#region DsaAlgorithmBase

	internal abstract class	DsaAlgorithmBase: AsymmetricAlgorithm
	{
		#region Declarations

		internal byte[]	keyData;
		internal int		pendingCount;
		internal EcCurveInfo	keyContext;
		internal bool	isLocked;
		internal bool	isReady;
		internal int		retryCount;
		internal bool	isHidden;
		internal byte[]	checksum;
		internal byte[]	buffer;
		internal bool	isStrict;

		#endregion

		protected DsaAlgorithmBase () {}

		/// <summary>
		/// Returns the encoding's code page; c and d are never read.
		/// </summary>
		internal static int GetCodePage<T0>(T0 a, int c, char d) where T0 : System.Text.Encoding { return a.CodePage; }

		#region Key data

		public abstract KeyData ExportKeyData( bool includePrivate );
        public abstract void ImportKeyData(KeyData data);
        #endregion

        /// <summary>
        /// LayoutKind.Auto lets the runtime choose the field order, so this struct has no fixed
        /// memory layout for interop.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct Record
        {
            internal byte[] signature;
            internal byte[] digest;
            internal string algorithm;
            internal string curve;
            internal string label;
            internal bool isPrivate;
            internal object owner;
            internal int version;
            internal bool isValid;
            internal TextBuilder cipher;
        }
    }
    #endregion
}
