using System;

namespace QuadeRix
{
	/// <summary>
	/// An expression that cannot be parsed: the position of the fault as its code (-1 when not
	/// known yet) and the message.
	/// </summary>
	internal sealed class ConnectorException : Exception
	{
		private int code;

		public ConnectorException(int code, string message) : base(message)
		{
			this.code = code;
		}

		public int GetCode()
		{
			return code;
		}

		public void SetCode(int code)
		{
			this.code = code;
		}
	}
}
