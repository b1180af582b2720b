/*
 * Holds the expected identity values for a connection and checks a presented certificate against
 * them. The constructor sets every string field to empty, and the setters fill in the host and the
 * password, token and user name kept inside an EvenFunction.Payload. ValidateCredentials records
 * the certificate's bytes, subject, issuer and status, then sets accept[0] only when each
 * non-empty expected value matches its counterpart. Certificate text passed to AppendText builds
 * up in a buffer that GetSalt formats and InitializeBuffer discards.
 */
using System;

namespace QuadeRix {
	internal sealed class ConnectionInfo5 : IBlobHandler {
		private TextBuilder buffer;
		private string host;
		private string realm;
		private string nonce;
		private EvenFunction.Payload payload;

		public ConnectionInfo5() {
			payload = new EvenFunction.Payload();
			buffer = new TextBuilder();
			host = "";
			payload.KeyName = "";
			payload.Prefix = "";
			payload.Label = "";
			realm = "";
			payload.Tag = "";
			payload.Hint = "";
			nonce = "";
		}

		public void InitializeBuffer() {
			buffer = new TextBuilder();
		}

		public string GetHost() {
			return host;
		}

		public void SetHost(string str) {
			host = str;
		}

		public string GetPassword() {
			return (payload).KeyName as string;
		}

		public void SetPassword(string str) {
			(payload).KeyName = str;
		}

		public string GetToken() {
			return (payload).Prefix as string;
		}

		public void SetToken(string str) {
			(payload).Prefix = str;
		}

		public string GetUserName() {
			return (payload).Label as string;

		}

		public void SetUserName(string userName) {
			(payload).Label = userName;
		}

		public byte[] GetKeyMaterial() {
			return (payload).Bytes as byte[];
		}

		public string GetRealm() {
			return realm;
		}

		public string GetDomain() {
			return (payload).Tag as string;
		}

		public string GetCertificate() {
			return (payload).Hint as string;
		}

		public string GetNonce() {
			return nonce;
		}

		public string GetSalt() {
			return EdiHelpers.FormatAsString(buffer, 'ƞ', 472) as string;
		}

		/// <summary>
		/// The certificate values are stored before any check, so GetKeyMaterial, GetCertificate,
		/// GetRealm and GetDomain reflect the latest call even when it is rejected; an accept[0]
		/// that is already true ends the method at once.
		/// </summary>
		public void ValidateCredentials(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			(payload).Bytes = certEncoded;
			(payload).Hint = certSubject;
			realm = certIssuer;
			(payload).Tag = status;

			if (accept[0]) {
				return;
			}
			if (EncodeStream.GetStringLength(host, 195, 244) == 0 && EncodeStream.GetStringLength((payload).KeyName, 0, 55) == 0 && EncodeStream.GetStringLength((payload).Prefix, 561, 518) == 0 && EncodeStream.GetStringLength((payload).Label, 275, 292) == 0) {
				return;
			}
			// Each expected value that is set must match: the token against the subject, the host
			// against the issuer and the password against the status; an empty value skips its
			// check.
			if (EncodeStream.GetStringLength((payload).Prefix, 513, 566) != 0 && !TextHelper2.Matches((payload).Prefix, certSubject, 870, 849)) {
				return;
			}
			if (EncodeStream.GetStringLength(host, 335, 376) != 0 && !TextHelper2.Matches(host, certIssuer, 446, 393)) {
				return;
			}
			if (EncodeStream.GetStringLength((payload).KeyName, 191, 136) != 0 && !TextHelper2.Matches((payload).KeyName, status, 536, 559)) {
				return;
			}
			// The user name is compared with the name read from the encoded certificate; a
			// ProtocolException while parsing counts as a mismatch and leaves accept[0] unchanged.
			if (EncodeStream.GetStringLength((payload).Label, 998, 977) != 0) {
				try {
					Certificate certificate = new Certificate(certEncoded);
					if (!((payload).Label).Equals(certificate.GetNameInfo())) {
						return;
					}
				} catch (ProtocolException) {
					return;
				}
			}
			accept[0] = true;
		}

		public void AppendText(string certificate) {
			buffer.Append(PathAndCryptoSupport.JoinPaths(certificate, "\r\n", 124, 91));
		}
	}
}
