using System;

namespace App.Archiving
{
	/// <summary>
	///  Represents a constant array. An expression of the form {1,2,3;4,5,6}
	/// corresponds to a constant ararry
	///  
	///  In addition, this provides our reimplementation of ToString. Excel specifies that arrays be 
	///  represented like {;;;}.
	/// </summary>
	internal sealed class ArrayLiteral : Expression
	{
		/// <summary>
		///  Constructor. It takes ownership of the array - caller should't
		/// manipulate it afterwards
		/// It is up to the caller to pass a valid rectangular array - ie. each
		/// sub-array must have same dimension
		/// </summary>
		public ArrayLiteral(object[][] array)
		{
			mArray = array;
		}

		/// <summary>
		///  Creates a runtime representation
		/// </summary>
		protected internal override object EvaluateCore(int column, int row, Worksheet sheet, EvalOptions options)
		{
			// The array is handed over without copying, so whatever changes the result also
			// changes this constant.
			return new RangeResult(mArray);
		}

		public override string Format(int column, int row, FormulaStyle style)
		{
			// Represents this token back in Excel format
			TextBuilder sb = new TextBuilder();
			sb.Append("{");
			
			// Rows are separated by ';' and the columns within a row by ','; {1,2;3,4} is two rows
			// of two values.
			for( int rc = 0; rc < mArray.Length; rc++ ) 
			{
				if( rc > 0 ) 
				{
					sb.Append(";");
				}

				object[] aC = mArray[rc];
				for( int cc = 0; cc < aC.Length; cc++ ) 
				{
					if( cc > 0 ) 
					{
						sb.Append(",");
					}

					// Only strings are quoted, with embedded quotes doubled; every other value
					// goes through the general conversion.
					if( aC[cc] is string )
					{
						sb.Append("\"");
						sb.Append(((string) aC[cc]).Replace("\"","\"\""));
						sb.Append("\"");
						continue;
					}

					sb.Append(ReferenceUtil.ConvertObjectToString(aC[cc]));
					
				}
			}

			sb.Append("}");
			
			return sb.GetText();
		}
		/// <summary>
		///  Returns a clone of the object
		/// </summary>
		public override object Clone()
		{
			// Safety copy in case we get modified.
			object[][] arrayClone = new object[mArray.Length][];
			for ( int i = 0; i < arrayClone.Length; i++ )
			{
				arrayClone[i] = new object[mArray[i].Length];
				ArrayUtil.Copy(mArray[i], 0, arrayClone[i], 0, mArray[i].Length);
			}
			object t = new ArrayLiteral(arrayClone);
			return t;
		}
		private object[][] mArray;
	}
}
