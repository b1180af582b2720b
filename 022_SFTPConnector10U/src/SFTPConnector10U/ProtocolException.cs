/*
 * A sealed exception type that hands its code, message and optional inner exception to
 * SftpException2, plus a static helper that runs a regex match.
 */
using System;
using System.Text.RegularExpressions;

namespace SFTPConnector10U
{
	internal sealed class ProtocolException : SftpException2
	{
		internal ProtocolException(int code, string message) : base(code, message) {}
		internal ProtocolException(Exception inner, int code, string message) : base(inner, code, message) {}

		/// <summary>
		/// Both arguments are cast through object to string, so non-string arguments throw
		/// InvalidCastException before matching.
		/// </summary>
		internal static bool IsPatternMatch<T, T0>(T0 input, T pattern, RegexOptions options, char marker, short seed) where T : class where T0 : class
		{
			return Regex.IsMatch((string)((object)input), (string)((object)pattern), options);
		}
	}
}
