/*
 * Exception that carries a numeric error code alongside its message, with helpers that map any
 * exception to a code and a description. Every constructor chains down to the three-argument one,
 * which stores the code in errorState.
 */
namespace SmtpOpsu 
{
	using System;

	internal class SmtpException : Exception
	{
		internal static string CreateTempToken(char guard1, int guard2) { return System.Environment.NewLine; }

		private QueuedMessageFilter.RetryState errorState;

        public static string GetMessage(Exception error)
        {
			return SmtpOpsu.CryptoHelper.GetExceptionMessage<Exception>(error, 1011, 916) as string;
        }

        public static int ErrorCodeOf(Exception error)
        {
            return SmtpException.ResolveErrorCode(error);
        }

        /// <summary>
        /// SmtpException codes pass through, SocketException codes are read through the helper, and
        /// every other exception maps to 700.
        /// </summary>
        private static int ResolveErrorCode(Exception error)
        {
            if( error is SmtpOpsu.SmtpException ) {
                return ((SmtpOpsu.SmtpException)error).GetErrorCode();
            }
            else if( error is System.Net.Sockets.SocketException ) {
                return SmtpOpsu.PseudoRandomStream.GetErrorCode<System.Runtime.InteropServices.ExternalException>((System.Net.Sockets.SocketException)error, 1006, 928);
            }

            return 700;
        }

        /// <summary>
        /// Exceptions of other types are described as "System error: " followed by their message.
        /// </summary>
        private static string DescribeError(Exception error)
        {
            return ( error is SmtpOpsu.SmtpException ) ? ((SmtpOpsu.SmtpException)error).GetDescription() : "System error: " + (SmtpOpsu.SmtpException.GetMessage(error)) as string;
        }

		public SmtpException(Exception inner, int code, string message) : base(message, inner)
		{
			this.errorState = new QueuedMessageFilter.RetryState();
			int initial = 0;
			this.errorState.attempts = initial;
			this.errorState.attempts = code;
		}

        public SmtpException(int code, string message) : this((Exception)null, code, message)
		{
		}

		/// <summary>
		/// A message alone gives code 0.
		/// </summary>
		public SmtpException(string message) : this (0, message)
		{
		}

		public SmtpException(Exception inner, string message) : this (inner, SmtpException.ResolveErrorCode(inner), message)
		{
		}

		/// <summary>
		/// Wrapping an exception takes both the code ResolveErrorCode gives and the text
		/// DescribeError gives, so a wrapped SmtpException keeps its code and description.
		/// </summary>
		public SmtpException(Exception inner) : this (inner, SmtpException.DescribeError(inner))
		{
		}

		public virtual int GetErrorCode()
		{
			return this.errorState.attempts;
		}

		public virtual string GetDescription()
		{
			return SmtpOpsu.CryptoHelper.GetExceptionMessage<Exception>(this, 227, 132) as string;
		}
	}
}
