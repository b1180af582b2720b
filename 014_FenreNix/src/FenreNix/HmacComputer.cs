/*
 * Computes an HMAC over a 64-byte block. NormalizeKey hashes keys longer than 64 bytes and
 * zero-pads the result to 64. ComputeHmac XORs that key with the inner pad byte 54 and the outer
 * pad byte 92, then hashes twice. Md5Hmac creates an MD5 hasher and normalizes the key once per
 * instance, so repeated ComputeMac calls share both. Other static members forward to a library
 * call only when two integer arguments XOR to a fixed value.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace FenreNix
{
	internal class HmacComputer
	{
		private const int BLOCK_SIZE = 64;
		private const int IPAD = 54;
		private const int OPAD = 92;

		internal sealed class SessionDetails
		{
			internal TextBuilder Certificate;
			internal byte[] Signature;
			internal string Host;
			internal string Target;
			internal string Service;

			internal SessionDetails()
			{
			}
		}

		internal static byte[] ComputeHmac(HashAlgorithm hashAlgo, byte[] key, byte[] data)
		{
			byte[] iKeyPad = new byte[BLOCK_SIZE];

			int i = 0;
			while (i < BLOCK_SIZE)
			{
				// key must hold at least 64 bytes or indexing throws, and a key from NormalizeKey
				// always does.
				iKeyPad[i] = (byte)(key[i] ^ IPAD);
				i++;
			}

			byte[] oKeyPad = new byte[BLOCK_SIZE];
			i = 0;
			while (i < BLOCK_SIZE)
			{
				oKeyPad[i] = (byte)(key[i] ^ OPAD);
				i++;
			}

			// The inner hash covers the inner-padded key followed by the data; with 10 data bytes,
			// concat1 is 74 bytes.
			byte[] concat1 = new byte[BLOCK_SIZE + data.Length];
			ByteHelper.CopyArray(iKeyPad, 0, concat1, 0, BLOCK_SIZE);
			ByteHelper.CopyArray(data, 0, concat1, BLOCK_SIZE, data.Length);
			byte[] hash1 = PacketBuffer.ComputeHash<HashAlgorithm>(hashAlgo, concat1, 576, 613);
			// The outer hash covers the outer-padded key followed by the inner digest, which is 16
			// bytes for MD5, giving an 80-byte input.
			byte[] concat2 = new byte[BLOCK_SIZE + hash1.Length];
			ByteHelper.CopyArray(oKeyPad, 0, concat2, 0, BLOCK_SIZE);
			ByteHelper.CopyArray(hash1, 0, concat2, BLOCK_SIZE, hash1.Length);
			byte[] result = PacketBuffer.ComputeHash<HashAlgorithm>(hashAlgo, concat2, 119, 82);
			return result;
		}

		internal static byte[] NormalizeKey(HashAlgorithm hashAlgo, byte[] key)
		{
			// Keys longer than the block are hashed down; with MD5 this leaves 16 bytes.
			if (key.Length > BLOCK_SIZE)
			{
				key = PacketBuffer.ComputeHash<HashAlgorithm>(hashAlgo, key, 413, 440);
			}
			// The key is zero-padded to the 64 bytes that ComputeHmac reads; an empty key becomes
			// 64 zero bytes.
			byte[] keyInternal = new byte[BLOCK_SIZE];
			ByteHelper.CopyArray(key, 0, keyInternal, 0, key.Length);
			return keyInternal;
		}

		public HmacComputer()
		{
		}

		internal static System.Version I<T0>(T0 system, int key1, int key2) where T0 : class {
			// The cast throws unless system is an OperatingSystem, and a null system fails when
			// Version is read.
			return ((System.OperatingSystem) (object) system).Version;
		}
	}

	internal sealed class Md5Hmac : HmacComputer
	{
		internal byte[] HmacKey;
		internal HashAlgorithm Hasher;

		internal Md5Hmac(byte[] localKey)
		{
			try
			{
				// Any failure while creating the hasher is rethrown wrapped in a CodecException.
				Hasher = ServiceSettings.CreateHashAlgorithm<string>("MD5", 155, 'ã');
			}
			catch (Exception localArgEx)
			{
				throw new CodecException(localArgEx);
			}

			// Normalizing here means every ComputeMac call reuses the same 64-byte key.
			HmacKey = NormalizeKey(Hasher, localKey);
		}

		public byte[] ComputeMac(byte[] data)
		{
			byte[] result = ComputeHmac(Hasher, HmacKey, data);
			return result;
		}

		internal static byte[] ExportCertificate<T0>(T0 certSock, X509ContentType certType, int arg2, int arg3) where T0 : X509Certificate
		{
			byte[] certResult = null;
			// Export runs only when arg3 XOR arg2 is 37; otherwise null is returned.
			if ((arg3 ^ arg2) - 37 == 0)
			{
				certResult = certSock.Export(certType);
			}
			return certResult;
		}

		internal static int InitSecurityContext<T0, T1>(T0 securityContextPtr, T1 targetHost, uint contextReq, ref uint attribs, ref ulong expirationTS, ref SecHandle credentialHandle, byte[] initialToken, uint initialTokenSize, ref SecBuffer bufferList, short arg9, short arg10) where T0 : SecHandle where T1 : class
		{
			// Unless arg10 XOR arg9 is 63, 12 is returned and InitalizeSecurityContext is never
			// called.
			if ((arg10 ^ arg9) - 63 != 0)
			{
				return 12;
			}
			int result = SSLSockFilter.InitalizeSecurityContext(securityContextPtr, targetHost as string, contextReq, ref attribs, ref expirationTS, ref credentialHandle, initialToken, initialTokenSize, ref bufferList);
			return result;
		}
	}
}
