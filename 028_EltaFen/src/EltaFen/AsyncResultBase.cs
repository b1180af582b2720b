/*
 * Implements IAsyncResult for one operation. The constructor stores the caller's state and
 * callback and creates an unsignaled ManualResetEvent. Complete marks the operation done once and
 * then runs the callback. Close waits on the event if completion has not happened yet, then closes
 * it. CompletedSynchronously reads t.t, which Complete overwrites with its argument.
 */
using System;
using System.Web;
using MelmeTro;
using System.Threading;
using System.Web.Security;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;
using EltaFen;
namespace EltaFen {
	internal partial class AsyncResultBase : IAsyncResult 
	{
		private bool  completed = false;
		private System.Threading.ManualResetEvent  waitHandle = null;
		private object  state = null;
		private System.AsyncCallback  callback = null;



		public bool IsCompleted 
		{
			get
			{
				return completed;
			}
		}

		public System.Threading.WaitHandle  AsyncWaitHandle 
		{
			get
			{
				return waitHandle as System.Threading.WaitHandle ;
			}
		}

		public object  AsyncState 
		{
			get
			{
				return state as object ;
			}
		}

		public bool  CompletedSynchronously 
		{
			get
			{
				return t.t;
			}
		}

		public AsyncResultBase( object  b, System.AsyncCallback  e )
		{
			t = new JarManifestWriter.ReservedMarker();
			state = b;
			callback = e;
			waitHandle = new System.Threading.ManualResetEvent(false);
			bool  f = false;
			t.t = f;
			completed = false;
		}

		public void Complete( bool  b )
		{
			// A second call throws, so the callback runs at most once per instance.
			if ( IsCompleted ) 
			{
				throw new System.InvalidOperationException("Result was already completed.");
			}
			completed = true;
			t.t = b;
			// The wait handle goes to SignalHandle only when completion is asynchronous. Because
			// completed is set earlier, the callback already sees IsCompleted as true.
			if ( !t.t ) 
			{
				RsaKeyCodec.SignalHandle<System.Threading.EventWaitHandle>(waitHandle, 836, '͖');
			}
			if ( callback != null ) 
			{
				callback.Invoke(this);
			}
		}

		public virtual void Close()
		{
			if ( !IsCompleted ) 
			{
				TryElement.WaitSignal<System.Threading.WaitHandle>(waitHandle, 590, 'Ʉ');
			}
			waitHandle.Close();
		}

		internal static double RandomValue<T0>(T0 b, char e, int f) where T0 : System.Random
		{
			return b.NextDouble();
		}
} 
}
