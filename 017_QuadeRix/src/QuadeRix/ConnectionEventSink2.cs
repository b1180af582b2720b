/*
 * Gives job writers a base class whose event callbacks all do nothing, so a subclass overrides
 * only the events it cares about. Its static helpers pick the text to report from an RSBException
 * and open a database connection.
 */
using System.Windows.Forms;
using System.Web;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Abstract with a protected constructor, so it is only ever created as part of a subclass.
	/// </summary>
	internal abstract class ConnectionEventSink2 : IJobWriter {
		public virtual void OnStatusChanged(int code, string message) {
		}

		public virtual void OnWarning(int code, string message) {
		}

		public virtual void OnTimeout(int seconds) {
		}

		public virtual void OnNotice(int code, string message) {
		}

		public virtual void OnAliasChanged(string oldName, string newName) {
		}

		public virtual void OnSessionUpdated(int id, string name, long size, string type, bool active, string source, string target, string user, string status, string path, string format, int count, string created, string modified, long length) {
		}

		public virtual void OnProgressUpdated(string name, string source, string target, string status, int percent) {
		}

		public virtual void OnRecordReceived(string id, string name, string type, long offset, long length, string source, string target) {
		}

		public virtual void OnPayloadReceived(byte[] data, string name, string type, string encoding, bool[] flags) {
		}

		public virtual void OnHint(string hint) {
		}

		public virtual void OnCodeChanged(int code) {
		}

		public virtual void OnAttributeSet(string name, int index, string value) {
		}

		public virtual void OnBlockReceived(int index, long offset, int length, byte[] data) {
		}

		public virtual void OnSummaryReady(string name, string source, string target, string status, int count, long total) {
		}

		protected ConnectionEventSink2() {
		}

		/// <summary>The keys select the part: 15 (their exclusive or) for the details, else the code.</summary>
		internal static string ComposeErrorText<T0>(T0 exception, int key1, int key2) where T0 : MelmeTro.RSBException
		{
			// For example, keys 10 and 5 give 10 ^ 5 = 15, which selects the details. Keys 10 and
			// 4 give 14, which falls back to the code.
			return (key1 ^ key2) == 15 ? exception.GetDetails() : exception.GetCode();
		}

		/// <summary>The error's code, as the automation services put it in brackets before the message.</summary>
		internal static string ComposeErrorText(MelmeTro.RSBException exception)
		{
			return exception.GetCode();
		}

		/// <summary>
		/// Opens the connection exactly as given. key1 and key2 play no part in the call, and any
		/// failure from Open passes straight to the caller.
		/// </summary>
		internal static void OpenConnection<T0>(T0 connection, int key1, int key2) where T0 : System.Data.Common.DbConnection
		{
			connection.Open();
		}
	}
}
