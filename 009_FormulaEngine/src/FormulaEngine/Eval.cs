using System;

namespace FormulaEngine
{
	internal abstract class ScalarFunction:FunctionBase
	{
		public abstract object Evaluate(object[] args, FeatureFlags flags);

	  protected ScalarFunction()
	  {
	  }

		public static ScalarFunction UnaryMinus = new UnaryMinusOperator();
		public static ScalarFunction UnaryPlus = new UnaryPlusOperator();
		public static ScalarFunction Percent = new PercentOperator();
	}

	// base class for binary functions like #{PLUS}
	internal abstract class BinaryOperator:FunctionBase
	{
		public abstract object Apply(object[] args, FeatureFlags flags);

	  protected BinaryOperator()
	  {
	  }

		public static BinaryOperator Colon = new ColonOperator();
		public static BinaryOperator Comma = new CommaOperator();
		public static BinaryOperator Space = new SpaceOperator();
		public static BinaryOperator Add = new AddOperator();
		public static BinaryOperator Power = new PowerOperator();
		public static BinaryOperator Multiply = new MultiplyOperator();
		public static BinaryOperator Divide = new DivideOperator();
		public static BinaryOperator Subtract = new SubtractOperator();
		public static BinaryOperator Concatenation = new ConcatenationOperator();
		public static BinaryOperator Equal = new EqualOperator();
		public static BinaryOperator NotEqual = new NotEqualOperator();
		public static BinaryOperator GreaterThan = new GreaterThanOperator();
		public static BinaryOperator LessThan = new LessThanOperator();
		public static BinaryOperator GreaterOrEqual = new GreaterOrEqualOperator();
		public static BinaryOperator LessOrEqual = new LessOrEqualOperator();
	}


	// this class represents the #{PLUS} operator
	internal sealed class AddOperator : BinaryOperator
	{
		// numeric addition
		public override object Apply(object[] args, FeatureFlags flags)
		{
			// Each operand is converted through a one-element array. If either one fails, the
			// result is the value error rather than an exception.
			double[] left = new double[1];
			double[] right = new double[1];
			if (!FormulaUtil.TryGetDouble(args[0], left, flags.IsEnabled()))
				return ErrorValue.InvalidValue;
			if (!FormulaUtil.TryGetDouble(args[1], right, flags.IsEnabled()))
				return ErrorValue.InvalidValue;
			// The sum passes through ToValueOrError, so any result check it makes, such as on
			// overflow to infinity, also applies here.
			return FormulaUtil.ToValueOrError(left[0] + right[0]);
		}

		// prefix is in operator representation
		public override string FunctionName()
		{
			return "+";
		}

		public override int Kind()
		{
      return 2;
		}
	}

	// this class is inaccessible from the program, it's an argument separator created
	// by the parser
	internal sealed class ArgumentSeparator: FunctionBase
	{
		public override string FunctionName()
		{
			return ",";
		}
		public override int Kind()
		{
			return 0;
		}
	}

	// this class represents the #{GT} operator
	internal sealed class GreaterThanOperator: BinaryOperator
	{
		public override object Apply(Object[] args, FeatureFlags flags)
		{
			// strings compare as text, everything else as numbers
			double[] left;
			double[] right;
			// If either side is a string, both sides are compared as text with String.Compare,
			// which is culture-sensitive, not ordinal, and ignores letter case.
			if (args[0] is string || args[1] is string)
			{
				string leftText = FormulaUtil.ToText(args[0]);
				string rightText = FormulaUtil.ToText(args[1]);
				return (string.Compare(leftText, rightText, true) > 0);
		}
			left = new double[1];
			right = new double[1];
			// Both sides must read as numbers. Otherwise the comparison yields the value error
			// instead of false.
			if (!FormulaUtil.TryGetDouble(args[0], left, flags.IsEnabled()) || !FormulaUtil.TryGetDouble(args[1], right, flags.IsEnabled()))
				return ErrorValue.InvalidValue;
			return(left[0] > right[0]);
		}

		// prefix is in operator representation
		public override string FunctionName()
		{
			return ">";
		}

		public override int Kind()
		{
      return 0;
		}
	}

	internal sealed class DivideOperator: BinaryOperator
	{
		// division; a zero divisor yields the division error, and any
		// result that is not a finite number becomes an error. arguments
		// that can't be read as numbers also result in errors.
		public override object Apply(object[] args, FeatureFlags flags)
		{
			double[] dividend = new double[1];
			double[] divisor = new double[1];
			if (!FormulaUtil.TryGetDouble(args[0], dividend, flags.IsEnabled()))
			  return ErrorValue.InvalidValue;
			if (!FormulaUtil.TryGetDouble(args[1], divisor, flags.IsEnabled()))
			  return ErrorValue.InvalidValue;
			// The zero check comes before the division because a double divided by zero gives
			// infinity or NaN rather than throwing.
			if (divisor[0] == 0)
			  return ErrorValue.DivideByZero;
			return FormulaUtil.ToValueOrError(dividend[0]/divisor[0]);
		}

		// prefix is in operator representation
		public override string FunctionName()
		{
			return "/";
		}

		public override int Kind()
		{
      return 3;
		}
	}
}
