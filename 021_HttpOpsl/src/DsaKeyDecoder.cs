/*
 * Decodes a DSA private key from BER data into the prime, subprime, generator and private value
 * held by the DsaKeyBase fields, then imports it through the named provider. The parameters are
 * either nested inside an algorithm identifier or sit directly in the outer structure, and both
 * layouts end in the same integer checks.
 */
using System;

namespace HttpOpsl {
	internal sealed class DsaKeyDecoder : DsaKeyBase {
		internal DsaKeyDecoder(byte[] data, string provider)
		{
			try
			{
				// When the outer tag check below fails, paramReader stays this same reader, so P,
				// Q and G and the private value are all read in sequence from the outer structure.
				BerReader keyReader = new BerReader(data);
				BerReader paramReader = keyReader;
				byte[] content = null;
				try
				{
					keyReader.TrimBuffer();
					content = keyReader.ReadContent();
				}
				catch (Exception)
				{
					string text = "Error decoding key: password was incorrect.";
					throw new HttpOpsException(280, text);
				}
				// When the tag has bit 16 set, the first element is an algorithm identifier: skip
				// its OID and read the first integer, P, from the parameter sequence inside it.
				if ((keyReader.GetTag() & 16) == 16)
				{
					BerReader algorithmReader = new BerReader(content);
					algorithmReader.ReadOid();
					paramReader = new BerReader(algorithmReader.ReadContent());
					content = paramReader.ReadContent();
				}
				if ((paramReader.GetTag() & 2) != 2)
				{
					string text2 = "Unknown ASN.1 format for DSA key.";
					throw new HttpOpsException(280, text2);
				}
				base.Prime = new BigNumber(1, content);
				SubPrime = new BigNumber(1, paramReader.ReadContent());
				Generator = new BigNumber(1, paramReader.ReadContent());
				content = keyReader.ReadContent();
				// A BIT STRING wrapper (tag bits 3) starts with one unused-bits byte, so slicing
				// from offset 1 with length minus 1 exposes the inner integer, which is then read.
				if ((keyReader.GetTag() & 3) == 3)
				{
					keyReader = new BerReader(CertificateCodec.Slice(content, 1, content.Length - 1));
					content = keyReader.ReadContent();
				}
				if ((keyReader.GetTag() & 2) != 2)
				{
					string text3 = "Unknown ASN.1 format for DSA key.";
					throw new HttpOpsException(280, text3);
				}
				PrivateValue = new BigNumber(1, content);
			}
			catch (Exception)
			{
				string text4 = "Error decoding key: password was incorrect.";
				throw new HttpOpsException(280, text4);
			}
			// Called outside the try, so provider import errors reach the caller unchanged.
			this.ImportKey(provider);
		}

		internal static string CombinePath<T0, T1>(T0 first, T1 second, int token1, int token2) where T0 : class where T1 : class
		{
			// Both arguments must be strings at run time, or the casts throw InvalidCastException.
			return System.IO.Path.Combine((string)(object)first, (string)(object)second);
		}
	}
}
