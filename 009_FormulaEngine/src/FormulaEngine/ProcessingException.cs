using System;
namespace FormulaEngine
{
	/// <remarks>
	/// A sublcass of the <c>Exception</c> class.  This should be used
	/// whenever an exception is needed as the flow of control has been
	/// separated enough that it would require an Exception class to
	/// throw the information.
	/// </remarks>
	internal sealed class ProcessingException:System.Exception
	{
		public static string GetMessageText(System.Exception exception)
		{
			string tempRetVal = exception.Message;
			return tempRetVal;
		}
		private static int GetCode(System.Exception exception)
		{
			int tempRetVal;
			if (exception is ProcessingException)
			{
				tempRetVal = ((ProcessingException) exception).GetErrorCode();
			}
			else
			{
				if (exception is System.Net.Sockets.SocketException)
				{
					tempRetVal = ((System.Net.Sockets.SocketException) exception).ErrorCode;
				}
				else
					tempRetVal = 700;
			}
			return tempRetVal;
		}
		private static System.String DescribeException(System.Exception exception)
		{
			string tempRetVal;
			if (exception is ProcessingException)
			{
				tempRetVal = ((ProcessingException) exception).GetMessage();
			}
			else
			{
				tempRetVal = "System error: " + GetMessageText(exception);
			}
			return tempRetVal;
		}
		
		private int errorCode = 0;

		public ProcessingException(System.Exception inner, int code, System.String message):base(message, inner)
		{
			this.errorCode = code;
		}

		public ProcessingException(int code, string message):this(null, code, message)
		{
		}

		public ProcessingException(System.Exception inner, string message):this(inner, GetCode(inner), message)
		{
		}

		public ProcessingException(System.Exception inner):this(inner, DescribeException(inner))
		{
		}
		
		public int GetErrorCode()
		{
			return this.errorCode;
		}
		
		public string GetMessage()
		{
			string tempRetVal = Message;
			return tempRetVal;
		}
	}
}
