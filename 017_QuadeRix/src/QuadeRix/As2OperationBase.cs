using System;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Base for the AS2 operations that keep per-request data in an insitu directory (req, old,
	/// out and payload folders, and an insitulog file). The subclass sets Context, inputId and
	/// insituDir before it uses the log helpers and the folder paths.
	/// </summary>
	public abstract class As2OperationBase
	{
		protected internal RSBContext Context;
		protected internal string inputId;
		protected internal string insituDir;

		private string operationName;
		/// <summary>Index of the next "log" output item.</summary>
		private int logCount;
		/// <summary>Text collected by AppendLog and AppendError, written by WriteInsituLog.</summary>
		private string log;

		protected internal As2OperationBase(string operationName)
		{
			this.logCount = 0;
			this.log = "";
			this.operationName = operationName;
		}

		public abstract void Execute();

		/// <summary>Writes a "log" item to the operation's output.</summary>
		protected internal void LogOutput(string message)
		{
			Context.SetOutput("log", message, logCount++);
		}

		/// <summary>Keeps an error, its stack trace before its message, for the insitu log.</summary>
		protected internal void AppendError(Exception ex)
		{
			this.log += "ERROR:\r\n***BEGIN ERROR***\r\n" + ex.StackTrace + ex.Message + "\r\n***END ERROR***\r\n";
		}

		public void AppendLog(string message)
		{
			this.log += "[" + operationName + "] [" + FlexibleDateTime.Create().FormatWith("yyyy-MM-dd HH:mm:ss") + "] " + message + "\r\n";
		}

		/// <summary>Appends the collected log to the insitulog file of the insitu directory.</summary>
		public void WriteInsituLog()
		{
			FileUtils.WriteText(this.Context, this.log, FileUtils.CombineRelativePath(this.insituDir, "insitulog"), false);
		}

		public string GetRequestPath()
		{
			return FileUtils.CombineRelativePath(this.insituDir, "req");
		}

		public string GetOldPath()
		{
			return FileUtils.CombineRelativePath(this.insituDir, "old");
		}

		public string GetOutPath()
		{
			return FileUtils.CombineRelativePath(this.insituDir, "out");
		}

		public string GetPayloadPath()
		{
			return FileUtils.CombineRelativePath(this.insituDir, "payload");
		}
	}
}
