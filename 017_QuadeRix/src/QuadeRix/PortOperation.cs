using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The base of the AS2 port operations that restart a file and receive an MDN: the context of the
	/// running call, the error code the failure is reported with, and the error log.
	/// </summary>
	public abstract class PortOperation
	{
		protected internal RSBContext Context;

		protected internal int SelectedIndex = -1;

		protected internal void LogError2(string message)
		{
			if (Context != null)
			{
				((RSBLogService)Context.GetService("log.service")).LogError(message);
			}
		}
	}
}
