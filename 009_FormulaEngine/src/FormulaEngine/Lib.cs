/*
 * Implements the spreadsheet lookup functions (VLOOKUP and HLOOKUP), the typed comparison objects
 * they search with, a wrapper for user-supplied functions, a registry that resolves function names
 * to function objects, and a thin generic wrapper over Dictionary. A lookup call converts its
 * first argument to an Operand, takes the key column or key row from the flattened table, and
 * searches those keys with either a binary or a linear search. The search yields a key index,
 * which Evaluate maps back into the flattened values to pick the result cell. The registry fills
 * one static table of built-in functions the first time the class is used, and each instance adds
 * its own table of custom functions, which Find consults only after the built-in table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using MelmeTro.ExcelOps.calc;

namespace FormulaEngine
{
	// HLOOKUP and VLOOKUP

	// base class for HLOOKUP and VLOOKUP
	internal class LookupFunction:SpreadsheetFunction
	{
		/// <summary>
		/// Arguments are lookup value, table block, one-based row or column number, and an optional
		/// sorted flag. Each check that fails returns an ErrorValue instead of throwing: a bad
		/// argument gives InvalidValue, an out-of-range number gives InvalidReference, and no
		/// matching key gives NotAvailable.
		/// </summary>
		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			object lookupValue = args[0];
			ValueBlock table;
			// The table must already be a ValueBlock; a scalar passed as the table gives
			// InvalidValue rather than being treated as a one-cell block.
			if(!(args[1] is ValueBlock))
				return ErrorValue.InvalidValue;
			table = (ValueBlock)args[1];
			int[] indexArg = new int[1];
			if(!FormulaUtil.TryGetInt(args[2], indexArg, flags.IsEnabled()))
				return ErrorValue.InvalidValue;
			// The user's number is one-based, so 1 becomes index 0; an argument of 0 becomes -1
			// and is rejected by the next check as InvalidValue.
			int index = indexArg[0] - 1;
			int rowCount = table.RowCount();
			int columnCount = table.ColumnCount();
			if (index < 0)
				return ErrorValue.InvalidValue;
			// Direction comes from the virtual FunctionName, so HLookupFunction gets horizontal
			// behaviour only through its override returning "HLOOKUP"; renaming that override
			// would turn it into a vertical lookup.
			bool isHorizontal = FunctionName().Equals("HLOOKUP");
			if (isHorizontal == true)
			{
				// For HLOOKUP the number picks a row, so it is checked against the row count; for
				// example row number 3 on a 2-row table gives index 2, which is out of range.
				if (index >= rowCount)
					return ErrorValue.InvalidReference;
			}
			else
			{
				// For VLOOKUP the number picks a column, so it is bounded by the column count
				// instead.
				if (index >= columnCount)
					return ErrorValue.InvalidReference;
			}
			// Every index computed below treats this array as row-major, with cell (r, c) at r *
			// columnCount + c.
			object[] values = table.Flatten(false);
			// With no fourth argument the keys are assumed sorted and the binary search, which can
			// return an approximate match, is used.
			bool sorted = true;
			if (args.Length > 3)
			{
				bool[] sortedArg = new bool[1];
				// A fourth argument that cannot be read as a boolean fails the whole call with
				// InvalidValue, even though the default would otherwise apply.
				if(!FormulaUtil.TryGetBool(args[3], sortedArg, flags.IsEnabled()))
					return ErrorValue.InvalidValue;
				sorted = sortedArg[0];
			}

			object[] keys;
			if (isHorizontal == true)
			{
				// Horizontal keys are the leading columnCount entries of values, which under the
				// row-major layout is the first row.
				keys = new object[columnCount];
				TimeUtility.CopyArray(values, 0, keys, 0, columnCount);
			}
			else
			{
				// Vertical keys are the first column: in a 3-row, 2-column table the keys are
				// values[0], values[2] and values[4].
				keys = new object[rowCount];
				for (int i = 0; i < rowCount; i++)
				  keys[i] = values[i * columnCount];
			}

			// Converting once here means every key comparison uses the same typed rule (number,
			// text or boolean) chosen from the lookup value's type.
			Operand operand = Operand.Create(lookupValue, flags);
			// Reference comparison against the shared sentinel; returning here also keeps the base
			// Operand.Compare, which throws, from ever being called on this path.
			if (operand == Operand.EmptyOperand)
				return ErrorValue.InvalidValue;

			int match;
			// The binary search finds an exact match or the last key below the lookup value; the
			// linear search only finds an exact match.
			if (sorted == true)
				match = BinarySearch(keys, operand);
			else
				match = LinearSearch(keys, operand);
			// A negative index from either search means nothing usable was found, including a
			// lookup value smaller than every sorted key.
			if (match < 0)
				return ErrorValue.NotAvailable;
			// Example: in a 2-row, 3-column table, HLOOKUP with index 1 and match 2 reads values[1
			// * 3 + 2] = values[5], the last cell of the second row; VLOOKUP with match 2 and
			// index 1 on a 3-row, 2-column table reads values[2 * 2 + 1] = values[5].
			if (isHorizontal == true)
				return values[index * columnCount + match];
			else
				return values[match * columnCount + index];
		}

		public override string FunctionName()
		{
		  return "VLOOKUP";
		}

		/// <summary>
		/// With MinArgs below, a call takes three or four arguments, which is why Evaluate only
		/// reads args[3] when the length exceeds three.
		/// </summary>
		public override int MaxArgs()
		{
		  return 4;
		}
        public override int MinArgs()
		{
		  return 3;
		}

		public override bool ReturnsScalar()
		{
		  return false;
		}
		// this method does a binary search through the passed in
		// array values for the first element matching operand
		private int BinarySearch(object[] values, Operand operand)
		{
			// start by searching the entire array
			BinarySearchState state = new BinarySearchState(values.Length - 1);
			// Every pass either returns or shrinks the low..high range through state.Update,
			// directly or inside ProbeForward, so the loop ends.
			while (true)
			{
				int middle = state.Middle();
				// An empty range means no exact match exists; low - 1 is then the last key below
				// the operand. Example: keys 1, 3, 5, 7 and operand 4 go middle 1 (3 < 4, low
				// becomes 2), middle 2 (5 > 4, high becomes 1), and the result is 1, the key 3.
				// For an empty key array high starts at -1, so the result is -1.
				if (middle < 0)
				{
					// this sets the startIndex to the proper location
					int result = state.Low() - 1;
					return result;
				}
				// Compare returns -1 when the operand is below the key, 0 on equality, 1 when
				// above, and -2 when the key's type cannot be compared with the operand.
				int comparison = operand.Compare(values[middle]);
				// An incomparable key at the midpoint cannot direct the search, so the keys after
				// it are probed instead; when ProbeForward finds no equal key it has already
				// narrowed the state, and the loop simply restarts.
				if (comparison == -2)
				{
					int found = ProbeForward(values, operand, state, middle);
					if (found < 0)
						continue;
					// ProbeForward returns an index only for an equal key, so the recomputed
					// comparison below is always 0 and the exact-match branch runs.
					middle = found;
					comparison = operand.Compare(values[middle]);
				}
				// End is high + 1 because FindLastMatch excludes its end, which keeps the scan
				// inside the current search range. Example: keys 1, 3, 3, 5 and operand 3 first
				// hit middle 1; the scan then stops at key 5 and returns 2, the last of the equal
				// keys.
				if (comparison == 0)
				{
					// this sets the startIndex to the proper location
					int result = FindLastMatch(values, operand, middle, state.High() + 1);
					return result;
				}
				// An operand below the key drops the upper half (high = middle - 1); otherwise the
				// lower half is dropped (low = middle + 1).
				state.Update(middle, comparison == -1);
			}
		}

		// this method does a linear search through the passed in
       // array values for the first element matching operand
       private int LinearSearch(object[] values, Operand operand)
       {
         // Returns the first equal key, so duplicates resolve to the earliest; incomparable keys
         // compare as -2 and are simply passed over.
         for (int i = 0; i < values.Length; i++)
         {
           if (operand.Compare(values[i]) == 0)
             return i;
         }
         return -1;
       }

		// this method does a linear search through the passed in
		// array values between start and end (non-inclusive) for the
		// last element matching operand; start is the index used for the
		// last data match
		private int FindLastMatch(object[] values, Operand operand, int start, int end)
		{
		  // Walks right from just after start and returns the index before the first key that is
		  // not equal, treating an incomparable key (-2) as a non-match.
		  for (int i = start + 1; i < end; i++)
		  {
		    if (operand.Compare(values[i]) != 0)
		      return (i - 1);
		  }
		  // Reached when every key up to end is equal, or when end <= start + 1; example: start 2
		  // and end 3 give max(2, 2) = 2, and start 2 with end 2 still returns start.
		  return (Math.Max(start, end - 1));
		}

		// this method does a variation on the binary search through the passed
		// in array values after start for the first element that can be
		// compared with operand
		private int ProbeForward(object[] values, Operand operand, BinarySearchState state, int start)
		{
			// Only indexes after start and up to the current high are probed. Passing high means
			// nothing comparable lay to the right, so the range shrinks to below start.
			int index = start;
			// High is read once, so the probe is bounded by the range as it stood before any
			// Update made here.
			int high = state.High();

		  while (true)
		  {
		    index++;
				int comparison;
				// Running past high means no comparable key exists to the right of start, so high
				// is set to start - 1 and only the left part is searched next.
				if (index > high)
				{
					state.Update(start, true);
					return -1;
				}
		    comparison = operand.Compare(values[index]);
		    // A larger key found at the position just before high also moves high to start - 1,
		    // which discards everything from start onwards rather than narrowing around index.
		    if (comparison == -1 && index == high - 1)
		    {
		      state.Update(start, true);
					return -1;
		    }
		    // Incomparable keys are skipped one by one until a comparable key or the end of the
		    // range is reached.
		    if (comparison == -2)
		      continue;
		    // Only an equal key is returned; the caller then runs FindLastMatch from this index.
		    if (comparison == 0)
		    {
					return index;
		    }
		    // The first comparable but unequal key acts as the pivot, so the range is narrowed
		    // around index rather than around start.
		    state.Update(index, comparison == -1);
		    return -1;
		  }
		}
	}

	// HLOOKUP
	internal sealed class HLookupFunction: LookupFunction
	{
		/// <summary>
		/// This string is matched exactly in LookupFunction.Evaluate to select horizontal indexing,
		/// and the registry stores this instance under the same name.
		/// </summary>
		public override string FunctionName()
		{
		  return "HLOOKUP";
		}
	}

// END HLOOKUP and VLOOKUP


// CLASSES INTERNAL TO VLOOKUP:
  internal sealed class CompareSign
  {
    // this method forces the result of an integer comparison to be
    // in the range [-1, 1]
    public static int Sign(int value)
    {
			// Comparisons such as String.Compare may return any magnitude, and clamping lets the
			// search code test exactly against -1, 0 and 1.
			int result;
      if (value < 0)
        result = -1;
      else if (value > 0)
        result = 1;
      else
        result = 0;
			return result;
    }
  }

	/// <summary>
	/// Typed comparison object for the lookup value; subclasses return -2 for a key of an
	/// incomparable type, or -1, 0 or 1 from comparing their own value with the key.
	/// </summary>
	internal class Operand
	{

		/// <summary>
		/// The flags object is handed to FormulaUtil conversions; NumberOperand is the subclass in
		/// this file that reads it.
		/// </summary>
		protected internal FeatureFlags EvalContext;

		protected internal Operand(FeatureFlags flags)
		{
		  EvalContext = flags;
		}

		/// <summary>
		/// Only the EmptyOperand sentinel is a plain Operand and falls back to this method;
		/// Evaluate returns before comparing with it.
		/// </summary>
		public virtual int Compare(object value)
		{
			throw new NotSupportedException();
		}

		// this is a static factory method for instances of Operand
		public static Operand Create(object value, FeatureFlags flags)
		{
			double[] number;
		  // A null lookup value is searched for as the number 0, so it can match numeric keys but
		  // never text or boolean keys.
		  if (value == null)
		    return new NumberOperand(0, flags);
		  if (value is string)
		    return new StringOperand((string)value, flags);
		  if (value is bool)
		    return new BooleanOperand((bool)value, flags);
			// Dates become NumberOperand values so they can be compared with numeric keys and with
			// other dates in the table.
			if (FormulaUtil.IsNumericType(value) || value is DateTime)
			{
        number = new double[1];
        FormulaUtil.TryGetDouble(value, number, flags.IsEnabled());
        return new NumberOperand(number[0], flags);
      }
			// Any other type, such as an error value or a block, gets the sentinel, which Evaluate
			// turns into InvalidValue.
			return Operand.EmptyOperand;
		}

		/// <summary>
		/// Shared sentinel, compared by reference, with null flags; every caller gets this same
		/// instance.
		/// </summary>
		public static Operand EmptyOperand = new Operand(null);
	}

	// this class handles comparisons with numbers
	internal sealed class NumberOperand: Operand
  {
    // the value against which the objects are to be compared
    private double value;

    public NumberOperand(double value, FeatureFlags flags)
    :base(flags)
    {
      this.value = value;
    }

    public override int Compare(object other)
    {
			double[] number;
      // Text and boolean keys never match a number, even text such as "5".
      if (!FormulaUtil.IsNumericType(other) && !(other is DateTime))
        return -2;
      number = new double[1];
      FormulaUtil.TryGetDouble(other, number, EvalContext.IsEnabled());
      // Double.CompareTo yields a positive result when this.value is larger, so an operand 4
      // against a key 5 gives -1, which moves the binary search to the lower half.
      return CompareSign.Sign(this.value.CompareTo(number[0]));
    }
  }

	// this class handles comparisons with booleans
  internal sealed class BooleanOperand: Operand
  {
    // the value against which the objects are to be compared
    private bool value;

    public BooleanOperand(bool value, FeatureFlags flags)
    :base(flags)
    {
      this.value = value;
    }

    public override int Compare(object other)
    {
			int result;
      // Only boolean keys are comparable, and false orders before true: operand true against key
      // false gives 1.
      if (!(other is bool))
        result = -2;
			else if (this.value == (bool)other)
        result = 0;
      else if (this.value == true)
        result = 1;
      else
        result = -1;
			return result;
    }
  }

	// this class handles comparisons with strings
	internal sealed class StringOperand: Operand
	{
		// the value against which the objects are to be compared
		private string value;

		public StringOperand(string value, FeatureFlags flags)
		:base(flags)
		{
			this.value = value;
		}

		public override int Compare(object other)
		{
			string text;
			// Numbers and booleans are never equal to a text lookup value, even when their text
			// would match.
			if (!(other is string))
				return -2;
			text = FormulaUtil.ToText(other);
			// The three-argument String.Compare ignores case and uses the current culture, so
			// "abc" equals "ABC" here and a text table must be sorted in that same order for the
			// binary search.
			return CompareSign.Sign(String.Compare(this.value, text, true));
		}
	}

	// used in the internal binary search
	internal sealed class BinarySearchState
	{

		/// <summary>
		/// Low starts at 0 by default, so a new state covers indices 0 through the high passed to
		/// the constructor.
		/// </summary>
		private int low;
		private int high;

		public BinarySearchState(int high)
		{
			this.high = high;
		}
		public int Middle()
		{
			int result;
			// High below low marks an empty range with -1, which valid midpoints never produce
			// because low is never negative. Example: low 2 and high 3 give midpoint 2.
			if (high < low)
				result = -1;
			else
				result = (low + high)/2;
			return result;
		}
		public int Low()
		{
			int result = low;
			return result;
		}
		public int High()
		{
			int result = high;
			return result;
		}
		/// <summary>
		/// Below drops everything from index upwards; otherwise everything from index downwards is
		/// dropped. Index itself always leaves the range.
		/// </summary>
		public void Update(int index, bool below)
		{
			if (below == true)
				this.high = index - 1;
			else
				this.low = index + 1;
		}
	}
// END VLOOKUP AND CLASSES

	// this class handles custom functions
	internal sealed class CustomFunction:SpreadsheetFunction
	{
		/// <summary>
		/// Kept in upper case so FunctionName agrees with the upper-case keys that
		/// FunctionRegistry2.Find looks up.
		/// </summary>
		private string name;
		private MelmeTro.ICustomFunction function;


		public CustomFunction(string name, MelmeTro.ICustomFunction function)
		{
			this.name = name.ToUpper();
			this.function = function;
		}

		public override object Evaluate(object[] args, FeatureFlags flags)
		{
			// Only the argument array is passed on; the feature flags are not forwarded to the
			// user function.
			object result = function.Evaluate(args);
			return result;
		}

		public override int MaxArgs()
		{
		  // Any argument count from 0 to 255 is accepted; checking counts further is left to the
		  // wrapped function.
		  return 255;
		}

		public override int MinArgs()
		{
		  return 0;
		}

		public override string FunctionName()
		{
		  return name;
		}
	}

	// this class merely holds the names of all the built-in functions
	// and the table of built-in functions
	internal sealed class FunctionRegistry2
	{
		/// <summary>
		/// These name fields stay null until the static constructor assigns them, and they are used
		/// there as the table keys.
		/// </summary>
		private static string DateName;
		private static string DateValueName;
		private static string DayName;
		private static string Days360Name;
		private static string EDateName;
		private static string EOMonthName;
		private static string HourName;
		private static string MinuteName;
		private static string MonthName;
		private static string NowName;
		private static string SecondName;
		private static string TimeName;
		private static string TimeValueName;
		private static string TodayName;
		private static string WeekdayName;
		private static string WeekNumName;
		private static string YearName;
		private static string ErrorTypeName;
		private static string IsBlankName;
		private static string IsErrName;
		private static string IsErrorName;
		private static string IsEvenName;
		private static string IsLogicalName;
		private static string IsNaName;
		private static string IsNonTextName;
		private static string IsNumberName;
		private static string IsOddName;
		private static string IsRefName;
		private static string IsTextName;
		private static string NName;
		private static string NaName;
		private static string TypeName;
		private static string AndName;
		private static string FalseName;
		private static string IfName;
		private static string NotName;
		private static string OrName;
		private static string TrueName;
		private static string AddressName;
		private static string ChooseName;
		private static string ColumnName;
		private static string ColumnsName;
		private static string HLookupName;
		private static string IndexName;
		private static string RowName;
		private static string RowsName;
		private static string VLookupName;
		private static string AbsName;
		private static string AcosName;
		private static string AcoshName;
		private static string AsinName;
		private static string AsinhName;
		private static string AtanName;
		private static string Atan2Name;
		private static string AtanhName;
		private static string CeilingName;
		private static string CombinName;
		private static string CosName;
		private static string CoshName;
		private static string DegreesName;
		private static string EvenName;
		private static string ExpName;
		private static string FactName;
		private static string FactDoubleName;
		private static string FloorName;
		private static string GcdName;
		private static string IntName;
		private static string LcmName;
		private static string LnName;
		private static string LogName;
		private static string Log10Name;
		private static string ModName;
		private static string OddName;
		private static string PiName;
		private static string PowerName;
		private static string ProductName;
		private static string QuotientName;
		private static string RadiansName;
		private static string RandName;
		private static string RandBetweenName;
		private static string RoundName;
		private static string RoundDownName;
		private static string RoundUpName;
		private static string SeriesSumName;
		private static string SignName;
		private static string SinName;
		private static string SinhName;
		private static string SqrtName;
		private static string SqrtPiName;
		private static string SubtotalName;
		private static string SumName;
		private static string SumIfName;
		private static string SumProductName;
		private static string SumSqName;
		private static string SumX2MY2Name;
		private static string SumX2PY2Name;
		private static string SumXMY2Name;
		private static string TanName;
		private static string TanhName;
		private static string TruncName;
		private static string AverageName;
		private static string CountName;
		private static string CountAName;
		private static string CountBlankName;
		private static string CountIfName;
		private static string MaxName;
		private static string MinName;
		private static string VarName;
		private static string VarPName;
		private static string StdDevName;
		private static string StdDevPName;
		private static string CharName;
		private static string CleanName;
		private static string CodeName;
		private static string ConcatenateName;
		private static string DollarName;
		private static string ExactName;
		private static string FindName;
		private static string FixedName;
		private static string LeftName;
		private static string LenName;
		private static string LowerName;
		private static string MidName;
		private static string ProperName;
		private static string ReplaceName;
		private static string ReptName;
		private static string RightName;
		private static string SearchName;
		private static string SubstituteName;
		private static string TName;
		private static string TrimName;
		private static string UpperName;
		private static string ValueName;

		// lookup functions
		internal static SpreadsheetFunction AddressFunction = new AddressFunction();
		/// <summary>
		/// Each function object is created once per process and shared by every registry instance
		/// through the static table.
		/// </summary>
		internal static SpreadsheetFunction ChooseFunction = new ChooseFunction();
		internal static SpreadsheetFunction ColumnFunction = new ColumnFunction();
		internal static SpreadsheetFunction ColumnsFunction = new ColumnsFunction();
		internal static SpreadsheetFunction IndexFunction = new IndexFunction();
		internal static SpreadsheetFunction RowFunction = new RowFunction();
		internal static SpreadsheetFunction RowsFunction = new RowsFunction();
		internal static SpreadsheetFunction HLookupFunction = new HLookupFunction();
		/// <summary>
		/// VLOOKUP uses the base LookupFunction directly, whose FunctionName returns "VLOOKUP" and
		/// therefore selects vertical indexing.
		/// </summary>
		internal static SpreadsheetFunction VLookupFunction = new LookupFunction();

		// information functions
		internal static SpreadsheetFunction ErrorTypeFunction = new ErrorTypeFunction();
		internal static SpreadsheetFunction IsBlankFunction = new IsBlankFunction();
		internal static SpreadsheetFunction IsErrFunction = new IsErrFunction();
		internal static SpreadsheetFunction IsEvenFunction = new IsEvenFunction();
		internal static SpreadsheetFunction IsErrorFunction = new IsErrorFunction();
		internal static SpreadsheetFunction IsLogicalFunction = new IsLogicalFunction();
		internal static SpreadsheetFunction IsNaFunction = new IsNaFunction();
		internal static SpreadsheetFunction IsNonTextFunction = new IsNonTextFunction();
		internal static SpreadsheetFunction IsNumberFunction = new IsNumberFunction();
		internal static SpreadsheetFunction IsOddFunction = new IsOddFunction();
		internal static SpreadsheetFunction IsRefFunction = new IsReferenceFunction();
		internal static SpreadsheetFunction IsTextFunction = new IsTextFunction();
		internal static SpreadsheetFunction NFunction = new NumberFunction();
		internal static SpreadsheetFunction NaFunction = new NaFunction();
		internal static SpreadsheetFunction TypeFunction = new TypeFunction();

		// date functions
		internal static SpreadsheetFunction DateFunction = new DateFunction();
		internal static SpreadsheetFunction DateValueFunction = new DateValueFunction();
		internal static SpreadsheetFunction DayFunction = new DayFunction();
		internal static SpreadsheetFunction Days360Function = new Days360Function();
		internal static SpreadsheetFunction EDateFunction = new EdateFunction();
		internal static SpreadsheetFunction EOMonthFunction = new EomonthFunction();
		internal static SpreadsheetFunction HourFunction = new HourFunction();
		internal static SpreadsheetFunction MinuteFunction = new MinuteFunction();
		internal static SpreadsheetFunction MonthFunction = new MonthFunction();
		internal static SpreadsheetFunction NowFunction = new NowFunction();
		internal static SpreadsheetFunction SecondFunction = new SecondFunction();
		internal static SpreadsheetFunction TimeFunction = new TimeFunction();
		internal static SpreadsheetFunction TimeValueFunction = new TimeValueFunction();
		internal static SpreadsheetFunction TodayFunction = new TodayFunction();
		internal static SpreadsheetFunction WeekdayFunction = new WeekdayFunction();
		internal static SpreadsheetFunction WeekNumFunction = new WeeknumFunction();
		internal static SpreadsheetFunction YearFunction = new YearFunction();

		// math functions
		internal static SpreadsheetFunction AbsFunction = new AbsFunction();
		internal static SpreadsheetFunction AcosFunction = new AcosFunction();
		internal static SpreadsheetFunction AcoshFunction = new AcoshFunction();
		internal static SpreadsheetFunction AsinFunction = new AsinFunction();
		internal static SpreadsheetFunction AsinhFunction = new AsinhFunction();
		internal static SpreadsheetFunction AtanFunction = new AtanFunction();
		internal static SpreadsheetFunction Atan2Function = new Atan2Function();
		internal static SpreadsheetFunction AtanhFunction = new AtanhFunction();
		internal static SpreadsheetFunction AverageFunction = new AverageFunction();
		internal static SpreadsheetFunction CeilingFunction = new CeilingFunction();
		internal static SpreadsheetFunction CombinFunction = new CombinFunction();
		internal static SpreadsheetFunction CosFunction = new CosFunction();
		internal static SpreadsheetFunction CoshFunction = new CoshFunction();
		internal static SpreadsheetFunction SumFunction = new SumFunction();
		internal static SpreadsheetFunction SumIfFunction = new SumIfFunction();
		internal static SpreadsheetFunction SumProductFunction = new SumProductFunction();
		internal static SpreadsheetFunction SumSqFunction = new SumSqFunction();
		internal static SpreadsheetFunction SumX2MY2Function = new SumX2MY2Function();
		internal static SpreadsheetFunction SumX2PY2Function = new SumX2PY2Function();
		internal static SpreadsheetFunction SumXMY2Function = new SumXMY2Function();
		internal static SpreadsheetFunction DegreesFunction = new DegreesFunction();
		internal static SpreadsheetFunction EvenFunction = new EvenFunction();
		internal static SpreadsheetFunction ExpFunction = new ExpFunction();
		internal static SpreadsheetFunction FactFunction = new FactFunction();
		internal static SpreadsheetFunction FactDoubleFunction = new FactDoubleFunction();
		internal static SpreadsheetFunction FloorFunction = new FloorFunction();
		internal static SpreadsheetFunction GcdFunction = new GcdFunction();
		internal static SpreadsheetFunction IntFunction = new IntFunction();
		internal static SpreadsheetFunction LcmFunction = new LcmFunction();
		internal static SpreadsheetFunction LnFunction = new LnFunction();
		internal static SpreadsheetFunction LogFunction = new LogFunction();
		internal static SpreadsheetFunction Log10Function = new Log10Function();
		internal static SpreadsheetFunction ModFunction = new ModFunction();
		internal static SpreadsheetFunction OddFunction = new OddFunction();
		internal static SpreadsheetFunction PiFunction = new PiFunction();
		internal static SpreadsheetFunction PowerFunction = new PowerFunction();
		internal static SpreadsheetFunction ProductFunction = new ProductFunction();
		internal static SpreadsheetFunction QuotientFunction = new QuotientFunction();
		internal static SpreadsheetFunction RadiansFunction = new RadiansFunction();
		internal static SpreadsheetFunction RandFunction = new RandFunction();
		internal static SpreadsheetFunction RandBetweenFunction = new RandBetweenFunction();
		internal static SpreadsheetFunction RoundFunction = new RoundFunction();
		internal static SpreadsheetFunction RoundDownFunction = new RoundDownFunction();
		internal static SpreadsheetFunction RoundUpFunction = new RoundUpFunction();
		internal static SpreadsheetFunction SeriesSumFunction = new SeriesSumFunction();
		internal static SpreadsheetFunction SignFunction = new SignFunction();
		internal static SpreadsheetFunction SinFunction = new SinFunction();
		internal static SpreadsheetFunction SinhFunction = new SinhFunction();
		internal static SpreadsheetFunction SqrtFunction = new SqrtFunction();
		internal static SpreadsheetFunction SqrtPiFunction = new SqrtPiFunction();
		internal static SpreadsheetFunction TanFunction = new TanFunction();
		internal static SpreadsheetFunction TanhFunction = new TanhFunction();
		internal static SpreadsheetFunction TruncFunction = new TruncFunction();

		// logical functions
		internal static SpreadsheetFunction AndFunction = new AndFunction();
		internal static SpreadsheetFunction IfFunction = new IfFunction();
		internal static SpreadsheetFunction TrueFunction = new TrueFunction();
		internal static SpreadsheetFunction FalseFunction = new FalseFunction();
		internal static SpreadsheetFunction OrFunction = new OrFunction();
		internal static SpreadsheetFunction NotFunction = new NotFunction();

		// statistics functions
		internal static SpreadsheetFunction CountFunction = new CountFunction();
		internal static SpreadsheetFunction CountAFunction = new CountAFunction();
		internal static SpreadsheetFunction CountBlankFunction = new CountBlankFunction();
		internal static SpreadsheetFunction CountIfFunction = new CountIfFunction();
		internal static SpreadsheetFunction MaxFunction = new MaxFunction();
		internal static SpreadsheetFunction MinFunction = new MinFunction();
		internal static SpreadsheetFunction StdDevFunction = new StdDevFunction();
		internal static SpreadsheetFunction StdDevPFunction = new StdDevPFunction();
		internal static SpreadsheetFunction SubtotalFunction = new SubtotalFunction();
		internal static SpreadsheetFunction VarFunction = new VarFunction();
		internal static SpreadsheetFunction VarPFunction = new VarPFunction();

		// text functions
		internal static SpreadsheetFunction TrimFunction = new TrimFunction();
		internal static SpreadsheetFunction MidFunction = new MidFunction();
		internal static SpreadsheetFunction LeftFunction = new LeftFunction();
		internal static SpreadsheetFunction RightFunction = new RightFunction();
		internal static SpreadsheetFunction CharFunction = new CharFunction();
		internal static SpreadsheetFunction CleanFunction = new CleanFunction();
		internal static SpreadsheetFunction ConcatenateFunction = new ConcatenateFunction();
		internal static SpreadsheetFunction ExactFunction = new ExactFunction();
		internal static SpreadsheetFunction LenFunction = new LengthFunction();
		internal static SpreadsheetFunction LowerFunction = new LowerFunction();
		internal static SpreadsheetFunction UpperFunction = new UpperFunction();
		internal static SpreadsheetFunction ReplaceFunction = new ReplaceFunction();
		internal static SpreadsheetFunction FindFunction = new FindFunction();
		internal static SpreadsheetFunction ProperFunction = new ProperFunction();
		internal static SpreadsheetFunction ReptFunction = new RepeatFunction();
		internal static SpreadsheetFunction SubstituteFunction = new SubstituteFunction();
		internal static SpreadsheetFunction TFunction = new TextTypeFunction();
		internal static SpreadsheetFunction ValueFunction = new ValueFunction();
		internal static SpreadsheetFunction FixedFunction = new FixedFunction();
		internal static SpreadsheetFunction DollarFunction = new DollarFunction();
		internal static SpreadsheetFunction CodeFunction = new CodeFunction();

		// web functions
		internal static SpreadsheetFunction SearchFunction = new SearchFunction();

		// the hashtable of all functions, indexed by name
		private static MyHashtable<string, SpreadsheetFunction> builtInFunctions = new MyHashtable<string, SpreadsheetFunction>();

		// static initializer - initializes the built-in function table
		static FunctionRegistry2()
		{
			// this is a hashtable of function objects, keyed by the name of
			// the function. all properly implemented functions must be in
			// this table

			// date functions
			DateName = "DATE";
			DateValueName = "DATEVALUE";
			DayName = "DAY";
			Days360Name = "DAYS360";
			EDateName = "EDATE";
			EOMonthName = "EOMONTH";
			HourName = "HOUR";
			MinuteName = "MINUTE";
			MonthName = "MONTH";
			NowName = "NOW";
			SecondName = "SECOND";
			TimeName = "TIME";
			TimeValueName = "TIMEVALUE";
			TodayName = "TODAY";
			WeekdayName = "WEEKDAY";
			WeekNumName = "WEEKNUM";
			YearName = "YEAR";

			// information functions
			ErrorTypeName = "ERROR.TYPE";
			IsBlankName = "ISBLANK";
			IsErrName = "ISERR";
			IsErrorName = "ISERROR";
			IsEvenName = "ISEVEN";
			IsLogicalName = "ISLOGICAL";
			IsNaName = "ISNA";
			IsNonTextName = "ISNONTEXT";
			IsNumberName = "ISNUMBER";
			IsOddName = "ISODD";
			IsRefName = "ISREF";
			IsTextName = "ISTEXT";
			NName = "N";
			NaName = "NA";
			TypeName = "TYPE";

			// logical functions
			AndName = "AND";
			FalseName = "FALSE";
			IfName = "IF";
			NotName = "NOT";
			OrName = "OR";
			TrueName = "TRUE";

			// lookup functions
			AddressName = "ADDRESS";
			ChooseName = "CHOOSE";
			ColumnName = "COLUMN";
			ColumnsName = "COLUMNS";
			HLookupName = "HLOOKUP";
			IndexName = "INDEX";
			RowName = "ROW";
			RowsName = "ROWS";
			VLookupName = "VLOOKUP";

			// math functions
			AbsName = "ABS";
			AcosName = "ACOS";
			AcoshName = "ACOSH";
			AsinName = "ASIN";
			AsinhName = "ASINH";
			AtanName = "ATAN";
			Atan2Name = "ATAN2";
			AtanhName = "ATANH";
			CeilingName = "CEILING";
			CombinName = "COMBIN";
			CosName = "COS";
			CoshName = "COSH";
			DegreesName = "DEGREES";
			EvenName = "EVEN";
			ExpName = "EXP";
			FactName = "FACT";
			FactDoubleName = "FACTDOUBLE";
			FloorName = "FLOOR";
			GcdName = "GCD";
			IntName = "INT";
			LcmName = "LCM";
			LnName = "LN";
			LogName = "LOG";
			Log10Name = "LOG10";
			ModName = "MOD";
			OddName = "ODD";
			PiName = "PI";
			PowerName = "POWER";
			ProductName = "PRODUCT";
			QuotientName = "QUOTIENT";
			RadiansName = "RADIANS";
			RandName = "RAND";
			RandBetweenName = "RANDBETWEEN";
			RoundName = "ROUND";
			RoundDownName = "ROUNDDOWN";
			RoundUpName = "ROUNDUP";
			SeriesSumName = "SERIESSUM";
			SignName = "SIGN";
			SinName = "SIN";
			SinhName = "SINH";
			SqrtName = "SQRT";
			SqrtPiName = "SQRTPI";
			SubtotalName = "SUBTOTAL";
			SumName = "SUM";
			SumIfName = "SUMIF";
			SumProductName = "SUMPRODUCT";
			SumSqName = "SUMSQ";
			SumX2MY2Name = "SUMX2MY2";
			SumX2PY2Name = "SUMX2PY2";
			SumXMY2Name = "SUMXMY2";
			TanName = "TAN";
			TanhName = "TANH";
			TruncName = "TRUNC";

			// statistics functions
			AverageName = "AVERAGE";
			CountName = "COUNT";
			CountAName = "COUNTA";
			CountBlankName = "COUNTBLANK";
			CountIfName = "COUNTIF";
			MaxName = "MAX";
			MinName = "MIN";
			VarName = "VAR";
			VarPName = "VARP";
			StdDevName = "STDEV";
			StdDevPName = "STDEVP";

			// text functions
			CharName = "CHAR";
			CleanName = "CLEAN";
			CodeName = "CODE";
			ConcatenateName = "CONCATENATE";
			DollarName = "DOLLAR";
			ExactName = "EXACT";
			FindName = "FIND";
			FixedName = "FIXED";
			LeftName = "LEFT";
			LenName = "LEN";
			LowerName = "LOWER";
			MidName = "MID";
			ProperName = "PROPER";
			ReplaceName = "REPLACE";
			ReptName = "REPT";
			RightName = "RIGHT";
			SearchName = "SEARCH";
			SubstituteName = "SUBSTITUTE";
			TName = "T";
			TrimName = "TRIM";
			UpperName = "UPPER";
			ValueName = "VALUE";
			// Static field initializers run before this constructor body, so the function objects
			// exist by now; the names are assigned above because a null key would make Dictionary
			// throw ArgumentNullException.
			builtInFunctions.Put(AddressName, AddressFunction);
			builtInFunctions.Put(ChooseName, ChooseFunction);
			builtInFunctions.Put(ColumnName, ColumnFunction);
			builtInFunctions.Put(ColumnsName, ColumnsFunction);
			builtInFunctions.Put(IndexName, IndexFunction);
			builtInFunctions.Put(RowName, RowFunction);
			builtInFunctions.Put(RowsName, RowsFunction);
			builtInFunctions.Put(VLookupName, VLookupFunction);
			builtInFunctions.Put(HLookupName, HLookupFunction);


			builtInFunctions.Put(ErrorTypeName, ErrorTypeFunction);
			builtInFunctions.Put(IsBlankName, IsBlankFunction);
			builtInFunctions.Put(IsErrName, IsErrFunction);
			builtInFunctions.Put(IsEvenName, IsEvenFunction);
			builtInFunctions.Put(IsErrorName, IsErrorFunction);
			builtInFunctions.Put(IsLogicalName, IsLogicalFunction);
			builtInFunctions.Put(IsNaName, IsNaFunction);
			builtInFunctions.Put(IsNonTextName, IsNonTextFunction);
			builtInFunctions.Put(IsNumberName, IsNumberFunction);
			builtInFunctions.Put(IsOddName, IsOddFunction);
			builtInFunctions.Put(IsRefName, IsRefFunction);
			builtInFunctions.Put(IsTextName, IsTextFunction);
			builtInFunctions.Put(NName, NFunction);
			builtInFunctions.Put(NaName, NaFunction);
			builtInFunctions.Put(TypeName, TypeFunction);
			builtInFunctions.Put(DateName, DateFunction);
			builtInFunctions.Put(DateValueName, DateValueFunction);
			builtInFunctions.Put(DayName, DayFunction);
			builtInFunctions.Put(Days360Name, Days360Function);
			builtInFunctions.Put(EDateName, EDateFunction);
			builtInFunctions.Put(EOMonthName, EOMonthFunction);
			builtInFunctions.Put(HourName, HourFunction);
			builtInFunctions.Put(MinuteName, MinuteFunction);
			builtInFunctions.Put(MonthName, MonthFunction);
			builtInFunctions.Put(NowName, NowFunction);
			builtInFunctions.Put(SecondName, SecondFunction);
			builtInFunctions.Put(TimeName, TimeFunction);
			builtInFunctions.Put(TimeValueName, TimeValueFunction);
			builtInFunctions.Put(TodayName, TodayFunction);
			builtInFunctions.Put(WeekdayName, WeekdayFunction);
			builtInFunctions.Put(WeekNumName, WeekNumFunction);
			builtInFunctions.Put(YearName, YearFunction);
			builtInFunctions.Put(AbsName, AbsFunction);
			builtInFunctions.Put(AcosName, AcosFunction);
			builtInFunctions.Put(AcoshName, AcoshFunction);
			builtInFunctions.Put(AsinName, AsinFunction);
			builtInFunctions.Put(AsinhName, AsinhFunction);
			builtInFunctions.Put(AtanName, AtanFunction);
			builtInFunctions.Put ( Atan2Name, Atan2Function);
			builtInFunctions.Put(AtanhName, AtanhFunction);
			builtInFunctions.Put(AverageName, AverageFunction);
			builtInFunctions.Put(CeilingName, CeilingFunction);
			builtInFunctions.Put(CombinName, CombinFunction);
			builtInFunctions.Put(CosName, CosFunction);
			builtInFunctions.Put(CoshName, CoshFunction);
			builtInFunctions.Put(SumName, SumFunction);
			builtInFunctions.Put(SumIfName, SumIfFunction);
			builtInFunctions.Put(SumProductName, SumProductFunction);
			builtInFunctions.Put(SumSqName, SumSqFunction);
			builtInFunctions.Put(SumX2MY2Name, SumX2MY2Function);
			builtInFunctions.Put(SumX2PY2Name, SumX2PY2Function);
			builtInFunctions.Put(SumXMY2Name, SumXMY2Function);
			builtInFunctions.Put(DegreesName, DegreesFunction);
			builtInFunctions.Put(EvenName, EvenFunction);
			builtInFunctions.Put(ExpName, ExpFunction);
			builtInFunctions.Put(FactName, FactFunction);
			builtInFunctions.Put(FactDoubleName, FactDoubleFunction);
			builtInFunctions.Put(FloorName, FloorFunction);
			builtInFunctions.Put(GcdName, GcdFunction);
			builtInFunctions.Put(IntName, IntFunction);
			builtInFunctions.Put(LcmName, LcmFunction);
			builtInFunctions.Put(LnName, LnFunction);
			builtInFunctions.Put(LogName, LogFunction);
			builtInFunctions.Put(Log10Name, Log10Function);
			builtInFunctions.Put(ModName, ModFunction);
			builtInFunctions.Put(OddName, OddFunction);
			builtInFunctions.Put(PiName, PiFunction);
			builtInFunctions.Put(PowerName, PowerFunction);
			builtInFunctions.Put(ProductName, ProductFunction);
			builtInFunctions.Put(QuotientName, QuotientFunction);
			builtInFunctions.Put(RadiansName, RadiansFunction);
			builtInFunctions.Put(RandName, RandFunction);
			builtInFunctions.Put(RandBetweenName, RandBetweenFunction);
			builtInFunctions.Put(RoundName, RoundFunction);
			builtInFunctions.Put(RoundDownName, RoundDownFunction);
			builtInFunctions.Put(RoundUpName, RoundUpFunction);
			builtInFunctions.Put(SeriesSumName, SeriesSumFunction);
			builtInFunctions.Put(SignName, SignFunction);
			builtInFunctions.Put(SinName, SinFunction);
			builtInFunctions.Put(SinhName, SinhFunction);
			builtInFunctions.Put(SqrtName, SqrtFunction);
			builtInFunctions.Put(SqrtPiName, SqrtPiFunction);
			builtInFunctions.Put(TanName, TanFunction);
			builtInFunctions.Put(TanhName, TanhFunction);
			builtInFunctions.Put(TruncName, TruncFunction);
			builtInFunctions.Put(AndName, AndFunction);
			builtInFunctions.Put(IfName, IfFunction);
			builtInFunctions.Put(TrueName, TrueFunction);
			builtInFunctions.Put(FalseName, FalseFunction);
			builtInFunctions.Put(OrName, OrFunction);
			builtInFunctions.Put(NotName, NotFunction);
			builtInFunctions.Put(MaxName, MaxFunction);
			builtInFunctions.Put(MinName, MinFunction);
			builtInFunctions.Put(CountName, CountFunction);
			builtInFunctions.Put(CountAName, CountAFunction);
			builtInFunctions.Put(CountBlankName, CountBlankFunction);
			builtInFunctions.Put(CountIfName, CountIfFunction);
			builtInFunctions.Put(VarName, VarFunction);
			builtInFunctions.Put(VarPName, VarPFunction);
			builtInFunctions.Put(StdDevName, StdDevFunction);
			builtInFunctions.Put(StdDevPName, StdDevPFunction);
			builtInFunctions.Put(SubtotalName, SubtotalFunction);
			builtInFunctions.Put(TrimName, TrimFunction);
			builtInFunctions.Put(MidName, MidFunction);
			builtInFunctions.Put(LeftName, LeftFunction);
			builtInFunctions.Put(RightName, RightFunction);
			builtInFunctions.Put(CharName, CharFunction);
			builtInFunctions.Put(CleanName, CleanFunction);
			builtInFunctions.Put(ConcatenateName, ConcatenateFunction);
			builtInFunctions.Put(ExactName, ExactFunction);
			builtInFunctions.Put(LenName, LenFunction);
			builtInFunctions.Put(LowerName, LowerFunction);
			builtInFunctions.Put(UpperName, UpperFunction);
			builtInFunctions.Put(ReplaceName, ReplaceFunction);
			builtInFunctions.Put(FindName, FindFunction);
			builtInFunctions.Put(ProperName, ProperFunction);
			builtInFunctions.Put(ReptName, ReptFunction);
			builtInFunctions.Put(SubstituteName, SubstituteFunction);
			builtInFunctions.Put(TName, TFunction);
			builtInFunctions.Put(ValueName, ValueFunction);
			builtInFunctions.Put(FixedName, FixedFunction);
			builtInFunctions.Put(DollarName, DollarFunction);
			builtInFunctions.Put(CodeName, CodeFunction);
			builtInFunctions.Put(SearchName, SearchFunction);
		}

		// instance member - each instance has two tables, a built-in
		// table and a custom-function table. the built-in table is common to all
		// instances
		private MyHashtable<string, SpreadsheetFunction> customFunctions = new MyHashtable<string,SpreadsheetFunction>();

		// standard constructor
		public FunctionRegistry2()
		{
		}

		// method used to look up functions by name. this method first
		// looks in the built-in function table. if that fails, it looks in
		// the instance custom function table
		public SpreadsheetFunction Find(string name)
		{
			// Lookup is case-insensitive through upper-casing. Built-in names win, so a custom
			// function registered as "SUM" is never returned; an unknown name returns null.
			string key = name.ToUpper();
			SpreadsheetFunction function = builtInFunctions.Get(key);
			if (function == null)
				function = customFunctions.Get(key);
			return function;
		}

		// add a custom function, each new is available for the lifetime of
		// the current instance
		public void Register(MelmeTro.ICustomFunction function)
		{
			// The key comes from the implementing type's Name, upper-cased: a class named MyFunc
			// is called as MYFUNC in formulas. If the name holds a dot, TextHelper.Tail is given
			// the position after the last dot.
			string name = function.GetType().Name;
			name = name.ToUpper();
			int dot;
        if ((dot = name.LastIndexOf('.')) > -1)
				name = TextHelper.Tail(name, dot + 1);
			// Put overwrites, so registering another type with the same upper-cased name replaces
			// the earlier function for this instance only.
			customFunctions.Put(name, new CustomFunction(name, function));
		}
	}
}

namespace MelmeTro.ExcelOps.calc
{
// hashtable implementation

	public class MyHashtable<Tk, Tv>
	{
		/// <summary>
		/// All operations delegate to this dictionary; like Dictionary, a null key throws
		/// ArgumentNullException.
		/// </summary>
		private Dictionary<Tk, Tv> s_Table;

		public MyHashtable()
		{
			this.s_Table = new Dictionary<Tk, Tv>();
		}

		public MyHashtable(int initialCapacity)
		{
			// Capacity only presizes the dictionary; it does not limit how many entries can be
			// added.
			this.s_Table = new Dictionary<Tk, Tv>(initialCapacity);
		}

		public void Clear()
		{
			this.s_Table.Clear();
		}

		public void Remove(Tk tk)
		{
			// Removing a key that is absent does nothing.
			s_Table.Remove(tk);
		}

		public bool ContainsKey(Tk tk)
		{
			return this.s_Table.ContainsKey(tk);
		}

		public bool ContainsValue(Tv tv)
		{
			return this.s_Table.ContainsValue(tv);
		}

		public void Put(Tk tk, Tv tv)
		{
			// Indexer assignment adds a new key or replaces the value of an existing one, unlike
			// Dictionary.Add, which throws on a duplicate.
			this.s_Table[tk] = tv;
		}

		public Tv Get(Tk tk)
		{
			// A missing key returns default(Tv), null for reference types such as
			// SpreadsheetFunction, instead of throwing KeyNotFoundException; callers cannot tell
			// this apart from a key stored with a null value.
			if (!ContainsKey(tk))
				return default(Tv);
			return s_Table[tk];
		}

		public int Size()
		{
			return s_Table.Count;
		}

		/// <summary>
		/// Keys and Values return the dictionary's live collections, so later Put or Remove calls
		/// show up in them, and changing the table while enumerating them throws.
		/// </summary>
		public ICollection<Tk> Keys()
		{
			return s_Table.Keys;
		}

		public ICollection<Tv> Values()
		{
			return s_Table.Values;
		}
	}
}
