using System;
using System.ComponentModel;
using System.Text;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// A CryptoAPI RSA private key blob taken apart: the two headers, then the key parts in the
	/// order the blob holds them.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class KEYBLOB
	{
		public BLOBHEADER blobheader;
		public RSAPUBKEY rsapubkey;
		public byte[] modulus;
		public byte[] prime1;
		public byte[] prime2;
		public byte[] exponent1;
		public byte[] exponent2;
		public byte[] coefficient;
		public byte[] privateExponent;

		/// <summary>
		/// The single-byte code page that native ANSI strings are read with.
		/// </summary>
		internal static Encoding i(char unused1, char unused2)
		{
			return Encoding.GetEncoding(28591);
		}

		internal static IntPtr r(IntPtr handle, int unused1, char unused2)
		{
			return handle;
		}

		/// <summary>
		/// Reverses length items from index in place (CryptoAPI numbers are little-endian).
		/// </summary>
		internal static void a<T0>(T0 array, int index, int length, int unused1, char unused2)
		{
			Array.Reverse((Array) (object) array, index, length);
		}
	}
}
