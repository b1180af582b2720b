/*
 * Supplies a base whose status callbacks all do nothing, so subclasses override only the events
 * they need, plus a static helper that opens a FileStream from a generic path.
 */
namespace QuadeRix
{
	internal abstract class FileOpenerBase : ISessionStatusSink
	{
		/// <summary>Opens a file stream; the last two arguments are not used.</summary>
		internal static System.IO.FileStream OpenFileStream<T0>(T0 path, System.IO.FileMode mode, System.IO.FileAccess access, System.IO.FileShare share, int key1, int key2) where T0 : class
		{
			// The double cast works only when path is a string or null; another type throws
			// InvalidCastException, and null makes FileStream throw.
			return new System.IO.FileStream((string)(object)path, mode, access, share);
		}

		#region ISessionStatusSink Members

		public virtual void OnProgress(string text, int value, string detail)
		{
		}

		public virtual void OnTimeout(int value)
		{
		}

		public virtual void OnWarning(int code, string text)
		{
		}

		public virtual void OnInfo(string text)
		{
		}

		public virtual void OnResult(int code, string text)
		{
		}

		public virtual void OnData(byte[] data, string first, string second, string third, bool[] flags)
		{
		}

		public virtual void OnMessage(string text)
		{
		}

		public virtual void OnCounter(int value)
		{
		}

		/// <summary>
		/// Like every handler here, ignores its arguments unless overridden.
		/// </summary>
		public virtual void OnRangeUpdate(int start, long length, int count)
		{
		}

		#endregion ISessionStatusSink Members
	}
}
