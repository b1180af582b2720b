/*
 * Implements IConnectionSink with empty virtual callbacks, so a subclass overrides only the events
 * it needs and the rest are ignored. The base ValidateCertificate leaves the accept array
 * unchanged, and OnDataReceived ignores its data.
 */
using System;

namespace QuadeRix
{
	internal abstract class FileEventBase : IConnectionSink
	{
		public virtual void OnMessage(string text, int code, string detail)
		{
		}

		public virtual void AddFileEntry(string name, string path, bool isDirectory, long size, string modified)
		{
		}

		public virtual void OnProgress(int percent)
		{
		}

		public virtual void OnStatus(int code, string text)
		{
		}

		public virtual void LogProtocolLine(int direction, string line)
		{
		}

		public virtual void ValidateCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
		}

		public virtual void LogSslMessage(string message)
		{
		}

		public virtual void OnAlert(int code)
		{
		}

		public virtual void OnDataReceived(int direction, long offset, int length, byte[] data)
		{
		}

		protected FileEventBase()
		{
		}

		/// <summary>
		/// A field holder with no behavior; the constructor sets nothing, so the references start
		/// null and Index starts at 0.
		/// </summary>
		internal sealed class Context
		{
			internal TextBuffer2 First;
			internal TextBuffer2 Second;
			internal TextBuffer2 Third;
			internal TextBuffer2 Fourth;
			internal int Index;
			internal ElementList Reporter;
			internal MessageNode Options;
			internal SchemaHandler Handler;

			internal Context()
			{
			}
		}
	}
}
