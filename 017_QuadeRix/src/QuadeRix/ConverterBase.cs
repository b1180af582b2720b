using System;

namespace QuadeRix
{
	/// <summary>
	/// A lookup value made comparable with the cells of a lookup table. Compare gives -1, 0 or 1, or
	/// -2 when the cell is of a type the value cannot be compared with.
	/// </summary>
	internal class ConverterBase
	{
		protected bool Strict;

		protected ConverterBase(bool strict)
		{
			Strict = strict;
		}

		/// <summary>Only the subclasses compare; EmptyValue must never reach a search.</summary>
		public virtual int CompareTo(object value)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// A null value compares as the number 0; types other than string, bool, number or DateTime
		/// give EmptyValue.
		/// </summary>
		public static ConverterBase Create(object value, bool strict)
		{
			if (value == null)
				return new NumberConverter(0, strict);
			if (value is string)
				return new TextConverter((string)value, strict);
			if (value is bool)
				return new BooleanConverter((bool)value, strict);
			if (CellValueConverter.IsNumericType(value) || value is DateTime)
			{
				double[] number = new double[1];
				CellValueConverter.TryGetDouble(value, number, strict);
				return new NumberConverter(number[0], strict);
			}
			return EmptyValue;
		}

		public static ConverterBase EmptyValue = new ConverterBase(false);

		private sealed class NumberConverter : ConverterBase
		{
			private double value;

			public NumberConverter(double value, bool strict) : base(strict)
			{
				this.value = value;
			}

			public override int CompareTo(object other)
			{
				if (!CellValueConverter.IsNumericType(other) && !(other is DateTime))
					return -2;
				double[] number = new double[1];
				CellValueConverter.TryGetDouble(other, number, Strict);
				return Math.Sign(this.value.CompareTo(number[0]));
			}
		}

		private sealed class BooleanConverter : ConverterBase
		{
			private bool value;

			public BooleanConverter(bool value, bool strict) : base(strict)
			{
				this.value = value;
			}

			/// <summary>False sorts below true.</summary>
			public override int CompareTo(object other)
			{
				if (!(other is bool))
					return -2;
				if (this.value == (bool)other)
					return 0;
				return this.value ? 1 : -1;
			}
		}

		private sealed class TextConverter : ConverterBase
		{
			private string value;

			public TextConverter(string value, bool strict) : base(strict)
			{
				this.value = value;
			}

			/// <summary>The comparison ignores case.</summary>
			public override int CompareTo(object other)
			{
				if (!(other is string))
					return -2;
				return Math.Sign(String.Compare(this.value, (string)other, true));
			}
		}
	}
}
