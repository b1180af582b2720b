/*
 * Wraps a CRYPT_BLOB whose pointer and length describe unmanaged bytes. EncodeName DER-encodes a
 * distinguished name with the framework, Allocate sizes the unmanaged block, the bytes are copied
 * in, and GetBlob hands the struct to native calls. Static helpers forward to string, version and
 * marshaling methods.
 */
using nsoftware.Sys.Internal.Public;
namespace zalvodor {
	internal sealed class CryptBlobHolder {
		private CRYPT_BLOB blob;
		
		private nsoftware.Sys.Internal.Public.CSystemCrypto.DataBuffer buffer;
		
		internal CryptBlobHolder()
		{
			// Starts with an empty managed buffer and a zero pointer of length 0, so GetBlob
			// before EncodeName yields an empty blob.
			buffer = new nsoftware.Sys.Internal.Public.CSystemCrypto.DataBuffer();
			System.Array data = new byte[0];
			buffer.Data = (object) data as byte[];
			blob = default(CRYPT_BLOB);
			blob.pbData = System.IntPtr.Zero;
			blob.cbData = 0;
		}
		
		/// <summary>
		/// Points the blob at a new zero-filled unmanaged block of size bytes.
		/// </summary>
		internal void Allocate(int size)
		{
			blob.pbData = nsoftware.Sys.Internal.Private.StaticStructBase.MALLOC(size);
			blob.cbData = size;
		}
		
		/// <summary>
		/// Puts the DER encoding of the distinguished name (such as "CN=host, O=org") in the blob.
		/// </summary>
		internal void EncodeName(string name)
		{
			buffer.Data = new System.Security.Cryptography.X509Certificates.X500DistinguishedName(name).RawData;
			// Allocating from the encoded length keeps cbData equal to the number of bytes copied
			// next.
			Allocate(buffer.Data.Length);
			System.Runtime.InteropServices.Marshal.Copy(buffer.Data, 0, blob.pbData, buffer.Data.Length);
		}
		
		internal static int w(System.Version version, int unused1, int unused2)
		{
			return version.Minor;
		}
		
		internal CRYPT_BLOB GetBlob()
		{
			// Returns a struct copy whose pointer still refers to the same unmanaged block.
			return blob;
		}
		
		internal static void WriteByteAt(System.IntPtr address, int offset, byte value, char unused1, int unused2)
		{
			System.Runtime.InteropServices.Marshal.WriteByte(address, offset, value);
		}
		
		internal static string TrimString<T0>(T0 text, short unused1, int unused2) where T0:class
		{
			return ((string) (object) text).Trim();
		}
		
		internal static string SubstringOf<T0>(T0 text, int start, int length, short unused1, char unused2) where T0:class
		{
			return ((string) (object) text).Substring(start, length);
		}
		
		internal static string FormatString<T0, T1>(T0 format, T1 argument, short unused1, int unused2) where T0:class
		{
			return string.Format((string) (object) format, (object) argument);
		}
		
		internal static int LastIndexOfString<T0, T1>(T0 text, T1 value, char unused1, int unused2) where T0:class
			where T1:class
		{
			// Returns -1 when the value is absent.
			return ((string) (object) text).LastIndexOf((string) (object) value);
		}
	}
}
