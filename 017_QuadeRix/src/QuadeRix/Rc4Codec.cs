/*
 * Keeps the RC4 entry points in place without an implementation. Each of the five methods throws a
 * plain Exception with the same message as soon as it is called, so no argument is read and
 * nothing is written to an output stream.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	internal sealed class Rc4Codec {
		public static byte[] Rc4Encrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static byte[] Rc4Decrypt(byte[] data, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		/// <summary>
		/// Unlike Rc2CryptStream, this method initializes nothing in hashes before the throw.
		/// </summary>
		public static void Rc4CryptStream(byte[] prefix, StreamWrapper input, StreamWrapper output, byte[] key, System.Security.Cryptography.HashAlgorithm[] hashes) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static void Rc4CryptStreamBasic(StreamWrapper input, StreamWrapper output, byte[] key) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
		public static int Rc4BlockSize(byte[] key, byte[] iv) {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
	}
}
