using System;
using FenreNix;


namespace FenreNix
{
	sealed class UncheckedTagDecoder : AsnElement
	{
		/// <summary>
		/// Constructor
		/// </summary>
		// Whether the part is present, and its contents, by the names its callers use.
		internal bool qk { get { return DefiniteLength; } }
		internal byte[] k { get { return Contents; } }
		internal int I { get { return Tag; } }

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
