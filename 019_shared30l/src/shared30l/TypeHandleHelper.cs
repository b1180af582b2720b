/*
 * Supplies an HMAC through HmacCore with the hash name SHA1; HmacCore.Create returns this class
 * for HMACSHA1. Static forwarders look up a type by handle, read a certificate's key algorithm, or
 * get a server's last error. Each forwards only when key2 XOR key1 equals its case value and
 * returns null otherwise.
 */
using System;
using System.Security.Cryptography;

namespace shared30l {
	// The HMACSHA1 class is an implementation of a keyed-hash message authentication code mechanism using the SHA1 algorithm.
	internal sealed class TypeHandleHelper : HmacCore {
		public TypeHandleHelper()
			: this(null) {}

		public TypeHandleHelper(byte[] key)
			: base("SHA1", key) {}

		internal static Type GetTypeFromHandle(RuntimeTypeHandle handle, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x36:
					return Type.GetTypeFromHandle(handle);
			}

			return null;
		}

		internal static string GetCertKeyAlgorithm(System.Security.Cryptography.X509Certificates.X509Certificate certificate, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x7b:
					return certificate.GetKeyAlgorithm();
			}

			return null;
		}

		internal static Exception GetServerLastError(System.Web.HttpServerUtility server, int key1, int key2) {
			switch (key2 ^ key1) {
				case 0x1c:
					return server.GetLastError();
			}

			return null;
		}
	}
}
