/*
 * Models a SEQUENCE of Integer, Salt and an optional Iterations field, in the same pattern as
 * AuthenticatedSafe: required fields in order, then a single peek to decide whether the optional
 * field is present. ComputeMac passes data to a HashAlgorithm, and MacParameters holds a Digest
 * value.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal sealed class MacDataEncoder : AsnElement
	{
		internal CertificateChoice Integer = new CertificateChoice();

		internal KeyFrame Salt = new KeyFrame();

		internal IntegerField Iterations = new IntegerField();

		private bool iterationsChecked = false;

		public MacDataEncoder()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			object codec = new Asn1Codec();
			Integer.Encode(codec as Asn1Codec);
			Salt.Encode(codec as Asn1Codec);
			bool flag = !Iterations.IsAllowEmpty();
			if (!flag)
			{
				Iterations.Encode(codec as Asn1Codec);
			}
			(codec as Asn1Codec).SetIdentifier(ExpectedTag);
			writer.WriteEncoded(((Asn1Codec)codec).BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Integer.ReadFrom(data, offset);
			int result;
			bool flag = Integer.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = Salt.ReadFrom(data, offset);
				flag = Salt.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					// iterationsChecked makes the peek happen once; with no bytes left before it,
					// decoding returns without reading Iterations or skipping end-of-content.
					flag = iterationsChecked;
					if (!flag)
					{
						flag = offset < data.Length;
						if (!flag)
						{
							return offset;
						}
						CheckIterations(data, offset);
					}
					flag = !Iterations.IsAllowEmpty();
					if (!flag)
					{
						offset = Iterations.ReadFrom(data, offset);
					}
					offset = this.SkipEndOfContent(data, offset);
					result = offset;
				}
			}
			return result;
		}

		private void CheckIterations(byte[] data, int offset)
		{
			// Iterations is present only when the next byte is 0x02, the INTEGER tag; any other
			// byte, such as an end-of-content 0x00, leaves it off.
			Iterations.SetAllowEmpty(ReadByte(data, offset) == 2);
			iterationsChecked = true;
		}

		internal static byte[] ComputeMac<T0>(T0 hash, byte[] data, int key, short salt)
		where T0 : HashAlgorithm
		{
			return hash.ComputeHash(data);
		}

		internal sealed class MacParameters
		{
			internal EcDomainParameters Digest;

			internal MacParameters()
			{
			}
		}
	}
}
