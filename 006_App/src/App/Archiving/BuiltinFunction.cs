/*
 * Built-in worksheet functions share one abstract base, and the concrete text, information and
 * type-test functions derive from it. Each function receives already-evaluated arguments as an
 * object array, plus a FormulaStyle whose format info is used to convert text to numbers, dates
 * and booleans. It returns a string, a number, a boolean or an ErrorValue. Most text functions
 * hand back an ErrorValue argument unchanged before converting anything, so errors flow through
 * the formula, while failed conversions and out-of-range counts give ErrorValue.VALUE. Some
 * functions share work: Left and Right call SliceText, and Fixed and Dollar round through
 * FunctionTable.Round before formatting with the current culture.
 */
using System;
using System.Globalization;

namespace App.Archiving
{
	/// <summary>
	///  An abstract class the represents a builtin function like Round, Rand
	/// </summary>
	internal abstract class SheetFunction : Operator
	{
		/// <summary>
		///  Evaluates the function
		/// </summary>
		public abstract object Evaluate(object[] args, FormulaStyle style);

		public abstract int MinArgs();

		public abstract int MaxArgs();

		/// <summary>
		///  Indicates whether the argument at the given position is passed unconverted
		/// </summary>
		public virtual bool IsRawArgument(int index)
		{
			// Defaults to false, so each argument goes through normal conversion; Left, Right,
			// Find, Search, Substitute, Fixed and Dollar override it for some later positions.
			return false;
		}

		public override int Precedence()
		{
			// Every function reports 0, and no subclass in this file overrides it.
			return 0;
		}

		/// <summary>
		///  Evaluates the function against a worksheet position
		/// </summary>
		public virtual object EvaluateInContext(object[] args, int column, int row, Worksheet sheet)
		{
			// The default throws NotSupportedException, and no function in this file overrides it,
			// so all of them are evaluated through Evaluate, which gets no worksheet position.
			throw new NotSupportedException("The method cannot work with context free functions.");
		}

		public virtual bool IsVolatile()
		{
			// No function in this file overrides this, so all of them report false.
			return false;
		}

		public virtual bool ReturnsReference()
		{
			// Only IsRefFunction overrides this to return true.
			return false;
		}

		/// <summary>
		/// This function is context free
		/// </summary>
		public virtual bool IsContextFree()
		{
			// No function in this file overrides this, so all of them report true, which matches
			// the throwing EvaluateInContext default.
			return true;
		}
	}



	/// <summary>
	///  An implementation of the Len function.
	/// </summary>
	internal sealed class LengthFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;

