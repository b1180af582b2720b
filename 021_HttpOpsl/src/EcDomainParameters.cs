/*
 * Bundles a curve, its generator point, order n and cofactor h, checked once in the constructor. A
 * null curve, generator or order throws NullReferenceException, and an order whose t() is not 1,
 * or a cofactor of 0 or less, throws ArgumentException. Curve and generator share one pair field.
 * LookupTable is a static byte table that state loops elsewhere read and write.
 */
using System;

namespace HttpOpsl
{
	internal sealed class EcDomainParameters
	{
		private CertificateSequenceEncoder.EncodedPair curveAndGenerator;
		private BigNumber order;
		private int cofactor;
		internal static byte[] LookupTable;

		public EcDomainParameters(EcFieldParams curve, AffinePoint g, BigNumber n, int h)
		{
			curveAndGenerator.Header = null;
			curveAndGenerator.Body = null;
			order = null;
			cofactor = 0;

			if (curve == null)
			{
				throw new System.NullReferenceException("Curve is null");
			}

			if (g == null)
			{
				throw new System.NullReferenceException("G is null");
			}

			if (n == null)
			{
				throw new System.NullReferenceException("N is null");
			}

			if (n.t() != 1)
			{
				throw new System.ArgumentException("N is not positive");
			}

			if (h <= 0)
			{
				throw new System.ArgumentException("H is not positive");
			}

			curveAndGenerator.Header = curve;
			curveAndGenerator.Body = g;
			order = n;
			cofactor = h;
		}

		public EcFieldParams GetCurve()
		{
			return curveAndGenerator.Header;
		}

		public AffinePoint GetGenerator()
		{
			return curveAndGenerator.Body;
		}

		public BigNumber GetOrder()
		{
			return order;
		}
	}
}
