/*
 * Maps the library's integer error codes to fixed English messages and builds plain
 * System.Exception objects that carry that text. The constants fall into bands by hundreds, with
 * related conditions sharing a band: for example, 200 to 240 cover connection states and 300 to
 * 314 cover reader and field states. GetErrorMessage is the only lookup, and both factory methods
 * go through it. A new code therefore needs a constant and a matching case there, or it gets only
 * the default text.
 */
namespace QuadeRix
{
    using System;

    internal sealed class ErrorCodes3
    {
        /// <summary>
        /// BaseError has no case in GetErrorMessage, so it resolves to the default text, like the
        /// other codes that have no message of their own.
        /// </summary>
        internal const int BaseError = 100;
        internal const int CommandTimeout = 101;
        internal const int ConnectionAlreadyOpen = 200;
        internal const int ConnectionClosed = 201;
        internal const int ConnectionError = 202;
        internal const int ConnectionReset = 203;
        internal const int DataSourceError = 210;
        internal const int ParameterError = 220;
        internal const int ConnectionMissing = 240;
        internal const int ReaderClosed = 300;
        internal const int ReaderNotRead = 301;
        internal const int ReaderEndOfResults = 302;
        internal const int FieldError = 311;
        internal const int FieldIndexError = 312;
        internal const int FieldTypeError = 313;
        internal const int FieldNameError = 314;
        internal const int FunctionError = 400;
        internal const int UnresolvedFunction = 401;
        internal const int JoinNotSupported = 402;
        internal const int OrderByRequired = 403;
        internal const int RenameUnsupported = 404;
        internal const int PrimaryKeyRequired = 405;
        internal const int AutoIncrementKeyRequired = 406;
        internal const int SingleAutoIncrement = 407;
        internal const int AutoIncrementType = 408;
        internal const int AutoIncrementPrimaryKey = 409;
        internal const int OfflineNotSupported = 450;
        internal const int InternalError = 500;

        /// <summary>
        /// The exception's message is exactly the lookup result, so a code without a case produces
        /// an exception carrying only the default text.
        /// </summary>
        internal static Exception CreateException(int code)
        {
            return new Exception(GetErrorMessage(code));
        }

        /// <summary>
        /// Combines the code's text with a caller-supplied detail. Depending on TextHelper2.Matches
        /// applied to the code's text, the message is either the caller's message alone or the
        /// code's text, a colon and the message. For example, ConnectionClosed with "pool drained"
        /// gives "Cannot execute a command on a closed connection.:pool drained" in the joined
        /// form, with no space after the colon.
        /// </summary>
        internal static Exception CreateExceptionWithMessage(int code, string message)
        {
            string text = GetErrorMessage(code);
            return new Exception(TextHelper2.Matches(text, "", 290, 277) ? message : text + ":" + message);
        }

        internal static string GetErrorMessage(int code)
        {
            switch (code)
            {
                case CommandTimeout:
                    return "The command could not be executed within the specified timeout.";
                case ConnectionAlreadyOpen:
                    return "The connection is already open.";
                case ConnectionClosed:
                    return "Cannot execute a command on a closed connection.";
                case ConnectionMissing:
                    return "You must specify a connection object before executing the command.";
                case ReaderClosed:
                    return "Cannot read a closed data reader.";
                case ReaderNotRead:
                    return "Cannot access values on result set without calling Read() at least once.";
                case ReaderEndOfResults:
                    return "Cannot read past the last record in the result set.";
                case UnresolvedFunction:
                    return "Unable to resolve the function name.";
                case JoinNotSupported:
                    return "Cannot execute the command. SQL join is not supported.";
                case OrderByRequired:
                    return "SQL Server requires OrderBy clause to be set when Limit is used.";
                case RenameUnsupported:
                    return "The cache database selected does not support for renaming a table.";
                case PrimaryKeyRequired:
                    return "The primary key must be specified to make changes.";
                case AutoIncrementKeyRequired:
                    return "The auto-increment field must be a primary key.";
                case SingleAutoIncrement:
                    return "The table can only have one auto-increment field.";
                case AutoIncrementType:
                    return "The auto-increment field must be an integer.";
                case AutoIncrementPrimaryKey:
                    return "The table can only have one primary key when there is a auto-increment field.";
                case OfflineNotSupported:
                    return "The specified command cannot be executed when offline.";
                // Reached by BaseError, ConnectionError, ConnectionReset, DataSourceError,
                // ParameterError, the four Field codes, FunctionError and InternalError, and by
                // any number not declared above.
                default:
                    return "";
            }
        }

        internal static Exception WrapException(Exception exception)
        {
            return exception;
        }
    }
}
