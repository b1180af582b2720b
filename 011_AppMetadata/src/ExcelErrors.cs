/*
 * Builds the provider's ExcelException objects from numeric codes, messages or other exceptions,
 * so callers get one exception type with a code attached. CreateFromCode takes its text from
 * GetErrorMessage, which maps a fixed set of codes to messages about timeouts, connections,
 * readers, offline use and null values. WrapException and FromException both keep the source
 * exception as the inner one, but WrapException passes an existing ExcelException through
 * untouched. The class holds no state, so its methods can be called in any order.
 */
using System;

namespace App.Metadata
{
    internal static class ExcelErrors
    {
        public static System.Data.RSSBus.Excel.ExcelException CreateFromCode(int code)
        {
            System.Data.RSSBus.Excel.ExcelException result = new System.Data.RSSBus.Excel.ExcelException(code, GetErrorMessage(code));
            return result;
        }
       
        public static System.Data.RSSBus.Excel.ExcelException CreateWithMessage(int code, string message)
        {
            System.Data.RSSBus.Excel.ExcelException result = new System.Data.RSSBus.Excel.ExcelException(code, message);
            return result;
        }
    
        /// <summary>
        /// If inner is already an ExcelException, that same object is returned and code and message
        /// are ignored; for example, WrapException(450, "x", someExcelException) keeps that
        /// exception's own code. Any other exception becomes the inner exception of a new one.
        /// </summary>
        public static System.Data.RSSBus.Excel.ExcelException WrapException(int code, string message, System.Exception inner)
        {
            System.Data.RSSBus.Excel.ExcelException result;
            if (inner is System.Data.RSSBus.Excel.ExcelException)
                result = ((System.Data.RSSBus.Excel.ExcelException)inner);
            else
                result = new System.Data.RSSBus.Excel.ExcelException(code, message, inner);
            return result;
        }

        public static System.Data.RSSBus.Excel.ExcelException FromException(System.Exception ex)
        {
           
            // Code 500 is used for every converted exception and the message is copied from ex, so
            // ex must not be null.
            System.Data.RSSBus.Excel.ExcelException result = new System.Data.RSSBus.Excel.ExcelException(500, ex.Message,ex);
            return result;
        }

        public static string GetErrorMessage(int code)
        {
            switch (code)
            {
                case 101: 
                    return "The command could not be executed within the specified timeout.";
                case 240: 
                    return "You must specify a connection object before executing the command.";
                case 201: 
                    return "Cannot execute a command on a closed connection.";
                case 200: 
                    return "The connection is already open.";
                case 301: 
                    return "Cannot access values on result set without calling Read() at least once.";
                case 300:
                    return "Cannot read a closed data reader.";
                case 302: 
                    return "Cannot read past the last record in the result set.";
                case 450: 
                    return "The specified command cannot be executed when offline.";
                case 401:                   
                    return "This method or property cannot be called on Null values.";                
                // Codes not listed above, including 500, reach this branch, so CreateFromCode
                // still builds an exception for them, just without one of the messages above.
                default:                   
                    return "";
            }
        }


    }
}
