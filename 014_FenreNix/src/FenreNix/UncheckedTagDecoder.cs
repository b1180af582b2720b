using System;
using FenreNix;


namespace FenreNix
{
	sealed class UncheckedTagDecoder : AsnElement
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public UncheckedTagDecoder()
		{
			// Tag validation is off; the decoded tag is instead taken over from the input, so any
			// type is accepted.
			this.ValidateTag = false;
		}

		public override void DecodeFrom(BerCodec codec)
		{
			base.DecodeFrom(codec);
			this.ReadTagFrom(codec);
		}

		internal static double Power(double value, double exponent, char check1, int check2)
		{
			return Math.Pow(value, exponent);
		}
	}
}
