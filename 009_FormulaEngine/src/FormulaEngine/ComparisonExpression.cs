/*
 * Decides how one binary comparison is written to SQL and, when both sides are literals, folds it
 * to a boxed bool. AppendTo writes the left side, either a FunctionCall or a ColumnSpec, then the
 * operator and the right operand. Evaluate picks a comparison family from the operand kinds and
 * converts both sides. A side of another kind becomes the NoResult sentinel. If any step gives
 * NoResult or throws, Evaluate returns the expression itself, so callers receive either a bool or
 * a Condition.
 */
using System;
using System.Text;

namespace FormulaEngine
{
	internal class ComparisonExpression : Condition
	{
		/// <summary>
		/// When set, AppendLeft writes this call's SQL in place of Left. Left then holds an empty
		/// identifier, so Evaluate never folds such a comparison.
		/// </summary>
		public FunctionCall Function;
		public ColumnSpec Left;
		public string Operator;
		public ColumnSpec Right;

		public ComparisonExpression()
		{
			// Left is an empty identifier rather than null. Because an Identifier is not a
			// constant, Evaluate stops at the Left test and never reads the still-null Right.
			this.Left = new ColumnSpec(string.Empty, ValueKind.Identifier);
		}

		public ComparisonExpression(ColumnSpec left, string op, ColumnSpec right)
		{
			this.Left = left;
			this.Operator = op;
			this.Right = right;
		}

		/// <summary>
		/// Builds a comparison whose left side is a function call. The chained constructor fills
		/// Left with an empty identifier for the same reason as the default constructor.
		/// </summary>
		public ComparisonExpression(FunctionCall function, string op, ColumnSpec right) : this(new ColumnSpec(string.Empty, ValueKind.Identifier), op, right)
		{
			this.Function = function;
		}

		/// <summary>
		/// Marks "cannot fold". It is distinct from null and from a boxed false, so a comparison
		/// whose true result is false is not mistaken for a failure.
		/// </summary>
		private static object NoResult = new object();

		public override bool IsSimple()
		{
			return true;
		}

		/// <summary>
		/// Function is copied too, so a clone of a function comparison keeps its left-hand call.
		/// </summary>
		public override Condition Clone()
		{
			ComparisonExpression clone = new ComparisonExpression(this.Left, this.Operator, this.Right);
			clone.Function = this.Function;
			return clone;
		}

		public override void AppendTo(StringBuilder builder, SqlNameFormatter formatter)
		{
			builder.Append("(");
			this.AppendLeft(builder, formatter);
			// With no operator, only the left side is written, for example "(col)".
			if (this.Operator != null && this.Operator.Length > 0)
			{
				// The upper-casing affects the output only. The Compare methods match the operator
				// text exactly as it is stored.
				builder.Append(" ").Append(this.Operator.ToUpper()).Append(" ");
				this.AppendOperand(builder, this.Right, formatter);
			}
			builder.Append(")");
		}

		private void AppendLeft(StringBuilder builder, SqlNameFormatter formatter)
		{
			if (this.Function != null)
			{
				builder.Append(this.Function.ToSql());
			}
			else
			{
				if (this.Left.IsParameter())
				{
					builder.Append(this.Left.FormatParameter(formatter));
				}
				else
				{
					builder.Append(SqlTokenizer.FormatToken(this.Left, formatter));
				}
			}
		}

		private void AppendOperand(StringBuilder builder, ColumnSpec operand, SqlNameFormatter formatter)
		{
			if (operand.IsParameter())
			{
				builder.Append(operand.FormatParameter(formatter));
			}
			else
			{
				builder.Append(SqlTokenizer.FormatToken(operand, formatter));
			}
		}

		public override object Evaluate()
		{
			if (this.IsConstant(this.Left) && this.IsConstant(this.Right))
			{
				object object1 = NoResult;
				try
				{
					// Number takes priority over Boolean and String: if either side is a number,
					// both sides go through ToNumber and a non-number side becomes NoResult. For
					// example, 5 > 'a' stays unfolded, while 5 IS NULL folds to false.
					if (this.Left.Kind == ValueKind.Number || this.Right.Kind == ValueKind.Number)
					{
						object1 = this.CompareNumbers(this.ToNumber(this.Left), this.ToNumber(this.Right), this.Operator);
					}
					else if (this.Left.Kind == ValueKind.Boolean || this.Right.Kind == ValueKind.Boolean)
					{
						object1 = this.CompareBooleans(this.ToBoolean(this.Left), this.ToBoolean(this.Right), this.Operator);
					}
					else if (this.Left.Kind == ValueKind.String || this.Right.Kind == ValueKind.String)
					{
						object1 = this.CompareStrings(this.ToText(this.Left), this.ToText(this.Right), this.Operator);
					}
				}
				catch (Exception)
				{
				}
				// A parse error, such as a FormatException from Double.Parse, is swallowed above
				// and leaves NoResult. A malformed literal therefore just leaves the comparison
				// unfolded.
				if (object1 != NoResult)
				{
					return object1;
				}
			}
			return this;
		}

