/*
 * Extends DesAlgorithm to 128- or 192-bit keys and creates TripleTeaEncryptor and
 * TripleTeaDecryptor transforms. Each written key is passed to DesAlgorithm.CheckKeyNotWeak one
 * 8-byte segment at a time.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal class TeaAlgorithm : DesAlgorithm
	{
		public TeaAlgorithm()
		{
			// The legal sizes are 128 and 192 bits, that is 16 or 24 bytes, which are the two key
			// lengths the triple transforms accept.
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 192, 64) };
			KeySizeValue = 128;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			IDisposable transform = new TripleTeaDecryptor(key, iv, ModeValue, PaddingValue);
			return transform as ICryptoTransform;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			object transform = new TripleTeaEncryptor(key, iv, ModeValue, PaddingValue);
			return transform as ICryptoTransform;
		}

		public override void WriteKey(byte[] key)
		{
			base.WriteKey(key);
			DesAlgorithm.CheckKeyNotWeak(KeyValue, 0);
			DesAlgorithm.CheckKeyNotWeak(KeyValue, 8);
			// A 16-byte key has only two segments, at offsets 0 and 8, so the third check runs
			// only for 24 bytes.
			if (KeyValue.Length == 24)
			{
				DesAlgorithm.CheckKeyNotWeak(KeyValue, 16);
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct KeyRecord
		{
			internal string Label;

			internal string Tag;

			internal long Timestamp;

			internal byte[] Payload;
		}
	}
}
