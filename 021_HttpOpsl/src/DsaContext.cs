/*
 * Checks a server certificate against a configured trust setting and logs each decision; it also
 * serves as a base for operations that run under an optional log session.
 * ValidateServerCertificate tries a wildcard, two values the resolver derives from the server
 * certificate, a PEM RSA public key, a PEM certificate, and finally bytes read from the setting
 * text. Execute opens a log session when needed, runs ExecInner and releases the session
 * afterwards.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using MelmeTro;
using QuadeRix;

namespace HttpOpsl
{
	public class DsaContext
	{
		internal sealed class HashContext
		{
			internal HashAlgorithm H;
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct BufferState
		{
			internal byte[] Data;

			internal int Count;

			internal bool Done;
		}

		protected internal UntypedList items = new UntypedList();

		protected internal RSBContext context = null;

		protected internal byte[] data = null;

		protected internal UntypedList results = new UntypedList();

		protected internal bool enabled = true;

		private string firstText = null;

		private string secondText = null;

		private string thirdText = null;

		private ProxyModels.AttributeData attributes = new ProxyModels.AttributeData();

		public DsaContext()
		{
			attributes.w = null;
			attributes.F = null;
			attributes.A = true;
		}

		/// <summary>
		/// Writes at level 4 only when logFile is non-empty and a session with that name exists;
		/// every exception is swallowed, so logging never changes the validation result.
		/// </summary>
		public static void LogCertificateCheck(string logFile, string trustedCert, byte[] serverCert, bool accepted)
		{
			try
			{
				if (!OAuthValidator.IsNullOrEmpty(logFile))
				{
					SinkEventSession log = SinkEventSession.Find(logFile) as SinkEventSession;
					if (log != null)
					{
						log.WriteEntryWithFields(4, "User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}", new string[3] { trustedCert, OAuthValidator.ToBase64(serverCert), OAuthValidator.FormatBool(accepted) });
					}
				}
			}
			catch (Exception)
			{
			}
		}

		public static bool ValidateServerCertificate(string trustedCert, string logFile, byte[] serverCert, bool defaultResult)
		{
			bool result = defaultResult;
			string trusted = "";
			try
			{
				trusted = trustedCert;
				// A null or empty setting, or the word trusted in any case, leaves the caller's
				// defaultResult in force.
				bool useSetting = trusted != null && trusted.Length > 0 && !string.Equals(trusted.ToLower(), "trusted");
				if (!useSetting)
				{
					LogCertificateCheck(logFile, trusted, serverCert, result);
					return result;
				}
				if (string.Equals(trusted, "*"))
				{
					LogCertificateCheck(logFile, trusted, serverCert, true);
					return true;
				}
				KeyStoreClient2 resolver = new KeyStoreClient2();
				resolver.SendBytes(serverCert);
				// Spaces and colons are dropped so "AB:CD EF" compares like "ABCDEF", ignoring
				// case.
				string thumbprint = trusted.Replace(" ", "").Replace(":", "");
				if (TextCodec.EqualsIgnoreCase(thumbprint, resolver.ReadEnumerableText()))
				{
					result = true;
				}
				else if (TextCodec.EqualsIgnoreCase(thumbprint, resolver.ReadEquatable()))
				{
					result = true;
				}
				else if (trusted.StartsWith("-----BEGIN RSA PUBLIC KEY-----", StringComparison.Ordinal))
				{
					// For example, "-----BEGIN RSA PUBLIC KEY----- MIIB -----END RSA PUBLIC
					// KEY-----" has its spaces turned into CRLFs, and the next line rejoins the
					// header words, giving "-----BEGIN RSA PUBLIC KEY-----\r\nMIIB\r\n-----END RSA
					// PUBLIC KEY-----". A closing CRLF is then added before the exact,
					// case-sensitive match.
					string publicKey = trusted.Replace(" ", "\r\n");
					publicKey = publicKey.Replace("\r\nRSA\r\nPUBLIC\r\n", " RSA PUBLIC ");
					if (publicKey.StartsWith("\r", StringComparison.Ordinal))
					{
						publicKey = publicKey.Substring(1);
					}
					if (publicKey.StartsWith("\n", StringComparison.Ordinal))
					{
						publicKey = publicKey.Substring(1);
					}
					if (!publicKey.EndsWith("\r\n"))
					{
						publicKey = publicKey + "\r\n";
					}
					if (string.Equals(resolver.ReadChars(), publicKey))
					{
						result = true;
					}
				}
				else if (trusted.StartsWith("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal))
				{
					// Both PEM texts lose spaces and CRLFs before the byte compare, so line
					// wrapping in the setting does not matter.
					byte[] trustedBytes = new ASCIIEncoding().GetBytes(trusted.Replace(" ", "").Replace("\r\n", ""));
					byte[] serverBytes = new ASCIIEncoding().GetBytes(OAuthValidator.ToPemCertificate(serverCert).Replace(" ", "").Replace("\r\n", ""));
					result = true;
					if (trustedBytes.Length != serverBytes.Length)
					{
						result = false;
					}
					else
					{
						for (int i = 0; i < serverBytes.Length; i++)
						{
							if (serverBytes[i] != trustedBytes[i])
							{
								result = false;
								break;
							}
						}
					}
				}
				else
				{
					// Any other setting is passed to a fresh resolver as text, and the bytes it
					// returns must equal the server certificate byte for byte.
					result = true;
					resolver = new KeyStoreClient2();
					resolver.SendText(trusted);
					if (resolver.ReadBytes().Length != serverCert.Length)
					{
						result = false;
					}
					else
					{
						for (int j = 0; j < serverCert.Length; j++)
						{
							if (serverCert[j] != resolver.ReadBytes()[j])
							{
								result = false;
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{
				// Any exception during matching rejects the certificate, whatever defaultResult
				// was.
				result = false;
			}
			LogCertificateCheck(logFile, trusted, serverCert, result);
			return result;
		}

		public void Execute(RSBContext ctx)
		{
			IComparable logFile = ctx.GetInput("logfile");
			int verbosity = OAuthValidator.ParseInt(ctx.GetInput("verbosity"), 1);
			SinkEventSession log = null;
			// For example, verbosity 2 with a log path acquires a session, while verbosity 1 never
			// does.
			if ((verbosity > 1 && !OAuthValidator.IsNullOrEmpty((string)logFile)) ? true : false)
			{
				log = SinkEventSession.Acquire((string)logFile as string, verbosity, null);
			}
			try
			{
				ExecInner(ctx);
			}
			finally
			{
				// Because the release sits in finally, an exception from ExecInner does not leave
				// the session held.
				if ((log is SinkEventSession) ? true : false)
				{
					SinkEventSession.Release(log.GetUrl());
				}
			}
		}

		/// <summary>
		/// Does nothing in this class; an override's work runs inside Execute's session handling.
		/// </summary>
		protected virtual void ExecInner(RSBContext ctx)
		{
		}

		/// <summary>Execute under the name the HttpOps operations call.</summary>
		public void handleRSBExceptions(RSBContext ctx)
		{
			Execute(ctx);
		}

		/// <summary>The context under the name the HttpOps operations set.</summary>
		protected internal RSBContext ctx
		{
			get { return context; }
			set { context = value; }
		}
	}
}
