/*
 * Converts a number string from one radix to another using the digit alphabet in mask. Format
 * takes the output radix from the first parameter and the input radix from the optional second,
 * parses the input into a long with InputToDecimal, then renders it with DecimalToOutput; failures
 * inside that step are rethrown as RSBException.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MelmeTro;

namespace MelmeTro.Formatters
{
	public class toradix: SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// A character's index is its digit value: 0-9, then uppercase, then lowercase letters.
		/// </summary>
		static string mask = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

		public string Info()
		{
			string ret = "<rsb:info title='[rss:attr | \" + Utilities.getClassName(this) + \"([outputformat][, inputformat])]' desc='Convert and radix base number to any other radix base number(between 2 and 62).'><input name='inputformat' desc=''/><input name='outputformat' desc=''/><output desc=''/></rsb:info>";
			return ret;
		}

		public override string Format(string aval, string[] param)
		{
			int outRadix, inputRadix;
			long decimalValue;
			string ret;
			// This check sits outside the try, so its message reaches the caller unwrapped.
			if(param.Length < 1)
				throw new RSBException(this.GetType().Name, "You must set at least one parameter.");
			try
			{
				outRadix = core.Utilities.GetInt(param[0]);
				// With no second parameter, the input is read as decimal.
				inputRadix = param.Length > 1 ? core.Utilities.GetInt(param[1]) : 10;
				decimalValue = InputToDecimal(aval, inputRadix);
				ret = DecimalToOutput(decimalValue, outRadix);
			}
			catch(System.Exception ex)
			{
				throw new RSBException(this.GetType().Name, core.Utilities.GetExceptionMessage(ex));
			}
			return ret;
		}

		public static string DecimalToOutput(long number, int N)
		{
			long value = number;
			Stack<string> stack = new Stack<string>();
			StringBuilder sb = new StringBuilder(0);
			if(N < 2)
				throw new ArgumentException("Output radix must be at least 2.");
			// Digits come out least significant first and the stack reverses them; 255 in base 16
			// pushes 'F' (255%16=15), then 'F' again, giving "FF".
			while(value != 0)
			{
				stack.Push(mask[(int)(value % N)] + "");
				value /= N;
			}
			while(stack.Count > 0)
			{
				sb.Append(stack.Pop());
			}
			// Zero skips the loop, so "0" is returned explicitly.
			string ret = sb.Length == 0 ? "0" : sb.ToString();
			return ret;
		}

		public static long InputToDecimal(string number, int N)
		{
			char[] caInput = number.ToCharArray();
			int len = caInput.Length;
			long value = 0;
			// Non-decimal input is summed from the rightmost digit, with xp holding N to that
			// digit's power; an empty string gives 0.
			if(N != 10)
			{			
				long xp = 1;
				int i;
				int readval;
				for(i = len - 1; i >= 0; i--)
				{
					// Lookup is case-sensitive above base 36: 'A' is 10 and 'a' is 36; up to base 36
					// 'a' is read as 'A'. For example, "FF" in base 16 is 15*1 + 15*16 = 255.
					readval = mask.IndexOf(N <= 36 ? Char.ToUpperInvariant(caInput[i]) : caInput[i]);
					// Rejects characters outside mask and digits too large for the radix, such as
					// '9' in base 8.
					if(readval < 0 || readval >= N)
						throw new FormatException("Invalid digit '" + caInput[i] + "' for radix " + N + ".");
					value += readval * xp;
					xp *= N;
				}
			}
			else
			{
				value = core.Utilities.GetValueAsLong(number, 0);
			}
			return value;
		}
	}
}
