/*
 * Holds process-wide static settings: a date format pattern, logging and strict-mode switches, the
 * recognised aggregate names, schema file names and two string-to-Type tables, all public and
 * writable by any caller.
 */
using System;

namespace QuadeRix
{
    internal sealed class ReportConfig
    {
        //
        // Constants
        //
        public const string DateFormat = "yyyy-MM-dd'T'HH:mm:ss;";

        //
        // Variables
        //
        public static bool EnableLogging = false;
        public static bool StrictMode = true;

        //aggregate function supported
        public static string[] AggregateNames =
        {
            "SUM",
            "COUNT",
            "AVG",
            "MIN",
            "MAX",
            "COUNT_DISTINCT"
        };

        //file type supportted
        public static string[] SchemaFiles =
        {
            "CreateReportSchema.RSB"
        };

        public static TypedTable<string, Type> TypeCache = new TypedTable<string, Type>();
        /// <summary>
        /// Unlike TypeCache this starts as null, so readers must check it before use.
        /// </summary>
        public static TypedTable<string, Type> TypeAliases = null;
    }// class ReportConfig

}//namespace QuadeRix
