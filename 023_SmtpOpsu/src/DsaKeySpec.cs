/*
 * Holds four big-number values behind IKeyParameters, each returned unchanged by its accessor; the
 * first and fourth share a PrimePair struct, while the second and third have their own fields.
 */
using System.Text;

namespace SmtpOpsu
{
	internal sealed class DsaKeySpec : IKeyParameters
	{
		public DsaKeySpec(BigNum first, BigNum second, BigNum third, BigNum fourth)
		{
			this.pair.firstPart = null;
			this.second = null;
			this.third = null;
			this.pair.secondPart = null;
			this.pair.firstPart = first;
			this.second = second;
			this.third = third;
			this.pair.secondPart = fourth;
		}

		public BigNum FirstValue()
		{
			return this.pair.firstPart as BigNum;
		}

		public BigNum SecondValue()
		{
			return this.second as BigNum;
		}

		public BigNum ThirdValue()
		{
			return this.third as BigNum;
		}

		public BigNum FourthValue()
		{
			return this.pair.secondPart as BigNum;
		}

		/// <summary>
		/// Both arguments are ignored; the result is always UTF-8.
		/// </summary>
		internal static Encoding GetEncoding(short seed, char key)
		{
			return Encoding.UTF8;
		}

		private BigNum second;

		private BigNum third;

		private RsaKeySpec.PrimePair pair;
	}
}
