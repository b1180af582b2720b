/*
 * Decodes RSA private keys from two encodings and opens certificate stores. The native path copies
 * a key blob into unmanaged memory, reads the header and RSA public key structures, checks the
 * magic value, then slices the following key parts by sizes derived from the bit length.
 * ReadRsaKeyStruct takes the same parts from a BER-encoded sequence by position instead. Both
 * paths can reverse each part's byte order, and decoding failures are raised as
 * ConnectionException with code 280.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;
using MelmeTro.FeedOps;
using MelmeTro.OftpportOps;
using MelmeTro.api;
using MelmeTro.help.mft;

namespace QuadeRix
{
	internal sealed class CertificateKeyHelper
	{
		internal const string ProviderName = "Microsoft Unified Security Protocol Provider";

		internal const string RsaDsiOid = "1.2.840.113549";

		internal const string PkcsOid = "1.2.840.113549.1";

		internal const string Pkcs1Oid = "1.2.840.113549.1.1";

		internal const string RsaEncryptionOid = "1.2.840.113549.1.1.1";

		internal static KEYBLOB DecodeRsaKeyBlob(byte[] blob, int length)
		{
			return DecodeRsaKeyBlobCore(blob, length, reverseBytes: false);
		}

		internal static KEYBLOB DecodeRsaKeyBlobCore(byte[] blob, int length, bool reverseBytes)
		{
			IntPtr buffer = HopRecord.AllocateNativeBlock(length, 704, 674);
			LocalFileService.CopyBuffer(blob, 0, buffer, length, 643, 'ʫ');
			long num = buffer.ToInt64();
			KEYBLOB keyBlob = new KEYBLOB();
			keyBlob.blobheader = (BLOBHEADER)RsaKeyFactory2.ReadStructure(new IntPtr(num), typeof(BLOBHEADER), 94, 85);
			num += lRJ.o((object)keyBlob.blobheader, 'ȉ', 612);
			keyBlob.rsapubkey = (RSAPUBKEY)RsaKeyFactory2.ReadStructure(new IntPtr(num), typeof(RSAPUBKEY), 324, 335);
			num += lRJ.o((object)keyBlob.rsapubkey, 'Ǎ', 416);
			if (keyBlob.rsapubkey.magic != 843141970)
			{
				throw new ConnectionException(280, "The certificate could not be decoded: corrupt RSA key blob.");
			}
			// The modulus and private exponent take bitlen/8 bytes and the five other parts
			// bitlen/16; a 2048-bit key gives 256 and 128 bytes. The order is fixed because each
			// read starts where the previous one ended.
			ReadKeyComponent(ref num, ref keyBlob.modulus, keyBlob.rsapubkey.bitlen / 8, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.prime1, keyBlob.rsapubkey.bitlen / 16, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.prime2, keyBlob.rsapubkey.bitlen / 16, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.exponent1, keyBlob.rsapubkey.bitlen / 16, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.exponent2, keyBlob.rsapubkey.bitlen / 16, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.coefficient, keyBlob.rsapubkey.bitlen / 16, reverseBytes);
			ReadKeyComponent(ref num, ref keyBlob.privateExponent, keyBlob.rsapubkey.bitlen / 8, reverseBytes);
			Marshal.FreeHGlobal(buffer);
			return keyBlob;
		}

		/// <summary>
		/// Allocates target at the given length, copies that many bytes from the current native
		/// address, then advances offset so the next part starts right after this one.
		/// </summary>
		private static void ReadKeyComponent(ref long offset, ref byte[] target, int length, bool reverseBytes)
		{
			target = new byte[length];
			pg_edifactacksoriginator_rst.CopyFromPointer(new IntPtr(offset), target, 0, length, 'Ϗ', 909);
			offset += length;
			if (reverseBytes)
			{
				Union.y<Array>(target, 0, length, 69, 107);
			}
		}

		internal static nsoftware.Sys.Internal.Public.RsaKey ReadRsaKeyStruct(byte[] encoded, bool reverseBytes)
		{
			try
			{
				BerCodec codec = new BerCodec(encoded);
				codec.TruncateToValue();
				// Element 0 is read but not kept; key parts begin at element 1, with the public
				// exponent as an integer at element 2.
				codec.ReadBytesAt(0);
				nsoftware.Sys.Internal.Public.RsaKey result = default(nsoftware.Sys.Internal.Public.RsaKey);
				result.modulus = codec.ReadBytesAt(1);
				result.publicExponent = (uint)codec.ReadUInt32At(2);
				result.privateExponent = codec.ReadBytesAt(3);
				result.prime1 = codec.ReadBytesAt(4);
				result.prime2 = codec.ReadBytesAt(5);
				result.exponent1 = codec.ReadBytesAt(6);
				result.exponent2 = codec.ReadBytesAt(7);
				result.coefficient = codec.ReadBytesAt(8);
				if (reverseBytes)
				{
					logs_rsd.e<Array>(result.modulus, 533, 611);
					logs_rsd.e<Array>(result.privateExponent, 646, 752);
					logs_rsd.e<Array>(result.prime1, 355, 277);
					logs_rsd.e<Array>(result.prime2, 1022, 904);
					logs_rsd.e<Array>(result.exponent1, 111, 25);
					logs_rsd.e<Array>(result.exponent2, 795, 877);
					logs_rsd.e<Array>(result.coefficient, 419, 469);
				}
				return result;
			}
			catch (ConnectionException ex)
			{
				// Only a ConnectionException is caught and rethrown with code 280 and its
				// description in the message; other exception types pass through unchanged.
				string message = string.Format("The certificate could not be decoded: {0}.", ex.Describe());
				throw new ConnectionException(280, message);
			}
		}

		internal static IntPtr OpenCertificateStore(int flags, string storeName)
		{
			IntPtr store = GatewayConnection.OpenCertStore(10, 0, IntPtr.Zero, flags, storeName, 'Ɖ', 448);
			// A zero store handle means the open failed, so code 271 is thrown with the last error
			// text.
			if (WhoisClient2.IsSameHandle(store, IntPtr.Zero, 978, 975))
			{
				object message = PathAndCryptoSupport.JoinPaths("Cannot open certificate store: ", HmacSha256.GetErrorText(274, 272), 59, 28);
				throw new ConnectionException(271, message as string);
			}
			return store;
		}
	}
}
