using System;

namespace SmtpOpsu
{
	/// <summary>
	/// An element that begins with an algorithm identifier.
	/// </summary>
	internal class AlgorithmEncoder : AsnElement
	{
		// Shared state table read by the state loops (BlockCipherCore2); null until assigned.
		internal static char[] LookupChars;
		internal SignatureAlgorithm Identity = new SignatureAlgorithm();

		public AlgorithmEncoder()
		{
			ExpectedTag = 48;
		}
	}

	/// <summary>
	/// A PKCS#12 shrouded key bag (encrypted private key info): the encryption algorithm and the
	/// encrypted key octets; also holds the handle comparison called on it.
	/// </summary>
	internal sealed class HandleComparer : AlgorithmEncoder
	{
		internal KeyFrame Body = new KeyFrame();

		public override void Encode(Asn1Codec writer)
		{
			Asn1Codec inner = new Asn1Codec();
			Identity.Encode(inner);
			Body.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			writer.WriteEncoded(inner.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Identity.ReadFrom(data, offset);
			if (!Identity.IsComplete)
			{
				return offset;
			}
			offset = Body.ReadFrom(data, offset);
			if (!Body.IsComplete)
			{
				return offset;
			}
			return SkipEndOfContent(data, offset);
		}

		internal static bool ComparePointers(IntPtr first, IntPtr second, int guard1, int guard2)
		{
			return first == second;
		}
	}
}
