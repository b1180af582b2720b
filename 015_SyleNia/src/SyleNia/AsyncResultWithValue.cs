/*
 * Extends AsyncResultBase with a single outcome: SetResult stores a value and SetException stores
 * an error. Each then completes the result as asynchronous, and the Result and Failure getters
 * read back whichever was stored.
 */
using System;
using System.IO;

namespace SyleNia
{
	internal sealed class AsyncResultWithValue : AsyncResultBase
	{
		public AsyncResultWithValue(object state, AsyncCallback callback)
			: base(state, callback)
		{
			this.value = null;
		}

		public void SetResult(object result)
		{
			// The value is stored before Complete checks for a prior completion, so a second call
			// still replaces Result before the InvalidOperationException.
			this.value = result;
			base.Complete(false);
		}

		public void SetException(Exception exception)
		{
			this.value = null;
			this.error = exception;
			base.Complete(false);
		}

		public object Result
		{
			get
			{
				object w = this.value;
				return w;
			}
		}

		public Exception Failure
		{
			get
			{
				// The cast cannot fail on stored data, because only SetException writes this
				// field.
				Exception result = (Exception)this.error;
				return result;
			}
		}

		static AsyncResultWithValue()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal static string GetFileFullName<T0>(T0 info, int callKey, short callCheck) where T0 : FileSystemInfo
		{
			string fullName = null;
			// FullName is read only when callCheck XOR callKey is 19; otherwise null is returned.
			if ((callCheck ^ callKey) - 19 == 0)
			{
				fullName = info.FullName;
			}
			return fullName;
		}

		private object value;

		private object error;
	}
}
