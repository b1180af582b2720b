/*
 * Extends AsyncResultBase with a result value and an exception. SetResult and SetException each
 * store their value and then call Complete(false), so completion is always reported as
 * asynchronous.
 */
using System;
using System.Web;
using MelmeTro;
using System.Web.Security;
using System.Timers;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Management;
using EltaFen;
namespace EltaFen {
	internal sealed class TypedAsyncResult : AsyncResultBase 
	{
		private System.Exception  error = null;
		private WN.ResultSlot slot;



		public object  Result 
		{
			get
			{
				return slot.n as object ;
			}
		}

		public System.Exception  Error 
		{
			get
			{
				return error as System.Exception ;
			}
		}

		public TypedAsyncResult(object b, System.AsyncCallback e) : base(b, e)
		{
			slot.n = null;
		}

		public void SetResult( object  b )
		{
			slot.n = b;
			Complete(false);
		}

		public void SetException( System.Exception  b )
		{
			// Clearing the result makes Result read null after a failure.
			slot.n = null;
			error = b;
			Complete(false);
		}
} 
}
