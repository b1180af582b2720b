/*
 * Defines an exception that carries an integer error code along with its message and cause. The
 * constructors chain into one that stores both. When only a cause is given, the message comes from
 * DescribeForDisplay and the code from ResolveErrorCode.
 */
using System;
using MelmeTro;

namespace shared30l
{
    /// <summary>
    /// An exception that carries an error code
    /// </summary>
    internal class ServiceException : System.Exception
    {
        public const int UnknownErrorCode = -1;
        public const int NoErrorCode = 0;
        public const int ProtocolErrorCode = 699;
        public const int InternalErrorCode = 700;

        public static string DescribeException(System.Exception ex)
        {
            return ResultCache.ExceptionMessage(ex, 123, 118);
        }

        public static int ErrorCodeOf(System.Exception ex)
        {
            return ResolveErrorCode(ex);
        }

        private static int ResolveErrorCode(System.Exception ex)
        {
            int code;
            // A ServiceException keeps its own code and a SocketException gets a code from
            // InfoSectionSource. Anything else, including a null cause, gets InternalErrorCode
            // (700).
            if (ex is ServiceException) {
                code = ((ServiceException) ex).GetErrorCode();
            } else {
                if (ex is System.Net.Sockets.SocketException) {
                    code = InfoSectionSource.GetSocketErrorCode((System.Net.Sockets.SocketException) ex, 736, 684);
                } else {
                    code = InternalErrorCode;
                }
            }
            return code;
        }

        // this is mostly used in the display
        private static string DescribeForDisplay(System.Exception desc)
        {
            // Other exceptions get a "System error: " prefix before their described message.
            if (desc is ServiceException) {
                return ((ServiceException) desc).BuildMessage();
            }
            return "System error: " + DescribeException(desc);
        }

        private int errorCode = 0;

        public ServiceException(System.Exception cause, int errorCode, string mess) : base(mess, cause)
        {
            this.errorCode = errorCode;
        }

        public ServiceException(int errorCode, string message) : this(null, errorCode, message)
        {
        }

        /// <summary>
        /// A message alone gives error code 0 (NoErrorCode) and no cause.
        /// </summary>
        public ServiceException(string message) : this(0, message)
        {            
        }

        public ServiceException(System.Exception cause, string message) : this(cause, ResolveErrorCode(cause), message)
        {            
        }

        /// <summary>
        /// The cause is described first and then mapped to a code, so wrapping a ServiceException
        /// copies both its built message and its code.
        /// </summary>
        public ServiceException(System.Exception cause) : this(cause, DescribeForDisplay(cause))
        {            
        }

        public virtual int GetErrorCode()
        {
            return errorCode;
        }

        public virtual string BuildMessage()
        {
            return ResultCache.ExceptionMessage(this, 122, 119);
        }

        internal static string ExtractMessage(RSBException ast, int begIdx, int endIdx)
        {
            return ast.GetMessage();
        }
    }

}
