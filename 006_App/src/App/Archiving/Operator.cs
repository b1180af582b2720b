using System;

namespace App.Archiving
{
	/// <summary>
	///  Abstract base class for all operators
	/// </summary>
	internal abstract class Operator
	{
		/// <summary>
		///  Text represention of this operator
		/// </summary>
		public abstract string Name();

		/// <summary>
		///  Operator precedence
		/// </summary>
		public abstract int Precedence();

		/// <summary>
		///  Indicates whether the operator associates to the left
		/// </summary>
		public virtual bool IsLeftAssociative()
		{
			return true;
		}

		/// <summary>
		///  Indicates whether the operator is written before its operand
		/// </summary>
		public virtual bool IsPrefix()
		{
			return false;
		}

		/// <summary>
		/// These shared instances use the types shown, so each field's name does not reliably say
		/// which type it holds.
		/// </summary>
		public static Operator Range = new ParenthesisMarker();

		public static Operator Union = new UnionOperator();

		public static Operator Intersect = new ArrayStartMarker();
	}
}
