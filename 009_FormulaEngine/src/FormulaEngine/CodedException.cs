using System;
using System.Net.Sockets;

namespace FormulaEngine
{
	/// ********************************************************************
	/// This exception class is used to report all errors that occur 
	/// while executing protocol methods.
	/// 
	/// </summary>
	sealed class CodedException : System.Exception
	{
        #region Public Exception Static Methods
        /// <summary> Retrieves the message of an exception.
        /// 
        /// </summary>
        /// <param name="exception">Exception question</param>
        /// <returns>The message</returns>
        public static string GetExceptionMessage(System.Exception exception)
        {
            string message = exception.Message;
            return message;
        }


        /// <summary>Retrieves the error code.
		/// 
		/// </summary>
		/// <param name="exception">Exception question</param>
		/// <returns>The error code</returns>
		public static int GetErrorCode(System.Exception exception)
		{
			int code = CodedException.ResolveErrorCode(exception);
			return code;
		}


		#endregion
		#region Private Exception Static Methods
		
		/// <summary>Retrieves the error code.
		/// 
		/// </summary>
		/// <param name="exception">Exception question</param>
		/// <returns>error code
		/// </returns>
        private static int ResolveErrorCode(System.Exception exception)
        {
            int code;
            if ((exception is CodedException))
            {
                code = ((CodedException)exception).GetCode();
            }
            else if ((exception is System.Net.Sockets.SocketException))
            {
                // A socket error keeps its native socket error code.
                code = ((System.Net.Sockets.SocketException)exception).ErrorCode;
            }
            else
            {
                // 700 is the code for every other exception type.
                code = 700;
            }
            return code;
        }
		
		/// <summary> Retrieves the error message.
		/// 
		/// </summary>
		/// <param name="exception">Exception question</param>
		/// <returns> The error message
		/// </returns>
        private static string ResolveMessage(System.Exception exception)
        {
            string message;
            if ((exception is CodedException))
            {
                message = ((CodedException)exception).GetMessageText();
            }
            else
            {
                // Messages of foreign exceptions get a "System error: " prefix, while a
                // CodedException keeps its own message.
                message = "System error: " + CodedException.GetExceptionMessage(exception);
            }
            return message;
        }
		#endregion
		
		//----------------------- Internals --------------------
		
		/// <summary> Reply code.
		/// 
		/// </summary>
		private int code = 0;
		
		
		// exception
		
		/// <summary> Constructs the exception.
		/// 
		/// </summary>
		/// <param name="inner">Inner exception.
		/// </param>
		/// <param name="code">Reply code.
		/// </param>
		/// <param name="message">Reply message.
		/// </param>
		public CodedException(System.Exception inner, int code, string message):base(message, inner)
		{
			// The code is stored apart from Message, so both survive when the exception is
			// wrapped.
			this.code = code;
		}
		
		
		/// <summary> Constructs the exception.
		/// 
		/// </summary>
		/// <param name="code">Reply code.
		/// </param>
		/// <param name="message">Reply message.
		/// </param>
		public CodedException(int code, string message):this((System.Exception) null, code, message)
		{
		}
		
		
		/// <summary> Constructs the exception.
		/// 
		/// </summary>
		/// <param name="inner">Inner exception.
		/// </param>
		/// <param name="message">Reply message.
		/// </param>
		public CodedException(System.Exception inner, string message):this(inner, ResolveErrorCode(inner), message)
		{
		}
		
		
		/// <summary> Constructs the exception.
		/// 
		/// </summary>
		/// <param name="inner">Inner exception.
		/// </param>
		public CodedException(System.Exception inner):this(inner, ResolveMessage(inner))
		{
		}
		

		/// <summary> Returns the error code.
		/// 
		/// </summary>
		/// <returns> error code
		/// </returns>
		public int GetCode()
		{
			int result = this.code;
            return result;
        }
		
		
		/// <summary> Returns the error message.
		/// 
		/// </summary>
		/// <returns> error message
		/// </returns>
		public string GetMessageText()
		{
			string result = Message;
            return result;
        }
	}
}
