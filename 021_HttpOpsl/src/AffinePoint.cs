/*
 * Represents an elliptic-curve point by its affine x and y, with x in its own field and y in a
 * RoundState's RoundKeys. The public constructor throws on a null coordinate, so the shared
 * Infinity, built by the private constructor, is the only instance with null coordinates. Equals
 * and GetHashCode test for Infinity by reference before they touch coordinates.
 */
using System;

namespace HttpOpsl
{
	internal sealed class AffinePoint
	{
		public static readonly AffinePoint Infinity = new AffinePoint();
		private BigNumber affineX;
		private XxteaCore.RoundState affineY;

		private AffinePoint()
		{
			affineY = new XxteaCore.RoundState();
			affineX = null;
			affineY.RoundKeys = null;
		}

		public AffinePoint(BigNumber x, BigNumber y)
		{
			affineY = new XxteaCore.RoundState();
			affineX = null;
			affineY.RoundKeys = null;
			if (x == null || y == null)
			{
				throw new System.NullReferenceException("Affine coordinate x or y is null");
			}
			affineX = x;
			affineY.RoundKeys = y;
		}

		public BigNumber GetX()
		{
			return affineX;
		}

		public BigNumber GetY()
		{
			return affineY.RoundKeys;
		}

		public override bool Equals(object a)
		{
			if ((null) == a)
			{
				return false;
			}
			if (this == a)
			{
				return true;
			}

			// Infinity equals only itself, and the reference test above has already returned for
			// that case.
			if (this == AffinePoint.Infinity)
			{
				return false;
			}

			if (!(a is AffinePoint))
			{
				return false;
			}

			bool rv = SequenceCodec.CompareValues(affineX, ((AffinePoint)a).affineX, 149, 202) && affineY.RoundKeys.Equals(((AffinePoint)a).affineY.RoundKeys);
			return rv;
		}

		public override int GetHashCode()
		{
			if (this == AffinePoint.Infinity)
			{
				return 0;
			}
			int rv = (HashHelper2.L(affineX, 98, '\u0006')) << ((5) + HashHelper2.L(affineY.RoundKeys, 563, '\u0257'));

			return rv;
		}
	}
}
