/*
 * Stores a modulus and an exponent that RsaKeyFactory reads to build a public key, plus static
 * wrappers over MemoryStream.ToArray, Stream.Flush and Encoding.Convert.
 */
using System;
using System.IO;
using System.Text;

namespace SmtpOpsu
{
	internal sealed class RsaPublicKeySpec : IKeyParameters
	{
		public RsaPublicKeySpec(BigNum modulus, BigNum exponent)
		{
			this.modulus = modulus;
			this.exponent = exponent;
		}

		public BigNum Modulus()
		{
			return this.modulus as BigNum;
		}

		public BigNum Exponent()
		{
			return (BigNum)this.exponent;
		}

		/// <summary>
		/// The seed and key arguments here and in the two wrappers below are not used.
		/// </summary>
		internal static byte[] ToByteArray<T0>(T0 stream, char seed, int key) where T0 : MemoryStream
		{
			return stream.ToArray();
		}

		internal static void FlushStream<T0>(T0 stream, int seed, int key) where T0 : Stream
		{
			stream.Flush();
		}

		internal static byte[] ConvertEncoding<T0, T1>(T0 source, T1 target, byte[] bytes, int index, int count, char seed, short key) where T0 : Encoding where T1 : Encoding
		{
			return Encoding.Convert(source, target, bytes, index, count);
		}

		private BigNum modulus = null;

		private BigNum exponent = null;
	}
}
