using System;

namespace QuadeRix
{
	/// <summary>
	/// The state of a socket send handed to the caller's callback: the bytes sent or the error.
	/// </summary>
	internal sealed class TransferHandler : AsyncResult
	{
		internal int BytesTransferred;
		internal Exception Error;

		internal TransferHandler(object stateObject) : base(stateObject)
		{
		}
	}
}
