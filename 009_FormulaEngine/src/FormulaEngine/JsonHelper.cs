/*
 * Static helpers that turn stored text into JSON fragments: dates as \/Date(ms)\/ literals counted
 * from the Unix epoch, booleans as true or false, and strings with quotes, backslashes, slashes
 * and common control characters escaped.
 */
using System;
using System.Linq;

namespace FormulaEngine
{
    internal sealed class JsonHelper{

        public static string Version1 = "1.0";
        public static string Version2 = "2.0";
        public static string Version3 = "3.0";

        public static string JsonContentType = "application/json";
        // start at January 1st, 1970 
 
        private static long EpochTicks = 621355968000000000;
        public JsonHelper(){}


        /// <summary>
        /// Parses x and divides its ticks since the epoch by TicksPerMillisecond; a parse failure
        /// leaves 0. One second after the epoch gives 10000000 / 10000 = 1000, so the result is the
        /// characters \/Date(1000)\/, because the verbatim strings keep the backslashes.
        /// </summary>
        public static string ToJsonDate(String x)
        {
            long z = 0;
            try
            {
                FlexibleDateTime odt = FlexibleDateTime.Parse(x);
                z = (odt.GetTicks() - EpochTicks) / TimeSpan.TicksPerMillisecond;  
            }catch(Exception){

            }
            String z_date = @"\/Date(" + z + @")\/";
            return z_date;
        }

        /// <summary>
        /// Any exception while parsing yields "false".
        /// </summary>
        public static string ToJsonBoolean(string c)
        {
            try
            {
                return GeneralHelper.ParseBoolOr(c, false) ? "true" : "false";
            }
            catch (System.Exception)
            {
                return "false";
            }
        }
                
        /// <summary>
        /// sVal must not be null, since its Length is read. The result is built one character at a
        /// time, so a"b becomes a\"b and a/b becomes a\/b.
        /// </summary>
        public static string EscapeJson(string sVal){
        
            String sNewValue = "";
            /* Taken from RFC 4627
            All Unicode characters may be placed within the
           quotation marks, except for the characters that must be escaped:
           quotation mark, reverse solidus, and the control characters (U+0000
           through U+001F).
           */
            for( int i = 0; i < sVal.Length; i++ ){
                char c = sVal[i];
                if( c == '\"' ) sNewValue+= "\\\"";
                else if( c == '\n' ) sNewValue+= "\\n";
                else if( c == '\r' ) sNewValue+= "\\r";
                else if( c == '\t' ) sNewValue+= "\\t";
                else if( c == '\b' ) sNewValue+= "\\b";
                else if( c == '\f' ) sNewValue+= "\\f";
                else if( c == '/' ) sNewValue+= "\\/";
                else if( c == '\\' ) sNewValue+= "\\\\";
                else sNewValue+= c;
            }
            return sNewValue;
        }

    }
}
