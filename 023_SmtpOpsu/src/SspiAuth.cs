/*
 * Routes authentication through the system SSPI library. GetAuthToken runs one handshake step and
 * logs its parameters, the input and output tokens, and the resolved user. It then writes the
 * updated credential and context handles back through its ref arguments. Callers keep those
 * handles as plain objects, and each method casts them back to SecHandle. WrapMessage and
 * UnwrapMessage use an established context to protect traffic, and RefreshHandles hands both
 * handles to SecurityContext.ReleaseHandles.
 */
using System;
using System.Collections;

namespace SmtpOpsu {
	internal sealed class SspiAuth {
		public SspiAuth() { }

		internal static string QueryCredentialAttribute<T0>(T0 handle, char check1, char check2) where T0 : nsoftware.Sys.Internal.Public.SecHandle {
			return nsoftware.Sys.Internal.Public.SystemNTLM.QueryCredentialsAttrNames((nsoftware.Sys.Internal.Public.SecHandle)handle) as string;
		}
		internal sealed class AuthState {
			internal bool IsComplete;

			internal int Attempts;

			internal AuthState() {
			}
		}
		/// <summary>
		/// The context must be the security context produced by GetAuthToken. The as-cast returns
		/// null if the library result is not a byte array.
		/// </summary>
		public static byte[] WrapMessage(object context, bool encrypt, byte[] data, int sequence) {
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			System.Array result = nsoftware.Sys.Internal.Public.SystemNTLM.EncryptMessage((nsoftware.Sys.Internal.Public.SecHandle)handle, encrypt, data, sequence);
			return result as byte[];
		}
		public static string QueryAttributeName(object context) {
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			object name = EncryptedEcPrivateKey.GetContextAttrNames((nsoftware.Sys.Internal.Public.SecHandle)handle, '\u0060', 'D');
			return name as string;
		}
		/// <summary>
		/// The direct cast throws InvalidCastException if the library result is not a byte array,
		/// unlike the as-cast in WrapMessage.
		/// </summary>
		public static byte[] UnwrapMessage(object context, byte[] data, int sequence, ref bool encrypted) {
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			System.Array result = nsoftware.Sys.Internal.Public.SystemNTLM.DecryptMessage((nsoftware.Sys.Internal.Public.SecHandle)handle, data, sequence, ref encrypted);
			return (byte[])result;
		}
		public static string QueryUserName(object credentials) {
			object handle = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
			object name = QueryCredentialAttribute((nsoftware.Sys.Internal.Public.SecHandle)handle, 'Ũ', 'Č');
			return name as string;
		}
		/// <summary>
		/// Each call is one leg of the exchange, with inputToken carrying the peer's last token,
		/// which may be null or empty. If the library call throws, the finally block still logs the
		/// closing line, and credentials and securityContext keep the values they had on entry.
		/// </summary>
		public static byte[] GetAuthToken(string auth, string remoteHost, string user, string domain, string password, byte[] inputToken, bool serverSide, ref object credentials, ref object securityContext, object schannelContext, bool extendedProtection, int flags, TextBuilder log) {
			log.Append("Getting authentication token (System SSPI).").Append("\r\n");
			try {
				log.Append("Parameters:").Append("\r\n");
				log.Append("\tauth=\"").Append(auth).Append("\", remote host=\"").Append(remoteHost).Append("\"");
				log.Append(", user=\"").Append(user).Append("\", domain=\"").Append(domain).Append("\"");
				// The password goes through a length helper rather than being appended as text.
				log.Append(", password(len)=\"").Append((password == null) ? "null" : TextBuilder.Concat<object, object>("", (object)LimitedStream.GetStringLength(password, 626, 635), 318, 'Ġ')).Append("\"");
				log.Append(", server side=\"").Append((object)serverSide).Append("\", credentials=\"").Append((credentials == null) ? "null" : BagEntry.FormatValue<object>(credentials, 74, 79)).Append("\"");
				log.Append(", security context=\"").Append((securityContext == null) ? "null" : BagEntry.FormatValue<object>(securityContext, 831, 826)).Append("\", schannel context=\"").Append((schannelContext == null) ? "null" : BagEntry.FormatValue<object>(schannelContext, 190, 187)).Append("\"");
				log.Append(", extended protection=\"").Append((object)extendedProtection).Append("\", flags=\"").Append((object)flags).Append("\"").Append("\r\n");
				// The input token is logged only when it has at least one byte.
				if (!(inputToken == null || !(inputToken.Length > 0))) {
					log.Append("Input token - ");
					NtlmAuthenticator2.LogNtlmToken(inputToken, log);
				}
				nsoftware.Sys.Internal.Public.SecHandle credHandle = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
				nsoftware.Sys.Internal.Public.SecHandle contextHandle = (nsoftware.Sys.Internal.Public.SecHandle)securityContext;
				nsoftware.Sys.Internal.Public.SecHandle schannelHandle = (nsoftware.Sys.Internal.Public.SecHandle)schannelContext;
				// All three handles are passed by ref, but schannelContext is not a ref parameter.
				// Any change the library makes to the schannel handle therefore stays local to
				// this method.
				object token = nsoftware.Sys.Internal.Public.SystemNTLM.GetAuthenticationToken(auth, remoteHost, user, domain, password, inputToken, serverSide, ref credHandle, ref contextHandle, ref schannelHandle, extendedProtection, flags);
				if (token is byte[] && ((byte[])token).Length > 0) {
					log.Append("Generated token - ");
					NtlmAuthenticator2.LogNtlmToken((byte[])token, log);
				}
				// This uses the handles as updated by the call above, so the name reflects the
				// state after this step.
				IEnumerable systemUser = ResolveUserName(contextHandle, credHandle);
				if (!CertificateCodec.IsEmptyText(systemUser as string)) {
					log.Append("\tSystem User: ").Append(systemUser as string).Append("\r\n");
				}
				// The write-back happens only after the token call returns normally.
				credentials = credHandle;
				securityContext = contextHandle;
				return token as byte[];
			} finally {
				log.Append("Finished getting authentication token (System SSPI).").Append("\r\n");
			}
		}
		/// <summary>
		/// Prefers the name from the security context. If IsEmptyText treats that name as empty, it
		/// falls back to the name held by the credentials handle.
		/// </summary>
		public static string ResolveUserName(object context, object credentials) {
			IComparable<string> name = (IComparable<string>)QueryAttributeName(context);
			if (!(!CertificateCodec.IsEmptyText(name as string))) {
				name = (IComparable<string>)QueryUserName(credentials);
			}
			return (string)name;
		}
		/// <summary>
		/// Whatever ReleaseHandles leaves in the two local handles is copied back to the caller's
		/// references.
		/// </summary>
		public static void RefreshHandles(ref object credentials, ref object context) {
			nsoftware.Sys.Internal.Public.SecHandle credHandle = (nsoftware.Sys.Internal.Public.SecHandle)credentials;
			nsoftware.Sys.Internal.Public.SecHandle contextHandle = (nsoftware.Sys.Internal.Public.SecHandle)context;
			SecurityContext.ReleaseHandles(ref credHandle, ref contextHandle, 559, 573);
			credentials = credHandle;
			context = contextHandle;
		}
	}
}
