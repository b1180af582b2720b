/**
 * @file SelectionOption.cs
 * @brief This file implements SelectionOption class and their method.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Holds one selection row: an index, an option code kept in the base Sequence member, and low
    /// and high text values; the static helpers turn a numeric sign or option into its text code
    /// inside a TextBuffer2 the caller supplies.
    /// </summary>
    internal sealed class SelectionOption : EdiNodeBase
    {
        //
        // Comparison option values
        //
        public const int Equal = 0;
        /// <summary>
        /// Values 0 through 9 match the code strings below in order, and GetOptionCode relies on
        /// that pairing; for example Between (6) becomes "BT".
        /// </summary>
        public const int NotEqual = 1;
        public const int GreaterThan = 2;
        public const int LessThan = 3;
        public const int GreaterOrEqual = 4;
        public const int LessOrEqual = 5;
        public const int Between = 6;
        public const int NotBetween = 7;
        public const int ContainsPattern = 8;
        public const int NotPattern = 9;

        //
        // Comparison options
        //
        public const string EqualCode				= "EQ";
        public const string NotEqualCode			= "NE";
        public const string GreaterCode			= "GT";
        public const string LessCode			= "LT";
        public const string GreaterOrEqualCode		= "GE";
        public const string LessOrEqualCode		= "LE";
        public const string BetweenCode			= "BT";
        public const string NotBetweenCode		= "NB";
        public const string ContainsPatternCode            = "CP";
        public const string NotPatternCode            = "NP";

        //
        // Include / exclude signs
        //
        public const int SignInclude = 0;
        /// <summary>
        /// GetSignCode accepts only these two values and writes "I" for 0 or "E" for 1.
        /// </summary>
        public const int SignExclude = 1;

        //
        // Error codes
        //
        public const int InvalidSignError = 831;
        /// <summary>
        /// These are the ConnectionException codes: GetSignCode throws 831 and GetOptionCode throws
        /// 832.
        /// </summary>
        public const int InvalidOptionError = 832;

        #region	      数据成员
        private int index;
        /// <summary>
        /// Buffers are created by field initializers, which run before the constructor body, so the
        /// Reset call in each constructor finds them non-null.
        /// </summary>
        private TextBuffer2 lowValue = new TextBuffer2();
        private TextBuffer2 highValue = new TextBuffer2();
        #endregion

        #region     构造函数

        /// <summary>
	    /// Constructor
	    /// </summary>
        public SelectionOption()
        {
            this.Reset();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public SelectionOption(string low, string high, int index, int option)
        {
            // Reset comes first so the assignments below are not wiped; the option is stored here
            // without any range check.
            this.Reset();
            this.index = index;
            base.Sequence = option;
            this.lowValue.Set(low);
            this.highValue.Set(high);
        }
        #endregion

        #region       GetSignCode

        /// <summary>
        /// Returns whatever Set returns after writing the sign letter; for example sign 1 writes
        /// "E", while sign 2 throws before the buffer is touched.
        /// </summary>
        public static int GetSignCode(int sign, TextBuffer2 sys_dependent_obj )
        {
            int index = 0;

            if ( sign != SignInclude &&
                    sign != SignExclude )
            {
                throw new ConnectionException(InvalidSignError, "Invalid sign value.");
            }
            if (sign == SignExclude)
            {
                index = sys_dependent_obj.Set("E");
            }
            else
            {
                index = sys_dependent_obj.Set("I");
            }
            return index;
        }
        #endregion
        #region   GetOptionCode

        public static int GetOptionCode(int option, TextBuffer2 sys_dependent_obj )
        {
            int index;

            // Any value outside 0 to 9 reaches the default case and throws 832 without writing to
            // the buffer; for example option 3 writes "LT".
            switch (option)
            {
	            case Equal:
	                index = sys_dependent_obj.Set(EqualCode);
	                break;
	            case NotEqual:
	                index = sys_dependent_obj.Set(NotEqualCode);
	                break;
	            case GreaterThan:
	                index = sys_dependent_obj.Set(GreaterCode);
	                break;
	            case LessThan:
	                index = sys_dependent_obj.Set(LessCode);
	                break;
	            case GreaterOrEqual:
	                index = sys_dependent_obj.Set(GreaterOrEqualCode);
	                break;
	            case LessOrEqual:
	                index = sys_dependent_obj.Set(LessOrEqualCode);
	                break;
	            case Between:
	                index = sys_dependent_obj.Set(BetweenCode);
	                break;
	            case NotBetween:
	                index = sys_dependent_obj.Set(NotBetweenCode);
	                break;
	            case ContainsPattern:
	                index = sys_dependent_obj.Set(ContainsPatternCode);
	                break;
	            case NotPattern:
	                index = sys_dependent_obj.Set(NotPatternCode);
	                break;
	            default:
	                throw new ConnectionException(InvalidOptionError, "Invalid option value.");
            }
            return index;
        }
        #endregion

        #region 数据成员函数
        /// <summary>
        /// Zeroes the index and Sequence, which makes the option Equal, and clears both buffers.
        /// </summary>
        public void Reset()
        {
            this.index = 0;
            base.Sequence = 0;
            this.lowValue.Reset();
            this.highValue.Reset();
        }
        /// <summary>
        /// Returns the low value text, as set by SetLowValue or the constructor; the as cast gives
        /// null if the text is not a string.
        /// </summary>
        public string GetOsMajorVersion()
        {
            System.Collections.IEnumerable lowText = lowValue.GetText();
            return lowText as string;
        }
        public void SetLowValue(string low)
        {
            this.lowValue.Set(low);
        }
        /// <summary>
        /// Uses the same null-on-mismatch cast as the low value getter.
        /// </summary>
        public string GetHighValue()
        {
            System.Collections.IEnumerable highText = this.highValue.GetText();
            return highText as string;
        }

        public void SetHighValue(string high)
        {
            this.highValue.Set(high);
        }
        /// <summary>
        /// The index is written by the constructor, Reset and SetIndex and is read only here.
        /// </summary>
        public int GetIndex()
        {
            int currentIndex = this.index;
            return currentIndex;
        }
        public void SetIndex(int index)
        {
            this.index = index;
        }
        /// <summary>
        /// Reads the same base.Sequence member that the constructor, Reset and SetOption write.
        /// </summary>
        public int GetOption()
        {
            int option = base.Sequence;
            return option;
        }
        public void SetOption(int option)
        {
            base.Sequence = option;
        }

        #endregion
    }
}
