using System;

namespace SFTPConnector10U
{
	/// <summary>
	/// The connector's coded error: a numeric code (a, GetCode) beside the message (D,
	/// GetDescription). The static readers give the text of any exception for the messages that
	/// wrap it.
	/// </summary>
	public class SftpException2 : Exception
	{
		private int code;

		internal SftpException2(int code, string message) : this(null, code, message) {}

		internal SftpException2(string message) : this(0, message) {}

		/// <summary>
		/// The code comes from the cause: its own for a coded error, the native one of a socket
		/// error, else 700.
		/// </summary>
		internal SftpException2(Exception inner, string message) : this(inner, CodeOf(inner), message) {}

		/// <summary>
		/// A coded cause lends its message; any other is reported as "System error: " and its text.
		/// </summary>
		internal SftpException2(Exception inner) : this(inner, inner is SftpException2 ? inner.Message : "System error: " + inner.Message) {}

		internal SftpException2(Exception inner, int code, string message) : base(message, inner)
		{
			this.code = code;
		}

		private static int CodeOf(Exception e)
		{
			if (e is SftpException2)
				return ((SftpException2)e).code;
			if (e is System.Net.Sockets.SocketException)
				return ((System.Net.Sockets.SocketException)e).ErrorCode;
			return 700;
		}

		internal int a() { return code; }

		internal int GetCode() { return code; }

		internal string D() { return Message; }

		internal string GetDescription() { return Message; }

		internal static string i(Exception e) { return e.Message; }

		internal static string GetErrorMessage(Exception e) { return e.Message; }

		internal static string GetErrorText(Exception e) { return e.Message; }

		internal static string GetExceptionString(Exception e) { return e.Message; }

		internal static string GetMessage(Exception e) { return e.Message; }

		internal static string Describe(Exception e) { return e.Message; }

		/// <summary>
		/// The message, with leading and trailing blanks removed when trim is true.
		/// </summary>
		internal static string w(Exception e, bool trim)
		{
			return trim ? e.Message.Trim() : e.Message;
		}

		/// <summary>
		/// The object's hash code; the key pair is not read.
		/// </summary>
		internal static int j<T0>(T0 value, int key1, char key2)
		{
			return value.GetHashCode();
		}
	}
}
