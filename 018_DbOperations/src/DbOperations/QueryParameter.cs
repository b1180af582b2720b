/*
 * Holds one named, positioned query parameter and reads its value back in typed form. Each numeric
 * getter returns null for a null value or one whose ToString is empty, and passes through a value
 * already of the target type. Otherwise it parses the value as a string, and a failure surfaces as
 * DateFormatException naming the parameter key.
 */
namespace DbOperations
{
    using System;

    public class QueryParameter
    {
        /// <summary>
        /// Size and direction are stored as given and only read back by their getters.
        /// </summary>
        public QueryParameter(int ordinal, string key, object val, int size, int direction)
        {
            this.val = null;
            this.ordinal = ordinal;
            this.key = key;
            this.val = val;
            this.size = size;
            this.direction = direction;
        }

        public int GetOrdinal()
        {
            return this.ordinal;
        }

        public string GetName()
        {
            return this.key;
        }

        public object GetValue()
        {
            return this.val;
        }

        public int GetDirection()
        {
            return this.direction;
        }

        public int GetSize()
        {
            return this.size;
        }

        /// <summary>
        /// The plain cast does not convert: a boxed int 5 fails the cast and throws
        /// DateFormatException rather than returning "5".
        /// </summary>
        public string GetStringValue()
        {
            string ret = null;

            if(this.val == null)
                return null;

            try
            {
                ret = (string)this.val;
            }
            catch(Exception ex)
            {
                throw new DateFormatException("The value of parameter '" + this.key + "' is not a valid string value.");
            }

            return ret;
        }

        /// <summary>
        /// Returns a boxed int or null. For example, "42" gives 42 and "" gives null. "4.2" throws
        /// because it fails parsing, and an Int64 value of 42 throws because it fails the cast to
        /// string.
        /// </summary>
        public object GetIntValue()
        {
            if(this.val == null)
                return null;

            if(this.val is int)
            {
                return (int)this.val;
            }

            if(this.val.ToString() == "")
            {
                return null;
            }

            try
            {
                // Convert the value from plain string to int
                return Convert.ToInt32((string)this.GetValue());
            }
            catch(Exception ex)
            {
                throw new DateFormatException("The value of parameter '" + this.key + "' is not a valid integer value.");
            }
        }

        public object GetLongValue()
        {
            if(this.val == null)
                return null;

            if(this.val is long)
            {
                return (long)this.val;
            }

            if(this.val.ToString() == "")
            {
                return null;
            }

            try
            {
                // Convert the value from plain string to long
                return Convert.ToInt64((string)this.GetValue());
            }
            catch(Exception ex)
            {
                throw new DateFormatException("The value of parameter '" + this.key + "' is not a valid long value.");
            }
        }

        public object GetDoubleValue()
        {
            if(this.val == null)
                return null;

            if(this.val is double)
            {
                return (double)this.val;
            }

            if(this.val.ToString() == "")
            {
                return null;
            }

            try
            {
                // Convert the value from plain string to double
                return Convert.ToDouble((string)this.GetValue());
            }
            catch(Exception ex)
            {
                throw new DateFormatException("The value of parameter '" + this.key + "' is not a valid double value.");
            }
        }

        /// <summary>
        /// The empty check runs first, so a value whose ToString is empty returns null before the
        /// type test. Any non-DateTime value, even a valid date string, throws.
        /// </summary>
        public string FormatDateTime(string format)
        {
            string ret = null;

            if(this.val == null)
                return null;

            if(this.val.ToString() == "")
            {
                return null;
            }

            if(this.val is DateTime)
            {
                DateTime dtmVal = (DateTime)this.val;
                ret = dtmVal.ToString(format);
            }
            else
            {
                throw new DateFormatException("The value of parameter '" + this.key + "' is not a valid datetime data.");
            }

            return ret;
        }

        private int ordinal;
        private int size;
        private int direction;
        private string key;
        private object val;

        /// <summary>
        /// Appends one char and returns the same builder for chaining; both int arguments are
        /// ignored.
        /// </summary>
        internal static System.Text.StringBuilder Q(System.Text.StringBuilder builder, char value, int reserved1, int reserved2)
        {
            return builder.Append(value);
        }
    }
}
