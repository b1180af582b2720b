/*
 * Implements SQL-style scalar functions as formatters. Each class checks its argument count,
 * parses the text arguments, computes the result with System.Math or a helper, and returns it as
 * text, with null where the descriptor promises NULL. Numbers are parsed through NumericHelper
 * into one-element arrays that act as out slots, and parse failures are passed to NumericHelper's
 * ThrowCast methods along with the function name. Each Info returns a descriptor string carrying
 * one of the namespace markers from function. Results are built by string concatenation, so
 * doubles are written with the current culture's formatting.
 */
using System;
using FormulaEngine;

namespace MelmeTro.Formatters
{
    public class Abs2 : function, RSBFormatter
    {
		/// <summary>
		/// The descriptor places the FSQLMATH marker from function between the opening info element
		/// and the input and output elements. The other Info methods follow the same layout with
		/// their own marker.
		/// </summary>
		public string Info()
		{
			String msg = "<rsb:info title='ABS ( numeric_expression )' desc='Returns the absolute (positive) value of the specified numeric expression.'>" + function.FSQLMATH + "<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The absolute (positive) value of the specified numeric expression.' xs:type='double'/></rsb:info>";
			return msg;
		}

        /// <summary>
        /// Exactly one argument is accepted. For example, "-2.5" parses to -2.5 and comes back as
        /// "2.5" under a culture that uses a period as the decimal separator.
        /// </summary>
        public override String Format(String[] param)
        {
            if (param.Length != 1)
            {
                throw new RSBException("ABS", "Formatter accepts 1 valued parameter.");
            }

            // This one-element array is the out slot that TryParseDouble fills; it starts at 0.
            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("ABS", param[0]);
            }
            
