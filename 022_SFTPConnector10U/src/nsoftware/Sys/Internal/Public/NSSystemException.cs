/*
 * Defines the exception these helpers throw for system failures. It carries a message and an
 * optional inner cause, and GetMessage returns Message.
 */
namespace nsoftware.Sys.Internal.Public
{
using System;
using Wintypes = nsoftware.WinSSL.Wintypes;

	[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class NSSystemException : Exception
	{
		/// <summary>
		/// Chains to the two-argument constructor with a null inner exception.
		/// </summary>
		public NSSystemException(string message)
			: this(null, message)
		{
		}

		public NSSystemException(Exception e, String message) : base(message, e)
		{		
		}

		public String GetMessage() 
        {
            return this.Message;
        }	
	}
}
