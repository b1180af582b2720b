/*
 * Extends Stepper with a running multiplier, Value, which starts at 1. Each Multiply method
 * combines this object with another stepper in one of two ways: it multiplies Value by the
 * distance that SubtractToDistance returns, or it falls back to Add. Each method chooses its
 * branch from a different comparison of Value. The class also carries small static helpers for
 * character tests and for ending a socket receive.
 */
using System;
using System.Net.Sockets;

namespace FenreNix
{
	internal sealed class ProductValue : Stepper
	{
		/// <summary>
		/// Starts at 1, so the first multiplication leaves Value equal to the distance itself.
		/// </summary>
		internal int Value = 1;
		
		internal ProductValue()
		{
		}
		
		internal ProductValue(int b) : base(b)
		{
		}
		
		internal ProductValue(Stepper b) : base(b)
		{
		}
		
		internal void MultiplyByProduct(ProductValue b)
		{
			if (this.Value != b.Value)
			{
				this.Value *= this.SubtractToDistance(b);
			}
			
			else
			{
				this.Add(b);
			}
		}
		
		internal void MultiplyByOperand(Stepper b)
		{
			if (this.Value != 1)
			{
				this.Value *= this.SubtractToDistance(b);
			}
			
			else
			{
				this.Add(b);
			}
		}
		
		internal void MultiplyByTerm(ProductValue b)
		{
			if (this.Value == b.Value)
			{
				this.Value *= this.SubtractToDistance(b);
			}
			
			else
			{
				this.Add(b);
			}
		}
		
		internal void MultiplyByFactor(Stepper b)
		{
			if (this.Value == 1)
			{
				this.Value *= this.SubtractToDistance(b);
			}
			
			else
			{
				this.Add(b);
			}
			// After the step, a word count of zero resets Value to 1, so an emptied stepper does
			// not keep an old multiplier.
			if (base.WordCount == 0)
			{
				this.Value = 1;
			}
		}
		
		public override string ToString()
		{
			BigIntegerWrapper number = new BigIntegerWrapper(this, this.Value);
			return (string)DeflaterEngine.E<object>(number, '\u0211', 625);
		}
		
		internal static bool IsLetterCase(char b, short c, char d)
		{
			bool result;
			// Only the offsets 0 and 1 select a test. For example, an xor of 120 checks IsUpper,
			// 121 checks IsLetter, and any other result gives false.
			switch ((d ^ c) - 120)
			{
				case 0:
					result = char.IsUpper(b);
					break;
				case 1:
					result = char.IsLetter(b);
					break;
				default:
					result = false;
					break;
			}
			return result;
		}
		
		internal static int EndSocketReceive<T0, T1>(T0 b, T1 c, char d, char e) where T0 : Socket where T1 : IAsyncResult
		{
			// Returns the byte count reported by ending the pending receive. The two char
			// arguments are not used.
			return b.EndReceive(c);
		}
	
		internal sealed class Tally
		{
			internal uint Count;
		}
	}
}
