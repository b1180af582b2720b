/*
 * Evaluates a two-operand expression node. Both child nodes are evaluated against the same
 * argument array, and an integer operation code then picks one numeric or text operation to
 * combine them. The first constructor child is stored in right and the second in operand, and the
 * operations read the second as the left side, so code 42 computes second minus first. Comparisons
 * and logical operations return 1 or 0 and arithmetic returns a double. An unknown code or
 * unusable input returns the string "#Error!".
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

using MelmeTro.FeedFormatters;
using MelmeTro.ItemFormatters;

namespace Formattersu
{
	sealed class BinaryNode : ExpressionNode
	{
		/// <summary>
		/// Selects the case in EvaluateText and EvaluateNumbers; a code that matches no case gives
		/// "#Error!".
		/// </summary>
		private int operation;

		/// <summary>
		/// e1 goes to right and e2 to operand. With e1 = 2 and e2 = 10, code 42 gives 10 - 2 = 8
		/// and code 32 gives 10 / 2 = 5.
		/// </summary>
		public BinaryNode(int i, ExpressionNode e1, ExpressionNode e2, int l) : base(l)
		{
			this.operation = i;
			right = e1;
			operand = e2;
		}

		override protected internal object Evaluate(string[] aval)
		{
			// Both children are evaluated, right first, before any type check, so an exception
			// from either child propagates from here.
			object vo = this.right.Evaluate(aval);
			object vx = this.operand.Evaluate(aval);

			// Mixed or text values never reach the numeric switch. Unless HasValueFlag() is true,
			// they give "#Error!" outright.
			if (!IsNumber(vo) || !IsNumber(vx))
			{
				if (!HasValueFlag())
				{
					return "#Error!";
				}
				else
				{
					// Numeric sides are rendered with FormatDouble so that a number can be joined
					// with or compared against text.
					return this.EvaluateText((IsNumber(vo) ? FormatterUtil.FormatDouble(ToDouble(vo)) : vo.ToString()), (IsNumber(vx) ? FormatterUtil.FormatDouble(ToDouble(vx)) : vx.ToString()));
				}
			}
			else
			{
				return EvaluateNumbers(ToDouble(vo), ToDouble(vx));
			}
		}

		#region Common

		/// <summary>
		/// sox comes from the first child and soV from the second, so soV is the left side: code 41
		/// puts the second child's text first.
		/// </summary>
		private object EvaluateText(string sox,string soV)
		{
			switch (this.operation)
			{
				case 41:
					return soV + sox;
				// Codes 51 to 54 map the result of CompareValues(soV, sox) to 1 or 0 in the same
				// order as the numeric cases compare vx with vo: less, less-or-equal,
				// greater-or-equal, greater.
				case 51:
					return MelmeTro.Formatters.Comparer.CompareValues<string, string>(soV, sox, '\u001C', '\u001E') < 0 ? 1 : 0;
				case 52:
					return MelmeTro.Formatters.Comparer.CompareValues<string, string>(soV, sox, '?', '=') > 0 ? 0 : 1;
				case 53:
					return MelmeTro.Formatters.Comparer.CompareValues<string, string>(soV, sox, '\u0001', '\u0003') < 0 ? 0 : 1;
				case 54:
					return MelmeTro.Formatters.Comparer.CompareValues<string, string>(soV, sox, '\u0277', '\u0275') > 0 ? 1 : 0;
				case 61:
					return MelmeTro.Formatters.base64decode.AreEqual<string, string>(soV, sox, 898, 1008) ? 1 : 0;
				case 62:
					return MelmeTro.Formatters.base64decode.AreEqual<string, string>(soV, sox, 801, 851) ? 0 : 1;
				case 63:
					return WildcardMatcher.IsWildcardMatch(soV, sox) ? 1 : 0;
				case 64:
					// sox is the regex pattern matched against soV. An invalid pattern makes the
					// Regex constructor throw ArgumentException, which is not caught here.
					return MelmeTro.ItemFormatters.itemlinechart.IsMatchSuccess<Group>(MelmeTro.FeedFormatters.googlelinechart.MatchPattern<string, Regex>(new Regex(sox), soV, 909, '\u0389'), 703, '\u02EA') ? 1 : 0;
				case 101:
					// If ParseBool throws, non-emptiness stands in for truth: code 101 needs both
					// sides non-empty and code 111 needs either side non-empty.
					try
					{
						return FormatterUtil.ParseBool(soV, false) && FormatterUtil.ParseBool(sox, false) ? 1 : 0;
					}
					catch (Exception e)
					{
						return FormatterUtil.IsNullOrEmpty(soV) || FormatterUtil.IsNullOrEmpty(sox) ? 0 : 1;
					}
				case 111:
					try
					{
						return FormatterUtil.ParseBool(soV, false) || FormatterUtil.ParseBool(sox, false) ? 1 : 0;
					}
					catch (Exception e)
					{
						return FormatterUtil.IsNullOrEmpty(soV) && FormatterUtil.IsNullOrEmpty(sox) ? 0 : 1;
					}
			}

			return "#Error!";
		}

		private object EvaluateNumbers(double vo,double vx)
		{
			switch (this.operation)
			{
				case 21:
					return MelmeTro.Formatters.googleqrcode.ComputePower(vx, vo, 571, 602);
				case 31:
					return vx * vo;
				case 32:
					// Double division does not throw on a zero divisor: 5 / 0 yields infinity and
					// 5 % 0 yields NaN.
					return vx / vo;
				case 33:
					return vx % vo;
				case 34:
					// The cast truncates toward zero, so 7 / 2 = 3.5 gives 3 and -7 / 2 gives -3.
					return (int)(vx / vo); // INTDIV
				case 41:
					return vx + vo;
				case 42:
					return vx - vo;
				case 51:
					return vx < vo ? 1 : 0;
				case 52:
					return vx <= vo ? 1 : 0;
				case 53:
					return vx >= vo ? 1 : 0;
				case 54:
					return vx > vo ? 1 : 0;
				case 61:
					return vx == vo ? 1 : 0;
				case 62:
					return vx != vo ? 1 : 0;
				case 71:
					// Bitwise cases truncate both sides to int first, so 6.9 & 3.2 becomes 6 & 3 =
					// 2.
					int lx = (int)vo;
					int rx = (int)vx;
					return rx & lx; // BAND
				case 81:
					lx = (int)vo;
					rx = (int)vx;
					return rx ^ lx; // BXOR
				case 91:
					lx = (int)vo;
					rx = (int)vx;
					return rx | lx; // BOR
				case 101:
					// Only strictly positive values count as true, so -1 AND 5 gives 0 and -1 OR 0
					// gives 0.
					return (vx > 0 && vo > 0) ? 1 : 0; // AND
				case 111:
					return (vx > 0 || vo > 0) ? 1 : 0; // OR
			}

			return "#Error!";
		}

		#endregion

		public override int GetPosition()
		{
			// Reports the position of the second child, which is held in operand.
			return operand.GetPosition();
		}

		internal static char[] ToCharArray<T0>(T0 encoding, byte[] bytes, int index, int count, char key, short check) where T0 : Encoding
		{
			return encoding.GetChars(bytes, index, count);
		}

		/// <summary>
		/// value must be a string at runtime; any other type fails the cast with
		/// InvalidCastException.
		/// </summary>
		internal static string TrimString<T0>(T0 value, char key, int check) where T0 : class
		{
			return ((string)(object)value).Trim();
		}
	}
}
