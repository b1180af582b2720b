using System;

namespace App.Archiving
{
	/// <summary>
	///  A text constant inside a formula.
	///  
	///  In addition, this provides our reimplementation of ToString.
	/// </summary>
	internal sealed class TextLiteral : Expression
	{
		/// <summary>
		///  Constructor.
		/// </summary>
		public TextLiteral(System.String text)
		{
			this.mText = text;
		}

		/// <summary>
		///  Creates a runtime representation
		/// </summary>
		protected internal override object EvaluateCore(int column, int row, Worksheet sheet, EvalOptions options)
		{
			return mText;
		}

		public override String Format(int column, int row, FormulaStyle style)
		{
			var ReturnValue = new TextBuilder();

			ReturnValue.Append("\"");
			// Embedded quotes are doubled so the literal can be parsed back; for example, a"b is
			// written as "a""b".
			ReturnValue.Append(mText.Replace("\"", "\"\""));
			ReturnValue.Append("\"");
			
			return ReturnValue.GetText();
		}


		/// <summary>
		///  Returns a clone of the object
		/// </summary>
		public override System.Object Clone()
		{
			// The string is immutable, so the clone can share it.
			var newToken = new TextLiteral( this.mText );
			return newToken;
		}

		private System.String mText;
	}
}
