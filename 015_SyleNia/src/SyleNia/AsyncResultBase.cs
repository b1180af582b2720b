/*
 * Implements IAsyncResult. The constructor stores the caller's state and callback and creates an
 * unsignalled ManualResetEvent. Complete records completion, hands the event to
 * KeyStream.TrySignalHandle when completion was asynchronous, and then runs the callback. The
 * property getters read those same W fields.
 */
using System;
using System.Threading;
using System.Security.Cryptography.X509Certificates;

namespace SyleNia
{
	internal partial class AsyncResultBase : IAsyncResult
	{
		public AsyncResultBase(object state, AsyncCallback callback)
		{
			this.state = state;
			this.callback = callback;
			this.W.y = new ManualResetEvent(false);
			this.W.m = false;
			this.W.j = false;
		}

		public void Complete(bool completedSynchronously)
		{
			// Complete may run only once per instance; a second call throws before any flag
			// changes.
			bool flag = this.IsCompleted;
			if (flag)
			{
				throw new InvalidOperationException("Result was already completed.");
			}
			this.W.j = true;
			this.W.m = completedSynchronously;
			flag = !this.W.m;
			if (flag)
			{
				KeyStream.TrySignalHandle<EventWaitHandle>(this.W.y, 'Æ', '\u009E');
			}
			// Both flags are already set here, so a callback that reads IsCompleted or
			// CompletedSynchronously sees the final values.
			flag = this.callback != null;
			if (flag)
			{
				this.callback(this);
			}
		}

		public virtual void CloseWaitHandle()
		{
			bool flag = !this.IsCompleted;
			// A still-pending result has its event passed to JsonStreamParser.WaitForHandle before
			// the handle is closed.
			if (flag)
			{
				JsonStreamParser.WaitForHandle<WaitHandle>(this.W.y, 179, 'Ë');
			}
			this.W.y.Close();
		}

		public bool IsCompleted
		{
			get
			{
				bool r = this.W.j;
				return r;
			}
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				WaitHandle r = (WaitHandle)this.W.y;
				return r;
			}
		}

		public object AsyncState
		{
			get
			{
				object a = this.state;
				return a;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				bool r = this.W.m;
				return r;
			}
		}

		static AsyncResultBase()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static X509ExtensionCollection GetExtensions<T0>(T0 certificate, char callKey, short callCheck) where T0 : X509Certificate2
		{
			X509ExtensionCollection x = null;
			// Extensions is read only when callCheck XOR callKey equals 98, for example callKey
			// 'a' (97) with callCheck 3; any other pair returns null.
			if ((callCheck ^ callKey) - 98 == 0)
			{
				x = certificate.Extensions;
			}
			return x;
		}

		private object state;

		private AsyncCallback callback;
	}
}
