/*
 * Gathers small static helpers: RC4 entry points that always throw, wrappers for list count and
 * character search, a certificate field selector, and two plain data holders.
 */
namespace SmtpOpsu
{
	using System;
	using System.Collections;
	using System.Security.Cryptography.X509Certificates;

	internal sealed class Rc4Unsupported
	{
		public static byte[] Rc4Encrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		public static byte[] Rc4Decrypt(byte[] data, byte[] key)
		{
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

		internal static int CountItems<T0>(T0 list, short key1, short key2) where T0 : ArrayList
		{
			return list.Count;
		}

		internal static int IndexOfChar<T0>(T0 text, char value, int key1, char key2) where T0 : class
		{
			// text must be a string at run time, or the cast throws InvalidCastException.
			return ((string)(object)text).IndexOf(value);
		}

		internal static string GetCertificateName<T0>(T0 certificate, char key1, short key2) where T0 : X509Certificate2
		{
			// Example: key1 'N' (78) with key2 0 gives 78 - 78 = 0 and the serial number. key2 1
			// gives 79 - 78 = 1 and the friendly name. Any other result returns null.
			switch ((key2 ^ key1) - 78)
			{
				case 0:
					return certificate.SerialNumber;
				case 1:
					return certificate.FriendlyName;
				default:
					return null;
			}
		}

		internal sealed class PacketBuffer
		{
			internal byte[] data;
			internal int offset;
			internal int length;
		}

		internal sealed class Envelope
		{
			internal byte[] data;
			internal int count;
			internal string label;
		}
	}
}
