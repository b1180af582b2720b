/*
 * Extends PrimalityTester with an integer factor starting at 1. Three methods compare factors and
 * either call v with the operand or multiply factor by U of it. ToString wraps this object and
 * factor in a BigNum and returns that object's text.
 */
using System;
using System.Security.Cryptography;

namespace SmtpOpsu
{
	// Numerics helper
	internal sealed class ScaleFactor : PrimalityTester
	{
		internal int factor = 1;

		internal ScaleFactor()
		{
		}

		internal ScaleFactor(int capacity)
			: base(capacity)
		{
		}

		/// <summary>
		/// Equal factors call v with the sibling; different ones multiply factor by U(a).
		/// </summary>
		internal void ScaleBySibling(ScaleFactor a)
		{
			if (this.factor == a.factor)
			{
				this.v(a);
			}
			else
			{
				this.factor *= U(a);
			}
		}

		/// <summary>
		/// Only a factor still at 1 calls v; any other factor is multiplied by U(a).
		/// </summary>
		internal void ScaleByOperand(PrimalityTester a)
		{
			if (this.factor == 1)
			{
				this.v(a);
			}
			else
			{
				this.factor *= U(a);
			}
		}

		/// <summary>
		/// The reverse of ScaleBySibling: equal factors multiply, different ones call v.
		/// </summary>
		internal void ScaleByPeer(ScaleFactor a)
		{
			if (this.factor == a.factor)
			{
				this.factor *= U(a);
			}
			else
			{
				this.v(a);
			}
		}

		public override string ToString()
		{
			BigNum b = new BigNum((PrimalityTester)this, this.factor);
			return BagEntry.FormatValue<object>(b, 9, 12);
		}

		internal static void ApplyKey<T0>(T0 a, byte[] d, char e, int h) where T0 : KeyedHashAlgorithm
		{
			a.Key = d;
		}

		internal static string TrimText<T0>(T0 a, char[] d, char e, char h) where T0 : class
		{
			return (a as string).Trim(d);
		}

		internal sealed class CodecOptions
		{
			internal byte[] Buffer;
			internal string Label;
			internal int Offset;
			internal int Length;
			internal bool IsComplete;
			internal string Name;
			internal StreamWrapper2 Owner;
			internal bool IsReady;
			internal bool IsClosed;
			internal long Timestamp;
			internal int Count;
			internal int Position;
			internal bool IsValid;
			internal bool IsCancelled;
			internal IProgressListener Parent;
			internal bool IsDirty;

			internal CodecOptions()
			{
			}
		}
	}
}
