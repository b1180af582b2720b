/*
 * Parses a BER-encoded RSA public key into Modulus and PublicExponent, then calls ImportKey.
 * ImportKey builds only the public Container, because no private exponent is set. The input is
 * either a bare modulus-and-exponent sequence or an algorithm identifier followed by a bit string
 * that wraps that sequence. The remaining static methods are small wrappers over stream, string,
 * web request, collection and certificate calls.
 */
using System;
using System.IO;
using System.Collections.Specialized;
using System.Web;
using MelmeTro;

namespace HttpOpsl {
	using System;
	using System.Globalization;
	using System.IO;
	using System.Security;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Security.Permissions;
	using System.Net;
	using System.Net.Sockets;
	using System.Web;
	using nsoftware.Sys.Internal.Public;
	using nsoftware.Sys;
	using MelmeTro;

	internal sealed class PkcsRsaKey : RsaKeyBase {
		public PkcsRsaKey(byte[] data, string password) : base() {
			BerReader reader = new BerReader(data);
			byte[] array = null;
			try {
				reader.TrimBuffer();
				// The first element decides the layout: a SEQUENCE is the algorithm identifier;
				// otherwise the element must already be the modulus integer.
				array = (byte[])reader.ReadContent();
			}
			catch (Exception inner) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			bool flag = (reader.GetTag() & 16) == 16;
			if (flag) {
				BerReader algorithmReader = new BerReader(array);
				algorithmReader.ReadOid();
				// The algorithm identifier must hold an OID followed by NULL; these reads are
				// outside any try, so their failures reach the caller unwrapped.
				algorithmReader.ReadNull();
				array = (byte[])reader.ReadContent();
			}
			// Mask 3 matches the ASN.1 BIT STRING tag. Its first content byte counts unused bits,
			// so reading resumes after it, on the inner sequence whose first integer is the
			// modulus.
			flag = ((reader.GetTag() & 3) == 3);
			if (flag) {
				reader = new BerReader(CertificateCodec.Slice(array, 1, array.Length - 1));
				reader.TrimBuffer();
				array = (byte[])reader.ReadContent();
			}
			flag = (reader.GetTag() & 2) == 2;
			if (!flag) {
				throw new HttpOpsException(280, "Unknown ASN.1 format for RSA key.");
			}
			try {
				base.Modulus = new BigNumber(1, array);
				base.PublicExponent = new BigNumber(1, (byte[])reader.ReadContent());
			}
			catch (Exception inner2) {
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			base.ImportKey(password);
		}

		internal static void CloseStream<T0>(T0 stream, int seed, char key) where T0 : Stream {
			stream.Close();
		}

		/// <summary>
		/// text is cast to string, so a non-string argument throws InvalidCastException;
		/// lowercasing follows the given culture's rules.
		/// </summary>
		internal static string ToLowerWith<T0, T1>(T0 text, T1 culture, char seed, int key) where T0 : class where T1 : CultureInfo {
			string result = ((string)(object)text).ToLower(culture);
			return result;
		}

		internal static void SetCredentials<T0, T1>(T0 request, T1 credentials, int seed, int key) where T0 : WebRequest where T1 : ICredentials {
			request.Credentials = credentials;
		}

		internal static NameObjectCollectionBase.KeysCollection GetKeys<T0>(T0 collection, short seed, char key) where T0 : NameObjectCollectionBase {
			NameObjectCollectionBase.KeysCollection result = collection.Keys;
			return result;
		}

		internal static byte[] GetDerEncoding(IntPtr handle, int seed, int key) {
			byte[] result = CertLib.GetDEREncoded(handle);
			return result;
		}
	}
}
