using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The base of the AS2 port operations that restart a file and receive an MDN: the context of the
	/// running call, the error code the failure is reported with, the error log and the in-situ test
	/// log a test case writes to.
	/// </summary>
	public abstract class PortOperation
	{
		protected internal RSBContext Context;

		protected internal int SelectedIndex = -1;

		/// <summary>The debug information of the last exchange.</summary>
		internal string Name;

		/// <summary>The in-situ test log of the running call, when the port runs a test case.</summary>
		private IScopeWriter listener;

		internal void SetListener(IScopeWriter value)
		{
			listener = value;
		}

		/// <summary>Hands the finished exchange of the port to the in-situ test log.</summary>
		internal void NotifyDocumentPart(EdiClient2 client, AS2Port port, string text)
		{
			if (listener != null)
			{
				listener.ProcessSendMessages(client, port, text);
			}
		}

		protected internal void LogError2(string message)
		{
			if (listener != null)
			{
				listener.AppendLog(message);
			}
			if (Context != null)
			{
				((RSBLogService)Context.GetService("log.service")).LogError(message);
			}
		}
	}
}
