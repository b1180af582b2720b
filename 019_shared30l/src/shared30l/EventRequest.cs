/*
 * Holds one queued event for the runner: what to call, a channel name, the input item and an
 * optional callback, plus two thin wrappers over platform calls.
 */
using System.Net;
using shared30l;

namespace shared30l
{
	internal sealed class EventRequest
	{
		public string EventName;

		public string Channel = "";

		public ItemAttributes Data;

		public IItemWriter Callback;

		public EventRequest(string eventName, string channel, ItemAttributes data, IItemWriter callback)
		{
			this.EventName = eventName;
			Data = data;
			this.Channel = channel;
			Callback = callback;
		}

		/// <summary>
		/// Assigns the credentials to the request; the last two ints are not used.
		/// </summary>
		internal static void SetCredentials(WebRequest request, ICredentials credentials, int h, int m)
		{
			request.Credentials = credentials;
		}

		/// <summary>
		/// Forwards to SSLSockFilter.QueryContextAttributes and returns its result.
		/// </summary>
		internal static int QueryConnectionInfo(nsoftware.Sys.Internal.Public.SecHandle handle, ref nsoftware.Sys.Internal.Public.SecPkgContext_ConnectionInfo info, int h, int m)
		{
			return nsoftware.Sys.Internal.Public.SSLSockFilter.QueryContextAttributes(handle, ref info);
		}
	}
}
