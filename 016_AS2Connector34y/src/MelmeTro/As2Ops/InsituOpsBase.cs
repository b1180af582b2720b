/*
 * Base for in-situ operations: ExecSafe copies the id, configdir and insitudir inputs into fields,
 * runs the subclass's ExecInner, and always pushes the context item afterwards. The directory
 * getters build fixed subfolders under insituDir. Log calls add text to an in-memory string that
 * CloseLog writes to an insitulog file.
 */
using System;

using nsoftware.InEDI;

namespace MelmeTro.As2Ops {
	public abstract class InsituOpsBase : ILogEvents {
		protected internal RSBContext context;
		protected internal String id = null;
		protected internal String configDir = null;
		protected internal String insituDir;

		private String className;

		public abstract void ExecInner();

		/// <summary>
		/// insituDir is set only by Init, so these paths are valid once ExecSafe has called it.
		/// </summary>
		protected internal string GetRequestDir() {
			String requestDir = FileUtils.BuildPath(insituDir, "req");
			return requestDir;
		}

		protected internal string GetArchiveDir() {
			String archiveDir = FileUtils.BuildPath(insituDir, "old");
			return archiveDir;
		}

		protected internal string GetStatusDir() {
			String statusDir = FileUtils.BuildPath(insituDir, "out");
			return statusDir;
		}

		protected internal string GetLogDir() {
			String logDir = FileUtils.BuildPath(insituDir, "log");
			return logDir;
		}

		protected internal string GetPayloadDir() {
			String payloadDir = FileUtils.BuildPath(insituDir, "payload");
			return payloadDir;
		}

		/// <summary>
		/// Each Output call writes to the next index of the "log" output: 0, 1, 2 and so on.
		/// </summary>
		private Int32 outputIndex = 0;
		/// <summary>
		/// Nothing here clears this text, so it keeps growing for the life of the instance.
		/// </summary>
		private String log = "";
		protected internal InsituOpsBase(String className) {
			this.className = className;
		}

		protected internal string InfoInner() {
			String s = "<rsb:info desc='Sends a file to a partner'>"
					+ Util.NS
					+ "<input name='id' desc='' required='true'/>"
					+ "<input name='configdir' desc='' required='true'/>"
					+ "<input name='insitudir' desc='' required='true'/>"
					+ "</rsb:info>";
			return s;
		}

		protected internal void ExecSafe(RSBContext ctx) {
			try {
				Init(ctx);
				ExecInner();
			}
			finally {
				// PushItem runs even when Init or ExecInner throws.
				ctx.PushItem();
			}
		}

		protected internal void Init(RSBContext ctx) {
			this.context = ctx;
			this.id = ctx.GetInput("id");
			this.configDir = ctx.GetInput("configdir");
			this.insituDir = ctx.GetInput("insitudir");
		}

		protected internal void Output(String message) {
			context.SetOutput("log", message, outputIndex++);
		}


		protected internal void Log(Exception ex) {
			// Exception entries carry no class name or timestamp, unlike Log(String).
			log += "ERROR:\r\n***BEGIN ERROR***\r\n" +  ExceptionUtils.GetException2(ex) + ExceptionUtils.GetException1(ex) + "\r\n***END ERROR***\r\n";
		}

		public void Log(String msg) {
			log += "[" + className + "] [" + Util.TIMESTAMP(DateTime.Now) + "] " + msg + "\r\n";
		}

		public void CloseLog() {
			// Write failures are swallowed, so logging never replaces the operation's own outcome.
			try {
				String logfile = FileUtils.BuildPath(insituDir, "insitulog");
				FileUtils.sendToFile(context, logfile, log, true);
			}
			catch (Exception) { }
		}
	}
}
