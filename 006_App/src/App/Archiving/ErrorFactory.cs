/*
 * Builds ExcelException instances from a numeric code. Callers get the stock message from
 * GetErrorMessage, supply their own message, or wrap a caught exception, with code 500 used for
 * generic failures.
 */
using System;
using System.Data.RSSBus.Excel;

namespace App.Archiving
{
    internal static class ErrorFactory
    {
        public static ExcelException CreateError(int code)
        {
            return new ExcelException(code, GetErrorMessage(code));
        }

        public static ExcelException CreateErrorWithMessage(int code, string message)
        {
            return new ExcelException(code, message);
        }

        /// <summary>
        /// An inner ExcelException is returned as it is and the code and message arguments are
        /// dropped, so a [240] raised inside a wrapped block still surfaces as 240 rather than as
        /// the caller's code.
        /// </summary>
        public static ExcelException WrapError(int code, string message, Exception innerException)
        {
            if (innerException is ExcelException)
                return (ExcelException)innerException;

            return new ExcelException(code, message, innerException);
        }

        /// <summary>
        /// Uses code 500 and the caught exception's own message, keeping that exception as the
        /// inner exception.
        /// </summary>
        public static ExcelException FromException(Exception ex)
        {
            return new ExcelException(500, ex.Message, ex);
        }

        public static string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 101: return "The command could not be executed within the specified timeout.";
                case 200: return "The connection is already open.";
                case 201: return "Cannot execute a command on a closed connection.";
                case 240: return "You must specify a connection object before executing the command.";
                case 300: return "Cannot read a closed data reader.";
                case 301: return "Cannot access values on result set without calling Read() at least once.";
                case 302: return "Cannot read past the last record in the result set.";
                case 401: return "This method or property cannot be called on Null values.";
                case 450: return "The specified command cannot be executed when offline.";
                // Unlisted codes get an empty message, so CreateError(999) yields the text "[999]
                // ".
                default: return "";
            }
        }
    }
}