			// An error argument is returned as is, so the error propagates instead of its text
			// being measured.
			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);
			// Length counts the UTF-16 code units of the converted text.
			return s.Length;
		}
      
		public override string Name() { return "LEN"; }
	}

	/// <summary>
	///  An implementation of the Lower function.
	/// </summary>
	internal sealed class LowerFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);
			// string.ToLower without a culture argument uses the current thread culture, so
			// results can differ between cultures, for example for the Turkish dotted and dotless
			// I.
			return s.ToLower();
		}
      
		public override string Name() { return "LOWER"; }
	}

	/// <summary>
	///  An implementation of the Char function
	/// </summary>
	internal sealed class CharFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			int[] i = new int[1];
			int n;

			if ( args[0] is ErrorValue ) 
				return args[0];

			// ConvertObjectToInt writes its result into the one-slot array and returns false when
			// the argument cannot be converted; that failure becomes ErrorValue.VALUE.
			if ( ! ReferenceUtil.ConvertObjectToInt(args[0], i, style.GetFormatInfo()) ) 
				return ErrorValue.VALUE;
			n = i[0];

			// Only codes 0 through 255 are accepted; 256 or a negative number gives
			// ErrorValue.VALUE.
			if ( (n < 0) || (n >= 256) ) 
				return ErrorValue.VALUE;
             
			char[] c = new char[1];
			// The cast keeps the number as a UTF-16 code unit, so no code page mapping is applied.
			c[0] = (char)n;
			return new String(c);
		}

		public override string Name() { return "CHAR"; }
	}

	/// <summary>
	///  An implementation of the Upper function.
	/// </summary>
	internal sealed class UpperFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);

			// Like LOWER, this follows the current thread culture.
			return s.ToUpper();
		}
      
		public override string Name() { return "UPPER"; }
	}

	/// <summary>
	///  An implementation of the Trim function.
	/// </summary>
	internal sealed class TrimFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;
			int sPos, sMax;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);

			if ( s.Length == 0 )
				return s;

			sPos = 0;
			sMax = s.Length;

			// Only the literal space character is stripped from each end, and sPos and sMax end up
			// bracketing the inner text; for "  a  b " sPos becomes 2 and sMax becomes 6.
			while( (sPos < sMax) && (s[sPos] == ' ') ) 
				sPos++;
			while( (sPos < sMax) && (s[sMax-1] == ' ') ) 
				sMax--;


			TextBuilder buf = new TextBuilder(s.Length);

			/* remove multiple spaces */
			for( int x = sPos; x < sMax; x++ ) 
			{
				char thisChar = s[x];
				// A space is dropped when the next character is also a space according to IsSpace,
				// so each run keeps only its last character; in the example the spaces at 3 and 4
				// collapse to the one at 4, giving "a b".
				if ( (ReferenceUtil.IsSpace(thisChar)) && (((x+1) < s.Length) && (ReferenceUtil.IsSpace(s[x+1]))) ) 
				{
					continue;
				}
				buf.Append(thisChar);
			}



			return buf.GetText();
		}
      
		public override string Name() { return "TRIM"; }
	}

	/// <summary>
	///  An implementation of the Clean function.
	/// </summary>
	internal sealed class CleanFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;
			int sPos, sMax;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);

			if ( s.Length == 0 )
				return s;

			sPos = 0;
			sMax = s.Length;

			TextBuilder buf = new TextBuilder(s.Length);

			/* remove control characters */
			for( int x = sPos; x < sMax; x++ ) 
			{
				char thisChar = s[x];
				// Characters whose code is below that of the space, which are the codes 0 to 31,
				// are dropped, and all others are kept; "a\tb" becomes "ab".
				if ( (int)thisChar >= (int)' ' ) 
					buf.Append(thisChar);
			}



			return buf.GetText();
		}
      
		public override string Name() { return "CLEAN"; }
	}

	/// <summary>
	///  An implementation of the Mid function
	/// </summary>
	internal sealed class MidFunction : SheetFunction
	{
		public override int MinArgs() { return 3; }
		public override int MaxArgs() { return 3; }
  
		public override object Evaluate(object[] args, FormulaStyle style)
		{     
			string s;
			int[] i = new int[1];
			int n, l, max;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);

			// Empty text returns empty before the start and count arguments are converted or
			// checked.
			if ( s.Length == 0 )
				return s;

			if ( ! ReferenceUtil.ConvertObjectToInt(args[1], i, style.GetFormatInfo()) ) 
				return ErrorValue.VALUE;
			// The 1-based start becomes a 0-based index, and the same one-slot buffer is then
			// reused for the count.
			n = i[0]-1;

			if ( ! ReferenceUtil.ConvertObjectToInt(args[2], i, style.GetFormatInfo()) ) 
				return ErrorValue.VALUE;
			l = i[0];
      
			// A start below 1 or a negative count gives ErrorValue.VALUE; a count of 0 passes this
			// check.
			if ( (n < 0) || (l < 0) ) 
				return ErrorValue.VALUE;

			max = s.Length;
			// The start is clamped to the length, and l is turned into an end position capped at
			// the length; for "hello", start 2, count 3, n is 1 and l is min(4, 5) = 4, and these
			// are the two bounds passed to StringUtil.Substring.
			n  = System.Math.Min(n, max);
			l = System.Math.Min(n+l, max);

			return StringUtil.Substring(s, n, l);
		}

		public override string Name() { return "MID"; }
	}

	/// <summary>
	///  An implementation of the Left function
	/// </summary>
	internal sealed class LeftFunction : SheetFunction
	{
		public override bool IsRawArgument(int index) { return index == 1; }
		public override int MinArgs() { return 2; }
		public override int MaxArgs() { return 1; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			return SliceText(args, style, true);
		}

		public override string Name() { return "LEFT"; }

		/// <summary>
		/// Left and Right both call this, and isLeftFunction picks which end of the text is kept;
		/// the count argument is optional and defaults to 1.
		/// </summary>
		internal static object SliceText(object[] args, FormulaStyle style, bool isLeftFunction)
		{
			string s;
			int[] i = new int[1];
			int n;

			if ( args[0] is ErrorValue ) 
				return args[0];

			s = ReferenceUtil.ConvertObjectToString(args[0]);

			// Empty text returns empty before the count is converted, so a bad or negative count
			// is not reported for it.
			if ( s.Length == 0 )
				return s;

			n = 0;
			int count = 1;
			if ( args.Length > 1 )
			{
				if ( ! ReferenceUtil.ConvertObjectToInt(args[1], i, style.GetFormatInfo()) )
				{
					return ErrorValue.VALUE;
				}
				count = i[0];
			}

			if ( count < 0 )
			{
				return ErrorValue.VALUE;
			}

			if ( isLeftFunction )
			{
				// Left keeps the text from index 0 up to min(length, count); "hello" with 2 gives
				// bounds 0 and 2.
				int max = System.Math.Min(s.Length, n + count);
				return StringUtil.Substring(s, n, max);
			}
			else
			{
				int max = s.Length;
				// Right starts count characters before the end, floored at 0, so a count longer
				// than the text keeps the whole text; "hello" with 2 gives bounds 3 and 5, and
				// with 9 gives 0 and 5.
				n = System.Math.Max(0, max - count);
				return StringUtil.Substring(s, n, max);
			}
		}
	}

	/// <summary>
	///  An implementation of the Right function
	/// </summary>
	internal sealed class RightFunction : SheetFunction
	{
		public override bool IsRawArgument(int index) { return index == 1; }
		public override int MinArgs() { return 2; }
		public override int MaxArgs() { return 1; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			return LeftFunction.SliceText(args, style, false);
		}

		public override string Name() { return "RIGHT"; }
	}

	/// <summary>
	///  An implementation of the Concatenate function
	/// </summary>
	internal sealed class ConcatenateFunction : SheetFunction
	{
		public override int MinArgs() { return 255; }
		public override int MaxArgs() { return 1; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			TextBuilder sb = new TextBuilder();

			for (int i = 0; i < args.Length; i++)
			{
				// A range argument is expanded through GetArray, and each element is appended in
				// order; the first error met, whether inside a range or as a plain argument, ends
				// the call and is returned instead of any text.
				if (args[i] is RangeResult)
				{
					object[] array = ((RangeResult)args[i]).GetArray(true);
					foreach (object o in array)
					{
						if (o is ErrorValue)
							return o;
						else
							sb.Append(ReferenceUtil.ConvertObjectToString(o));
					}
				}
				else
				{
					if (args[i] is ErrorValue)
						return args[i];

					sb.Append(ReferenceUtil.ConvertObjectToString(args[i]));
				}
			}
			
			return sb.GetText();
		}

		public override string Name() { return "CONCATENATE"; }
	}

	/// <summary>
	///  An implementation of the Exact function
	/// </summary>
	internal sealed class ExactFunction : SheetFunction
	{
		public override int MinArgs() { return 2; }
		public override int MaxArgs() { return 2; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			string first, second;
			
			// When both arguments are errors, the first one is returned.
			if (args[0] is ErrorValue)
				return args[0];
			else if (args[1] is ErrorValue)
				return args[1];

			first = ReferenceUtil.ConvertObjectToString(args[0]);
			second = ReferenceUtil.ConvertObjectToString(args[1]);

			// string.Equals is an ordinal, case-sensitive comparison, so "a" and "A" give false;
			// the result is a boxed bool.
			return first.Equals(second);
		}

		public override string Name() { return "EXACT"; }
	}

	/// <summary>
	///  An implementation of the Rept function
	/// </summary>
	internal sealed class RepeatFunction : SheetFunction
	{
		public override int MinArgs() { return 2; }
		public override int MaxArgs() { return 2; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			string first = ReferenceUtil.ConvertObjectToString(args[0]);
			int[] count = new int[1];
			int iCount;

			if (! ReferenceUtil.ConvertObjectToInt(args[1], count, style.GetFormatInfo()))
				return ErrorValue.VALUE;

			iCount = count[0];

			// Negative counts fail; the length test multiplies as long so a large count times the
			// text length cannot wrap around int before it is compared with 32767. For example,
			// 20000 copies of "ab" would be 40000 characters and give ErrorValue.VALUE.
			if (iCount < 0)
				return ErrorValue.VALUE;

			// The result is limited to a maximum of 32767 chars
			if ((long)iCount * first.Length > 32767)
				return ErrorValue.VALUE;

			TextBuilder sb = new TextBuilder();

			// A count of 0, or empty text, yields an empty string.
			for (int i = 0; i < iCount; i++)
				sb.Append(first);

			return sb.GetText();
		}

		public override string Name() { return "REPT"; }
	}
	
	/// <summary>
	///  An implementation of the Find function. The code is slightly
	/// different from Excel semantics but ought to work the same
	/// </summary>
	internal sealed class FindFunction : SheetFunction
	{
		public override bool IsRawArgument(int index) { return index == 2; }
		public override int MinArgs() { return 3; }
		public override int MaxArgs() { return 2; }
		
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			string first = ReferenceUtil.ConvertObjectToString(args[0]);
			string second = ReferenceUtil.ConvertObjectToString(args[1]);
			// start stays 0, the first character, when the optional third argument is absent.
			int start = 0;


			if (args.Length > 2)
			{
				int[] count = new int[1];
			
				if (! ReferenceUtil.ConvertObjectToInt(args[2], count, style.GetFormatInfo()))
					return ErrorValue.VALUE;

				// The 1-based position becomes a 0-based index.
				start = count[0]-1;
			}

			// The start must fall inside the searched text, so searching in empty text gives
			// ErrorValue.VALUE whatever the start.
			if (start < 0 || start >= second.Length)
				return ErrorValue.VALUE;

			if (first == "")
			{
				char[] ch = new char[1];
				ch[0] = second[start];
				return new String(ch);
			}
				
			// string.IndexOf(string, int) compares case-sensitively using the current culture.
			int result = second.IndexOf(first, start);

			// A miss gives ErrorValue.VALUE, and a hit is reported 1-based, so "b" in "abc" gives
			// 2.
			if (result == -1)
				return ErrorValue.VALUE;
			else
				return result+1;
		}

		public override string Name() { return "FIND"; }
	}

	/// <summary>
	///  An implementation of the Proper function, based on the title casing
	/// of the current culture.
	///</summary>
	internal sealed class ProperFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
		
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			string first;
			
			if (args[0] is ErrorValue)
				return args[0];

			first = ReferenceUtil.ConvertObjectToString(args[0]);

			return DoEvaluate(first);
		}

		private string DoEvaluate(string str)
		{
			// The text is lowered first because TextInfo.ToTitleCase leaves words that are
			// entirely upper case unchanged; with lowering, "HELLO WORLD" becomes "Hello World".
			// Both steps use the current thread culture.
			string result = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(str.ToLower(System.Threading.Thread.CurrentThread.CurrentCulture));
			return result;
		}

		public override string Name() { return "PROPER"; }
	}

	/// <summary>
	/// Implementation of Replace, which replaces a specified number of chars with a substring
	/// </summary>
	internal sealed class ReplaceFunction : SheetFunction
	{	
		public override int MinArgs() { return 4; }
		public override int MaxArgs() { return 4; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{   
			if ( args[0] is ErrorValue ) 
				return args[0];

			// The replacement text's error is also passed through, before either string is
			// converted.
			if ( args[3] is ErrorValue ) 
				return args[3];
			
			string origString = ReferenceUtil.ConvertObjectToString(args[0]);
			string findReplacement = ReferenceUtil.ConvertObjectToString(args[3]);
			int[] replaceChars = new int[1];
			if (! ReferenceUtil.ConvertObjectToInt(args[1], replaceChars, style.GetFormatInfo()))
				return ErrorValue.VALUE;
			
			// The 1-based start becomes 0-based, and the one-slot buffer is then reused for the
			// count.
			int first_replaceChar = replaceChars[0]-1;
			
			if (! ReferenceUtil.ConvertObjectToInt(args[2], replaceChars, style.GetFormatInfo()))
				return ErrorValue.VALUE;
			int max_replaceChars = replaceChars[0];
			if ((first_replaceChar < 0) || (max_replaceChars < 0))
				return ErrorValue.VALUE;
			
			// The count and the start are each clamped to the text length so that the substring
			// bounds stay within the text.
			if (max_replaceChars > origString.Length)
				max_replaceChars = origString.Length;
			if (first_replaceChar > origString.Length)
				first_replaceChar = origString.Length;
			
			TextBuilder ret = new TextBuilder();
			ret.Append(StringUtil.Substring(origString, 0, first_replaceChar));
			ret.Append(findReplacement);
			// A span running past the end is cut to end at the text's end. For "abcdef", start 2,
			// count 3, "X": the text before index 1 ("a"), then "X", then the text from index 4
			// ("ef") give "aXef".
			if (max_replaceChars + first_replaceChar >= origString.Length)
				max_replaceChars = origString.Length - first_replaceChar;
			ret.Append(StringUtil.Substring(origString, first_replaceChar + max_replaceChars));
			
			return ret.GetText();
		}
		
		public override string Name() { return "REPLACE"; }
	}

	/// <summary>
	/// Implementation of Substitute which replaces a given substring for another string
	/// </summary>
	internal sealed class SubstituteFunction : SheetFunction
	{	
		public override bool IsRawArgument(int index) { return index == 3; }
		public override int MinArgs() { return 4; }
		public override int MaxArgs() { return 3; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{       
			if ( args[0] is ErrorValue ) 
				return args[0];
			

			string origString = ReferenceUtil.ConvertObjectToString(args[0]);
			string searchString = ReferenceUtil.ConvertObjectToString(args[1]);
			string replacement = ReferenceUtil.ConvertObjectToString(args[2]);
			
			// Without the fourth argument, every occurrence is replaced; an empty search text
			// returns the original string.
			if ( args.Length <= 3 )
			{
				if (searchString.Length == 0)
					return origString;
				else
					return origString.Replace(searchString, replacement);
			}
			int[] whichOne = new int[1];
			if (! ReferenceUtil.ConvertObjectToInt(args[3], whichOne, style.GetFormatInfo()))
				return ErrorValue.VALUE;
			int whichToDo = whichOne[0];
			int index = 0;
			int which = 1;
			// The loop walks to the whichToDo-th occurrence, moving index just past each match, so
			// matches never overlap; if there are fewer occurrences than that, the text is
			// returned unchanged.
			while (which <= whichToDo)
			{
				int idx = origString.IndexOf(searchString, index);
				
				if (idx == -1)
					return origString;
				
				index = idx + searchString.Length;
				which++;
			}
			TextBuilder ret = new TextBuilder();
			// index - searchString.Length is where the chosen match starts. For "a-b-c", "-", "+",
			// 2, matches at 1 and 3 leave index at 4, so "a-b", then "+", then "c" give "a-b+c".
			ret.Append(StringUtil.Substring(origString, 0, index-searchString.Length));
			ret.Append(replacement);
			ret.Append(StringUtil.Substring(origString, index));
			return ret.GetText();
		}
		
		public override string Name() { return "SUBSTITUTE"; }
	}

	/// <summary>
	/// Implementation of T
	/// </summary>
	internal sealed class TextFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Only string arguments pass through; numbers, booleans, errors and null all give
			// ReferenceUtil.EmptyString.
			if ( args[0] is string )
			{
				return args[0];
			}
			else
			{
				return ReferenceUtil.EmptyString;
			}
		}

		public override string Name() { return "T"; }
	}
	/// <summary>
	/// Implementation of Value
	/// </summary>
	internal sealed class ValueFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }


		public override object Evaluate(object[] args, FormulaStyle style)
		{
			double[] dou = new double[1];
			System.DateTime[] dt = new System.DateTime[1];

			// Number conversion is tried first with the style's format info; only if it fails is
			// the argument read as a date, and that date is then converted to a number.
			if (ReferenceUtil.ConvertObjectToDouble(args[0], dou, style.GetFormatInfo()))
				return dou[0];

			if (ReferenceUtil.ConvertObjectToDateTime(args[0], dt, style.GetFormatInfo(), true) && ReferenceUtil.ConvertObjectToDouble(dt[0], dou, style.GetFormatInfo()))
				return dou[0];

			return ErrorValue.VALUE;			
		}

		public override string Name() { return "VALUE"; }
	}

	/// <summary>
	/// Implementation of Fixed
	/// </summary>
	internal sealed class FixedFunction : SheetFunction
	{ 
		public override bool IsRawArgument(int index) { return index > 0; }
		public override int MinArgs() { return 3; }
		public override int MaxArgs() { return 1; } 
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Decimals default to 2 when only the number is given.
			int decimals = 2;

			if (args.Length > 1)
			{
				int[] tmp = new int[1];
				if (! ReferenceUtil.ConvertObjectToInt(args[1], tmp, style.GetFormatInfo()))
					return ErrorValue.VALUE;
				decimals = tmp[0];
			}

			bool globalGrouping = true;
			if (args.Length > 2)
			{
				bool[] tmp = new bool[1];
				if (! ReferenceUtil.ConvertObjectToBool(args[2], tmp, style.GetFormatInfo()))
					return ErrorValue.VALUE;
				// A true third argument turns grouping off, which switches the format letter from
				// N to F.
				globalGrouping = !tmp[0];
			}

			object[] fargs = new object[] {args[0], decimals};
			
			// Rounding is delegated to FunctionTable.Round with the same decimals value, negative
			// ones included, and any error it returns is passed through.
			object tmpval = FunctionTable.Round.Evaluate(fargs, style);

			if (tmpval is ErrorValue)
				return tmpval;

			double val = (double)tmpval;

			System.Text.StringBuilder newFormatStr = new System.Text.StringBuilder();
			
			if (globalGrouping)
				newFormatStr.Append("N");
			else
				newFormatStr.Append("F");

			// Negative decimals still format with zero places, so -2 gives "N0"; 1234.567 with
			// decimals 1 and grouping on uses "N1", which in a culture with comma grouping and a
			// period decimal point gives "1,234.6".
			if (decimals <= 0)
				newFormatStr.Append(0);
			else
				newFormatStr.Append(decimals);

			// Output follows the current thread culture, not the style's format info that was used
			// for conversion.
			return val.ToString(newFormatStr.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture);
		}

		public override string Name() { return "FIXED"; }
	}

	/// <summary>
	/// Dollar implementation
	/// </summary>
	internal sealed class DollarFunction : SheetFunction
	{	
		public override bool IsRawArgument(int index) { return index > 0; }
		public override int MinArgs() { return 2; }
		public override int MaxArgs() { return 1; } 
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			int decimals = 2;
			if ( args.Length > 1 ) 
			{
				int[] tmp = new int[1];
				if ( ! ReferenceUtil.ConvertObjectToInt(args[1], tmp, style.GetFormatInfo()) ) 
					return ErrorValue.VALUE;
				decimals = tmp[0];
			}

			// Decimals above 99 give ErrorValue.VALUE; negative values are allowed and are passed
			// on to Round.
			if ( decimals > 99 ) 
				return ErrorValue.VALUE;

			object[] fargs = new object[] {args[0], decimals};
			object tmpval = FunctionTable.Round.Evaluate(fargs, style);

			if ( tmpval is ErrorValue ) 
				return tmpval;
			double val = (double)tmpval;

			// The culture's NumberFormatInfo is cloned, so setting CurrencyDecimalDigits changes a
			// private copy and not the thread culture's instance, which can be read-only.
			System.Globalization.NumberFormatInfo nfo = (System.Globalization.NumberFormatInfo)System.Threading.Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
			// Negative decimals are displayed with 0 currency decimal places.
			nfo.CurrencyDecimalDigits = (decimals < 0) ? 0 : decimals;
			// The "C" format uses the culture's currency symbol and its positive and negative
			// currency patterns.
			return val.ToString("C", nfo);
		}
      
		public override string Name() { return "DOLLAR"; }
	}
	/// <summary>
	/// Code implementation
	/// </summary>
	internal sealed class CodeFunction : SheetFunction
	{
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			if (args[0] is ErrorValue)
				return args[0];

			string first = ReferenceUtil.ConvertObjectToString(args[0]);
			// Empty converted text gives ErrorValue.VALUE; otherwise only the first UTF-16 code
			// unit is returned, as an int.
			if (ReferenceUtil.IsNullOrEmpty(first))
				return ErrorValue.VALUE;
			char val = first[0];
			return (int)val;
		}

		public override string Name() { return "CODE"; }
	}
	/// <summary>
	/// Search implementation. This doesn't use the .NET regex engine; rather it uses
	/// the wildcard matcher, which is somewhat more Excel-like
	/// </summary>
	internal sealed class SearchFunction : SheetFunction
	{
		public override bool IsRawArgument(int index) { return index == 2; }
		public override int MinArgs() { return 3; }
		public override int MaxArgs() { return 2; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			if (args[0] is ErrorValue)
				return args[0];

			if (args[1] is ErrorValue)
				return args[1];

			string findStr = ReferenceUtil.ConvertObjectToString(args[0]);
			string within = ReferenceUtil.ConvertObjectToString(args[1]);

			int startAt = 0;

			if (args.Length > 2)
			{
				int[] startatpos = new int[1];

				if (!ReferenceUtil.ConvertObjectToInt(args[2], startatpos, style.GetFormatInfo()))
				{
					return ErrorValue.VALUE;
				}
				// The 1-based start becomes 0-based; without the argument the search begins at 0.
				startAt = startatpos[0]-1; 
			}
 
			// StringMatcher does wildcard matching of findStr; IsMatch returns a 0-based position,
			// or -1, which becomes ErrorValue.VALUE, and a hit is reported 1-based.
			StringMatcher rp = new StringMatcher(MatchOptions.Microsoft, findStr, true, false);
			
			int searchPos = rp.IsMatch(within, startAt);
			
			if (searchPos == -1)
				return ErrorValue.VALUE;
			else
				return searchPos+1;
		}

		public override string Name() { return "SEARCH"; }
	}
	/// <summary>
	/// Implementation of iserror
	/// </summary>
	internal sealed class IsErrorFunction : SheetFunction
	{
		public override string Name() { return "ISERROR"; }

		public override object Evaluate(object[] args, FormulaStyle style)
		{
			string test = ReferenceUtil.ConvertObjectToString(args[0]);
			// Every ErrorValue gives true, including NA.
			return (args[0] is ErrorValue);
		}

		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
	}
	/// <summary>
	/// Implementation of ERROR.TYPE
	/// </summary>
	internal sealed class ErrorTypeFunction : SheetFunction
	{
		public override string Name() { return "ERROR.TYPE"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			object v = args[0];
			// Arguments are compared by reference with the ErrorValue instances, and codes 1 to 7
			// follow the order NULL, DIV0, VALUE, REF, NAME, NUM, NA; anything else, including a
			// value that is not an error, gives ErrorValue.NA.
			if (v == (object)ErrorValue.NULL)
				return 1;
			if (v == (object)ErrorValue.DIV0)
				return 2;
			if (v == (object)ErrorValue.VALUE)
				return 3;
			if (v == (object)ErrorValue.REF)
				return 4;
			if (v == (object)ErrorValue.NAME)
				return 5;
			if (v == (object)ErrorValue.NUM)
				return 6;
			if (v == (object)ErrorValue.NA)
				return 7;
			return ErrorValue.NA;
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// IsBlank implementation
	/// </summary>
	internal sealed class IsBlankFunction : SheetFunction
	{
		public override string Name() { return "ISBLANK"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Only a null argument counts as blank, so an empty string gives false.
			return (args[0] == null);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// Implementation of IsErr
	/// </summary>
	internal sealed class IsErrFunction : SheetFunction
	{
		public override string Name() { return "ISERR"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// This works like ISERROR except that NA, tested by reference, is excluded.
			return (args[0] is ErrorValue) && (args[0] != (object)ErrorValue.NA);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// ISLOGICAL implementation
	/// </summary>
	internal sealed class IsLogicalFunction : SheetFunction
	{
		public override string Name() { return "ISLOGICAL"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Only boxed booleans count; numbers such as 0 or 1 give false.
			return (args[0] is System.Boolean);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
	}
	/// <summary>
	/// ISEVEN implementation
	/// </summary>
	internal sealed class IsEvenFunction : SheetFunction
	{
		public override string Name() { return "ISEVEN"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			double[] args1 = new double[1];
			
			if (!ReferenceUtil.ConvertObjectToDouble(args[0], args1, style.GetFormatInfo()))
				return ErrorValue.VALUE;

			// Parity is tested on MathHelper.Floor of the absolute value, so a negative number is
			// treated like its positive counterpart; an argument that cannot be converted gives
			// ErrorValue.VALUE.
			double val = MathHelper.Floor(Math.Abs(args1[0]));
			return (val%2)==0;
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
	}
	/// <summary>
	/// ISNA implementation
	/// </summary>
	internal sealed class IsNaFunction : SheetFunction
	{
		public override string Name() { return "ISNA"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// This is a reference comparison with the NA instance, so any other error gives false.
			return (args[0] == (object)ErrorValue.NA);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// ISNONTEXT implementation
	/// </summary>
	internal sealed class IsNonTextFunction : SheetFunction
	{
		public override string Name() { return "ISNONTEXT"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Everything that is not a string counts as non-text, including null and errors.
			return (args[0] is String) == false;
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// ISNUMBER implementation
	/// </summary>
	internal sealed class IsNumberFunction : SheetFunction
	{
		public override string Name() { return "ISNUMBER"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			return ReferenceUtil.IsNumber(args[0]);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

	}
	/// <summary>
	/// ISODD implementation
	/// </summary>
	internal sealed class IsOddFunction : SheetFunction
	{
		public override string Name() { return "ISODD"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			double[] args1 = new double[1];
			
			if (!ReferenceUtil.ConvertObjectToDouble(args[0], args1, style.GetFormatInfo()))
				return ErrorValue.VALUE;

			double val = MathHelper.Floor(Math.Abs(args1[0]));
			// This mirrors ISEVEN: any non-zero remainder counts as odd.
			return (val%2)!=0;
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
	}
	/// <summary>
	/// ISREF implementation
	/// </summary>
	internal sealed class IsRefFunction : SheetFunction
	{
		public override string Name() { return "ISREF"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// The result is true only for a RangeResult that carries a base reference; numbers,
			// text and other values give false.
			return (args[0] is RangeResult) && ((RangeResult)args[0]).getBaseReference() != null;
		}
		
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }

		/// <summary>
		/// Unlike the other functions here, ISREF also overrides operator traits: it is not left
		/// associative, it is prefix, and it returns a reference.
		/// </summary>
		public override bool IsLeftAssociative() { return false; }

        /// <summary>
        /// The argument is passed as a reference rather than as its value.
        /// </summary>
		public override bool ReturnsReference() { return true; }

		public override bool IsPrefix() { return true; }
	}
	/// <summary>
	/// ISTEXT implementation
	/// </summary>
	internal sealed class IsTextFunction : SheetFunction
	{
		public override string Name() { return "ISTEXT"; }
		public override object Evaluate(object[] args, FormulaStyle style)
		{
			// Null and errors give false, as do numbers and booleans.
			return (args[0] is String);
		}
		public override int MinArgs() { return 1; }
		public override int MaxArgs() { return 1; }
	}
}