		private object ToNumber(ColumnSpec value)
		{
			if (value.Kind == ValueKind.Number)
			{
				// Parsing uses the invariant culture, so "1.5" reads the same whatever the current
				// culture is.
				return System.Double.Parse(value.Text, System.Globalization.CultureInfo.InvariantCulture);
			}
			return NoResult;
		}

		private object ToBoolean(ColumnSpec value)
		{
			if (value.Kind == ValueKind.Boolean)
			{
				return bool.Parse(value.Text);
			}
			return NoResult;
		}

		private object ToText(ColumnSpec value)
		{
			if (value.Kind == ValueKind.String)
			{
				return value.Text;
			}
			return NoResult;
		}

		private bool IsConstant(ColumnSpec value)
		{
			// Null counts as a constant, so IS and IS NOT against NULL can still fold.
			return value.Kind == ValueKind.Number || value.Kind == ValueKind.Boolean || value.Kind == ValueKind.String || value.Kind == ValueKind.Null;
		}

		private object CompareNumbers(object left, object right, string op)
		{
			// IS and IS NOT are tested before the NoResult check. A NULL side (NoResult) therefore
			// compares unequal to any parsed number: 5 IS NOT NULL gives true.
			if (op.Equals("IS"))
			{
				return left.Equals(right);
			}
			if (op.Equals("IS NOT"))
			{
				return !left.Equals(right);
			}
			if (object.Equals(left, NoResult) || right == NoResult)
			{
				return NoResult;
			}
			double double1 = (System.Double)left;
			double double2 = (System.Double)right;
			// = compares the boxed doubles with Equals, so "1" and "1.0" are equal once parsed.
			if (op.Equals("="))
			{
				return left.Equals(right);
			}
			if (op.Equals("!="))
			{
				return !left.Equals(right);
			}
			if (op.Equals(">"))
			{
				return double1 > double2;
			}
			if (op.Equals("<"))
			{
				return double1 < double2;
			}
			if (op.Equals(">="))
			{
				return double1 >= double2;
			}
			if (op.Equals("<="))
			{
				return double1 <= double2;
			}
			// An operator not listed here, such as LIKE, leaves the comparison unfolded.
			return NoResult;
		}

		private object CompareBooleans(object left, object right, string op)
		{
			if (op.Equals("IS"))
			{
				return left.Equals(right);
			}
			if (op.Equals("IS NOT"))
			{
				return !left.Equals(right);
			}
			if (object.Equals(left, NoResult) || right == NoResult)
			{
				return NoResult;
			}
			if (op.Equals("="))
			{
				return left.Equals(right);
			}
			if (op.Equals("!="))
			{
				return !left.Equals(right);
			}
			return NoResult;
		}

		private object CompareStrings(object left, object right, string op)
		{
			// A String operand whose Text is null folds to false for every operator.
			if (left == null || right == null)
			{
				return false;
			}
			if (Object.Equals(op, "IS"))
			{
				return left.Equals(right);
			}
			if (Object.Equals(op, "IS NOT"))
			{
				return !left.Equals(right);
			}
			if (Object.Equals(left, NoResult) || Object.Equals(right, NoResult))
			{
				return NoResult;
			}
			string object1 = left.ToString();
			string object2 = right.ToString();
			if (Object.Equals(op, "="))
			{
				return left.Equals(right);
			}
			if (Object.Equals(op, "!="))
			{
				return !left.Equals(right);
			}
			if (Object.Equals(op, ">"))
			{
				// String.CompareTo orders text by the current culture, not by ordinal character
				// codes.
				return object1.CompareTo(object2) > 0;
			}
			if (Object.Equals(op, "<"))
			{
				return object1.CompareTo(object2) < 0;
			}
			if (Object.Equals(op, ">="))
			{
				return object1.CompareTo(object2) >= 0;
			}
			if (Object.Equals(op, "<="))
			{
				return object1.CompareTo(object2) <= 0;
			}
			return NoResult;
		}
	}
}
