/*
 * Encodes and decodes a BER sequence (tag 48) of an integer Version, eight BitStringDecoder values
 * from Modulus through Coefficient, and an optional OtherPrimeInfos list. WriteTo emits the nine
 * fixed members in order and adds the list only when it is marked present. DecodeContent reads the
 * same members in order. After Coefficient, it looks one byte ahead through PeekOtherPrimes to
 * decide whether the list follows. The flags set there steer later decodes and WriteTo.
 */
namespace QuadeRix
{
	internal sealed class RsaPrivateKey2 : BerElement
	{
		internal IntegerDecoder Version;

		internal BitStringDecoder Modulus;

		internal BitStringDecoder PublicExponent;

		internal BitStringDecoder PrivateExponent;

		internal BitStringDecoder Prime1;

		internal BitStringDecoder Prime2;

		internal BitStringDecoder Exponent1;

		internal BitStringDecoder Exponent2;

		internal BitStringDecoder Coefficient;

		internal OtherPrimeInfos OtherPrimes;

		public RsaPrivateKey2()
		{
			this.Version = new IntegerDecoder();
			this.Modulus = new BitStringDecoder();
			this.PublicExponent = new BitStringDecoder();
			this.PrivateExponent = new BitStringDecoder();
			this.Prime1 = new BitStringDecoder();
			this.Prime2 = new BitStringDecoder();
			this.Exponent1 = new BitStringDecoder();
			this.Exponent2 = new BitStringDecoder();
			this.Coefficient = new BitStringDecoder();
			this.OtherPrimes = new OtherPrimeInfos();
			// IsExplicit being false means the byte after Coefficient has not been inspected yet.
			base.IsExplicit = false;
			this.tag = 48;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			this.Version.WriteTo(Item);
			this.Modulus.WriteTo(Item);
			this.PublicExponent.WriteTo(Item);
			this.PrivateExponent.WriteTo(Item);
			this.Prime1.WriteTo(Item);
			this.Prime2.WriteTo(Item);
			this.Exponent1.WriteTo(Item);
			this.Exponent2.WriteTo(Item);
			this.Coefficient.WriteTo(Item);
			// The extra primes are written, tagged 48, only when their presence is known;
			// otherwise the key ends after the coefficient.
			bool flag = !this.OtherPrimes.IsLengthKnown();
			if (!flag)
			{
				this.OtherPrimes.SetTag(48);
				this.OtherPrimes.WriteTo(Item);
			}
			Item.SetDepth(this.tag);
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		protected internal override int DecodeContent(byte[] a, int c)
		{
			// Members are read strictly in order, each from the offset the previous one returned.
			// The first unfinished member falls through to the end and returns that offset without
			// closing the sequence.
			c = this.Version.Decode(a, c);
			bool y = this.Version.finished;
			int result;
			if (y)
			{
				c = this.Modulus.Decode(a, c);
				bool y2 = this.Modulus.finished;
				if (y2)
				{
					c = this.PublicExponent.Decode(a, c);
					bool y3 = this.PublicExponent.finished;
					if (y3)
					{
						c = this.PrivateExponent.Decode(a, c);
						bool y4 = this.PrivateExponent.finished;
						if (y4)
						{
							c = this.Prime1.Decode(a, c);
							bool y5 = this.Prime1.finished;
							if (y5)
							{
								c = this.Prime2.Decode(a, c);
								bool y6 = this.Prime2.finished;
								if (y6)
								{
									c = this.Exponent1.Decode(a, c);
									bool y7 = this.Exponent1.finished;
									if (y7)
									{
										c = this.Exponent2.Decode(a, c);
										bool y8 = this.Exponent2.finished;
										if (y8)
										{
											c = this.Coefficient.Decode(a, c);
											bool y9 = this.Coefficient.finished;
											if (y9)
											{
												bool flag = !base.IsExplicit;
												if (flag)
												{
													// At the end of the buffer there is nothing to peek
													// at, so the sequence is closed and the list stays
													// absent.
													bool flag2 = c < a.Length;
													if (!flag2)
													{
														c = this.SkipEndOfContents(a, c);
														return c;
													}
													this.PeekOtherPrimes(a, c);
												}
												// The list is read only if the peek found it, or if
												// it was already marked present before this call.
												// Otherwise decoding goes straight to closing the
												// sequence.
												bool flag3 = this.OtherPrimes.IsLengthKnown();
												if (flag3)
												{
													c = this.OtherPrimes.Decode(a, c);
												}
												c = this.SkipEndOfContents(a, c);
												return c;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			result = c;
			return result;
		}

		private void PeekOtherPrimes(byte[] a, int c)
		{
			// A next byte of 48 (0x30) starts another sequence and marks the list present; any
			// other byte leaves it absent. Either way IsExplicit becomes true, so later calls do
			// not peek again.
			bool flag = base.ReadByte(a, c) == 48;
			if (flag)
			{
				this.OtherPrimes.SetLengthKnown(true);
			}
			base.IsExplicit = true;
		}
	}
}
