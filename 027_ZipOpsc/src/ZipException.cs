using System;

namespace ZipOpsc
{
	/// <summary>
	/// The error the archivers throw: a code (-1 when none was given) and a message. The
	/// operation classes turn it into an ArchiveException with the same code and message.
	/// </summary>
	internal sealed class ZipException : Exception
	{
		private int code;

		public ZipException(int code, string message) : base(message)
		{
			this.code = code;
		}

		public ZipException(string message) : this(-1, message)
		{
		}

		public ZipException(Exception inner) : base(inner.Message, inner)
		{
			this.code = -1;
		}

		public int ErrorCode()
		{
			return code;
		}

		public string FormattedMessage()
		{
			return Message;
		}

		internal static string GetMessage(Exception error)
		{
			return error.Message;
		}
	}
}
