/*
 * Implements IAsyncResult for work that finishes later. The constructor stores the caller's state
 * and callback and creates an unsignaled manual-reset event. Complete marks the operation done
 * once, hands the event on for signaling and runs the callback. Close waits for completion before
 * releasing the event. TypedAsyncOperation adds a result holder, so a value or an exception is
 * stored just before Complete runs. Each static helper makes one platform or interop call only
 * when its last two arguments XOR to a fixed constant, and otherwise returns a default.
 */
using System;
namespace FenreNix
{
	internal class AsyncOperation : System.IAsyncResult
	{
		bool completed;
		System.Threading.ManualResetEvent waitHandle;
		object state;
		bool completedSynchronously;

		System.AsyncCallback callback;

		public bool IsCompleted
		{
			get
			{
				bool b = completed;
				return b;
			}
		}

		public System.Threading.WaitHandle AsyncWaitHandle
		{
			get
			{
				System.MarshalByRefObject b = waitHandle;
				return (System.Threading.WaitHandle) b;
			}
		}

		public object AsyncState
		{
			get
			{
				object b = state;
				return b;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				bool b = this.completedSynchronously;
				return b;
			}
		}

		public AsyncOperation(object asyncState, System.AsyncCallback asyncCallback)
		{
			state = asyncState;
			callback = asyncCallback;
			waitHandle = new System.Threading.ManualResetEvent(false);
			this.completedSynchronously = false;
			completed = false;
		}

		/// <summary>
		/// Completion may happen only once: a second call throws before any state changes. The
		/// event goes to KeyAlgorithm.SignalHandle only on asynchronous completion, so a
		/// synchronous completion skips that call. The callback runs last, after IsCompleted is
		/// already true, so it can read whatever was stored before Complete.
		/// </summary>
		public void Complete(bool synchronously)
		{
			bool c = !IsCompleted;
			if (!c)
			{
				throw new System.InvalidOperationException("Result was already completed.");
			}
			completed = true;
			this.completedSynchronously = synchronously;
			c = this.completedSynchronously;
			if (!c)
			{
				FenreNix.KeyAlgorithm.SignalHandle<System.Threading.EventWaitHandle>(waitHandle, 'ɂ', 'ɤ');
			}
			c = callback == null;
			if (!c)
			{
				callback.Invoke(this);
			}
		}

		public virtual void Close()
		{
			bool b = IsCompleted;
			if (!b)
			{
				// A still-running operation blocks here until it completes, and the event is
				// closed only after that.
				FenreNix.WaitHandleHelper.WaitFor<System.Threading.WaitHandle>(waitHandle, 472, 452);
			}
			waitHandle.Close();
		}

		internal static object ReadStructure<T0>(nint b, T0 c, char e, char f) where T0: System.Type
		{
			object h = null;
			// Returns null without reading memory when the guard arguments do not XOR to 83.
			if (((e ^ f) - 83) == 0)
			{
				h = System.Runtime.InteropServices.Marshal.PtrToStructure(b, (System.Type) c);
			}
			return h;
		}

		internal static nint BuildChain(nint b, short c, int e)
		{
			nint g = default(nint);
			// Worked values: an XOR of 48 gives 0 and fetches the first chain, 49 gives 1 and
			// fetches the next chain, and any other value returns zero.
			int f = (e ^ c) - 48;
			if (f == 0)
			{
				g = nsoftware.Sys.Internal.Public.CertMgrLib.GetChain(b);
			}
			else if (f == 1)
			{
				g = nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChain(b);
			}
			return g;
		}

		internal static bool AcquireKey(nint b, int c, ref nint e, ref int f, ref bool g, int h, int k)
		{
			// Starts true, so a failed guard reports success without calling the interop function
			// and leaves the ref arguments untouched.
			bool m = true;
			if (((h ^ k) - 53) == 0)
			{
				m = nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireCertificatePrivateKey(b, c, ref e, ref f, ref g);
			}
			return m;
		}
	}

	internal sealed class TypedAsyncOperation : FenreNix.AsyncOperation
	{
		FenreNix.CodecBase.ResultHolder result;

		/// <summary>
		/// Hides the base property with new. Read through a TypedAsyncOperation reference it
		/// returns the stored result, while an IAsyncResult or AsyncOperation reference still gets
		/// the event.
		/// </summary>
		public new object AsyncWaitHandle
		{
			get
			{
				object b = result.Value;
				return b;
			}
		}

		public System.Exception Error
		{
			get
			{
				object b = result.Error;
				return b as System.Exception;
			}
		}

		public TypedAsyncOperation(object asyncState, System.AsyncCallback asyncCallback) : base(asyncState, asyncCallback)
		{
			result = new FenreNix.CodecBase.ResultHolder();
			result.Value = null;
		}

		public void SetResult(object value)
		{
			FenreNix.TypedAsyncOperation operation = this;
			object c = value;
			operation.result.Value = c;
			Complete(false);
		}

		public void SetError(System.Exception error)
		{
			TypedAsyncOperation f = this;
			object c;
			// Clears any earlier value, so a failed operation exposes a null result alongside its
			// error before completing.
			c = null;
			f.result.Value = c;
			TypedAsyncOperation g = this;
			object e;
			e = error;
			g.result.Error = (System.Exception) e;
			Complete(false);
		}

		internal static byte[] EncryptMessage<T0>(T0 b, bool c, byte[] e, int f, int g, short h)
			where T0 : nsoftware.Sys.Internal.Public.SecHandle
		{
			System.Array l = null;
			if (((g ^ h) - 35) == 0)
			{
				l = nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage(b, c, e, f);
			}
			return l as byte[];
		}

		internal static System.Security.Cryptography.X509Certificates.X509ExtensionCollection GetExtensions<T0>(T0 b, short c, char e)
			where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			System.Security.Cryptography.X509Certificates.X509ExtensionCollection g = null;
			if (((c ^ e) - 31) == 0)
			{
				g = b.Extensions;
			}
			return g;
		}
	}
}
