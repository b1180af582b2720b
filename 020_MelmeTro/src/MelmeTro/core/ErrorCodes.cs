using System;

namespace MelmeTro.core {
	/// <summary>
	/// Error codes of RSBOperationException.
	/// </summary>
	public class ErrorCodes {
		public const String SEC_AUTHENTICATIONFAILED = "sec:AuthenticationFailed";
	}
}
