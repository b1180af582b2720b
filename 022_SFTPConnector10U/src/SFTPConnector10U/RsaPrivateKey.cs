/*
 * Encodes and decodes a tag-48 sequence of a Version element, eight raw elements (Modulus through
 * Coefficient), and an optional OtherPrimes list. WriteTo emits OtherPrimes only when that list
 * accepts input. DecodeContent turns the flag on only when the byte after Coefficient is 48.
 * IsDirty records that this look-ahead has already run, so the object carries state from one
 * decode to the next.
 */
using System;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class RsaPrivateKey : AsnElement
	{
		internal PreAuthenticationHelper Version;

		internal AsnRawElement Modulus;

		internal AsnRawElement PublicExponent;

		internal AsnRawElement PrivateExponent;

		internal AsnRawElement Prime1;

		internal AsnRawElement Prime2;

		internal AsnRawElement Exponent1;

		internal AsnRawElement Exponent2;

		internal AsnRawElement Coefficient;

		internal OtherPrimeInfos OtherPrimes;

		public RsaPrivateKey()
		{
			this.Version = new PreAuthenticationHelper();
			this.Modulus = new AsnRawElement();
			this.PublicExponent = new AsnRawElement();
			this.PrivateExponent = new AsnRawElement();
			this.Prime1 = new AsnRawElement();
			this.Prime2 = new AsnRawElement();
			this.Exponent1 = new AsnRawElement();
			this.Exponent2 = new AsnRawElement();
			this.Coefficient = new AsnRawElement();
			this.OtherPrimes = new OtherPrimeInfos();
			// Clearing IsDirty lets the first DecodeContent run the OtherPrimes look-ahead.
			base.IsDirty = false;
			this.Tag = 48;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Version.WriteTo(content);
			this.Modulus.WriteTo(content);
			this.PublicExponent.WriteTo(content);
			this.PrivateExponent.WriteTo(content);
			this.Prime1.WriteTo(content);
			this.Prime2.WriteTo(content);
			this.Exponent1.WriteTo(content);
			this.Exponent2.WriteTo(content);
			this.Coefficient.WriteTo(content);
			// OtherPrimes is left out entirely unless its accepts-input flag is set;
			// DetectOtherPrimes sets that flag while decoding.
			bool skip = !this.OtherPrimes.GetAcceptsInput();
			if (!skip)
			{
				// Written with its own SEQUENCE tag 48.
				this.OtherPrimes.SetTag(48);
				this.OtherPrimes.WriteTo(content);
			}
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Version.Decode(data, offset);
			int result;
			bool flag = this.Version.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Modulus.Decode(data, offset);
				flag = this.Modulus.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					offset = this.PublicExponent.Decode(data, offset);
					flag = this.PublicExponent.IsComplete;
					if (!flag)
					{
						result = offset;
					}
					else
					{
						offset = this.PrivateExponent.Decode(data, offset);
						flag = this.PrivateExponent.IsComplete;
						if (!flag)
						{
							result = offset;
						}
						else
						{
							offset = this.Prime1.Decode(data, offset);
							flag = this.Prime1.IsComplete;
							if (!flag)
							{
								result = offset;
							}
							else
							{
								offset = this.Prime2.Decode(data, offset);
								flag = this.Prime2.IsComplete;
								if (!flag)
								{
									result = offset;
								}
								else
								{
									offset = this.Exponent1.Decode(data, offset);
									flag = this.Exponent1.IsComplete;
									if (!flag)
									{
										result = offset;
									}
									else
									{
										offset = this.Exponent2.Decode(data, offset);
										flag = this.Exponent2.IsComplete;
										if (!flag)
										{
											result = offset;
										}
										else
										{
											offset = this.Coefficient.Decode(data, offset);
											flag = this.Coefficient.IsComplete;
											if (!flag)
											{
												result = offset;
											}
											else
											{
												// The look-ahead runs at most once per instance.
												// After it, IsDirty stays true, so later decodes
												// reuse whatever OtherPrimes flag the first one
												// left.
												flag = base.IsDirty;
												if (!flag)
												{
													// If Coefficient ended at or past the end of the
													// array, there is no byte left to peek at. Decoding
													// finishes here without touching OtherPrimes or
													// IsDirty.
													flag = offset < data.Length;
													if (!flag)
													{
														return this.DecodeEndOfContent(data, offset);
													}
													this.DetectOtherPrimes(data, offset);
												}
												// Example: with bytes left and the next byte 48,
												// DetectOtherPrimes sets the flag and OtherPrimes is
												// decoded from that offset. With any other byte the
												// flag keeps its earlier value. If that value is
												// false, only the end-of-content step runs.
												flag = !this.OtherPrimes.GetAcceptsInput();
												if (!flag)
												{
													offset = this.OtherPrimes.Decode(data, offset);
												}
												offset = this.DecodeEndOfContent(data, offset);
												result = offset;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Peeks at one byte at offset without advancing it. A value of 48 switches OtherPrimes on.
		/// Either way IsDirty is set, so the peek is not repeated.
		/// </summary>
		private void DetectOtherPrimes(byte[] data, int offset)
		{
			bool notSequence = !(base.ReadByteAt(data, offset) == 48);
			if (!notSequence)
			{
				this.OtherPrimes.SetAcceptsInput(true);
			}
			base.IsDirty = true;
		}
	}
}
