/*
 * Holds at most one deferred callback for a SocketControl owner. Each Queue method records a kind
 * code and its arguments and replaces whatever was queued before. RunPending later calls the
 * matching owner method and returns to idle, and IsIdle reports whether anything is waiting.
 * Arguments stay in their fields after a run. QueueHost and QueueCredentials share the thirdText
 * field.
 */
namespace shared30l
{
	internal sealed class DeferredCall
	{
		private const int PendingHost = 2;
		private const int PendingCredentials = 3;
		private const int PendingFinish = 4;
		private const int PendingRelease = 5;
		private const int PendingWithArgs = 6;
		private const int PendingMessage = 7;
		private const int PendingClose = 8;
		
		private SocketControl owner;
		/// <summary>
		/// Kind code of the waiting call, where 0 means idle. The Queue methods assign the same
		/// literal values as the Pending constants above; for example, QueueClose stores 8, which
		/// RunPending routes to OnHandshakeDone.
		/// </summary>
		private int pending = 0;
		private ServiceException error;
		private string message;
		private object firstArgument;
		private object secondArgument;
		private byte[] data;
		private string firstText;
		private string secondText;
		private string thirdText;
		private bool[] flags;
		
		internal DeferredCall(SocketControl owner)
		{
			this.owner = owner;
		}
		
		internal void QueueFinish(ServiceException error)
		{
			pending = 4;
			this.error = error;
		}
		
		internal void QueueMessage(string message, ServiceException error)
		{
			pending = 7;
			this.message = message;
			this.error = error;
		}
		
		internal void QueueRelease(ServiceException error)
		{
			pending = 5;
			this.error = error;
		}
		
		internal void QueueCredentials(byte[] data, string firstText, string secondText, string thirdText, bool[] flags)
		{
			pending = 3;
			this.data = data;
			this.firstText = firstText;
			this.secondText = secondText;
			this.thirdText = thirdText;
			this.flags = flags;
		}
		
		internal void QueueHost(string text)
		{
			pending = 2;
			thirdText = text;
		}
		
		internal void QueueWithArgs(ServiceException error, object firstArgument, object secondArgument)
		{
			pending = 6;
			this.error = error;
			this.firstArgument = firstArgument;
			this.secondArgument = secondArgument;
		}
		
		internal void QueueClose(ServiceException error)
		{
			pending = 8;
			this.error = error;
			firstArgument = null;
			secondArgument = null;
		}
		
		internal void RunPending()
		{
			int current = pending;
			int kind = current;
			switch (kind)
			{
				case 2:
					owner.OnStatusMessage(thirdText);
					break;		
				case 3:
					owner.OnProxyAuth(data, firstText, secondText, thirdText, flags);
					break;
				case 6:
					owner.OnSslClosed(error, firstArgument, secondArgument);
					break;
				case 8:
					owner.OnHandshakeDone(error);
					break;
				case 4:
					owner.OnDisconnect(error);
					break;			
				case 7:
					owner.FireLog(message, error);
					break;
				case 5:
					owner.OnRemoteClosed(error);
					break;
			}
			// This is cleared only after the owner callback returns. A call queued from inside
			// that callback is therefore reset to idle as well, and a callback that throws leaves
			// the kind set.
			pending = 0;
		}
		
		internal bool IsIdle()
		{
			bool idle = pending == 0;
			return idle;
		}
	}
}
