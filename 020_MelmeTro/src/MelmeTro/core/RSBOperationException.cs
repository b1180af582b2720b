/*
 * Raises RSBException errors: messages carry code "ws", wrapped exceptions carry
 * SEC_AUTHENTICATIONFAILED with their stack trace.
 */
using System;

using System.Web;


namespace MelmeTro.core {
	public class RSBOperationException : RSBException {

		public RSBOperationException(string Message) : base("ws", Message) {}
		public RSBOperationException(Exception ex) : 
			base(ErrorCodes.SEC_AUTHENTICATIONFAILED, ex.StackTrace, ex.Message) {} 
	}
}
