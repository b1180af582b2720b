/*
 * Static helpers for system SSPI authentication that keep SecHandle values boxed as object, so
 * callers can hold them between rounds and pass them back. GetAuthToken logs its inputs and gets
 * the next token from IdeaEncryptor.BuildAuthToken. It then logs the token and the remote user and
 * writes the updated credential and context handles back through its refs. ExchangeSecHandles
 * releases a pair of handles, and GetSecurityBuffer passes data through a context. GetUserName
 * asks the security context for a name first and the schannel credentials second.
 */
using System;
using System.Net.Security;
using System.Security.Authentication.ExtendedProtection;
using System.Security.Authentication.ExtendedProtection.Configuration;
using System.Security.Principal;

using nsoftware.Sys;
using nsoftware.Sys.Security;
using nsoftware.Sys.Security.Ssl;
using nsoftware.Sys.IPC;
using nsoftware.Sys.IPC.Ssh;
using nsoftware.Sys.IPC.Pgp;
using nsoftware.Util;

namespace HttpOpsl {
    /* A class to help generate authentication tokens for both sides of the connection */
    	internal sealed class SspiAuthHelper {
		/// <summary>
		/// Both objects are unboxed and passed by ref to ThrottledStream.ReleaseHandles, then
		/// reboxed into a and b so the caller's variables see what the call left in them. A cast
		/// fails if either object holds another type.
		/// </summary>
		public static void ExchangeSecHandles(ref object a, ref object b) {
			nsoftware.Sys.Internal.Public.SecHandle secContext = (nsoftware.Sys.Internal.Public.SecHandle)a;
			nsoftware.Sys.Internal.Public.SecHandle schannelContext = (nsoftware.Sys.Internal.Public.SecHandle)b;
			/* Free the sec contexts */
            ThrottledStream.ReleaseHandles(ref secContext, ref schannelContext, 8, 99);
			a = secContext;
			b = schannelContext;
		}

        /* Return the string(s) that identifies the remote side */
        public static string GetUserName(object a, object b) {
            string su = GetHandleString(a);
            // Only when the context lookup gives no name, as judged by
            // CertificateCodec.IsNullOrEmpty, is handle b queried instead.
            if (CertificateCodec.IsNullOrEmpty((string)(object)su)) {
                su = GetSchannelName(b);
            }
            return (string)(object)su;
        }

		/// <summary>
		/// Parameter roles follow the log labels: a auth, b remote host, c user, d domain, e
		/// password, f input token, g server side, i credentials, j security context, k schannel
		/// context, l extended protection, m flags, n log.
		/// </summary>
		public static byte[] GetAuthToken(string a, string b, string c, string d, string e, byte[] f, bool g, ref object i, ref object j, object k, bool l, int m, TextBuilder2 n) {
			n.Append("Getting authentication token (System SSPI).").Append("\r\n");

			// The finally block appends the closing log line even when a cast or the token call
			// throws.
			try {
				/* Log parameters */
				n.Append("Parameters:").Append("\r\n");
				n.Append("\tauth=\"").Append(a).Append("\", remote host=\"").Append(b).Append("\"");
				n.Append(", user=\"").Append(c).Append("\", domain=\"").Append(d).Append("\"");
				n.Append(", password(len)=\"").Append((e == null) ? "null" : Mgf1Generator.E<object, object>("", (object)FileReadStream.GetStringLength<string>(e, 513, '\u0210'), 18, 'W')).Append("\"");
				n.Append(", server side=\"").Append((object)g).Append("\", credentials=\"").Append((i == null) ? "null" : LegacyKeyDecoder.ToText<object>(i, 539, 552)).Append("\"");
				n.Append(", security context=\"").Append((j == null) ? "null" : LegacyKeyDecoder.ToText<object>(j, 389, 438)).Append("\", schannel context=\"").Append((k == null) ? "null" : LegacyKeyDecoder.ToText<object>(k, 626, 577)).Append("\"");
				n.Append(", extended protection=\"").Append((object)l).Append("\", flags=\"").Append((object)m).Append("\"").Append("\r\n");

				/* If there is an input token, log it */
				if ((object)f != null && f.Length > 0) {
					n.Append("Input token - ");
					NtlmAuthenticator.v(f, n);
				}

                nsoftware.Sys.Internal.Public.SecHandle credentials = (nsoftware.Sys.Internal.Public.SecHandle)i;
                nsoftware.Sys.Internal.Public.SecHandle secContext = (nsoftware.Sys.Internal.Public.SecHandle)j;
                nsoftware.Sys.Internal.Public.SecHandle schannelContext = (nsoftware.Sys.Internal.Public.SecHandle)k;
				/* Get an authentication token from the system */
				System.Array ret = IdeaEncryptor.BuildAuthToken<string, string, string, string, string>(a, b, c, d, e, f, g, ref credentials, ref secContext, ref schannelContext, l, m, 782, '\u0318');

				/* If output token was produced, log it */
				if (ret is byte[] && ((byte[])(object)ret).Length > 0) {
					// Logging happens only for a non-empty byte array, but a null or empty token
					// is still returned.
					n.Append("Generated token - ");
					NtlmAuthenticator.v(ret as byte[], n);
				}

				/* Log the user */
				string su = GetUserName(secContext, credentials);
				if (!CertificateCodec.IsNullOrEmpty(su)) {
					n.Append("\tSystem User: ").Append((object)su as string).Append("\r\n");
				}

				/* Save the context(s) */
				i = credentials;
				j = secContext;

				/* Return the token */
				return (byte[])(object)ret;
			}
			finally {
				n.Append("Finished getting authentication token (System SSPI).").Append("\r\n");
			}
		}

		/// <summary>
		/// The context handle is unboxed and passed with b and c to
		/// MessageDecryptor.DecryptPayload, which may update d for the caller. An array that is not
		/// a byte[] comes back as null.
		/// </summary>
		public static byte[] GetSecurityBuffer(object a, byte[] b, int c, ref bool d) {
            nsoftware.Sys.Internal.Public.SecHandle secContext = (nsoftware.Sys.Internal.Public.SecHandle)a;
			System.Array ret = MessageDecryptor.DecryptPayload<nsoftware.Sys.Internal.Public.SecHandle>(secContext, b, c, ref d, 241, 253);
			return (object)ret as byte[];
		}

        /* Return the string(s) that identifies the remote side */
        public static string GetHandleString(object a) {
            nsoftware.Sys.Internal.Public.SecHandle secContext = (nsoftware.Sys.Internal.Public.SecHandle)a;
            // A result that is not a string becomes null through the as-cast.
            System.IComparable user = ContextHandshake.QueryContextNames<nsoftware.Sys.Internal.Public.SecHandle>(secContext as nsoftware.Sys.Internal.Public.SecHandle, 1021, 910);
            string su = (object)user as string;
            return su;
        }
        
        /* Return the string(s) that identifies the remote side */
		public static string GetSchannelName(object a) {
            nsoftware.Sys.Internal.Public.SecHandle schannelContext = (nsoftware.Sys.Internal.Public.SecHandle)a;
			// This follows the same pattern for the schannel handle's credential attributes.
			System.IEquatable<string> user = SafeContentsSet.QueryCredentialAttributeNames<nsoftware.Sys.Internal.Public.SecHandle>(schannelContext as nsoftware.Sys.Internal.Public.SecHandle, 188, 163);
			string su = (object)user as string;
			return su;
		}
    }
}
