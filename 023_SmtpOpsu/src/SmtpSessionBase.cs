/*
 * Holds per-operation SMTP state and turns it into context outputs. Certificate callbacks validate
 * and store the server certificate, status and error callbacks collect messages, and AddItem
 * flushes SSL details, status messages and errors before each pushed item. Context must be
 * assigned before any instance method that reads it. Validation is static and checks the server
 * certificate against the sslcert input, logging each decision to the optional log file.
 */
using System;
using System.Text;
using MelmeTro;

namespace SmtpOpsu
{
	public class SmtpSessionBase
	{
		// Shared state table read and updated by the state loops (ByteTransform); null until assigned.
		internal static char[] LookupChars;
		protected internal ExtendedArrayList2 SslStatusMessages;
		protected internal MelmeTro.RSBContext Context;
		protected internal byte[] CertificateData;
		protected internal ExtendedArrayList2 ErrorMessages;
		protected internal bool CertificateAccepted;
		private string issuer;
		private string serialNumber;
		private bool includeSslOutputs;
		/// <summary>
		/// Cache of parsed certificate fields: UserName holds the effective date, Password the
		/// expiration date and Domain the subject; a null Domain means not yet parsed.
		/// </summary>
		private ValueFrame.Credentials certificateInfo;

		public SmtpSessionBase()
		{
			certificateInfo = new ValueFrame.Credentials();
			SslStatusMessages = new ExtendedArrayList2();
			Context = null;
			CertificateData = null;
			ErrorMessages = new ExtendedArrayList2();
			CertificateAccepted = true;
			certificateInfo.UserName = null;
			certificateInfo.Password = null;
			issuer = null;
			certificateInfo.Domain = null;
			serialNumber = null;
			includeSslOutputs = true;
		}

		/// <summary>
		/// Each call runs SetSslOutputs and SetErrorOutputs again before pushing the item, so
		/// Context must already be set.
		/// </summary>
		public void AddItem(string name, string value)
		{
			if (includeSslOutputs)
				SetSslOutputs();
			this.SetErrorOutputs();
			Context.PushItem(name, value);
		}

		public void SetSslOutputs()
		{
			if (CertificateData != null && CertificateData.Length > 0)
			{
				// The certificate is parsed once and cached; if the parsed subject comes back
				// null, parsing repeats on the next call.
				if (certificateInfo.Domain == null)
				{
					SecureMailSession session = new SecureMailSession();
					session.SendBytes(CertificateData);
					certificateInfo.UserName = session.GetEquatableText();
					issuer = session.GetConvertibleText();
					serialNumber = session.GetCloneableText();
					certificateInfo.Password = session.GetEnumerableText();
					certificateInfo.Domain = session.GetEnumerableList();
				}
				Context.SetOutput("ssl:effectivedate", certificateInfo.UserName);
				Context.SetOutput("ssl:expirationdate", certificateInfo.Password);
				Context.SetOutput("ssl:issuer", issuer);
				Context.SetOutput("ssl:subject", certificateInfo.Domain);
				Context.SetOutput("ssl:serialnum", serialNumber);
			}
			// Status messages are emitted only when showsslstatus is non-empty and passes the
			// PathExists check, one ssl:status# output per collected message, in order.
			if (!PathHelper.IsNullOrEmpty(Context.GetInput("showsslstatus")) && ContentTypeEncoder.PathExists<string>(Context.GetInput("showsslstatus"), 1020, 915) && SslStatusMessages != null)
			{
				for (int i = 0; i < SslStatusMessages.GetCount(); i++)
					Context.SetOutput("ssl:status#", (string)SslStatusMessages.GetItemAt(i));
			}
		}

		public void SetErrorOutputs()
		{
			if (ErrorMessages != null)
			{
				for (int i = 0; i < ErrorMessages.GetCount(); i++)
					Context.SetOutput("error#", (string)ErrorMessages.GetItemAt(i));
			}
		}

		public static void LogSslStatus(string logFile, string trustedCert, byte[] serverCert, bool accepted)
		{
			// Exceptions from getting or writing the log are swallowed, so logging can never
			// change a validation result.
			try
			{
				if (!PathHelper.IsNullOrEmpty(logFile))
				{
					Logger logger = Logger.GetInstance(logFile) as Logger;
					if (logger != null)
					{
						logger.Log(4, "User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}",
							new string[] { trustedCert, PathHelper.ToPem(serverCert), PathHelper.BoolToString(accepted) });
					}
				}
			}
			catch (Exception){}
		}

		public static bool ValidateCertificate(MelmeTro.RSBContext context, byte[] certificate, bool accept)
		{
			if (context == null)
				return accept;
			return ValidateCertificate(context.GetInput("sslcert"), context.GetInput("logfile"), certificate, accept);
		}

