namespace QuadeRix
{
	internal abstract class ConnectionSinkBase : IIndexWriter
	{
		public virtual void OnStatusChanged(int code, string text)
		{
		}

		public virtual void OnRequestAdded(string name, int index, string value)
		{
		}

		public virtual void OnErrorReported(int code, string text)
		{
		}

		public virtual void OnCancelled(int code)
		{
		}

		public virtual void OnWarning(int code, string text)
		{
		}

		public virtual void OnProgressText(string name, string text)
		{
		}

		public virtual void OnFlagsChanged(string name, bool[] flags)
		{
		}

		public virtual void OnRecordUpdated(string name, string value, string source, string target, string extra, bool flag)
		{
		}

		public virtual void OnClosed(int code)
		{
		}

		public virtual void OnMessageReceived(string name, int index, string value)
		{
		}

		public virtual void OnDataReceived(int code, long offset, int length, byte[] data)
		{
		}

		public virtual void OnStateChanged(int state)
		{
		}

		protected ConnectionSinkBase()
		{
		}
	}
}
