using System;

namespace QuadeRix
{
	/// <summary>
	/// Default implementation of the key event callbacks that does nothing.
	/// </summary>
	internal abstract class QueueReaderBase : IQueueReader
	{
		/// <summary>
		/// Empty bodies let a subclass override only the events it handles.
		/// </summary>
		public virtual void LogCodedMessage(int code, string message)
		{
		}

		public virtual void LogPassphraseInfo(string keyId, string userId, string[] values)
		{
		}

		/// <summary>
		/// The cancel array is passed through unread here, so an override sets its element to ask
		/// for cancellation.
		/// </summary>
		public virtual void LogProgress(long bytesProcessed, int percent, int step, bool[] cancel)
		{
		}

		public virtual void LogKeyAlgorithm(string keyId, string algorithm)
		{
		}

		public virtual void LogSigningInfo(string keyId, string userId, string algorithm)
		{
		}

		public virtual void LogMessage(string message)
		{
		}

		public virtual void LogKeyStatus(string keyId, int status)
		{
		}

		/// <summary>
		/// Plain holder for parse state; fields are set directly and no invariant between them is
		/// enforced here.
		/// </summary>
		internal sealed class ParseContext
		{
			internal string Name;
			internal SafeDictionary<string, PropertyEntry> Properties;
			internal TextBuffer3 Buffer;
			internal string Prefix;
			internal string Text;
		}
	}
}
