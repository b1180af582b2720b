/*
 * Stores the results the RSA and DSA key parsers produce: KeyHandle for the public side,
 * KeyParameters for the private side, and KeyType, which stays 0 until a subclass sets it.
 * CreateProvider uses a format-specific provider only when keyFormat is non-null with a positive
 * length. Otherwise it uses the default provider for the algorithm.
 */
using System;
using System.Security.Cryptography;
using MelmeTro;

namespace QuadeRix
{
	internal abstract class KeyParserBase
	{
		public IPrivateKey GetKeyParameters()
		{
			return (IPrivateKey)this.KeyParameters;
		}

		public ICertificate GetKeyHandle()
		{
			return (ICertificate)this.KeyHandle;
		}

		public int GetKeyType()
		{
			return this.KeyType;
		}

		protected internal static AsymmetricKey2 CreateProvider(string algorithm, string keyFormat)
		{
			object result;
			if (keyFormat != null && EncodeStream.GetStringLength<string>(keyFormat, 975, 1016) > 0)
			{
				result = AsymmetricKey2.CreateForAlgorithm(algorithm, keyFormat);
			}
			else
			{
				result = AsymmetricKey2.Create(algorithm);
			}
			return (AsymmetricKey2)result;
		}

		protected static byte[] ToBytes(byte[] data)
		{
			MelmeTro.FeedOps.Union.y<Array>(data, 0, data.Length, 544, 526);
			return (byte[])data;
		}

		protected internal IPrivateKey KeyParameters = null;

		protected internal ICertificate KeyHandle = null;

		protected internal int KeyType = 0;
	}
}