            String box = "" + System.Math.Abs(d[0]);
            return box;
        }
    }

    public class acos : function, RSBFormatter
    {
        public string Info()
        {
            String msg = "<rsb:info title='ACOS ( float_expression )' desc='Returns the angle, in radians, whose cosine is the specified float expression; also called arccosine.'>" + function.FSQLMATH + "<input name='float_expression' desc='A float number with a value from -1 to 1. Values outside this range return NULL.' req=true /><output desc='The angle in radians.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length != 1)
            {
                throw new RSBException("ACOS", "Formatter accepts 1 valued parameter.");
            }

            // Parsing is done as float, not double, so the input is rounded to single precision
            // before Math.Acos widens it back. "0.1" is therefore taken as roughly 0.100000001.
            float[] d = new float[1];
            if (!NumericHelper.TryParseFloat(param[0], d))
            {
                NumericHelper.ThrowCastToFloat("ACOS", param[0]);
            }

            // Out-of-range input returns null instead of NaN: "1.5" gives null, while "1" gives
            // "0" and "-1" gives pi (about 3.14159).
            if ((-1.0 > d[0]) || d[0] > 1.0 )
            {
                return null;
            }

            String box = "" + System.Math.Acos(d[0]);
            return box;
        }
    }


    public class ascii : function, RSBFormatter
    {
		public string Info()
		{
			String msg = "<rsb:info title='ASCII(character_expression)' desc='Returns the ASCII code value of the leftmost character of a character expression.'>" + function.FSQLSTRING + "<input name='character_expression' desc='A character expression.' req='true' /><output desc='The ASCII code value of the leftmost character of a character expression.' xs:type='int'/></rsb:info>";
			return msg;
		}

		public override String Format(String[] param)
        {
            // Missing, null or empty input yields "0", since the unsigned zero prints as 0. Any
            // parameters after the first are never read.
            if (param.Length < 1 || param[0]==null || param[0].Length == 0)
            {
                return "" + 0u;
            }

            // The result is the UTF-16 code of the first character and is not limited to ASCII:
            // "Apple" gives "65" and "é" gives "233".
            char c = param[0][0];
            return "" + (int)c;
        }

    }


    public class asin : function, RSBFormatter
    {
        public string Info()
        {
            String msg = "<rsb:info title='ASIN ( float_expression )' desc='Returns the angle, in radians, whose sine is the specified float expression. This is also called arcsine.'>" + function.FSQLMATH + "<input name='float_expression' desc='An expression of a float number with a value from -1 to 1. Values outside this range return NULL.' required='true' /><output desc='The angle in radians.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length != 1)
            {
                throw new RSBException("ASIN", "Formatter accepts 1 valued parameter.");
            }

            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("ASIN", param[0]);
            }

            // No range check is made here. Math.Asin returns NaN outside -1..1, so "2" yields the
            // NaN text, while "1" yields about 1.5708.
            String box = "" + System.Math.Asin(d[0]);
            return box;
        }
    }


    public class atan : function , RSBFormatter
    {
        public string Info() 
        {
            String msg = "<rsb:info title='ATAN ( float_expression )' desc='Returns the angle in radians whose tangent is a specified float expression. This is also called arctangent.'>" + function.FSQLMATH + "<input name='float_expression' desc='An expression of a float.' required='true' /><output desc='The angle in radians.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length != 1)
            {
                throw new RSBException("ATAN", "Formatter accepts 1 valued parameter.");
            }

            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("ATAN", param[0]);
            }

            // Any double is accepted. "1" gives about 0.7854 (pi/4), and very large inputs
            // approach pi/2.
            String box = "" + System.Math.Atan(d[0]);
            return box;
        }

    }


    public class Atn2Function : function, RSBFormatter
    {
        public string Info() 
        {
            String msg = "<rsb:info title='ATN2 ( float_expression1 , float_expression2 )' desc='Returns the angle, in radians, between the positive x-axis and the ray from the origin to the point (y, x), where x and y are the values of the two specified float expressions.'>" + function.FSQLMATH + "<input name='float_expression1' desc='An expression of a float number.' required='true' /><input name='float_expression2' desc='An expression of a float number.' required='true' /><output desc='The angle in radians between the 2 numbers.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length != 2)
            {
                throw new RSBException("ATN2", "Formatter accepts 2 valued parameter.");
            }

            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("ATN2", param[0]);
            }

            // The same slot is reused for both parses, so each value is copied out before the next
            // parse overwrites d[0].
            double X = d[0];

            if (!NumericHelper.TryParseDouble(param[1], d))
            {
                NumericHelper.ThrowCastToNumber("ATN2", param[1]);
            }

            double Y = d[0];

            // Math.Atan2 takes its first argument as the y (numerator) term, so the first
            // parameter plays that role. "1","0" gives about 1.5708, and "0","1" gives "0".
            String box = "" + System.Math.Atan2(X, Y);
            return box;
        }
    }

    public class ceiling2 :function, RSBFormatter 
    {
		public string Info() 
		{
			String msg = "<rsb:info title='CEILING ( numeric_expression )' desc='Returns the smallest integer greater than, or equal to, the specified numeric expression.'>" + function.FSQLMATH + "<input name='numeric_expression' desc='An expression of the exact numeric or approximate numeric data type category, except for the bit data type.' required='true' /><output desc='The smallest integer greater than, or equal to, the specified numeric expression.' xs:type='int'/></rsb:info>";
			return msg;
		}

		public override String Format(String[] param)
        {
            // Only the first parameter is read. Extra parameters pass this at-least-one check and
            // are ignored, and the rounding itself is done by NumericHelper.CeilingOf.
            if (param.Length < 1)
            {
                throw new RSBException("CEILING", "Formatter accepts at least 1 valued parameter.");
            }
            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("CEILING", param[0]);
            }

            String box = "" + NumericHelper.CeilingOf(d[0]);
            return box;
        }
	
    }

    public class char2 : function, RSBFormatter
    {
		public string Info() 
		{
			String msg = "<rsb:info title='CHAR(integer_expression)' desc='Converts an int ASCII code to a character.'>" + function.FSQLSTRING + "<input name='integer_expression' desc='An integer from 0 through 255.' req=true /><output desc='A character from 0 through 255. NULL is returned if the integer expression is not in this range.'/></rsb:info>";
			return msg;
		}

		public override String Format(String[] param)
        {
            if (param.Length != 1)
            {
                throw new RSBException("CHAR", "Formatter accepts 1 valued parameter.");
            }

            if (param[0] == null)
            {
                // A null argument returns a one-character string holding U+0000, not null.
                return "" + (char)0u;
            }

            int i = -1;
            // Parse failures are swallowed and leave i at -1, so text such as "abc" falls through
            // to the null result. int.Parse accepts a leading sign and surrounding whitespace.
            try
            {
                i = int.Parse(param[0]);
            }
            catch (Exception)
            {
            }

            // Codes 0 through 255 map to a single character, so "65" gives "A". Both "256" and
            // "-1" give null.
            if (i >= 0 && i <= 255)
            {
                return "" + (char)i;
            }

            return null;
        }

    }


    public class charindex : function, RSBFormatter
    {
        /// <summary>
        /// A single static lfind instance is shared by every charindex object.
        /// </summary>
        private static lfind finder = new lfind();

        public string Info()
        {
            String msg = "<rsb:info title='CHARINDEX(expressionToFind ,expressionToSearch [,start_location ])' desc='Returns the starting position of the specified expression in a character string.'>" + function.FSQLSTRING + "<input name='expressionToFind' desc='A character expression that contains the sequence to be found.' req=true/><input name='expressionToSearch' desc='A character expression, typically a column to be searched.' req=true/><input name='start_location' desc='Optional character position to start searching for expressionToFind in expressionToSearch.'/><output desc='The starting position if found. Otherwise, returns -1.' xs:type='int'/></rsb:info>";
            return msg;
        }

        public override String Format(String[] param)
        {
            if (param.Length < 2)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at least 2 valued parameter.");
            }
            if (param.Length > 3)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at most 3 valued parameter.");
            }
            // The arguments are reordered for lfind.Format. The text to search, param[1], becomes
            // its value, and the text to find, plus the optional start location, become its
            // parameter list.
            String nary;
            if (param.Length==2)
            {
                nary = finder.Format(param[1], new String[] { param[0] });
            }
            else
            {
                nary = finder.Format(param[1], new String[] { param[0], param[2] });
            }
            return nary;
        }
    }

    public class concat : function, RSBFormatter
    {
        public string Info() 
        {
            String msg = "<rsb:info title='CONCAT(string_value1, string_value2 [, string_valueN])' desc='Returns a string that is the concatenation of two or more string values.'>" + function.FSQLSTRING + "<input name='string_value1' desc='The first string to be concatenated.' req=true/><input name='string_value2' desc='The second string to be concatenated.' req=true/><input name='*' desc='Arbitrary number of strings to be concatenated.' /><output desc='The concatenated string.' /></rsb:info>";
            return msg;
        }

        public override String Format(String[] param)
        {
            // All parameters are joined with an empty separator. No count check is made here, so
            // any number of values reaches JoinStrings, and "a","b","c" gives "abc".
            String box = GeneralHelper.JoinStrings("", param);
            return box;
        }

    }


    public class cos : function, RSBFormatter
    {
        public string Info() 
        {
            String msg = "<rsb:info title='COS ( float_expression )' desc='Returns the trigonometric cosine of the specified angle, in radians, in the specified expression.'>" + function.FSQLMATH + "<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='The trigonometric cosine of the specified angle in radians.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length < 1)
            {
                throw new RSBException("COS", "Formatter accepts at least 1 valued parameter.");
            }

            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("COS", param[0]);
            }

            // Only the first parameter is used, so "0" gives "1".
            String box = "" + System.Math.Cos(d[0]);
            return box;
        }
    }


    public class cot : function, RSBFormatter
    {
        public string Info() 
        {
            String msg = "<rsb:info title='COT ( float_expression )' desc='Returns the trigonometric cotangent of the specified angle, in radians, in the specified float expression.'>" + function.FSQLMATH + "<input name='float_expression' desc='An expression of type float.' required='true' /><output desc='Returns the trigonometric cotangent of the specified angle.' xs:type='double'/></rsb:info>";
            return msg;
        }

		public override String Format(String[] param)
        {
            if (param.Length < 1)
            {
                throw new RSBException("COT", "Formatter accepts 1 valued parameter.");
            }

            double[] d = new double[1];
            if (!NumericHelper.TryParseDouble(param[0], d))
            {
                NumericHelper.ThrowCastToNumber("COT", param[0]);
            }

            // The result is computed as Cos/Sin in double arithmetic. "0" divides 1 by 0 and
            // yields the positive-infinity text rather than an exception, and "1" gives about
            // 0.6421.
            String box = "" + System.Math.Cos(d[0]) / System.Math.Sin(d[0]);
            return box;
        }
    }


    public class current_timestamp : function, RSBFormatter
    {
        private static date dateFormatter = new date();

        public virtual string Info() 
        {
            String msg = "<rsb:info title='CURRENT_TIMESTAMP()' desc='Returns the current database system timestamp as a datetime value. It is equal to GETDATE and SYSDATETIME.'>" + function.FSQLDATE + "<output desc='Returns current system timestamp.' xs:type='datetime'/></rsb:info>";
            return msg;
        }

        public override String Format(String[] param)
        {
            // Any argument is rejected. The shared date formatter is then called with an empty
            // value and no parameters, and its text is returned unchanged.
            if (param.Length > 0)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter has no arguments.");
            }

            String box = dateFormatter.Format("", new String[] { });
            return box;
        }

    }


    public class dateadd2 : function, RSBFormatter
    {
        /// <summary>
        /// Maps each lower-case datepart name and abbreviation to a code from 0 to 12, which the
        /// switch in Format reads. The static constructor fills it once, so several names share one
        /// code, such as "qq" and "q" both mapping to 1.
        /// </summary>
        private static ObjectTable dateParts;

        static dateadd2()
        {
            dateParts = new ObjectTable();
            dateParts.Exchange("year", 0);
            dateParts.Exchange("yy", 0);
            dateParts.Exchange("yyyy", 0);
            dateParts.Exchange("quarter", 1);
            dateParts.Exchange("qq", 1);
            dateParts.Exchange("q", 1);
            dateParts.Exchange("month", 2);
            dateParts.Exchange("mm", 2);
            dateParts.Exchange("m", 2);
            dateParts.Exchange("dayofyear", 3);
            dateParts.Exchange("dy", 3);
            dateParts.Exchange("y", 3);
            dateParts.Exchange("day", 4);
            dateParts.Exchange("dd", 4);
            dateParts.Exchange("d", 4);
            dateParts.Exchange("week", 5);
            dateParts.Exchange("wk", 5);
            dateParts.Exchange("ww", 5);
            dateParts.Exchange("weekday", 6);
            dateParts.Exchange("dw", 6);
            dateParts.Exchange("hour", 7);
            dateParts.Exchange("hh", 7);
            dateParts.Exchange("minute", 8);
            dateParts.Exchange("mi", 8);
            dateParts.Exchange("n", 8);
            dateParts.Exchange("second", 9);
            dateParts.Exchange("ss", 9);
            dateParts.Exchange("s", 9);
            dateParts.Exchange("millisecond", 10);
            dateParts.Exchange("ms", 10);
            dateParts.Exchange("microsecond", 11);
            dateParts.Exchange("mcs", 11);
            dateParts.Exchange("nanosecond", 12);
            dateParts.Exchange("ns", 12);
        }

        public string Info() 
        {
            String msg = "<rsb:info title='DATEADD (datepart , number , date [, dateformat])' desc='Returns a specified date with the specified number interval (signed integer) added to a specified datepart of that date.'>" + function.FSQLDATE + "<input name='datepart' desc='The part of date to which an integer number is added. The valid values(abbreviations) are year(yy, yyyy), quarter(qq, q), month(mm, m), dayofyear(dy, y), day(dd, d), week(wk, ww), weekday(dw), hour(hh), minute(mi, n), second(ss, s), millisecond(ms)' req=true/><input name='number' desc='The number to be added.' req=true/><input name='date' desc='The expression of date.' /><input name='dateformat' desc='The output date format.' /><output desc='The new date.' xs:type='date'/></rsb:info>";
            return msg;
        }

        /// <summary>
        /// Arguments are checked in the order count, number, date, then datepart. A bad number is
        /// therefore reported even when the datepart is also invalid.
        /// </summary>
        public override String Format(String[] param)
        {
            if (param.Length < 3)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at least 3 valued parameter.");
            }
            if (param.Length > 4)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts at most 4 valued parameter.");
            }

            int num = 0;
            try
            {
                // int.Parse rejects fractions and values beyond the Int32 range, so "1.5" fails
                // with the message asking for an integer.
                num = (int)int.Parse(param[1]);
            }
            catch (Exception)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "You must provide an integer for number. Provided: [" + param[1] + "].");
            }

            FlexibleDateTime dt;
            try
            {
                dt = FlexibleDateTime.Parse(param[2]);
            }
            catch (Exception)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "The value is not a valid datetime string. Provided: [" + param[2] + "].");
            }

            String vcf = null;
            if (param.Length > 3)
            {
                vcf = param[3];
            }

            // Datepart matching ignores case through ToLower. Null becomes an empty string, which
            // is not in the table, so x stays -1 and the default case reports it.
            String st = param[0]==null ? "" : param[0].ToLower();
            int x = -1;
            if ( dateParts.ContainsKey(st) ) 
            {
              object o = dateParts.Lookup(st);
              x = (int)o;
            }
            
            // Quarters become three months each and weeks seven days each, while dayofyear, day
            // and weekday all add plain days. For example, datepart "QQ" with number "2" reaches
            // code 1 and calls AddMonths(6), and "wk" with "3" calls AddDays(21).
            switch (x)
            {
                case 0:
                    dt.AddYears(num);
                    break;
                case 1:
                    dt.AddMonths(num*3);
                    break;
                case 2:
                    dt.AddMonths(num);
                    break;
                case 3:
                    dt.AddDays(num);
                    break;
                case 4:
                    dt.AddDays(num);
                    break;
                case 5:
                    dt.AddDays((7*num));
                    break;
                case 6:
                    dt.AddDays(num);
                    break;
                case 7:
                    dt.AddHours(num);
                    break;
                case 8:
                    dt.AddMinutes(num);
                    break;
                case 9:
                    dt.AddSeconds(num);
                    break;
                case 10:
                    dt.AddMilliseconds(num);
                    break;
                case 11:
                    // Microsecond and nanosecond are recognized datepart names, but each is
                    // rejected with its own message rather than the invalid-datepart one.
                    throw new RSBException("dateadd", "Microsecond is not yet supported.");
                case 12:
                    throw new RSBException("dateadd", "Nanosecond is not yet supported.");
                default:
                    throw new DateParseException("Invalid datepart string. [" + st + "].");
            }

            String xcrx;
            // Without a fourth argument, FlexibleDateTime.ToString supplies the text; otherwise
            // the given format string is passed to Format.
            if (vcf == null)
            {
                xcrx = dt.ToString();
            }
            else
            {
                xcrx = dt.Format(vcf);    
            }
            
            return xcrx;
        }

    }

}
