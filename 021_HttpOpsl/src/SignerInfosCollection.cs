/*
 * Collection wrapped with th 49, unlike the 48 used by its siblings. Its children must be
 * TbsCertificate instances: any other type raises error 222 when encoding, and CreateChild builds
 * them when decoding. The class also holds static helpers for Math.Min and for a native public-key
 * export call.
 */
using System;

namespace HttpOpsl
{
	internal sealed class SignerInfosCollection : Asn1Collection
	{
		public SignerInfosCollection()
		{
			th = 49;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			for (int i = 0; i < x.G(); i++)
			{
				if (!(x.N(i) is TbsCertificate))
				{
					throw new HttpOpsException(222, "Type validation error in SignerInfos.");
				}
				((TbsCertificate)x.N(i)).Encode(inner);
			}
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			return new TbsCertificate();
		}

		internal static long MinimumLength(long first, long second, int keyA, short keyB)
		{
			return Math.Min(first, second);
		}

		internal static void ExportPublicKeyInfo(int keySpec, nint provider, int encodingType, ref nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO info, short keyA, char keyB)
		{
			// info is passed by ref, so the native call can write its result straight into the
			// caller's struct.
			nsoftware.Sys.Internal.Public.CertMgrLib.CryptExportPublicKeyInfo(keySpec, provider, encodingType, ref info);
		}
	}
}