		/// <summary>
		/// Returns the caller's accept value when sslcert is empty or matches "trusted", and
		/// accepts anything for "*". Otherwise the server certificate must match sslcert as a
		/// thumbprint, RSA public key, PEM certificate or other text.
		/// </summary>
		public static bool ValidateCertificate(string sslCert, string logFile, byte[] certificate, bool accept)
		{
			bool accepted = accept;
			string trusted = "";
			try
			{
				trusted = sslCert;
				if (!(trusted != null && trusted.Length > 0 && !NodeLocation.MatchesText<string, string>(AttachmentPart.V<string>(trusted, 441, 404), "trusted", 869, '\u035A')))
				{
					LogSslStatus(logFile, trusted, certificate, accepted);
					return accepted;
				}
				if (NodeLocation.MatchesText<string, string>(trusted, "*", 798, '\u0321'))
				{
					LogSslStatus(logFile, trusted, certificate, true);
					return true;
				}
				SecureMailSession session = new SecureMailSession();
				session.SendBytes(certificate);
				// Spaces and colons are removed, so "AB:CD EF" becomes "ABCDEF" before the two
				// comparisons against values derived from the certificate.
				string thumbprint = trusted.Replace(" ", "").Replace(":", "");
				if (Encodings.u(thumbprint, session.GetCloneableValue()))
				{
					accepted = true;
				}
				else if (Encodings.u(thumbprint, session.GetCloneableSource()))
				{
					accepted = true;
				}
				else if (trusted.StartsWith("-----BEGIN RSA PUBLIC KEY-----"))
				{
					// A key pasted on one line has spaces where its line breaks were. Spaces
					// become CRLF and the header words are then rejoined, so "-----BEGIN RSA
					// PUBLIC KEY----- MIIB" becomes the header line, CRLF, then "MIIB".
					string key = trusted.Replace(" ", "\r\n");
					key = key.Replace("\r\nRSA\r\nPUBLIC\r\n", " RSA PUBLIC ");
					if (key.StartsWith("\r"))
						key = Encodings.p(key, 1);
					if (key.StartsWith("\n"))
						key = Encodings.p(key, 1);
					if (!key.EndsWith("\r\n"))
						key = key + "\r\n";
					if (NodeLocation.MatchesText<string, string>(session.GetComparableText(), key, 511, '\u01C0'))
						accepted = true;
				}
				else if (trusted.StartsWith("-----BEGIN CERTIFICATE-----"))
				{
					// Spaces and CRLFs are dropped on both sides so line wrapping does not affect
					// the byte-by-byte comparison; differing lengths reject at once.
					byte[] expected = new ASCIIEncoding().GetBytes(trusted.Replace(" ", "").Replace("\r\n", ""));
					byte[] actual = new ASCIIEncoding().GetBytes(PathHelper.ToPem(certificate).Replace(" ", "").Replace("\r\n", ""));
					accepted = true;
					if (expected.Length != actual.Length)
					{
						accepted = false;
					}
					else
					{
						for (int i = 0; i < actual.Length; i++)
						{
							if (actual[i] != expected[i])
							{
								accepted = false;
								break;
							}
						}
					}
				}
				else
				{
					accepted = true;
					session = new SecureMailSession();
					// Any other text is given to a fresh session, and the bytes it yields must
					// equal the raw certificate exactly.
					session.SendText(trusted);
					if (session.GetBytes().Length != certificate.Length)
					{
						accepted = false;
					}
					else
					{
						for (int i = 0; i < certificate.Length; i++)
						{
							if (certificate[i] != session.GetBytes()[i])
							{
								accepted = false;
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				accepted = false;
			}
			// Every path that reaches here logs the final decision before returning.
			LogSslStatus(logFile, trusted, certificate, accepted);
			return accepted;
		}

		public void NotifyProgress(string description, int percentDone, string message)
		{
		}

		public void SetLogOutput(int direction, String message)
		{
			try
			{
				// The message is emitted as log# only when showlog is non-empty and passes the
				// PathExists check; direction is not used and failures are swallowed.
				if (!PathHelper.IsNullOrEmpty(Context.GetInput("showlog")) && ContentTypeEncoder.PathExists<string>(Context.GetInput("showlog"), 839, 808))
					Context.SetOutput("log#", message);
			}
			catch (Exception){}
		
		}

		public void OnConnectionStart(int connectionID)
		{
		}

		public void OnTransfer(int connectionID, long bytesTransferred, int percentDone)
		{
		}

		public void OnConnectionEnd(int connectionID)
		{
		}

		public void AddError(int connectionID, String description)
		{
			// connectionID is not used; messages collect here until SetErrorOutputs emits them as
			// error# outputs.
			ErrorMessages.Add(description);
		}

		public void OnCertificate(byte[] buffer, String contentDescription, String contentId, String contentType, bool[] requestCoSign)
		{
			try
			{
				// requestCoSign[0] carries the proposed accept value in and the decision out. The
				// buffer is stored only if validation returns, so that SetSslOutputs can parse it
				// later.
				requestCoSign[0] = CertificateAccepted = ValidateCertificate(Context, buffer, requestCoSign[0]); 
				CertificateData = buffer;
			}
			catch (Exception){}
		}

		public void LogConnectionStatus(string message)
		{
			// Added before the try so the message reaches ssl:status# even when logging fails;
			// only RSBException is caught.
			SslStatusMessages.Add(message);
			try
			{
				string logFile = Context.GetInput("logfile");
				if (!PathHelper.IsNullOrEmpty(logFile))
				{
					Logger logger = (Logger)Logger.GetInstance(logFile);
					if (!PathHelper.IsNullOrEmpty(Context.GetInput("connectionid")))
					{
						logger.Log(5, "[Connection {0}] [SSLStatus]: {1}",
							new string[] { Context.GetInput("connectionid"), message });
					}
					else
					{
						// The format uses only {1}, and the array keeps two entries so that index
						// still resolves to the message.
						logger.Log(5, "[SSLStatus]: {1}",
							new string[] { Context.GetInput("connectionid"), message });
					}
				}
			}
			catch (MelmeTro.RSBException){}
		}

		protected virtual void InitializeContext(MelmeTro.RSBContext context)
		{
		}
	}
}
