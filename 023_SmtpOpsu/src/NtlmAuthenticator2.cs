using System;
using System.Text;

namespace SmtpOpsu
{
	/// <summary>Writes an authentication token to the SSPI log.</summary>
	internal sealed class NtlmAuthenticator2
	{
		/// <summary>
		/// One line: the NTLM message type when the token is an NTLM message (NTLMSSP signature),
		/// else its length, then the token in base64.
		/// </summary>
		internal static void LogNtlmToken(byte[] token, TextBuilder log)
		{
			bool ntlm = token.Length >= 12 && Encoding.ASCII.GetString(token, 0, 8) == "NTLMSSP\0";
			log.Append(ntlm ? "NTLM type " + token[8] : "length " + token.Length).Append(": ").Append(Convert.ToBase64String(token)).Append("\r\n");
		}
	}
}
