using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// The list helper that the archives and parsers call to empty their lists. An instance holds
	/// the one event that a worker thread of a connection hands to the connection's master thread:
	/// Dispatch, called there, runs it, and IsIdle is true once nothing waits.
	/// </summary>
	internal sealed class CommandDispatcher
	{
		private const int CommandNone = 0;
		private const int CommandText = 1;
		private const int CommandFull = 2;
		private const int CommandReset = 3;
		private const int CommandComplete = 4;
		private const int CommandUrl = 5;
		private const int CommandNode = 6;
		private const int CommandCancel = 7;

		private ProxiedTcpClient client;
		private int command;
		private string text;
		private CodecException error;
		private byte[] certEncoded;
		private string certSubject;
		private string certIssuer;
		private string status;
		private bool[] accept;
		private object reusedSession;
		private object finalSession;

		internal CommandDispatcher(ProxiedTcpClient client) {
			this.client = client;
		}

		internal static void ClearCollection<T0>(T0 list, char key1, char key2) where T0 : ArrayList {
			list.Clear();
		}

		internal void BeginTextRequest(string text) {
			this.text = text;
			command = CommandText;
		}

		internal void BeginFullRequest(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			this.certEncoded = certEncoded;
			this.certSubject = certSubject;
			this.certIssuer = certIssuer;
			this.status = status;
			this.accept = accept;
			command = CommandFull;
		}

		internal void BeginReset(CodecException error) {
			this.error = error;
			command = CommandReset;
		}

		internal void BeginComplete(CodecException error, object reusedSession, object finalSession) {
			this.error = error;
			this.reusedSession = reusedSession;
			this.finalSession = finalSession;
			command = CommandComplete;
		}

		internal void BeginUrlRequest(string text, CodecException error) {
			this.text = text;
			this.error = error;
			command = CommandUrl;
		}

		internal void BeginNodeRequest(CodecException error) {
			this.error = error;
			command = CommandNode;
		}

		internal void BeginCancel(CodecException error) {
			this.error = error;
			command = CommandCancel;
		}

		/// <summary>
		/// Runs the waiting event on the calling (master) thread; the marker is cleared after the
		/// call, so a waiting worker goes on only once the event has run.
		/// </summary>
		internal void Dispatch() {
			switch (command) {
				case CommandText:
					client.AddHeader(text);
					break;
				case CommandFull:
					client.WriteHeader(certEncoded, certSubject, certIssuer, status, accept);
					break;
				case CommandReset:
					client.HandleSslResult(error);
					break;
				case CommandComplete:
					client.HandleSslFailure(error, reusedSession, finalSession);
					break;
				case CommandUrl:
					client.NotifyStatusText(text, error);
					break;
				case CommandNode:
					client.HandleConnectResult(error);
					break;
				case CommandCancel:
					client.HandleDisconnect(error);
					break;
			}
			command = CommandNone;
		}

		internal bool IsIdle() {
			return command == CommandNone;
		}
	}
}
