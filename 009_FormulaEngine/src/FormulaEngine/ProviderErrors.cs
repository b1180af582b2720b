/*
 * Maps numeric error codes to fixed message text and wraps that text in plain System.Exception
 * objects for the provider. GetMessage is the single lookup. CreateError uses its text as it
 * stands, and CreateErrorWithDetail appends a colon and caller-supplied detail. PassThrough hands
 * back the exception it is given. Codes without a case yield an empty message rather than an
 * error.
 */
using System;
namespace FormulaEngine
{
    /// <summary>
    /// Creates the provider's exceptions and keeps their
    /// messages all in one place.
    /// </summary>
    sealed class ProviderErrors
    {
        /// <summary>
        /// Create an exception from an error number.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        internal static Exception CreateError(int number)
        {
            // Only the text is kept; the number itself is not stored on the exception, so callers
            // can tell errors apart only by message.
            Exception e = new Exception(GetMessage(number));
            return e;
        }

        /// <summary>
        /// Create an exception from an error number and exception message
        /// </summary>
        /// <param name="number"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        internal static Exception CreateErrorWithDetail(int number, string message)
        {
            // Detail is joined with a bare colon and no space: number 201 with detail "x" gives
            // "Cannot execute a command on a closed connection.:x", while a number with no case,
            // such as 400, gives just ":x".
            Exception e = new Exception(GetMessage(number) + ":" + message);
            return e;
        }

        /// <summary>
        /// Gets the exception message for the error number.
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        internal static string GetMessage(int number)
        {
            string message;
            // Cases are not in numeric order; matching is by exact value, so a new code only needs
            // its own case anywhere in this switch.
            switch (number)
            {
                case 200:
                    message = "The connection is already open.";
                    break;

                case 201:
                    message = "Cannot execute a command on a closed connection.";
                    break;

                case 240:
                    message = "You must specify a connection object before executing the command.";
                    break;

                case 101:
                    message = "The command could not be executed within the specified timeout.";
                    break;

                case 300:
                    message = "Cannot read a closed data reader.";
                    break;

                case 301:
                    message = "Cannot access values on result set without calling Read() at least once.";
                    break;

                case 302:
                    message = "Cannot read past the last record in the result set.";
                    break;

                case 450:
                    message = "The specified command cannot be executed when offline.";
                    break;

                case 401:
                    message = "Unable to resolve the function name.";
                    break;

                case 402:
                    message = "Cannot execute the command. SQL join is not supported.";
                    break;

                case 403:
                    message = "SQL Server requires OrderBy clause to be set when Limit is used.";
                    break;

                case 404:
                    message = "The cache database selected does not support for renaming a table.";
                    break;

                case 405:
                    message = "The Primary Key must be specified to make changes.";
                    break;

                // Any number without a case, zero and negatives included, yields an empty string
                // instead of throwing.
                default:
                    message = "";
                    break;
            }
            return message;
        }

        internal static Exception PassThrough(Exception ex)
        {
            // Returns the argument itself; no wrapping or new exception is created.
            Exception exception = ex;
            return exception;
        }
    }

}
