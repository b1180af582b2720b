/*
 * Rounds or truncates a number string to a given number of decimal places. The input is first
 * rounded to its own written precision, then rounded half away from zero or floored according to
 * the length argument. The result is printed with as many decimals as the input had. For example,
 * "12.75" with length 1 gives 12.8, printed as "12.80", and with a nonzero third argument gives
 * Floor(127.5)/10 = 12.7, printed as "12.70".
 */
using System;
using System.Windows.Forms;
using FormulaEngine;



namespace MelmeTro.Formatters
{
	public class round2 : function, RSBFormatter
	{
		public string Info()
		{
			string sXML = @"<mirorel:info title='ROUND ( numeric_expression , length [ ,function ] )' desc='Returns a numeric value, rounded to the specified length or precision.'>"+FSQLMATH+@"<input name='numeric_expression' desc='An expression of a number.' required='true' /><input name='length' desc='The precision to which numeric_expression is to be rounded.' required='true' /><input name='function' desc='Optional type of operation to perform. When function is omitted or has a value of 0 (default), numeric_expression is rounded. When a value other than 0 is specified, numeric_expression is truncated.' /><output desc='The absolute (positive) value of the specified numeric expression.' xs:type='double'/></mirorel:info>";
            return sXML;
		}

		public override string Format(string[] param)
		{
			// Takes two or three arguments: the value, the length, and an optional mode.
			if (param.Length < 2)
				throw new RSBException("ROUND", "Formatter accepts at least 2 valued parameter.");
			if (param.Length > 3)
				throw new RSBException("ROUND", "Formatter accepts at most 3 valued parameter.");




			// Getting the precision of the decimals
			int iDecPosition = param[0].IndexOf('.');
			int iPrecision = 0;
			if (iDecPosition > -1)
			{
				iPrecision = param[0].Substring(iDecPosition + 1).Length;
			}

			// Getting the first argument
			double[] pDouble = new double[1];
			if (!NumericHelper.TryParseDouble(param[0], pDouble))
			{
				NumericHelper.ThrowCastToNumber("ROUND", param[0]);
			}

			// Getting the length argument
			int[] pInt = new int[1];
			if (!NumericHelper.TryParseInt(param[1], pInt))
			{
				NumericHelper.ThrowCastToInt("ROUND", param[1]);
			}

			// function parametr
			Boolean bTruncate = false;
			int[] piFunc = new int[1];
			if (param.Length > 2)
			{
				if (!NumericHelper.TryParseInt(param[2], piFunc))
				{
					NumericHelper.ThrowCastToInt("ROUND", param[2]);
				}

				// Any nonzero mode truncates, and 0 or an absent mode rounds.
				if (piFunc[0] != 0) bTruncate = true;
			}


			// Rounding first to the input's own precision evens out binary noise before the length
			// is applied.
			double result = NumericHelper.RoundToPlaces(iPrecision, pDouble[0]);
			if (bTruncate)
			{
				// Truncation uses Math.Floor on the scaled value.
				result = NumericHelper.FloorToPlaces(pInt[0], result);
			}
			else
			{
				// A negative length rounds to the left of the point. For example, length -1 turns
				// 57 into 60.
				result = NumericHelper.RoundToPlaces(pInt[0], result);
			}



			// "#" prints no integer digit below one in magnitude, so such values switch to "0" to keep a digit.
			string sFormat = "#";

			if (Math.Abs(result) < 1) sFormat = "0";

			// Adds one "0" per input decimal, built with replicate. So 3 input decimals with a
			// magnitude below 1 give "0.000".
			if (iPrecision > 0)
			{
				sFormat += "." + (new replicate().Format("0", iPrecision + ""));
			}

			// Formats with the current culture, so the decimal separator in the output follows
			// that culture.
			return result.ToString(sFormat);

		}
	}
}
