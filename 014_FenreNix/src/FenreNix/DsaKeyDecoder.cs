using System;
using System.IO;
using System.Security.Cryptography;

namespace FenreNix
{
	/// <summary>
	/// Reads a DSA public key from a BER-encoded structure into Prime, Generator, Subprime and
	/// PublicValue, then hands p to InitializeDsaKey.
	/// </summary>
	internal sealed class DsaKeyDecoder : DsaKeyBase
	{
		internal DsaKeyDecoder(byte[] pfx, string p)
		{
			BerCodec outer;
			BerCodec wrap;
			byte[] data;
			try
			{
				outer = new BerCodec(pfx);
				wrap = outer;
				try
				{
					outer.TrimToContent();
					data = outer.ReadContentBytes();
				}
				catch (Exception)
				{
					throw new CodecException(280, "Error decoding key: password was incorrect.");
				}

				// With tag bit 16 set, the first element is a constructed parameter wrapper: skip
				// its object identifier and read p, q and g from the nested sequence.
				if ((outer.GetTag() & 16) == 16)
				{
					BerCodec wrap2 = new BerCodec(data);
					wrap2.ReadObjectIdentifierString();
					wrap = new BerCodec(wrap2.ReadContentBytes());
					data = wrap.ReadContentBytes();
				}

				// The next value must carry the integer tag bit; any other shape is rejected.
				if ((wrap.GetTag() & 2) != 2)
				{
					throw new CodecException(280, "Unknown ASN.1 format for DSA key.");
				}

				Prime = new BigIntegerWrapper(1, data);
				Generator = new BigIntegerWrapper(1, wrap.ReadContentBytes());
				Subprime = new BigIntegerWrapper(1, wrap.ReadContentBytes());
				data = outer.ReadContentBytes();
				// With tag bit 3 set, the public value is wrapped in a bit string; its first byte
				// is dropped before the inner element is parsed.
				if ((outer.GetTag() & 3) == 3)
				{
					outer = new BerCodec(PemConverter.SafeSubArray(data, 1, data.Length - 1));
					outer.TrimToContent();
					data = outer.ReadContentBytes();
				}

				if ((outer.GetTag() & 2) != 2)
				{
					throw new CodecException(280, "Unknown ASN.1 format for DSA key.");
				}

				PublicValue = new BigIntegerWrapper(1, data);
			}
			catch (Exception)
			{
				throw new CodecException(280, "Error decoding key: password was incorrect.");
			}

			InitializeDsaKey(p);
		}

		internal static void DisposeStream<T0>(T0 arg0, int arg1, short arg2) where T0 : Stream
		{
			// The stream is closed only when the two codes XOR, less 18, give zero; otherwise
			// nothing happens.
			if ((arg1 ^ arg2) - 18 == 0)
			{
				arg0.Close();
			}
		}

		internal sealed class EncodedKeyInfo
		{
			internal string Label;
			internal byte[] Payload;

			internal EncodedKeyInfo()
			{
			}
		}

		internal sealed class CipherInfo
		{
			internal string KeyName;
			internal string Password;
			internal byte[] Salt;
			internal SymmetricAlgorithm Cipher;

			internal CipherInfo()
			{
			}
		}
	}
}
