/*
 * Groups small static wrappers over framework calls: an array copy, a directory move, the
 * If-Modified-Since value of a request, uint formatting and reading a certificate's private key.
 * Each wrapper casts its generic arguments to the concrete type the call needs, so an argument of
 * the wrong runtime type fails with InvalidCastException.
 */
namespace HttpOpsl
{
	internal sealed class CertificateUtilities
		: Asn1Container
	{
		public CertificateUtilities()
		{
		}

		internal static void o<T0, T1>(T0 source, int sourceIndex, T1 destination, int destinationIndex, int length, int selector, char seed) where T0: class where T1: class
		{
			// Both source and destination must be arrays at run time, and Array.Copy checks the
			// index and length ranges against them.
			System.Array.Copy((System.Array)(object)source, sourceIndex, (System.Array)(object)destination, destinationIndex, length);
		}

		internal static void MoveFile<T0, T1>(T0 source, T1 destination, int selector, char seed) where T0: class where T1: class
		{
			System.IO.Directory.Move((string)(object)source, (string)(object)destination);
		}

		internal static void SetIfModifiedSince<T0>(T0 request, System.DateTime date, char selector, short seed) where T0: System.Net.HttpWebRequest
		{
			request.IfModifiedSince = date;
		}

		/// <summary>
		/// value is passed by ref but only read here, and format is used as the numeric format
		/// string.
		/// </summary>
		internal static string ConvertToString<T0>(ref uint value, T0 format, int selector, int seed) where T0: class
		{
			return value.ToString((string)(object)format);
		}

		internal static System.Security.Cryptography.AsymmetricAlgorithm GetPrivateKey<T0>(T0 certificate, char selector, short seed) where T0: System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			return certificate.PrivateKey;
		}
	}
}
