using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using MelmeTro;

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

		protected internal ObjectList items = new ObjectList();

		protected internal RSBContext context = null;

		protected internal byte[] data = null;

		protected internal ObjectList results = new ObjectList();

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

		public static void LogCertificateCheck(string logFile, string trustedCert, byte[] serverCert, bool accepted)
		{
			try
			{
				if (!OAuthValidator.p(logFile))
				{
					SharedLogFile log = SharedLogFile.Find(logFile) as SharedLogFile;
					if (log != null)
					{
						log.WriteFormat(4, "User Authorized SSL Cert: [{0}] Server Cert: [{1}] Accepted: {2}", new string[3] { trustedCert, OAuthValidator.Ga(serverCert), OAuthValidator.S(accepted) });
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
				bool useSetting = trusted != null && FileReadStream.GetStringLength<string>(trusted, 521, '\u0218') > 0 && !StringMatcher.y<string, string>(NodeContext.NormalizeCase<string>(trusted, '\u00C2', '\u00AC'), "trusted", '\u0124', 359);
				if (!useSetting)
				{
					LogCertificateCheck(logFile, trusted, serverCert, result);
					return result;
				}
				if (StringMatcher.y<string, string>(trusted, "*", '\u02E7', 676))
				{
					LogCertificateCheck(logFile, trusted, serverCert, true);
					return true;
				}
				CertCipherNameResolver resolver = new CertCipherNameResolver();
				resolver.f(serverCert);
				string thumbprint = TextReplacer.A<string, string, string>(TextReplacer.A<string, string, string>(trusted, " ", "", 28, 54), ":", "", 54, 28);
				if (EncodingHelper.EqualsIgnoreCase(thumbprint, resolver.G()))
				{
					result = true;
				}
				else if (EncodingHelper.EqualsIgnoreCase(thumbprint, resolver.A()))
				{
					result = true;
				}
				else if (KeyFileReader.MatchesPrefix<string, string>(trusted, "-----BEGIN RSA PUBLIC KEY-----", '\u0265', 625))
				{
					string publicKey = TextReplacer.A<string, string, string>(trusted, " ", "\r\n", 679, 653);
					publicKey = TextReplacer.A<string, string, string>(publicKey, "\r\nRSA\r\nPUBLIC\r\n", " RSA PUBLIC ", 637, 599);
					if (KeyFileReader.MatchesPrefix<string, string>(publicKey, "\r", '\u02C7', 723))
					{
						publicKey = EncodingHelper.SubstringFrom(publicKey, 1);
					}
					if (KeyFileReader.MatchesPrefix<string, string>(publicKey, "\n", '\u02BC', 680))
					{
						publicKey = EncodingHelper.SubstringFrom(publicKey, 1);
					}
					if (!SubjectAltName.MatchesName<string, string>(publicKey, "\r\n", 542, '\u027E'))
					{
						publicKey = FeedbackTransformBase.JoinParts<string, string>(publicKey, "\r\n", '\u012C', 307);
					}
					if (StringMatcher.y<string, string>(resolver.w(), publicKey, '\u01E2', 417))
					{
						result = true;
					}
				}
				else if (KeyFileReader.MatchesPrefix<string, string>(trusted, "-----BEGIN CERTIFICATE-----", '\u02A7', 691))
				{
					byte[] trustedBytes = IdeaCore.GetBytesFromText<string, Encoding>(new ASCIIEncoding(), TextReplacer.A<string, string, string>(TextReplacer.A<string, string, string>(trusted, " ", "", 925, 951), "\r\n", "", 110, 68), '\u020F', 628) as byte[];
					byte[] serverBytes = IdeaCore.GetBytesFromText<string, Encoding>(new ASCIIEncoding(), TextReplacer.A<string, string, string>(TextReplacer.A<string, string, string>(OAuthValidator.Gd(serverCert), " ", "", 903, 941), "\r\n", "", 459, 481), '\u0254', 559) as byte[];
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
					result = true;
					resolver = new CertCipherNameResolver();
					resolver.p(trusted);
					if (resolver.v().Length != serverCert.Length)
					{
						result = false;
					}
					else
					{
						for (int j = 0; j < serverCert.Length; j++)
						{
							if (serverCert[j] != resolver.v()[j])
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
				result = false;
			}
			LogCertificateCheck(logFile, trusted, serverCert, result);
			return result;
		}

		public void Execute(RSBContext ctx)
		{
			IComparable logFile = ctx.GetInput("logfile");
			int verbosity = OAuthValidator.y(ctx.GetInput("verbosity"), 1);
			SharedLogFile log = null;
			if ((verbosity > 1 && !OAuthValidator.p((string)logFile)) ? true : false)
			{
				log = SharedLogFile.Acquire((string)logFile as string, verbosity, null);
			}
			try
			{
				ExecInner(ctx);
			}
			finally
			{
				if ((log is SharedLogFile) ? true : false)
				{
					SharedLogFile.Release(log.GetPath());
				}
			}
		}

		protected virtual void ExecInner(RSBContext ctx)
		{
		}
	}
}
