using System;
using System.Net;
using System.Net.Sockets;

namespace QuadeRix
{
	/// <summary>
	/// The socket face of ContextProvider: each member hands on to the wrapped socket given to the
	/// constructor. RemoteSocket and MockSocket derive from it and override what they change.
	/// </summary>
	internal partial class ContextProvider
	{
		private readonly ContextProvider inner;

		internal ContextProvider(ContextProvider inner)
		{
			this.inner = inner;
		}

		public virtual void Bind(EndPoint endPoint) { inner.Bind(endPoint); }

		public virtual void Connect(EndPoint endPoint) { inner.Connect(endPoint); }

		public virtual IAsyncResult BeginConnect(EndPoint endPoint, AsyncCallback callback, object state) { return inner.BeginConnect(endPoint, callback, state); }

		public virtual void EndConnect(IAsyncResult result) { inner.EndConnect(result); }

		public virtual bool IsConnected { get { return inner.IsConnected; } }

		public virtual IAsyncResult BeginSend(byte[] buffer, int offset, int count, SocketFlags flags, AsyncCallback callback, object state) { return inner.BeginSend(buffer, offset, count, flags, callback, state); }

		public virtual int EndSend(IAsyncResult result) { return inner.EndSend(result); }

		public virtual int Send(byte[] buffer, int offset, int count, SocketFlags flags) { return inner.Send(buffer, offset, count, flags); }

		public virtual bool Blocking { get { return inner.Blocking; } set { inner.Blocking = value; } }

		public virtual object GetSocketOption(SocketOptionLevel level, SocketOptionName name) { return inner.GetSocketOption(level, name); }

		public virtual EndPoint LocalEndPoint { get { return inner.LocalEndPoint; } }

		public virtual bool Poll(int microSeconds, SelectMode mode) { return inner.Poll(microSeconds, mode); }

		public virtual EndPoint RemoteEndPoint { get { return inner.RemoteEndPoint; } }

		public virtual void SetSocketOption(SocketOptionLevel level, SocketOptionName name, int value) { inner.SetSocketOption(level, name, value); }

		public virtual void SetSocketOption(SocketOptionLevel level, SocketOptionName name, object value) { inner.SetSocketOption(level, name, value); }

		public virtual void Disconnect() { inner.Disconnect(); }

		public virtual void Shutdown(SocketShutdown how) { inner.Shutdown(how); }
	}
}
