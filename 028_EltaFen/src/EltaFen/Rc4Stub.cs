/*
 * Offers RC4 operations shaped like those of Rc2Cipher, but every method throws a plain Exception
 * saying RC4 needs UseCryptoAPI to be true. None returns a value or uses its arguments.
 */
namespace EltaFen
{
    using System;
    using System.Security.Cryptography;

    internal sealed class Rc4Stub
    {
        public static byte[] Rc4Encrypt(byte[] data, byte[] key)
        {
			 throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

        public static byte[] Rc4Decrypt(byte[] data, byte[] key)
        {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

        public static void Rc4TransformStreamWithHashes(byte[] prefix, StreamAdapter2 source, StreamAdapter2 destination, byte[] key, HashAlgorithm[] hashes)
        {
            throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        public static void Rc4CopyStream(StreamAdapter2 source, StreamAdapter2 destination, byte[] key)
        {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}

        public static int Rc4ReadKeyLength(byte[] data, byte[] key)
        {
			throw new Exception("RC4 is not supported unless UseCryptoAPI is true.");
		}
    }
}
