/*
 * Supplies an abstract implementation of IMessageQueueEvents in which every member is an empty
 * virtual method. Derived classes override only the callbacks they care about, and any call they
 * leave alone is silently ignored.
 */
namespace QuadeRix
{
	internal abstract class MessageQueueEventsBase : IMessageQueueEvents
	{
		public virtual void SetStatusMessage(int code, string message)
		{
		}

		public virtual void SetErrorMessage(int code, string message)
		{
		}

		public virtual void SetTimeout(int timeout)
		{
		}

		public virtual void SetUserName(string userName)
		{
		}

		public virtual void SetCredentials(string user, string password, string domain, string authScheme)
		{
		}

		public virtual void NotifyProgress(int progress, string message)
		{
		}

		public virtual void SetHeader(string name, string value)
		{
		}

		public virtual void SetOption(string name, string value, bool enabled)
		{
		}

		public virtual void ConfigureEndpoint(string url, string user, string password, string proxy, string certificate, bool secure)
		{
		}

		/// <summary>
		/// Unless overridden, the data and flags arrays are never read, so null or empty arrays
		/// pass without error.
		/// </summary>
		public virtual void SendPayload(byte[] data, string contentType, string name, string id, bool[] flags)
		{
		}

		public virtual void SetTopic(string topic)
		{
		}

		public virtual void SetRetryCount(int count)
		{
		}

		public virtual void SetQueuePath(string path, int index, string name)
		{
		}

		public virtual void WriteChunk(int index, long offset, int length, byte[] data)
		{
		}

		/// <summary>
		/// Being protected, the constructor lets only derived classes create instances.
		/// </summary>
		protected MessageQueueEventsBase()
		{
		}
	}
}
