/*
 * Two exception types that carry an integer error code next to the usual message and inner
 * exception. When built from a ConnectionException, each takes its message from Describe() and its
 * code from ReadErrorCode(). Its inner exception is the first non-ConnectionException found down
 * that exception's InnerException chain. The code survives serialization under the "code" key and
 * otherwise stays -1.
 */
using System;
using System.Security.Permissions;
using System.Runtime.Serialization;

namespace QuadeRix
{
    [Serializable]
    internal partial class MelmeTroErrorException : SystemException
    {
        /// <summary>
        /// Restores the code that GetObjectData stored. The "code" key must match in both places,
        /// and GetValue throws if the entry is absent.
        /// </summary>
        protected MelmeTroErrorException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.code = -1;
            this.code = (int)info.GetValue("code", typeof(int));
        }

        /// <summary>
        /// Adds the code after the base data so that a serialize-deserialize round trip keeps it.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("code", this.code);
        }

        /// <summary>
        /// Skips every ConnectionException layer. A ConnectionException wrapping an IOException
        /// yields the IOException, and a chain of only ConnectionExceptions yields null.
        /// </summary>
        private static Exception UnwrapException(Exception exception)
        {
            while (exception != null && exception is ConnectionException)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
        /// <summary>
        /// -1 means the exception was not built from a ConnectionException.
        /// </summary>
        private int code = -1;
        public MelmeTroErrorException()
        {
        }
        public MelmeTroErrorException(string message) : this(message, null)
        {
        }
        internal MelmeTroErrorException(ConnectionException exception) : this(exception.Describe(), exception)
        {
        }
        public MelmeTroErrorException(string message, Exception ex) : base(message, UnwrapException(ex))
        {
            // The code comes from the outer ConnectionException that was passed in, not from the
            // unwrapped inner exception.
            if (ex != null && (ex is ConnectionException))
            {
                this.code = ((ConnectionException)ex).ReadErrorCode();
            }
        }
        public int ErrorCode
        {
            get
            {
                return this.code;
            }
        }
        /// <summary>
        /// Returns the same value as ErrorCode.
        /// </summary>
        public int GetErrorCode()
        {
            return this.code;
        }
    }

    /// <summary>
    /// Same structure and rules as MelmeTroErrorException, including the -1 default and the
    /// unwrapping of the inner exception.
    /// </summary>
    [Serializable]
    internal class MelmeTroCodeException : SystemException
    {
        protected MelmeTroCodeException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.code = -1;
            this.code = (int)info.GetValue("code", typeof(int));
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("code", this.code);
        }

        private static Exception UnwrapException(Exception exception)
        {
            while (exception != null && exception is ConnectionException)
            {
                exception = exception.InnerException;
            }
            return exception;
        }
        private int code = -1;
        public MelmeTroCodeException()
        {
        }
        public MelmeTroCodeException(string message) : this(message, null)
        {
        }
        internal MelmeTroCodeException(ConnectionException exception) : this(exception.Describe(), exception)
        {
        }
        public MelmeTroCodeException(string message, Exception ex) : base(message, UnwrapException(ex))
        {
            if (ex != null && (ex is ConnectionException))
            {
                this.code = ((ConnectionException)ex).ReadErrorCode();
            }
        }
        public int ErrorCode
        {
            get
            {
                return this.code;
            }
        }
        public int GetErrorCode()
        {
            return this.code;
        }
    }
}
