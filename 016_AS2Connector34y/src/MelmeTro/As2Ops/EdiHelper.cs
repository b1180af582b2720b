/*
 * Builds and configures a sender (qN) and a receiver (qq) from a local profile (NN), a partner
 * record (As2Info), license data and a local setting object (NY), and adds helpers used around a
 * transfer. Each builder creates its own EAS2Events sink and pushes values through setter calls
 * and "Name=value" setting strings. Later calls in a builder can replace earlier ones, so the
 * order of steps matters. Paid features are applied only when GetPaidVersion() is above zero.
 * Firewall and HTTP authentication setup have one overload per object type, and separate helpers
 * add custom headers, pick a content type, trim file names and check that incoming ids address
 * this profile.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace MelmeTro.As2Ops
{
	internal sealed class EdiHelper
	{
		/// <summary>
		/// The returned sender keeps a reference to the EAS2Events created here, so flags set on it
		/// later in this method still affect certificate callbacks during sending.
		/// </summary>
		public static AS2Connector32g.qN BuildAs2Sender(AS2Connector32g.NN self, As2Info partner, LicenseInfo license, AS2Connector32g.NY local)
		{
			EAS2Events eventHandler = new EAS2Events();
			AS2Connector32g.qN sender	= new AS2Connector32g.qN(eventHandler);

			if(partner.IS())
			{
				sender.IY("UseFipsCompliantAPI=true");
			}

			// The partner's own local id replaces the profile id self.IB() only with a paid
			// license. A free license always falls back to self.IB(), even when the partner has
			// one set.
			if (license.GetPaidVersion() > 0 && !(AS2Connector32g.ku.Iu(partner.GetLocalAS2Id()))) 
			{
				sender.dI(partner.GetLocalAS2Id());
			} 
			else 
			{
				sender.dI(self.IB());
			}
			if(partner.IsSignOutgoing())
			{
				// An alternate certificate on the partner is used only with a paid license;
				// otherwise the profile's self.IG(), self.Io() and self.Id() values are passed
				// instead.
				if (license.GetPaidVersion() > 0 && !AS2Connector32g.ku.Iu(partner.GetAlternateCert())) 
				{
					sender.r(2, partner.GetAlternateCert(), partner.GetAlternateCertPassword(), partner.GetAlternateCertSubject());
				} 
				else 
				{
					sender.r(2, self.IG(), self.Io(), self.Id());
				}
			}
			// A non-empty dF() value wins over dq(). A null or zero-length dF() falls back to
			// dq().
			if (partner.dF() != null && partner.dF().Length > 0)
			{
				sender.dH(partner.dF());
			}
			else
			{
				sender.dH(partner.dq());
			}

			// This check runs before the URL is handed to the sender, so a free license never gets
			// an HTTPS partner configured and fails here with an exception instead.
			if(AS2Connector32g.jZ.G(partner.GetUrl(), 761, 702).StartsWith("HTTPS:") && license.GetPaidVersion() <= 0)
			{
				throw Util.CreateException("SendFile", "This partner uses SSL, which is a paid feature. Please purchase a license in order to send files to this partner.");
			}
			sender.Ie(partner.GetUrl());

			if (partner.IsEncryptOutgoing()) 
			{
				string encryptCert = partner.GetEncryptCert();
				// A certificate setting equal to Ne.TS is skipped like an empty one, so nothing is
				// passed to II or IH for it.
				if (!(AS2Connector32g.ku.Iu(encryptCert) || encryptCert.Equals(AS2Connector32g.Ne.TS))) 
				{
					AS2Connector32g.FT cert = new AS2Connector32g.FT(encryptCert);
					sender.IC();
					// The result of cert.dY() chooses between passing the raw setting to II and
					// passing the value produced by ku.GI with ku.B to IH.
					if (!cert.dY()) 
					{
						sender.II(encryptCert);
					} 
					else 
					{
						sender.IH(AS2Connector32g.ku.GI(encryptCert, AS2Connector32g.ku.B));
					}
				}

				// With a paid license this value is replaced again further down by the partner's
				// own encryption algorithm, so 3DES stays in effect only for free licenses.
				sender.de("3DES"); // The default for encrypting an outgoing message under AS2.
			}
			else 
			{
				sender.de("");
			}
			if(partner.IsCompressOutgoing())
			{
				sender.dj(1);
			}
			sender.IM(partner.IV());
			// The partner's Id() value has three special outcomes: Ne.TS turns on AllowAll, Ne.Tl
			// is ignored, and any other value is passed on as a certificate.
			string signCert = partner.Id();
			if (!(AS2Connector32g.ku.Iu(signCert))) 
			{
				if (signCert.Equals(AS2Connector32g.Ne.TS)) 
				{
					// This must run before the "AcceptAnyServerCert=" setting below, which reads
					// AllowAll; moving it later would leave that setting false.
					eventHandler.AllowAll = true;
				} 
				else 
				{
					if (!(signCert.Equals(AS2Connector32g.Ne.Tl))) 
					{
						AS2Connector32g.FT cert = new AS2Connector32g.FT(signCert);
						if (!cert.dY())
						{
							sender.Ij(signCert);
						} 
						else 
						{
							sender.IP(AS2Connector32g.ku.GI(signCert, AS2Connector32g.ku.B));
						}
					}
				}
			}
			if (!(AS2Connector32g.ku.Iu(partner.dl()))) 
			{
				sender.dW(partner.dl());
			}
			if (!(AS2Connector32g.ku.Iu(partner.GetDirLogsSend()))) 
			{
				sender.dl(partner.GetDirLogsSend());
			}

			// Restart handling needs all three conditions: a paid license, restart support on the
			// partner and a restart directory that ku.Iu does not reject.
			if (license.GetPaidVersion() > 0 && partner.IsSupportRestart() && !AS2Connector32g.ku.Iu(partner.GetDirRestart())) 
			{
				sender.dY("");
				// manually set the location to move files to upon restart
				sender.IW(partner.GetDirRestart());
			}
			
			if (license.GetPaidVersion() > 0) 
			{
				// A C# bool concatenates as "True" or "False", so this produces for example
				// "UseChunkedEncoding=True".
				sender.IY("UseChunkedEncoding=" + partner.GetSupportChunkedEncoding());
				sender.IY("ChunkSize=0x10000");
				// When chunked requests are not meant to be logged, the log options are narrowed
				// to status, errors and the MDN.
				if (partner.GetSupportChunkedEncoding() && !partner.GetLogChunkedRequest()) 
				{
					sender.IY("logoptions=status|errors|mdn");
				}
			} 
			else 
			{
				// Free licenses always turn chunked encoding off, whatever the partner asks for.
				sender.IY("UseChunkedEncoding=false");
			}

			// AllowAll is only true here when the partner's Id() equaled Ne.TS above; in every
			// other case this writes "AcceptAnyServerCert=False".
			sender.IY("AcceptAnyServerCert=" + eventHandler.AllowAll);

			// This overrides the earlier "3DES" or "" value only for paid licenses with outgoing
			// encryption.
			if(partner.IsEncryptOutgoing() && license.GetPaidVersion() > 0)
			{
				sender.de(partner.GetEncryptionAlgorithm());
			}
			if (!AS2Connector32g.ku.Iu(partner.GetSignatureAlgorithm()) && license.GetPaidVersion() > 0) 
			{
				sender.IT(partner.GetSignatureAlgorithm());
			}
			sender.IY("AS2Version=" + partner.GetAS2Version());
			if (partner.IsMdnRequest()) 
			{
				if (AS2Connector32g.ku.Iu(self.Iu())) 
				{
					sender.dZ("request-mdn@none.org");
				} 
				else 
				{
					sender.dZ(self.Iu());
				}
				// dS receives self.II() only for asynchronous MDNs; synchronous ones skip this
				// call.
				if (!partner.IsMdnSync()) 
				{
					sender.dS(self.II());
				}
				// Passing an empty string to dV is the unsigned-MDN case; otherwise the partner's
				// MDN options are passed only when ku.Iu does not reject them.
				if (!partner.IsMdnSign()) 
				{
					sender.dV("");
				} 
				else 
				{
					if (!(AS2Connector32g.ku.Iu(partner.GetMdnOptions()))) 
					{
						sender.dV(partner.GetMdnOptions());
					}
					// The MDN certificate comes from GetMdnSignCert() when set, otherwise from
					// GetEncryptCert(). In both cases Ne.TS is skipped, and cert.dY() picks
					// between Io and Id.
					if (AS2Connector32g.ku.Iu(partner.GetMdnSignCert())) 
					{
						string mdnEncryptCert = partner.GetEncryptCert();
						if (!(AS2Connector32g.ku.Iu(mdnEncryptCert) || mdnEncryptCert.Equals(AS2Connector32g.Ne.TS))) 
						{
							AS2Connector32g.FT cert = new AS2Connector32g.FT(mdnEncryptCert);
							if (!cert.dY()) 
							{
								sender.Io(mdnEncryptCert);
							} 
							else 
							{
								sender.Id(AS2Connector32g.ku.GI(mdnEncryptCert, AS2Connector32g.ku.B));
							}
						}
					} 
					else 
					{
						string mdnEncryptCert = partner.GetMdnSignCert();
						if (!(AS2Connector32g.ku.Iu(mdnEncryptCert) || mdnEncryptCert.Equals(AS2Connector32g.Ne.TS))) 
						{
							AS2Connector32g.FT cert = new AS2Connector32g.FT(mdnEncryptCert);
							if (!cert.dY()) 
							{
								sender.Io(mdnEncryptCert);
							} 
							else 
							{
								sender.Id(AS2Connector32g.ku.GI(mdnEncryptCert, AS2Connector32g.ku.B));
							}
						}
					}
				}
			}
			string msgId = partner.GetMessageID();
			if (!(AS2Connector32g.ku.Iu(msgId))) 
			{
				// The message id value is always passed with a leading "@": "abc" becomes "@abc",
				// while "@abc" is passed unchanged so the sign is not doubled.
				if (msgId.StartsWith("@")) 
				{
					sender.IC(msgId);
				} 
				else 
				{
					sender.IC("@" + msgId);
				}
			}
			if (partner.IsAllowSSLv2Protocol())
			{
				sender.IY("SSLEnabledProtocols=0xFC");
			}
			if (!AS2Connector32g.ku.Iu(partner.dZ())) 
			{
				sender.IY("EncodeToTempDir=" + partner.dZ());
			}

			// Local address, firewall and server authentication settings are applied only with a
			// paid license.
			if (license.GetPaidVersion() > 0) 
			{
				if (local.dq()) 
				{
					sender.dA(local.IG());
				}
				ConfigureFirewall(sender, self);
				AuthenticateServer(sender, partner);
			}

			// This is the last setting before the sender is returned, so nothing later in this
			// method can override it.
			sender.IY("HashLogNames=true");

			return sender;
		}

		/// <summary>
		/// Reads the firewall type, host, user and password from the profile. A type that ku.Iu
		/// rejects or that equals Ne.WP leaves the sender untouched.
		/// </summary>
		private static void ConfigureFirewall(AS2Connector32g.qN sender, AS2Connector32g.NN self)
		{
			string firewallType = nsoftware.Sys.Internal.Public.CSystemCrypto.B(self.IW(), 795, 858);
			string firewallHost = self.IT();
			string firewallUser = self.Ij();
			string firewallPw = self.IP();
			if(!AS2Connector32g.ku.Iu(firewallType) && !firewallType.Equals(AS2Connector32g.Ne.WP)) 
			{
				if(firewallType.Equals(AS2Connector32g.Ne.WY)) 
				{
					// For the Ne.WY type, host, port, user and password are passed to Y, and the
					// auth scheme is then mapped to a number.
					sender.Y(firewallHost, self.dr(80), firewallUser, firewallPw); 
					string firewallAuthScheme = nsoftware.Sys.Internal.Public.CSystemCrypto.B(self.Ix(), 191, 254);
					// The auth scheme maps Ne.Wq, Ne.WF, Ne.WN, Ne.Wr and Ne.Wk to 0 through 4;
					// any other value skips the IB call but still sets user and password.
					if (firewallAuthScheme.Equals(AS2Connector32g.Ne.Wq)) 
					{
						sender.IB(0);
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.WF)) 
					{
						sender.IB(1);
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.WN)) 
					{
						sender.IB(2);
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.Wr)) 
					{
						sender.IB(3);
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.Wk)) 
					{
						sender.IB(4);
					}
					sender.IG(firewallUser);
					sender.Iu(firewallPw);
				} 
				else 
				{
					// The other types map Ne.Wx to 1 with self.dr(80), and Ne.WM and Ne.We to 2
					// and 3 with self.dr(1080).
					if(firewallType.Equals(AS2Connector32g.Ne.Wx)) 
					{
						sender.dr(1);
						sender.dN(self.dr(80));
					} 
					else if(firewallType.Equals(AS2Connector32g.Ne.WM)) 
					{
						sender.dr(2);
						sender.dN(self.dr(1080));
					} 
					else if(AS2Connector32g.Ne.We.Equals(firewallType)) 
					{
						sender.dr(3);
						sender.dN(self.dr(1080));
					}
					// Host, user and password are set even when the type matched none of the three
					// branches above, in which case dr and dN are never called.
					sender.dq(firewallHost);
					sender.dk(firewallUser);
					sender.dF(firewallPw);
				}
			}
		}
		
		/// <summary>
		/// Applies two separate credential sets: the partner's II(), IH() and IW() values, and then
		/// HTTP authentication when IsUseHttpAuth() is true.
		/// </summary>
		private static void AuthenticateServer(AS2Connector32g.qN sender, As2Info partner)
		{
			string authUser = partner.II();
			if (!AS2Connector32g.ku.Iu(authUser)) 
			{
				sender.q(2, authUser, partner.IH(), partner.IW());
			}
			if (partner.IsUseHttpAuth()) 
			{
				// Only an auth type matching Ne.WF after transformation gives scheme 1; every
				// other value, including unknown ones, falls back to 0.
				if (nsoftware.Sys.Internal.Public.CSystemCrypto.B(partner.GetHttpAuthType(), 705, 640).Equals(AS2Connector32g.Ne.WF)) 
				{
					sender.IY("AuthScheme=1");
				} 
				else 
				{
					sender.IY("AuthScheme=0");
				}
				// User and password are concatenated as they stand into the setting strings.
				sender.IY("User=" + partner.GetHttpAuthUser());
				sender.IY("Password=" + partner.GetHttpAuthPassword());
			}
		}

		/// <summary>
		/// When self.Ie() returns null, no headers are added.
		/// </summary>
		public static void SetOtherHeaders(AS2Connector32g.qN sender, string fileName, AS2Connector32g.NN self)
		{
			AS2Connector32g.Fe headers = self.Ie();
			if (headers != null)
			{
				AS2Connector32g.Fx headerNames = headers.dr();
				while (headerNames.de())
				{
					string headerName = (string) headerNames.dM();
					string headerValue = (string) headers.de(headerName);
					// Each header value is passed through Ne.V together with the sender, file name
					// and profile before it is applied.
					headerValue = AS2Connector32g.Ne.V(headerValue, sender, fileName, self);
					
					// The header name "subject" after transformation goes to Ix; every other
					// header is passed by name to uW.
					if (nsoftware.Sys.Internal.Public.CSystemCrypto.B(headerName, 298, 363).Equals("subject")) 
					{
						sender.Ix(headerValue);
					} 
					else 
					{
						sender.uW(headerName, headerValue);
					}
				}
			}
		}

		/// <summary>
		/// Builds a epxressnet3g reciver object
		/// </summary>
		public static AS2Connector32g.qq BuildReceiver(RSBContext ctx, AS2Connector32g.NN self, As2Info partner, LicenseInfo license, AS2Connector32g.NY local)
		{
			// Mirrors BuildAs2Sender, but most options go through dk setting strings, and a
			// missing private certificate fails early when encryption is required.
			EAS2Events eventHandler = new EAS2Events();
			AS2Connector32g.qq receiver = new AS2Connector32g.qq(eventHandler);

			if(partner.IS())
			{
				receiver.dk("UseFipsCompliantAPI=true");
			}

			// The booleans concatenate as "True" or "False", so a partner without incoming
			// encryption produces "RequireEncrypt=False".
			receiver.dk("RequireEncrypt=" + partner.IsEncryptIncoming());
			receiver.dk("RequireSign=" + partner.IsSignIncoming());
			// The alternate certificate needs a paid license. Without it the profile certificate
			// is used, and if that is also rejected by ku.Iu, only partners that require
			// encryption cause the kB exception.
			if (license.GetPaidVersion() > 0 && !AS2Connector32g.ku.Iu(partner.GetAlternateCert())) 
			{
				receiver.e(2, partner.GetAlternateCert(), partner.GetAlternateCertPassword(), partner.GetAlternateCertSubject());
			} 
			else 
			{
				if (!AS2Connector32g.ku.Iu(self.IG())) 
				{
					receiver.e(2, self.IG(), self.Io(), self.Id());
				} 
				else 
				{
					if (partner.IsEncryptIncoming()) 
					{
						throw new AS2Connector32g.kB("No private certificate specified, and encryption is required " + 
							"for this partner.  Please specify a private certificate in your profile settings.");
					}
				}
			}

			// The partner's sign certificate takes priority, and GetEncryptCert() is used only
			// when ku.Iu rejects it. The chosen value is skipped if it equals Ne.TS.
			if (AS2Connector32g.ku.Iu(partner.GetSignCert())) 
			{
				string encryptCert = partner.GetEncryptCert();
				if (!(AS2Connector32g.ku.Iu(encryptCert) || encryptCert.Equals(AS2Connector32g.Ne.TS))) 
				{
					AS2Connector32g.FT cert = new AS2Connector32g.FT(encryptCert);
					if (!cert.dY()) 
					{
						receiver.dr(encryptCert);
					} 
					else 
					{
						receiver.dq(AS2Connector32g.ku.GI(encryptCert, AS2Connector32g.ku.B));
					}
				}
			} 
			else 
			{
				string encryptCert = partner.GetSignCert();
				if (!(AS2Connector32g.ku.Iu(encryptCert) || encryptCert.Equals(AS2Connector32g.Ne.TS))) 
				{
					AS2Connector32g.FT cert = new AS2Connector32g.FT(encryptCert);
					if (!cert.dY()) 
					{
						receiver.dr(encryptCert);
					} 
					else 
					{
						receiver.dq(AS2Connector32g.ku.GI(encryptCert, AS2Connector32g.ku.B));
					}
				}
			}
			
			string fromId = partner.Id();
			if (!(AS2Connector32g.ku.Iu(fromId))) 
			{
				if (fromId.Equals(AS2Connector32g.Ne.TS))
				{
					// Only the event handler sees AllowAll here, because the receiver, unlike the
					// sender, gets no "AcceptAnyServerCert=" setting.
					eventHandler.AllowAll = true;
				} 
				else 
				{
					if (!(fromId.Equals(AS2Connector32g.Ne.Tl))) 
					{
						AS2Connector32g.FT cert = new AS2Connector32g.FT(fromId);
						if (!cert.dY()) 
						{
							receiver.dF(fromId);
						} 
						else 
						{
							receiver.dN(AS2Connector32g.ku.GI(fromId, AS2Connector32g.ku.B)); 
						}
					}
				}
			}
			if (partner.dN() != null)
			{
				receiver.dj(partner.dN());
			}
			if (partner.GetDirLogsReceived() != null) 
			{
				receiver.dx(partner.GetDirLogsReceived());
			}
			// Request buffering is turned off when either restart support or chunked encoding is
			// enabled.
			if (partner.IsSupportRestart() || partner.GetSupportChunkedEncoding()) 
			{
				receiver.dk("BufferRequest=false");
			}
			if (partner.GetSupportChunkedEncoding()) 
			{
				if (!partner.GetLogChunkedRequest()) 
				{
					receiver.dk("logoptions=status|errors|mdn");
				}
			}
			receiver.dk("AS2Version=" + partner.GetAS2Version());
			receiver.dk("DecodeQuotedPrintable=" + partner.IsDecodeQuotedPrintable());
			if (partner.IsAllowSSLv2Protocol())
			{
				receiver.dk("SSLEnabledProtocols=0xFC");
			}
			if (!AS2Connector32g.ku.Iu(partner.dV())) 
			{
				receiver.dk("DecodeTempDirectory=" + partner.dV());
			}
			
			// As in the sender, local address, firewall and server authentication apply only to
			// paid licenses.
			if (license.GetPaidVersion() > 0) 
			{
				if (local.dq()) 
				{
					receiver.dP(local.IG());
				}
				ConfigureFirewall(receiver, self);
				AuthenticateServer(receiver, partner);
			}

			receiver.dk("HashLogNames=true");
			return receiver;
		}

		/// <summary>
		/// Follows the same type checks as the sender overload, but the Ne.WY branch writes
		/// ProxyAuthScheme, ProxyServer, ProxyPort, ProxyUser and ProxyPassword as setting strings.
		/// </summary>
		private static void ConfigureFirewall(AS2Connector32g.qq receiver, AS2Connector32g.NN self)
		{
			string firewallType = nsoftware.Sys.Internal.Public.CSystemCrypto.B(self.IW(), 22, 87);
			string firewallHost = self.IT();
			string firewallUser = self.Ij();
			string firewallPw = self.IP();
			if(!AS2Connector32g.ku.Iu(firewallType) && !firewallType.Equals(AS2Connector32g.Ne.WP)) 
			{
				if(firewallType.Equals(AS2Connector32g.Ne.WY)) 
				{
					string firewallAuthScheme = nsoftware.Sys.Internal.Public.CSystemCrypto.B(self.Ix(), 952, 1017);
					if (firewallAuthScheme.Equals(AS2Connector32g.Ne.Wq)) 
					{
						receiver.dk("ProxyAuthScheme=0");
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.WF)) 
					{
						receiver.dk("ProxyAuthScheme=1");
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.WN)) 
					{
						receiver.dk("ProxyAuthScheme=2");
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.Wr)) 
					{
						receiver.dk("ProxyAuthScheme=3");
					} 
					else if(firewallAuthScheme.Equals(AS2Connector32g.Ne.Wk)) 
					{
						receiver.dk("ProxyAuthScheme=4");
					}
					// These four settings are written even when the auth scheme matched none of
					// the five values, so the ProxyAuthScheme line is then missing.
					receiver.dk("ProxyServer=" + firewallHost);
					receiver.dk("ProxyPort=" + self.dr(80));
					receiver.dk("ProxyUser=" + firewallUser);
					receiver.dk("ProxyPassword=" + firewallPw);
				} 
				else 
				{
					if(firewallType.Equals(AS2Connector32g.Ne.Wx)) 
					{
						receiver.dd(1);
						receiver.dW(self.dr(80));
					} 
					else if(firewallType.Equals(AS2Connector32g.Ne.WM)) 
					{
						receiver.dd(2);
						receiver.dW(self.dr(1080));
					} 
					else if(AS2Connector32g.Ne.We.Equals(firewallType)) 
					{
						receiver.dd(3);
						receiver.dW(self.dr(1080));
					}
					// As in the sender version, host, user and password are set even when the type
					// matched none of Ne.Wx, Ne.WM or Ne.We.
					receiver.dI(firewallHost);
					receiver.dT(firewallUser);
					receiver.dH(firewallPw);
				}
			}
		}

		/// <summary>
		/// Same credential logic as the sender overload, with receiver.Y in place of sender.q and
		/// dk in place of IY.
		/// </summary>
		private static void AuthenticateServer(AS2Connector32g.qq receiver, As2Info partner)
		{
			string authUser = partner.II();
			if (!AS2Connector32g.ku.Iu(authUser)) 
			{
				receiver.Y(2, authUser, partner.IH(), partner.IW());
			}
			if (partner.IsUseHttpAuth()) 
			{
				if (nsoftware.Sys.Internal.Public.CSystemCrypto.B(partner.GetHttpAuthType(), 202, 139).Equals(AS2Connector32g.Ne.WF)) 
				{
					receiver.dk("AuthScheme=1");
				} 
				else 
				{
					receiver.dk("AuthScheme=0");
				}
				receiver.dk("User=" + partner.GetHttpAuthUser());
				receiver.dk("Password=" + partner.GetHttpAuthPassword());
			}
		}
		
		/// <summary>
		/// Returns the content type for the request we are sending.
		/// Currently we only have basic support for it.
		/// Based on extension we use simple heuristics.
		/// </summary>
		public static string GetContentType(string fileName, AS2Connector32g.NN self)
		{
			// The file extension decides a built-in type first, and the profile's IM() list can
			// then override it.
			string fileExt = AS2Connector32g.jZ.G(AS2Connector32g.ku.dF(fileName), 339, 276);
			string retval = "application/octet-stream";
			// A null extension keeps the "application/octet-stream" default.
			if(fileExt==null) 
			{
				retval = "application/octet-stream";
			} 
			else 
			{
				if(fileExt.Equals(".EDI")) 
				{
					retval = "application/edi-x12";
				} 
				else if(fileExt.Equals(".X12")) 
				{
					retval = "application/edi-x12";
				} 
				else if(fileExt.Equals(".EDIFACT")) 
				{
					retval = "application/edifact";
				} 
				else if(fileExt.Equals(".XML")) 
				{
					retval = "application/xml";
				}
			}

			// The list is split on "," and each entry on "=". Entries with fewer than two parts
			// are skipped, and later matches overwrite earlier ones.
			if (!AS2Connector32g.ku.Iu(self.IM())) 
			{
				string[] mimeList = AS2Connector32g.ku.BP(self.IM(),false,",");
				foreach (string mime1 in mimeList)
				{
					string[] mimeTypes = AS2Connector32g.Fl.uF(mime1,"=");
					if (mimeTypes.Length >= 2)
					{
						// A key of "*" or ".*" matches any file. With "*=text/plain" even an .EDI
						// file returns text/plain; if both ".*=a" and "*=b" appear, the later
						// entry wins and gives "b".
						if ((fileExt != null && fileExt.Equals(AS2Connector32g.jZ.G(mimeTypes[0], 701, 762))) || mimeTypes[0].Equals("*") || mimeTypes[0].Equals(".*"))
						{
							retval = mimeTypes[1];
						}
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// This method will take the given filename and convert the name
		/// into the original, such that a file such as "myfile.tmp1.failed.tmp.failed"
		/// will become "myfile.tmp1"
		/// </summary>
		public static string TrimFilename(RSBContext ctx, string filename) 
		{
			// A value that ku.Iu rejects is returned as it was passed, without the ku.uF step.
			if (AS2Connector32g.ku.Iu(filename)) 
			{
				return filename;
			}

			string destination = AS2Connector32g.ku.uF(ctx, filename); 
			// The ".failed." position is checked before ".etag.", so when both are present the
			// name is cut at ".failed.".
			int failedIndex = AS2Connector32g.FI.C(destination, ".failed.", 468, 503);
			int etagIndex = AS2Connector32g.FI.C(destination, ".etag.", 35, 0);
			if(failedIndex >= 0) 
			{
				// Fl.BH is given start 0 and the found position, so the result covers only the
				// part before the matched suffix.
				return AS2Connector32g.Fl.BH(destination,0,failedIndex);
			} 
			else if (etagIndex >= 0)
			{
				return AS2Connector32g.Fl.BH(destination,0,etagIndex);
			}
			else 
			{
				return destination;
			}
		}
		
		/// <summary>
		/// Rejects an incoming message unless toId matches the local id and fromId matches either
		/// the partner's dq() id or its dF() alternate.
		/// </summary>
		public static void CheckInfos(As2Base as2, AS2Connector32g.NN self, As2Info partner, LicenseInfo licenseInfo, string toId, string fromId) 
		{
			string localAS2ID = self.IB();
			// The local id follows the same rule as the sender: the partner's local id is used
			// only with a paid license.
			if (licenseInfo.GetPaidVersion() > 0 && !(AS2Connector32g.ku.Iu(partner.GetLocalAS2Id()))) 
			{
				localAS2ID = partner.GetLocalAS2Id();
			}

			// A null alternate id is turned into an empty string before it is passed to FI.C.
			string altAS2ID = (partner.dF() == null) ? "" : partner.dF();
			if (!(AS2Connector32g.FI.C(toId, localAS2ID, 1023, 988) >= 0 && (AS2Connector32g.FI.C(fromId, partner.dq(), 313, 282) >= 0 || AS2Connector32g.FI.C(fromId, altAS2ID, 836, 871) >= 0))) 
			{
				// The error code is set on as2 before the exception is thrown, so the caller can
				// read 999 after catching it.
				as2.errorCode = 999;
				throw Util.CreateException("receivefile", AS2Connector32g.ku.Gd("The EDI message is meant for {0} not for us. [{1}]", new string[] {toId, localAS2ID}));
			}
		}
	}
}
