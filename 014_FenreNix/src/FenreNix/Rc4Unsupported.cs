/*
 * Offers RC4 entry points whose signatures match the RC2 ones but that do no work. Every method
 * throws a plain Exception at once, whatever its arguments, with a message saying that RC4 needs
 * UseCryptoAPI.
 */
using System;
using System.Security.Cryptography;

namespace FenreNix {
internal sealed class Rc4Unsupported
{
	public static byte[] Rc4Transform(byte[] data, byte[] key) {
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	public static byte[] Rc4Process(byte[] data, byte[] key) {
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	/// <summary>
	/// Nothing is read from input or written to output before the throw, and the hashes are left
	/// untouched.
	/// </summary>
	public static void Rc4StreamTransform(byte[] prefix, ByteSink input, ByteSink output, byte[] key, HashAlgorithm[] hashes) {
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	public static void Rc4StreamCopy(ByteSink input, ByteSink output, byte[] key) {
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}

	public static int Rc4GetBlockSize(byte[] data, byte[] key) {
		throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
	}
}
}
