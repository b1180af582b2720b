/*
 * Handles one inbound AS2 exchange: oH pulls the request from the current HTTP context, eV and oU
 * collect its MIME headers into uw, ey parses and unpacks the body and exports the payload, H
 * builds the MDN receipt into ti, and oM returns that receipt in the HTTP response or delivers it
 * asynchronously through X. The bit mask in tr records each kind of failure as it happens. tp
 * (ErrorProcessingFlags) chooses which kinds processing may pass over, and tq
 * (ErrorReportingFlags) chooses which are hidden from the receipt text and disposition. oC runs ey
 * and then H, so a receipt is still built when parsing raised an LM failure. When an InSitu
 * request directory is set, a matching XML directive steers extra log, payload and status files
 * written after parsing and after sending, while D reads and writes the named settings behind all
 * of this.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;

namespace SFTPConnector10X
{
	// Receives AS2 requests over HTTP and produces their receipts.
	internal sealed partial class Io : eU, eQ, eG, et, eN, IR, eZ
	{
		/// <summary>
		/// Keeps the listener only when it implements IN; any other object leaves the previous vl
		/// in place.
		/// </summary>
		public void oI(object listener)
		{
			if (listener is IN)
				this.vl = ((IN)listener);
		}

		/// <summary>
		/// Both oX overloads only delegate to vi, the same object that posts asynchronous receipts
		/// in X and receives the proxy settings from D.
		/// </summary>
		public void oX(string value)
		{
			this.vi.of(value);
		}

		public string oX()
		{
			return this.vi.oG();
		}

		/// <summary>
		/// Wraps rx in angle brackets for the Message-ID header, so a stored 'abc@host' becomes
		/// '&lt;abc@host&gt;'; a null rx yields '&lt;&gt;'. BuildHeaders calls oH before reading
		/// this.
		/// </summary>
		public string oV()
		{
			return ("<" + this.rx + ">");
		}

		public string of()
		{
			// AS2VersionIncoming
			return (this.P);
		}

		public string oy()
		{
			// AS2VersionOutgoing
			return (this.sw);
		}

		public void oM(string value)
		{
			// AS2VersionOutgoing
			this.sw = value;
		}

		public int oA()
		{
			// ErrorProcessingFlags
			return (this.tp);
		}

		public void oK(int value)
		{
			// ErrorProcessingFlags
			this.tp = value;
		}

		public int oB()
		{
			// ErrorReportingFlags
			return (this.tq);
		}

		public void oL(int value)
		{
			// ErrorReportingFlags
			this.tq = value;
		}

		public string oS()
		{
			// EncryptionType
			return (this.uf);
		}

		public string oD()
		{
			// EncryptionAlgorithm
			return (this.ru);
		}

		/// <summary>
		/// Returns tg while th.eC() is true and td otherwise; oe writes only tg, so td is left as
		/// it is.
		/// </summary>
		public string oI()
		{
			string value;
			value = this.th.eC() ? this.tg : this.td;
			return (value);
		}

		public void oe(string value)
		{
			this.tg = value;
		}

		public string oU()
		{
			// LogOptions
			return (this.so);
		}

		public void oC(string value)
		{
			// LogOptions
			this.so = value;
		}

		/// <summary>
		/// Both tests need th.eC() to be true. LS.o is a substring search, so the lowercased
		/// LogOptions text enables an option when it contains 'all' (sj) or the option name
		/// anywhere. With so = 'status,errors', ow(sl) finds 'errors' and returns true, while
		/// ow(sn) looks for 'mdn' and returns false.
		/// </summary>
		protected internal bool ow(string option)
		{
			// true if the specified logging option is enabled.
			bool enabled;
			enabled = this.th.eC() && ((LS.o(this.so, sj, 849, 797) != -1) || (LS.o(this.so, option, 86, 26) != -1));
			return (enabled);
		}

		public int oP()
		{
			// MDNMICAlgorithm
			return (this.sp);
		}

		public void oV(int value)
		{
			// MDNMICAlgorithm
			this.sp = value;
		}

		/// <summary>
		/// The digest bytes in st are converted with Lj.Xf only when present; otherwise the MIC
		/// part stays empty and the result starts with the comma. The name from GetMicAlgorithm is
		/// matched case by case, and anything unmatched, including the empty name that sp = 4
		/// produces, is labelled sha1. Example: algorithm 'sha-256' yields '&lt;mic&gt;, sha-256'
		/// followed by CRLF.
		/// </summary>
		public string oG()
		{
			// Received content MIC with its algorithm.
			string mic = "";
			string algorithm;
			string result;

			if ((this.st != null) && (this.st.Length > 0))
				mic = Lj.Xf(this.st);

			algorithm = this.GetMicAlgorithm();
			if (Lj.eC(algorithm, "sha1"))
				mic = mic + ", sha1\r\n";
			else if (Lj.eC(algorithm, "md5"))
				mic = mic + ", md5\r\n";
			else if (Lj.eC(algorithm, "sha-256"))
				mic = mic + ", sha-256\r\n";
			else if (Lj.eC(algorithm, "sha-384"))
				mic = mic + ", sha-384\r\n";
			else if (Lj.eC(algorithm, "sha-512"))
				mic = mic + ", sha-512\r\n";
			else if (Lj.eC(algorithm, "sha-224"))
				mic = (mic + ", sha-224\r\n");
			else
				mic = (mic + ", sha1\r\n");
			result = mic;
			return (result);
		}

		public string ot()
		{
			// MDNReportingUA
			return (this.tn);
		}

		public void of(string value)
		{
			// MDNReportingUA
			this.tn = value;
		}

		public int oQ()
		{
			// MDNSendingMode
			return (this.sr);
		}

		public void oy(int value)
		{
			// MDNSendingMode
			this.sr = value;
		}

		public string oN()
		{
			// MDNWarning
			return (this.tm);
		}

		public void oA(string value)
		{
			// MDNWarning
			this.tm = value;
		}

		public void oB(string value)
		{
			// SenderSignatureAlgorithm
			this.tc = value;
		}

		public string oZ()
		{
			// SenderSignatureAlgorithm
			return (this.tc);
		}

		public bool eR()
		{
			// AcceptAnySignerCert
			return (this.ts);
		}

		public void oS(bool value)
		{
			// AcceptAnySignerCert
			this.ts = value;
		}

		public int eo()
		{
			// ReceiptSigningProtocol
			return (this.sq);
		}

		public void oD(int value)
		{
			// ReceiptSigningProtocol
			this.sq = value;
		}

		/// <summary>
		/// Renders the header collection uw, filled by oH or oU, back into text with LU.XH;
		/// UnpackMessage, ExportMessage and the request logs take their headers from here.
		/// </summary>
		public string ee()
		{
			// The MIME headers of the request.
			return (LU.XH(this.uw));
		}

		/// <summary>
		/// Parses the header text into uw and re-runs eL so the AS2 fields match the new headers.
		/// tr is set to 32768, the value GetReportSummary reports as no EDI data processed. ey
		/// clears tr right after eV, so inside ey that marker does not remain.
		/// </summary>
		public void oU(string value)
		{
			LU.oA(this.uw, value);
			this.tr = 32768;
			this.eL();
		}

		public string eI()
		{
			// RequestedMICAlgorithms
			return (this.tb);
		}

		public string eX()
		{
			// RequestedSignatureProtocol
			return (this.ta);
		}

		public string ej()
		{
			// SignatureType
			return (this.ug);
		}

		/// <summary>
		/// Always returns false, so BeginLog always takes the th.oN(this) branch.
		/// </summary>
		protected internal bool oj()
		{
			bool result = false;
			return (result);
		}

		/// <summary>
		/// Supplies values for the 'AS2From' and 'MessageId' fields and returns false for any other
		/// name, leaving it to the caller. For MessageId one leading '&lt;' and one trailing '&gt;'
		/// are dropped, so '&lt;abc@host&gt;' becomes 'abc@host'. That text is encoded by IK.eN
		/// when HashLogNames (ue) is on, otherwise by IG.eX. The result is kept in G, readable
		/// through the EncodedMessageId setting, and written wrapped in braces.
		/// </summary>
		public bool w(fS output, string name)
		{
			string messageId;
			int start;
			int end;

			if (Lj.eC(name, "AS2From"))
				output.XK(this.sx);
			else if (Lj.eC(name, "MessageId"))
			{
				// t is the Message-Id header read by eL and is dereferenced here, so it must not
				// be null.
				messageId = this.t;
				start = 0;
				if ((messageId.Length > 0) && (messageId[0] == '<'))
					start++;
				end = messageId.Length;
				if ((end > 0) && (messageId[end - 1] == '>'))
					end--;
				messageId = Lj.P(messageId, start, end);
				if (this.ue)
					this.G = IK.eN(messageId);
				else
					this.G = IG.eX(messageId);
				output.XK("{" + this.G + "}");
			}
			else
				return (false);
			return (true);
		}

		/// <summary>
		/// Runs only when td is non-empty. The text from IK.eQ goes into the .log file only when
		/// the 'status' log option is enabled.
		/// </summary>
		private void BeginLog()
		{
			if ((this.td != null) && (this.td.Length > 0))
			{
				if (!this.oj())
					this.th.oN(this);
				else
					this.th.eL();
				if (this.ow(sk))
					this.th.P(".log", IK.eQ());
			}
		} // end of method BeginLog

		/// <summary>
		/// Called from the finally block of ey, so it also runs after a failed parse. Signature
		/// type, encryption type, Zlib compression (ss = 1), file name and attachment count are
		/// each written only when set, followed by the warnings collected in rw.
		/// </summary>
		private void EndLog()
		{
			if (this.ow(sk))
			{
				if ((this.ug != null) && (this.ug.Length > 0))
					this.th.P(".log", "\r\nSignature: " + this.ug + "\r\n");
				if ((this.uf != null) && (this.uf.Length > 0))
					this.th.P(".log", "\r\nEncryption: " + this.uf + "\r\n");
				if (this.ss == 1)
					this.th.P(".log", "\r\nCompression: Zlib\r\n");
				if ((this.uh != null) && (this.uh.Length > 0))
					this.th.P(".log", "\r\nFile Name: " + this.uh + "\r\n");
				if (this.vj.eD().eA() > 0)
					this.th.P(".log", "\r\n\tWith " + this.vj.eD().eA() + " attachments.\r\n");
				this.th.P(".log", this.rw);
			}
		} // end method EndLog

		/// <summary>
		/// Each target is chosen on its own: with both 'errors' and 'status' enabled, the same
		/// message lands in the .err and the .log file.
		/// </summary>
		private void LogError(string message)
		{
			if (this.ow(sl))
				this.th.P(".err", "\r\nERROR: " + message + "\r\n");
			if (this.ow(sk))
				this.th.P(".log", "\r\nERROR: " + message + "\r\n");
		}

		/// <summary>
		/// Needs the 'mdn' log option, and ti must already exist because its headers and body are
		/// read here. The file holds the receipt headers, two bytes from eD.pm, then the receipt
		/// body. Write errors become LM 701; errors while closing are ignored so they cannot
		/// replace the first one.
		/// </summary>
		private void WriteMdnLog()
		{
			if (this.ow(sn))
			{
				fw file = new fw(this.th.ew() + ".mdn");
				fG output = null;

				try
				{
					output = new fG(file, false);
					byte[] headers = Lj.XA(this.ti.eK());
					output.M(headers, 0, headers.Length);
					output.M(SFTPConnector10X.eD.pm, 0, 2);
					output.M(this.ti.eL(), 0, this.ti.eL().Length);
				}
				catch (IOException ex)
				{
					string message = "Unable to write log file " + file.Xy() + ": " + LM.XR(ex);
					throw new LM(701, message);
				}
				finally
				{
					if (output != null)
					{
						try
						{
							output.ew();
						}
						catch (IOException)
						{}
					}
				}
			}
		} // end of method WriteMdnLog

		/// <summary>
		/// Both lookups go through helpers that may return null, which leads to LM 704 before
		/// anything is read. With BufferRequest (vg) set, the request is wrapped in an It obtained
		/// from a helper, otherwise in an Iw. Each HTTP header name and value is then added to uw
		/// as a KC entry. Any failure in this block becomes LM 703 around the cause, and eL runs
		/// last so the AS2 fields reflect the headers just collected.
		/// </summary>
		public void oH()
		{
			// Reads the next incoming request from the current HTTP context.
			HttpContext context = null;
			context = SFTPConnector10X.ej.I(179, 193);
			HttpRequest request;
			NameValueCollection headers;
			string value;

			if (context == null)
			{
				throw (new LM(704,
					"There is not a current HTTP Context."));
			} // end of if-statement

			request = Vj.I(context, 406, 501);
			if (request == null)
			{
				throw (new LM(704,
					"There is no valid HTTP session from which to read a request."));
			}

			this.up += "[AS2Receiver] Reading request.\r\n";
			try
			{
				if (this.vg)
				{
					this.sa = (It)MelmeTro.SftpconnectorOps.As2profileListPartners.o(request, 149, 171);
				}
				else
				{
					this.sa = new Iw(request);
				}
				LL.o(this.uw, 881, 894);
				headers = MelmeTro.SqliteOps.DeleteRow.R(request, 993, 951);
				foreach (string name in wN.o(headers, 892, 876))
				{
					value = VU.o(headers, name, 425, 478);
					nsoftware.Sys.Internal.Public.AdapterInfo.e(this.uw, new KC(name, value), 19, 19);
				} // end of foreach-statement
			} // end of try
			catch (Exception ex)
			{
				throw (new LM(ex, 703, LM.XR(ex)));
			} // end of catch

			this.eL();
			this.up += "[AS2Receiver] Finished reading request.\r\n";
		} // end of method ReadRequest

		private string GetHeader(string name)
		{
			string value;
			value = LU.oD(this.uw, name);
			return (value);
		}

		/// <summary>
		/// va, vb and vc hold the AS2 header names; when va is empty, sender, receiver and incoming
		/// version are left unchanged, while the other fields are read on every call.
		/// Disposition-Notification-Options is split by ParseHeaderValue:
		/// 'signed-receipt-protocol=optional, pkcs7-signature; signed-receipt-micalg=optional,
		/// sha1' gives ta = 'optional, pkcs7-signature' and tb = 'optional, sha1'.
		/// </summary>
		protected internal void eL()
		{
			// Reads the AS2 values from the request headers.
			string options;

			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.va, "", 373, 296))
			{
				this.sx = IK.et(this.GetHeader(this.va));
				this.sy = IK.et(this.GetHeader(this.vb));
				this.P = this.GetHeader(this.vc);
			} // end of if-statement

			this.t = this.GetHeader("Message-Id");
			this.Q = this.GetHeader("Disposition-Notification-To");
			this.N = this.GetHeader("Receipt-delivery-option");
			this.sz = this.GetHeader("Subject");
			this.ul = this.GetHeader("Content-Type");

			options = this.GetHeader("Disposition-Notification-Options");
			this.ta = ParseHeaderValue(options, 0, "signed-receipt-protocol=", ";\r");
			this.tb = ParseHeaderValue(options, 0, "signed-receipt-micalg=", ";\r");
		} // end of method GetHTTPVariables

		/// <summary>
		/// Handles one named setting. When setting.XK() is true a branch returns the current value
		/// as text; otherwise it stores the new value converted by XV (bool), Xf (int) or Xw/XC
		/// (string), and the method ends by returning ''. Read-only names such as
		/// AS2VersionIncoming or SignatureType test XK() in their condition, so a write to them
		/// matches no branch here and reaches base.D, like any unknown name.
		/// </summary>
		protected internal override string D(LX setting)
		{
			if (setting.XR("AcceptAnySignerCert"))
			{
				// AcceptAnySignerCert (ts) lets UnpackMessage take the signer certificate from the
				// message when no signer certificate tx is configured.
				if (setting.XK())
					return Ko.e((object)this.eR(), 210, 189);
				this.oS(setting.XV());
			} // end of AcceptAnySignerCert
			else if (setting.XR("AcceptAnySSLServerCert") || setting.XR("AcceptAnyServerCert"))
			{
				if (setting.XK())
					return Ko.e((object)this.ub, 20, 123);
				this.ub = setting.XV();
			} // end of AcceptAnySSLServerCert | AcceptAnyServerCert
			else if (setting.XR("AssumeEncrypted"))
			{
				if (setting.XK())
					return Ko.e((object)this.sf, 1006, 897);
				this.sf = setting.XV();
			} // end of AssumeEncrypted
			else if (setting.XR("AssumeSigned"))
			{
				if (setting.XK())
					return Ko.e((object)this.sg, 666, 757);
				this.sg = setting.XV();
			} // end of AssumeSigned
			else if (setting.XR("AsyncMDNClientAuth"))
			{
				if (setting.XK())
					return Ko.e((object)this.sb, 998, 905);
				this.sb = setting.XV();
			} // end of AsyncMDNClientAuth
			else if (setting.XR("User"))
			{
				if (setting.XK())
					return this.sc;
				this.sc = setting.Xw();
			} // end of User
			else if (setting.XR("Password"))
			{
				if (setting.XK())
					return this.sd;
				this.sd = setting.Xw();
			} // end of Password
			else if (setting.XR("AuthScheme"))
			{
				if (setting.XK())
					return Ko.e((object)this.se, 26, 117);
				this.se = setting.Xf();
			} // end of AuthScheme
			else if (setting.XR("AS2Version") || setting.XR("AS2VersionOutgoing"))
			{
				// AS2Version is an alias of AS2VersionOutgoing; both work on sw, which
				// BuildHeaders sends in the receipt.
				if (setting.XK())
					return this.oy();
				this.oM(setting.Xw());
			} // end of AS2Version | AS2VersionOutgoing
			else if (setting.XR("AS2VersionIncoming") && setting.XK())
			{
				return this.of();
			} // end of AS2VersionIncoming
			else if (setting.XR("data-dir"))
			{
				this.uk = setting.Xw();
			} // end of data-dir
			else if (setting.XR("debuginfo"))
			{
				// debuginfo returns the trail that oH, oM, the InSitu lookup and ProcessAfterParse
				// append to up, whatever XK() reports.
				return this.up;
			} // end of debuginfo
			else if (setting.XR("DecodeQuotedPrintable"))
			{
				if (setting.XK())
					return Ko.e((object)this.rs, 294, 329);
				this.rs = setting.XV();
			} // end of DecodeQuotedPrintable
			else if (setting.XR("EncryptionAlgorithm") && setting.XK())
			{
				return this.oD();
			} // end of EncryptionAlgorithm
			else if (setting.XR("EncryptionType") && setting.XK())
			{
				return this.oS();
			} // end of EncryptionType
			else if (setting.XR("ErrorProcessingFlags"))
			{
				if (setting.XK())
					return Ko.e((object)this.oA(), 96, 15);
				this.oK(setting.Xf());
			} // end of ErrorProcessingFlags
			else if (setting.XR("ErrorReportingFlags"))
			{
				if (setting.XK())
					return Ko.e((object)this.oB(), 309, 346);
				this.oL(setting.Xf());
			} // end of ErrorReportingFlags
			else if (setting.XR("FileName") && setting.XK())
			{
				return this.uh;
			} // end of FileName
			else if (setting.XR("InSitu-Archive-Dir"))
			{
				this.uu = setting.Xw();
			} // end of InSituArchiveDir
			else if (setting.XR("InSitu-Log-Dir"))
			{
				this.us = setting.Xw();
			} // end of InSituLogDir
			else if (setting.XR("InSitu-MyId"))
			{
				this.uq = setting.Xw();
			} // end of InSituMyId
			else if (setting.XR("InSitu-Payload-Dir"))
			{
				this.uv = setting.Xw();
			} // end of InSituPayloadDir
			else if (setting.XR("InSitu-Request-Dir"))
			{
				// Creating the XK object is what turns InSitu handling on: ey checks vn for null
				// before configuring these directories and looking up a directive.
				this.ur = setting.Xw();
				this.vn = new XK();
			} // end of InSituRequestDir
			else if (setting.XR("InSitu-Status-Dir"))
			{
				this.ut = setting.Xw();
			} // end of InSituStatusDir
			else if (setting.XR("LogOptions"))
			{
				if (setting.XK())
					return this.oU();
				// Lowercased because ow searches it for the lowercase option names 'all',
				// 'status', 'errors', 'request', 'payload' and 'mdn'.
				this.oC(setting.Xw().ToLower());
			} // end of LogOptions
			else if (setting.XR("MDNMessageId"))
			{
				if (setting.XK())
					return this.oV();
				this.oH(setting.XC());
			} // end of MDNMessageId
			else if (setting.XR("MDNMICAlgorithm"))
			{
				if (setting.XK())
					return Ko.e((object)this.oP(), 125, 18);
				this.oV(setting.Xf());
			} // end of MDNMICAlgorithm
			else if (setting.XR("MDNReportingUA"))
			{
				if (setting.XK())
					return this.ot();
				this.of(setting.XC());
			} // end of MDNReportingUA
			else if (setting.XR("MDNSendingMode"))
			{
				if (setting.XK())
					return Ko.e((object)this.oQ(), 181, 218);
				this.oy(setting.Xf());
			} // end of MDNSendingMode
			else if (setting.XR("MDNWarning"))
			{
				if (setting.XK())
					return this.oN();
				this.oA(setting.XC());
			} // end of MDNWarning
			else if (setting.XR("ProcessingError"))
			{
				// Reading reports whether any bit of tr is set. Writing true adds bit 128, which
				// the receipt reports as an unexpected processing error; writing false clears
				// every bit, 32768 included.
				if (setting.XK())
					return Ko.e((object)(this.tr != 0), 760, 663);
				if (setting.XV())
					this.tr |= 128;
				else
					this.tr = 0;
			} // end of ProcessingError
			else if (setting.XR("ProcessMIMEHeaders"))
			{
				if (setting.XK())
					return Ko.e((object)this.ud, 848, 831);
				this.ud = setting.XV();
			} // end of ProcessMIMEHeaders
			else if (setting.XR("ProxyAuthorization"))
			{
				// The proxy settings are all delegated to vi, which posts asynchronous receipts in
				// X.
				this.vi.D(setting);
			} // end of ProxyAuthorization
			else if (setting.XR("ProxyAuthScheme"))
			{
				this.vi.D(setting);
			} // end of ProxyAuthScheme
			else if (setting.XR("ProxyPassword"))
			{
				this.vi.D(setting);
			} // end of ProxyPassword
			else if (setting.XR("ProxyPort"))
			{
				this.vi.D(setting);
			} // end of ProxyPort
			else if (setting.XR("ProxyServer"))
			{
				this.vi.D(setting);
			} // end of ProxyServer
			else if (setting.XR("ProxySSL"))
			{
				this.vi.D(setting);
			} // end of ProxySSL
			else if (setting.XR("ProxyUser"))
			{
				this.vi.D(setting);
			} // end of ProxyUser
			else if (setting.XR("AsyncMDNTimeout"))
			{
				// The timeout lives on vi: reading goes through its eU interface, writing through
				// vi.U.
				if (setting.XK())
					return Ko.e((object)((eU)this.vi).ew(), 961, 942);
				this.vi.U(setting.Xf());
			} // end of AsyncMDNTimeout
			else if (setting.XR("UseIPv6"))
			{
				if (setting.XK())
					return Ko.e((object)((IX)this.vi).ej(), 691, 732);
				this.vi.oQ(setting.XV());
			} // end of UseIPv6
			else if (setting.XR("RequireAS2To"))
			{
				if (setting.XK())
					return this.ry;
				// RequireAS2To: ExportData stops with LM 773 when this is set and the request's
				// AS2-To value sy differs from it.
				this.ry = setting.Xw();
			} // end of RequireAS2To
			else if (setting.XR("ReceiptSigningProtocol"))
			{
				if (setting.XK())
					return Ko.e((object)this.eo(), 289, 334);
				this.oD(setting.Xf());
			} // end of ReceiptSigningProtocol
			else if (setting.XR("RequestFile"))
			{
				if (setting.XK())
					return this.si ?? "";
				// ey opens the file named here through fP, in place of the HTTP stream, when its
				// check on si passes.
				this.si = setting.Xw();
			} // end of RequestFile
			else if (setting.XR("RequestedMICAlgorithms") && setting.XK())
			{
				return this.eI();
			} // end of RequestedMICAlgorithms
			else if (setting.XR("RequestedSignatureProtocol") && setting.XK())
			{
				return this.eX();
			} // end of RequestedSignatureProtocol
			else if (setting.XR("RequireEncrypt"))
			{
				if (setting.XK())
					return Ko.e((object)this.rq, 12, 99);
				// RequireEncrypt and RequireSign go to the yM decoder in UnpackMessage and are
				// checked again in ExportData, which sets tr bit 64 when the message lacks them.
				this.rq = setting.XV();
			} // end of RequireEncrypt
			else if (setting.XR("RequireSign"))
			{
				if (setting.XK())
					return Ko.e((object)this.rp, 869, 778);
				this.rp = setting.XV();
			} // end of RequireSign
			else if (setting.XR("SenderSignatureAlgorithm"))
			{
				if (setting.XK())
					return this.oZ();
				this.oB(setting.Xw());
			} // end of SenderSignatureAlgorithm
			else if (setting.XR("SignatureType") && setting.XK())
			{
				return this.ej();
			} // end of SignatureType
			else if (setting.XR("SignWithSecondary"))
			{
				if (setting.XK())
					return Ko.e((object)this.uc, 208, 191);
				// SignWithSecondary makes H sign with tv instead of tu; ey resets it to false at
				// the start of each request.
				this.uc = setting.XV();
			} // end of SignWithSecondary
			else if (setting.XR("SMTPFrom"))
			{
				if (setting.XK())
					return this.uo;
				this.uo = setting.Xw();
			} // end of SMTPFrom
			else if (setting.XR("SMTPServer"))
			{
				if (setting.XK())
					return this.un;
				this.un = setting.Xw();
			} // end of SMTPServer
			else if (setting.XR("SMTPSubject") || setting.XR("ResponseSubject"))
			{
				if (setting.XK())
					return this.um;
				this.um = setting.Xw();
			} // end of SMTPSubject | ResponseSubject
			else if (setting.XR("UseCryptoAPI"))
			{
				if (setting.XK())
					return Ko.e((object)this.uz, 323, 300);
				// UseCryptoAPI is passed to the receipt signer in H and, when true, keeps ey from
				// clearing the sender signature algorithm tc.
				this.uz = setting.XV();
			} // end of UseCryptoAPI
			else if (setting.XR("UseStatusCodeOnly"))
			{
				if (setting.XK())
					return Ko.e((object)this.rr, 350, 305);
				// With UseStatusCodeOnly (rr) set, ew answers 200 with an empty body instead of
				// the text '200 OK'.
				this.rr = setting.XV();
			} // end of UseStatusCodeOnly
			else if (setting.XR("DecodeTempDirectory"))
			{
				if (setting.XK())
					return this.rt;
				// DecodeTempDirectory (rt) makes decoded data land there first; ey then moves it
				// into rv, and ExportData applies XB to that temporary file when rt differs from
				// rv.
				this.rt = setting.Xw();
			} // end of DecodeTempDirectory
			else if (setting.XR("CloseStreamAfterProcessing"))
			{
				if (setting.XK())
					return Ko.I(SFTPConnector10X.eD.pi, (object)this.vf, 139, 229);
				this.vf = setting.XV();
			} // end of CloseStreamAfterProcessing
			else if (setting.XR("BufferRequest"))
			{
				if (setting.XK())
					return Ko.I(SFTPConnector10X.eD.pi, (object)this.vg, 134, 232);
				// BufferRequest (vg) selects the It wrapper in oH.
				this.vg = setting.XV();
			} // end of BufferRequest
			else if (setting.XR("EncodedMessageId"))
			{
				if (setting.XK())
					return SFTPConnector10X.eD.pi + this.G;
				// G is normally produced by w when the MessageId field is written.
				this.G = setting.Xw();
			} // end of EncodedMessageId
			else if (setting.XR("FirewallData"))
			{
				return this.vi.D(setting);
			} // end of FirewallData
			else if (setting.XR("InBufferSize"))
			{
				return this.vi.D(setting);
			} // end of InBufferSize
			else if (setting.XR("OutBufferSize"))
			{
				return this.vi.D(setting);
			} // end of OutBufferSize
			else if (setting.XR("HashLogNames"))
			{
				if (setting.XK())
					return SFTPConnector10X.eD.pi + this.ue;
				// HashLogNames (ue) selects IK.eN instead of IG.eX when w encodes the message id.
				this.ue = setting.XV();
			} // end of HashLogNames
			else
			{
				return base.D(setting);
			}

			return ("");
		} // end of method SetHTTPVariable

		/// <summary>
		/// The callbacks with empty bodies take events this receiver does not react to; only I, f,
		/// e, V, oo and j pass anything on, and only when a listener was set through oI.
		/// </summary>
		public void M(int code, string message)
		{
			;
		}

		public void R(string name, int code, string message)
		{
			;
		}

		public void K(int code, string message)
		{
			;
		}

		public void Z(int code)
		{
			;
		}

		public override void I(int code, string message)
		{
			if (this.vl != null)
			{
				this.vl.N(code, message);
			}
		}

		public void f(string name, string value)
		{
			if (this.vl != null)
			{
				this.vl.Q(name, value);
			}
		}

		public void e(string name, string value, string details)
		{
			if (this.vl != null)
			{
				this.vl.K(name, value, details);
			}
		}

		public void V(string name, string value)
		{
			if (this.vl != null)
			{
				this.vl.Z(name, value);
			}
		}

		public void L(string name, string value)
		{
			;
		}

		public void C(string name, bool[] flags)
		{
			;
		}

		public void o(string source, string name, string value, string detail, string extra, bool flag)
		{
			;
		}

		public void oR(int code)
		{
			;
		}

		public void o(string name, int code, string message)
		{
			;
		}

		public void I(int direction, long position, int percent, byte[] data)
		{
			;
		}

		public void oo(string message)
		{
			if (this.vl != null)
			{
				this.vl.oo(message);
			}
		}

		/// <summary>
		/// accept is a one-element in/out flag. When a certificate ua is configured and the
		/// received encoded certificate has the same bytes (compared by Lj.oZ), accept[0] is set to
		/// true first, so the listener sees the pre-set flag and may still change it.
		/// </summary>
		public void j(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
		{
			if ((this.ua != null) && Lj.oZ(certEncoded, this.ua.eQ()))
			{
				accept[0] = true;
			}
			if (this.vl != null)
				this.vl.j(certEncoded, certSubject, certIssuer, status, accept);
		}

		/// <summary>
		/// Delivers a receipt asynchronously. URL, receipt body and headers must all be present,
		/// otherwise LM 772. A URL that fQ.I matches against 'http' after lowercasing is posted
		/// through vi, one matched against 'mailto:' is mailed through KK, and anything else fails
		/// with LM 702, whose message quotes the stored Receipt-delivery-option N.
		/// </summary>
		public void X(string url, byte[] receipt, string headers)
		{
			string message;
			KK mailer;

			if (url == null)
			{
				message = "Could not send Async MDN: you must specify the URL.";
				throw (new LM(772, message));
			} // end of if-statement

			if ((receipt == null) || (receipt.Length == 0))
			{
				message = "Could not send Async MDN: you must specify the receipt to be sent.";
				throw (new LM(772, message));
			} // end of if-statement

			if ((headers == null) || (headers.Length == 0))
			{
				message = "Could not send Async MDN: you must specify the receipt headers to be sent.";
				throw (new LM(772, message));
			} // end of if-statement

			if (fQ.I(url.ToLower(), "http", 371, 262))
			{
				try
				{
					this.vi.xz = true;
					// Credentials are applied only when a User (sc) is configured; the
					// server-certificate flag ub, the certificate ua and the values tz and vh are
					// applied on every post.
					if (!Lj.eC(this.sc, ""))
					{
						this.vi.IX(this.se);
						this.vi.Io(this.sc);
						this.vi.Ie(this.sd);
					} // end of if-statement
					this.vi.ef(this.ub);
					((IX)this.vi).eV(this.ua);
					this.vi.ow(this.tz);
					this.vi.eS(this.vh);
					// A Date header is appended to the caller's headers before posting, so those
					// headers need to end with CRLF to keep it on its own line.
					headers = headers + "Date: " + IK.eN() + "\r\n";
					this.vi.Iw(headers);
					this.vi.et(receipt);
					this.vi.oU(url);
				} // end of try
				catch (Exception ex)
				{
					// Any failure while posting, including one raised inside vi, is reported as LM
					// 762.
					message = "Could not post asynchronous receipt: " + LM.XR(ex);
					throw (new LM(762, message));
				} // end of catch
			} // end of HTTP
			else if (fQ.I(url, "mailto:", 249, 140))
			{
				// Mail delivery needs both SMTPServer (un) and SMTPFrom (uo); without them LM 761
				// is raised before anything is sent.
				if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.un, "", 924, 961))
				{
					message = "Could not mail asynchronous receipt: you must specify a mail server.";
					throw (new LM(761, message));
				}
				if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.uo, "", 512, 605))
				{
					message = "Could not mail asynchronous receipt: you must specify smtpFrom.";
					throw (new LM(761, message));
				}
				try
				{
					// Lj.eL(url, 7) drops the seven characters of 'mailto:', so 'mailto:partner'
					// gives the recipient 'partner'.
					string recipient = Lj.eL(url, 7);
					mailer = new KK(null, this);
					mailer.eU(this.un);
					mailer.et(this.uo);
					mailer.eZ(headers);
					mailer.Io(receipt);
					mailer.eQ(recipient);
					mailer.eD();
				} // end of try
				catch (LM ex)
				{
					// Only LM failures from the mailer are caught here and rewrapped as LM 761.
					message = "Could not mail asynchronous receipt: " + ex.XL();
					throw (new LM(761, message));
				} // end of catch
			} // end of mailto
			else
			{
				message = "Unrecognized value for ReceiptDeliveryOption: " + this.N;
				throw (new LM(702, message));
			} // end of unrecognized
		} // end of method SendAsyncMDN

		/// <summary>
		/// Sends the response the request asked for. Without Disposition-Notification-To (Q) the
		/// client gets only a 200 acknowledgement; with a Receipt-delivery-option (N) the
		/// acknowledgement goes out and the receipt is delivered through X; with Q set and N empty
		/// the receipt ti itself becomes the HTTP response. uy records an earlier acknowledgement
		/// so it is not sent twice. Failures are held and thrown only after the InSitu post-send
		/// report has run.
		/// </summary>
		public void oM()
		{
			LM failure = null;
			bool acknowledge = false;

			if ((this.Q == null) || nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 423, 506))
			{
				if (this.ow(sk))
				{
					if (this.uy)
					{
						this.th.P(".log",
							"Request was already acknowledged. No response to send.\r\n"
						); // end of call
					} // end of if-statement
					else
					{
						this.th.P(".log",
							"200 OK returned to client (no receipt requested).\r\n"
						); // end of call
					} // end of else-statement
				} // end of logging
				// acknowledge is true only when no acknowledgement went out yet; the asynchronous
				// block below sets it the same way.
				acknowledge = !(this.uy);
			} // end of no receipt requested.

			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 196, 153))
			{
				if (this.ow(sk))
				{
					if (this.uy)
					{
						this.th.P(".log",
							"200 OK already returned to client.\r\nAsynchronous receipt to " +
							this.N + " requested.\r\n"
						); // end of call
					} // end of if-statement
					else
					{
						this.th.P(".log",
							"200 OK returned to client.\r\nAsynchronous receipt to " +
							this.N + " requested.\r\n"
						); // end of call
					} // end of else-statement
				} // end of logging
				acknowledge = !(this.uy);
			} // end of receipt to be sent back asynchronously.

			// ew returns without writing in the synchronous case, so only the no-receipt and
			// asynchronous cases produce the plain acknowledgement.
			if (acknowledge)
				this.ew();

			// Written in every case when the 'mdn' log option is on, so a receipt must exist by
			// now.
			this.WriteMdnLog();

			// Synchronous receipt: Q is set and N is empty, so the receipt headers and body become
			// the HTTP response.
			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 137, 212) && nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 523, 598))
			{
				HttpContext context = SFTPConnector10X.ej.I(123, 9);
				if (context == null)
				{
					throw (new LM(721,
						"There is no HTTP environment in which to send a response."));
				} // end of if-statement

				HttpResponse response = LB.R(context, 846, 798);
				if (response == null)
				{
					throw (new LM(721,
						"There is no HTTP session in which to send a response."));
				} // end of if-statement

				if (this.ti == null)
				{
					throw (new LM(705,
						"There is no receipt to send."));
				} // end of if-statement

				try
				{
					// The receipt headers are parsed into an LU collection so each name and value
					// can be copied to the response separately.
					LU headers = new LU();
					headers.Xo(this.ti.eK());
					headers.Xw();

					int index;
					for (index = 0; index < headers.XC(); index++)
					{
						LI.o
						(
							response,
							headers.Xe(index),
							headers.XI(index),
							309, 340
						); // end of call
					} // end of for-statement

					// Content-Length is set from the receipt body length before the body is
					// written and the response flushed.
					LI.o(response, "Content-Length", Ko.e((object)this.ti.eL().Length, 954, 981), 430, 463);
					UI.o(response, this.ti.eL(), 835, 779);
					DV.e(response, 872, 793);

					// A failure while closing the response is only logged, because the receipt has
					// already been written.
					try
					{
						Uf.e(SM.e(context, 947, 929), 225, 172);
					} // end of try
					catch (Exception ex)
					{
						this.LogError("Error in closing response: " + KD.L(ex, 887, 806));
					} // end of catch
				} // end of try
				catch (Exception ex)
				{
					this.LogError(LM.XR(ex));
					// LM failures keep their own code; any other exception becomes LM 771. Either
					// way it is thrown only at the end of the method.
					if (ex is LM)
					{
						failure = (LM)ex;
					}
					else
					{
						string message = "Cannot send response: " + LM.XR(ex);
						failure = new LM(ex, 771, message);
					} // end of else-statement
				} // end of catch
			} // end of synchronous MDN
			else if
			(
				!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 513, 604) && !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 746, 695)
			) // end of asynchronous MDN test
			{
				// Asynchronous receipt: both Q and N are set, so ti's body and headers are sent to
				// the URL held in N.
				try
				{
					this.X(this.N, this.ti.eL(), this.ti.eK());
					if (this.ow(sk))
					{
						this.th.P(".log", "Asynchronous receipt delivered successfully.\r\n");
					} // end of if-statement
				} // end of try
				catch (Exception ex)
				{
					// When th.eC() is true, the debug trail up and the exception details go to the
					// .debug file, and the message to .log or .err as the log options allow.
					if (this.th.eC())
					{
						string message = "FAILURE delivering asynchronous receipt: " + LM.XR(ex);
						this.th.P(".debug", this.up);
						this.th.P(".debug", Be.o(ex, 291, 260));
						if (this.ow(sk))
						{
							this.th.P(".log", message);
						} // end of if-statement
						if (this.ow(sl))
						{
							this.th.P(".err", message);
						} // end of if-statement
					} // end of if-statement

					if (ex is LM)
					{
						failure = (LM)ex;
					}
					else
					{
						string message = "Exception: " + LM.XR(ex);
						failure = new LM(ex, 771, message);
					} // end of else-statement
				} // end of catch
			} // end of asynchronous MDN

			// The post-send InSitu report ee runs only when ey found a directive, and it gets the
			// failure so it can mark the send as failed.
			if (this.vm != null)
				this.ee(failure);
			else
				this.up = this.up + "[AS2Receiver] Not doing InSitu currently.\r\n";

			// Thrown last so the .mdn log and the InSitu status files exist even when sending
			// failed.
			if (failure != null)
				throw (failure);
		} // end of method SendResponse

		/// <summary>
		/// Returns the value of a name=value parameter inside a header, or '' when the name is
		/// absent. The name is found case-insensitively in a lowercased copy from start, and that
		/// position is applied to the original text, which holds while lowercasing keeps the
		/// length. The value runs to the earliest terminator at or after its start, else to the
		/// end. Example: 'protocol="' with terminator '"' on 'multipart/signed;
		/// protocol="application/pkcs7-signature"' gives 'application/pkcs7-signature'.
		/// </summary>
		private static string ParseHeaderValue(string text, int start, string name, string terminators)
		{
			int position = MD.o(text.ToLower(), name.ToLower(), start, 589, 568);

			string value;

			if (position == -1)
				value = "";
			else
			{
				int valueStart;
				int valueEnd;
				int index;

				valueStart = position + name.Length;
				valueEnd = text.Length;

				for (index = 0; index < terminators.Length; index++)
				{
					int next = KG.I(text, terminators[index], valueStart, 374, 289);

					if ((next != -1) && (valueEnd > next))
						valueEnd = next;
				} // end of for-statement

				value = Lj.P(text, valueStart, valueEnd);
			} // end of else-statement

			return (value);
		} // end of method ParseHTTPvalue

		/// <summary>
		/// tu is the certificate H signs receipts with when SignWithSecondary is off.
		/// </summary>
		private bool HasCertificate()
		{
			bool result = (this.tu != null);
			return (result);
		}

		/// <summary>
		/// Sends the plain 200 acknowledgement. It returns at once when a synchronous receipt is
		/// due (Q set, N empty), since oM then writes the receipt as the response. The body is '200
		/// OK', six characters, hence Content-Length 6; with UseStatusCodeOnly the length is 0 and
		/// no body follows. Errors become LM 771. uy is set in finally, so even a failed attempt
		/// counts as acknowledged and oM will not send another.
		/// </summary>
		public void ew()
		{
			if ((this.Q != null) && (this.Q.Length > 0) && nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 193, 156))
				return;
			HttpContext context = SFTPConnector10X.ej.I(407, 485);
			if (context == null)
			{
				throw (new LM(721,
					"There is no HTTP environment in which to send a response."));
			} // end of if-statement
			HttpResponse response = LB.R(context, 512, 592);
			if (response == null)
			{
				throw (new LM(721,
					"There is no HTTP session in which to send a response."));
			} // end of if-statement

			if (this.ow(sk))
			{
				if ((this.Q == null) || nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 707, 670))
				{
					this.th.P(".log", "200 OK returned to client (no receipt requested).\r\n");
				}
				else if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 996, 953))
				{
					this.th.P(".log",
						"200 OK returned to client.\r\nAsynchronous receipt to " +
						this.N + " requested."
					); // end of call
				} // end of if-statement
			} // end of if-statement

			try
			{
				try
				{
					yD.R(response, 200, 642, 670);
					if (!this.rr)
					{
						LI.o(response, "Content-Length", "6", 690, 723);
						yS.R(response, "200 OK", 1018, 1010);
					} // end of if-statement
					else
					{
						LI.o(response, "Content-Length", "0", 127, 30);
					} // end of else-statement

					DV.e(response, 428, 477);

					try
					{
						// CompleteRequest ends the ASP.NET pipeline for this context; a failure
						// there is only logged.
						context.ApplicationInstance.CompleteRequest();
					} // end of try
					catch (Exception ex)
					{
						this.LogError("Error in closing response: " + ex.Message);
					} // end of catch
				}
				catch (Exception ex)
				{
					throw (new LM(771, LM.XR(ex)));
				} // end of catch
			} // end of try
			finally
			{
				this.uy = true;
			} // end of finally
		} // end of method SendAcknowledgement

		/// <summary>
		/// Unpacks a signed, encrypted or compressed body through a yM decoder. The decoder gets
		/// RequireEncrypt and RequireSign, the code of the MIC algorithm (0 when none), the
		/// certificate tu, the signer certificate tx, DecodeQuotedPrintable (rs) and the output
		/// directory, rt when set, else rv. Decoder errors turn into tr bits and, where tp does not
		/// excuse them, into a failure that is thrown only after encryption, compression and
		/// signature details were recorded, so the logs and InSitu checks still see them.
		/// </summary>
		private void UnpackMessage(It source)
		{
			this.vk = new yM(this, this.px, source, true, this.rq, this.rp);

			string micAlgorithm = this.GetMicAlgorithm();
			bool hasMic = !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(micAlgorithm, "", 857, 772);
			this.vk.XS(true);
			this.vk.XC(hasMic ? this.GetMicAlgorithmCode(micAlgorithm) : 0);
			this.vk.Xw(this.tu);
			this.vk.XG(this.tx);
			this.vk.XV(this.rs);
			this.vk.Xy(this.rt.Length > 0 ? this.rt : this.rv);

			// With the 'payload' log option the decoder also writes a .dat log next to the other
			// log files.
			if (this.ow(y))
			{
				this.vk.Xf(this.th.ew() + ".dat");
			} // end of if-statement

			LM failure = null;
			string message;
			int code;

			try
			{
				this.vk.eo(this.ee(), this.sa);
				// CloseStreamAfterProcessing (vf) makes jI run on the decoder as soon as decoding
				// is done.
				if (this.vf)
				{
					this.vk.jI();
				} // end of if-statement
				// The decoded file name becomes both the payload file uh and the received name ui,
				// and uj takes the decoder's results for export and the InSitu reports.
				this.ui = this.uh = this.vk.XG();
				this.uj.oN(this.vk.XD());
				this.uj.oZ(this.vk.XU());
				this.uj.eI(this.vk.XP());
				this.uj.ee(this.ui);
				this.uj.eo(this.uh);
			} // end of try
			catch (LM ex)
			{
				if ((this.rt.Length > 0) && (this.vk.XG().Length > 0))
				{
					try
					{
						this.vk.jI();
					}
					catch (Exception)
					{
					}
					new fw(this.vk.XG()).XB();
				}
				message = ex.XL();
				code = ex.XK();
				// Exception types map to tr bits: yS decryption (1), yD decompression (2), yU code
				// 201 authentication (8), other yU integrity (4), anything else unexpected (128).
				// Decryption with code 447, authentication and integrity fail only when that bit
				// is clear in tp; with tp = 4 an integrity error just sets bit 4 and processing
				// goes on. Other decryption errors, decompression and unexpected errors always
				// fail. Code 447 gets a message about missing data.
				if (ex is yS)
				{
					if (code == 447)
					{
						this.tr |= 1;
						if ((this.tp & 1) == 0)
						{
							failure = new LM(ex, 712,
								"Unable to decrypt data: Missing data (check content-length)."
							);
						} // end of if-statement
					}
					else
					{
						this.tr |= 1;
						failure = new LM(ex, 712, message);
					} // end of else-statement
				}
				else if (ex is yD)
				{
					this.tr |= 2;
					failure = new LM(ex, 712, message);
				}
				else if (ex is yU)
				{
					if (code == 201)
					{
						this.tr |= 8;
						if ((this.tp & 8) == 0)
						{
							failure = new LM(ex, 731,
								"Unable to authenticate signature: " +
								message
							);
						} // end of if-statement
					}
					else if (code == 447)
					{
						this.tr |= 4;
						if ((this.tp & 4) == 0)
						{
							failure = new LM(ex, 732,
								"Unable to verify content integrity: Missing data (check content-length)."
							);
						} // end of if-statement
					}
					else
					{
						this.tr |= 4;
						if ((this.tp & 4) == 0)
						{
							failure = new LM(ex, 732,
								"Unable to verify content integrity: " + message
							);
						} // end of if-statement
					} // end of else-statement
				}
				else
				{
					this.tr |= 128;
					failure = new LM(ex);
				} // end of else-statement
			} // end of catch

			string encryption;

			encryption = this.vk.Xt();

			// Recorded even after a failure: a non-empty encryption result sets the algorithm ru
			// and the reported EncryptionType application/pkcs7-mime, and any compression result
			// sets ss to 1, which EndLog reports as Zlib.
			if (encryption.Length > 0)
			{
				this.ru = this.vk.XQ();
				this.uf = "application/pkcs7-mime";
			}

			string compression = this.vk.XS();

			if (compression.Length > 0)
			{
				this.ss = 1;
			} // end of Zlib

			string signedType;

			signedType = this.vk.XZ();

			// A signed body records the sender's signature algorithm in tc. When
			// 'multipart/signed' is found past the first character of the signed type, its
			// protocol parameter becomes the SignatureType ug.
			if (signedType.Length > 0)
			{
				this.tc = this.vk.jo();

				int position;

				position = LS.o(signedType.ToLower(), "multipart/signed", 912, 988);

				if (position > 0)
				{
					this.ug = ParseHeaderValue(signedType, position, "protocol=\"", "\"");
					// A signature without a configured signer certificate is accepted only with
					// AcceptAnySignerCert, which takes the certificate from the message; otherwise
					// bit 128 is set and LM 731 is raised unless an earlier failure is already
					// pending.
					if (this.tx == null && this.ts)
					{
						this.tx = this.vk.jR();
					} // end of if-statement
					else if (this.tx == null && !this.ts)
					{
						this.tr |= 128;
						if (failure == null)
						{
							message = "Unable to authenticate signature: a signature was found in the request and SignerCert was not specified.";
							failure = new LM(731, message);
						} // end of if-statement
					} // end of else-statement
				} // end of if-statement
			} // end of content-type

			if (failure != null)
				throw (failure);

			// st holds the MIC computed by the decoder; oG and H place it into the receipt.
			this.st = this.vk.XB();

			MM headers;

			headers = new MM();
			LU.oA(headers, this.vk.XN());

			string contentType;

			contentType = LU.oD(headers, "Content-Type");

			// An inner multipart/related body lets ey split it into parts when ProcessMIMEHeaders
			// is on; a disposition-notification body adds a warning to rw, which EndLog writes.
			if (contentType.ToLower().IndexOf("multipart/related") != -1)
			{
				this.su = true;
			} // end of multipart/related

			if (contentType.ToLower().IndexOf("disposition-notification") != -1)
			{
				this.rw += "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
			} // end of disposition notification
		} // end of method UnpackMessage

		/// <summary>
		/// Maps a MIC algorithm name to the decoder's numeric code: sha1 1, md5 2, sha-224 3,
		/// sha-256 4, sha-384 5, sha-512 6, anything else 0. These codes differ from the
		/// MDNMICAlgorithm values in GetMicAlgorithm, where for example sha1 is 2 and md5 is 3.
		/// </summary>
		private int GetMicAlgorithmCode(string algorithm)
		{
			int code;
			if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm.ToLower(), "sha1", 904, 981))
			{
				code = 1;
			}
			else if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm.ToLower(), "md5", 986, 903))
			{
				code = 2;
			}
			else if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm.ToLower(), "sha-256", 693, 744))
			{
				code = 4;
			}
			else if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm.ToLower(), "sha-384", 663, 714))
			{
				code = 5;
			}
			else if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm.ToLower(), "sha-512", 773, 856))
			{
				code = 6;
			}
			else if (algorithm.ToLower().Equals("sha-224"))
			{
				code = 3;
			}
			else
			{
				code = 0;
			} // end of default

			return (code);
		}

		/// <summary>
		/// Ensures a request stream exists, calling oH while sa is null, and fails with LM 704 if
		/// there is still none. Otherwise the header block at the start of sa is read byte by byte
		/// up to the blank line and handed to oU, which leaves sa at the first body byte.
		/// </summary>
		protected internal void eV()
		{
			Ce buffer;
			bool lineEnded;
			int value;
			string message;

			if (this.sa == null)
			{
				this.oH();
			} // end of if-statement

			if (this.sa == null)
			{
				throw (new LM(704, "No request present."));
			} // end of if-statement

			if (this.uw.eA() == 0)  // Only when the transport layer did not obtain MIME headers in a distinct collection.
			{
				buffer = new Ce();
				try
				{
					lineEnded = false;
					// lineEnded records that the last two bytes were CR LF, so a second CR LF
					// straight after ends the loop: for 'A: b' CRLF CRLF the first pair sets the
					// flag and the second breaks. Any other byte clears it. End of stream, or a
					// buffer past 5000 bytes before the blank line, raises LM 702.
					while (true)
					{
						value = this.sa.eC();
						if ((value == -1) || (buffer.XA() > 5000))
						{
							throw (new LM(702,
								"Invalid headers: no message headers."));
						}

						buffer.XV(value);
						if (value == 13)
						{
							value = this.sa.eC();
							buffer.XV(value);
							if (value == 10)
							{
								if (lineEnded)
								{
									break;
								} // end of if-statement

								lineEnded = true;
								continue;
							} // end of inner-if-statement
						} // end of outer-if-statement

						lineEnded = false;
					} // end of while-statement
				} // end of try
				catch (IOException ex)
				{
					message = "Cannot read request stream: " + LM.XR(ex);
					throw (new LM(703, message));
				} // end of catch

				this.oU(buffer.XS());
			} // end of if-statement
		} // end of method GetMIMEheaders

		/// <summary>
		/// Returns baseName + extension, or the first free name among baseName-duplicate-1 through
		/// -1000 + extension. Example: with 'inv.edi' and 'inv-duplicate-1.edi' present it returns
		/// 'inv-duplicate-2.edi'. After 1000 taken names the last candidate is returned even if it
		/// exists.
		/// </summary>
		private string GetUniqueFileName(string baseName, string extension)
		{
			string name = baseName + extension;
			fw file = new fw(name);
			int counter;
			counter = 1;
			while (file.XA() && (counter <= 1000))
			{
				name = baseName + "-duplicate-" + counter + extension;
				file = new fw(name);
				counter++;
			} // end of while-statement
			string result = name;
			return (result);
		}

		/// <summary>
		/// Keeps only the part after the last '/', '\' or ':', so 'in/po.edi' and 'C:po.edi' both
		/// give 'po.edi'. A leaf made only of dots and spaces, such as '..', becomes ''. Null stays
		/// null.
		/// </summary>
		private static string GetLeafName(string name)
		{
			if (name == null)
				return (null);
			int separator = name.LastIndexOfAny(new char[] { '/', '\\', ':' });
			string leaf = name.Substring(separator + 1);
			if (leaf.Trim().Trim('.').Length == 0)
				leaf = "";
			return (leaf);
		}

		/// <summary>
		/// Runs after a successful parse when no InSitu id is configured. It enforces RequireAS2To
		/// (LM 773 for another AS2-To) and RequireSign and RequireEncrypt (tr bit 64, LM 773). With
		/// a payload directory rv, each attachment part of vj is moved there under a unique name; a
		/// failure on one part is counted rather than thrown, and any shortfall ends in LM 774
		/// after all parts were tried.
		/// </summary>
		private void ExportData()
		{
			string message;

			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ry, "", 89, 4) && !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.sy, this.ry, 672, 765))
			{
				message = "Post to unkown trading partner " + this.sy + ". Post was from " + this.sx + ".";
				throw (new LM(773, message));
			}

			if (this.rp && nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ej(), "", 984, 901))
			{
				this.tr |= 64;
				message = "A signature was expected and not provided.";
				throw (new LM(773, message));
			}

			if (this.rq && nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.oS(), "", 932, 1017))
			{
				this.tr |= 64;
				message = "Encryption was expected, and an unencrypted message was received.";
				throw (new LM(773, message));
			}

			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.rv, "", 372, 297))
			{
				int written = 0;
				// prefix names parts that carry no file name: '<prefix>_attachment.dat'.
				string prefix = this.uj.eC();

				try
				{
					MM parts = this.vj.eD();
					for (int index = 0; index < parts.eA(); index++)
					{
						IA part = (IA)parts.eA(index);
						string source = part.eU();
						string name = GetLeafName(part.eH());
						string baseName = "";
						string extension = "";

						// Generate a name for the incoming data.
						if ((name == null) || nsoftware.Sys.Internal.Public.CSystemException.R(name, "", 967, 945))
						{
							baseName = prefix + "_attachment";
							extension = ".dat";
						}
						else
						{
							// A name such as 'order.edi' splits at the dot LS.o finds into the
							// base 'order', joined to rv by MC.R, and the extension '.edi'; a name
							// without a dot keeps its whole text as base, prefixed with fw.XD()
							// before the join, and gets no extension.
							int dot = LS.o(name, ".", 511, 435);
							if (dot > -1)
							{
								baseName = MC.R(this.rv, Lj.P(name, 0, dot), 631, 608); // file name base
								extension = Lj.eL(name, dot);  // extension
							}
							else
							{
								baseName = MC.R(this.rv, fw.XD() + name, 545, 566); // file name base
								extension = "";
							} // end of else-statement
						} // end of else-statement

						try
						{
							// The lock spans choosing the free name and moving the file, so two
							// requests cannot claim the same name in between.
							lock (sh)
							{
								string target = this.GetUniqueFileName(baseName, extension);
								fw sourceFile = new fw(source);
								fw targetFile = new fw(target);
								sourceFile.XL(targetFile);
							}
							written++;
						}
						catch (Exception)
						{
						}
					} // end of for-statement
				} // end of try
				catch (Exception ex)
				{
					message = "Unable to write the incoming data to the directory specified in partner profile:"
						+ LM.XR(ex);
					throw (new LM(ex, 774, message));
				} // end of catch

				if (written != this.vj.eD().eA())
				{
					message = "Unable to write incoming data.";
					throw (new LM(774, message));
				} // end of if-statement

				// XB is applied to the decoded file uh when it was written to a separate temp
				// directory or when its parts were split out by MIME parsing.
				if ((this.rt.Length > 0 && this.rt != this.rv) || (this.ud && this.su))
					new fw(this.uh).XB();
			} // end of data directory test
		} // end of ExportData

		/// <summary>
		/// Parses one request end to end: resets per-message results, reads the headers, may buffer
		/// the body on disk, looks up an InSitu directive, checks the requested signature protocol
		/// and MIC algorithms, then unpacks a signed or encrypted body or exports a plain one, and
		/// may split a multipart/related payload. LM failures are logged and rethrown after the
		/// finally block has run the InSitu after-parse report, closed owned streams and written
		/// EndLog.
		/// </summary>
		public void ey()
		{
			this.uc = false;
			this.uf = "";
			this.ug = "";
			this.ss = 0;
			this.rx = null;

			// The sender signature algorithm is kept from request to request only when
			// UseCryptoAPI is on.
			if (!this.uz)
			{
				this.tc = "";
			}

			bool ownsStream = false;
			// Under this check on si the body comes from the RequestFile file instead of HTTP, and
			// ownsStream marks that this method must close it.
			if (nsoftware.Sys.Internal.Public.CSystemException.R(this.si, "", 155, 238))
			{
				try
				{
					this.sa = new fP(this.si);
					ownsStream = true;
				}
				catch (IOException ex)
				{
					throw (new LM(751, LM.XR(ex)));
				}
			} // end of request file

			// eV must come before tr is cleared and BeginLog runs, since it may call oH and oU,
			// and oU sets tr to 32768.
			this.eV();
			this.tr = 0;
			this.BeginLog();

			bool logRequest = true;
			string headers = this.ee();

			// When the buffer directory rz is set and the header text contains 'etag', the body is
			// first stored under the Etag's leaf name inside rz. fG's second argument follows
			// whether a Content-Range header is present. The stored file then replaces sa as the
			// request stream.
			if (nsoftware.Sys.Internal.Public.CSystemException.R(this.si, "", 728, 686) && (this.rz.Length > 0) && (LS.o(headers.ToLower(), "etag", 761, 693) > -1))
			{
				string etag = GetLeafName(IK.et(this.GetHeader("Etag")));
				string contentRange = this.GetHeader("Content-Range");
				fw bufferFile = new fw(MC.R(this.rz, etag, 496, 487));
				fG output = null;

				try
				{
					try
					{
						fw bufferDirectory = new fw(this.rz);
						if (!bufferDirectory.XA())
						{
							bufferDirectory.XQ();
						}
						// The .req log is attached before copying, so the MakeSourceLog wrapper
						// records the body while it is buffered; logRequest keeps it from being
						// attached a second time later.
						if (this.ow(sm))
						{
							this.MakeSourceLog(ownsStream);
						}
						logRequest = false;
						output = new fG(bufferFile, (contentRange.Length > 0));

						int count;
						byte[] buffer = new byte[65536];
						while ((count = this.sa.H(buffer, 0, buffer.Length)) > 0)
						{
							output.M(buffer, 0, count);
						} // end of while-statement
					}
					catch (IOException ex)
					{
						string message = "Unable to write log file " + bufferFile.Xy() + ": " + LM.XR(ex);
						throw (new LM(701, message));
					}
				}
				finally
				{
					// The original stream is closed here when this method opened it or when it is
					// the Xo wrapper holding a log file; a close failure becomes LM 304.
					if (ownsStream || (this.sa is Xo))
					{
						try
						{
							this.sa.ew();
						}
						catch (Exception)
						{
							throw (new LM(304, "Logging file failed to close."));
						}
					}
					if (output != null)
					{
						try
						{
							output.ew();
						}
						catch (Exception)
						{
						}
					}
				} // end of finally

				try
				{
					// From here on the buffered file is the request, owned by this method.
					this.sa = new fP(bufferFile.XP());
					ownsStream = true;
				}
				catch (IOException ex)
				{
					throw (new LM(751, LM.XR(ex)));
				}
			} // end of buffered request

			LM failure = null;
			try
			{
				try
				{
					// vn exists only once InSitu-Request-Dir was set. Its directories are
					// configured before ow() looks for a directive matching sx and sy; a found
					// directive also gets the .uld request log and, when it names one, a signer
					// certificate from the request directory.
					if (this.vn != null)
					{
						this.vn.ew(this.ur);
						this.vn.eV(this.uv);
						this.vn.ef(this.ut);
						this.vn.ey(this.uu);
						this.vn.eA(this.us);
						this.vn.eL(this.uq);
						this.vm = this.ow();
						if (this.vm != null)
						{
							this.MakeInSituLog(ownsStream);
							if ((this.vm.w != null) && nsoftware.Sys.Internal.Public.CSystemException.R(this.vm.w, "", 476, 425))
							{
								this.tx = new Mf(MC.R(this.ur, this.vm.w, 677, 690));
							}
						}
					} // end of InSitu

					// A requested signature protocol other than pkcs7-signature sets tr bit 16 and
					// fails with LM 733 unless tp has bit 16, in which case parsing continues and
					// the receipt reports an unsupported format.
					if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ta, "", 133, 216) && (LS.o(this.ta.ToLower(), "pkcs7-signature", 968, 900) == -1))
					{
						this.tr |= 16;
						if ((this.tp & 16) == 0)
						{
							string message = "Unsupported signature protocol " + this.ta + " requested.";
							throw (new LM(733, message));
						}
					} // end of signature protocol

					// The requested MIC list passes when any supported name appears in tb:
					// 'optional, sha-256' passes, while a list naming none of them sets bit 32 and
					// fails with LM 734 unless tp has bit 32.
					if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.tb, "", 392, 469)
						&& (LS.o(this.tb.ToLower(), "sha1", 719, 643) == -1)
						&& (LS.o(this.tb.ToLower(), "sha-1", 62, 114) == -1)
						&& (LS.o(this.tb.ToLower(), "md5", 118, 58) == -1)
						&& (LS.o(this.tb.ToLower(), "sha-256", 363, 295) == -1)
						&& (LS.o(this.tb.ToLower(), "sha-384", 995, 943) == -1)
						&& (LS.o(this.tb.ToLower(), "sha-512", 148, 216) == -1)
						&& (LS.o(this.tb.ToLower(), "sha-224", 317, 369) == -1))
					{
						this.tr |= 32;
						if ((this.tp & 32) == 0)
						{
							string message = "Unsupported MIC algorithm(s) requested.";
							throw (new LM(734, message));
						}
					} // end of MIC algorithms

					string contentType = this.ul.ToLower();
					if (logRequest && this.ow(sm))
					{
						this.MakeSourceLog(ownsStream);
					}

					// multipart/encrypted is rejected with LM 711; only multipart/signed or
					// application/pkcs7-mime bodies go through UnpackMessage.
					if (fQ.I(contentType, "multipart/encrypted", 566, 579))
					{
						string message = "The AS2 message was encrypted with an unknown protocol.";
						throw (new LM(711, message));
					}

					if (fQ.I(contentType, "multipart/signed", 998, 915) || fQ.I(contentType, "application/pkcs7-mime", 616, 541))
					{
						this.UnpackMessage(this.uj.eV());
						// After unpacking, headers holds the inner MIME headers from the decoder,
						// used by the MIME split and the content-disposition lookup below.
						headers = this.vk.XN();
					}
					else
					{
						if (LS.o(contentType, "multipart/related", 479, 403) != -1)
						{
							this.su = true;
						}
						if (LS.o(contentType, "disposition-notification", 305, 381) != -1)
						{
							this.rw = this.rw + "WARNING!!! This looks like an AsyncMDN, please ensure your partner is posting to the correct URL.";
						}
						// A plain body is stored as it arrives by ExportMessage, which also
						// computes its MIC.
						this.ExportMessage();
					} // end of content type

					this.ux = SFTPConnector10X.eD.pg;
					this.vj.ew();

					// With ProcessMIMEHeaders on, a multipart/related payload and uj.eV() null,
					// the payload is split into parts, read from the file ui when one exists, else
					// from uj's bytes. The first part becomes the main payload and is removed from
					// the list, so vj's remaining parts are the attachments that ExportData moves
					// and InSitu compares.
					if (this.ud && this.su && (this.uj.eV() == null))
					{
						this.vj.eX(headers);
						if (this.ui.Length > 0)
						{
							this.vj.eI(Lj.XB(this.ui));
							this.vj.eK();
						}
						else
						{
							this.vj.eI(this.uj.eK());
							this.vj.eL();
						}

						MM parts = this.vj.eD();
						if (parts.eA() > 0)
						{
							IB first = (IB)parts.eA(0);
							parts.ew(0);
							this.uj.oZ(first.eV());
							this.ui = MC.R(this.rv, first.eH(), 859, 844);
							this.uj.eR(this.ui);
							this.uj.ee(this.ui);
							// When uj.eV() exists the first part is passed to first.ef; with a
							// payload directory rv it is moved there under a unique name, using
							// base 'edi' and extension '.dat' when it carries no name; otherwise
							// uj takes its content from first.eP().
							if (this.uj.eV() != null)
							{
								first.ef(this.uj.eV());
							}
							else if (this.rv.Length > 0)
							{
								try
								{
									string source = first.eU();
									string name = GetLeafName(first.eH());
									string baseName = "";
									string extension = "";
									if ((name == null) || nsoftware.Sys.Internal.Public.CSystemException.R(name, "", 134, 240))
									{
										baseName = "edi";
										extension = ".dat";
									}
									else
									{
										int dot = LS.o(name, ".", 941, 993);
										if (dot > -1)
										{
											baseName = MC.R(this.rv, Lj.P(name, 0, dot), 570, 557);
											extension = Lj.eL(name, dot);
										}
										else
										{
											baseName = MC.R(this.rv, fw.XD() + name, 757, 738);
											extension = "";
										}
									}

									lock (sh)
									{
										string target = this.GetUniqueFileName(baseName, extension);
										fw sourceFile = new fw(source);
										fw targetFile = new fw(target);
										sourceFile.XL(targetFile);
									}
								}
								catch (Exception ex)
								{
									string message = "Unable to write the incoming data to the directory specified in partner profile:" + LM.XR(ex);
									throw (new LM(ex, 774, message));
								}
							}
							else
							{
								this.uj.oN(first.eP());
							}
						} // end of first part
					} // end of MIME parsing
					else
					{
						// Without MIME parsing, a body decoded into the temp directory is moved
						// into rv under its own file name, and ui takes the filename parameter of
						// the content-disposition header.
						if (this.rt.Length > 0)
						{
							fw tempFile = new fw(this.uh);
							fw targetFile = new fw(Path.Combine(this.rv, tempFile.Xy()));
							tempFile.XL(targetFile);
						}
						this.ui = this.GetDispositionFileName(Lj.oA(headers, "content-disposition"));
					} // end of no MIME parsing
				}
				catch (LM ex)
				{
					this.LogError(LM.XR(ex));
					failure = ex;
				}
			}
			finally
			{
				// Runs on success and on failure: the InSitu after-parse report gets the pending
				// failure, the owned or wrapper stream is closed and EndLog writes the summary.
				if (this.vm != null)
				{
					this.ProcessAfterParse(failure);
				}
				else
				{
					this.up += "[AS2Receiver] Finished with ParseRequest. ";
				}
				if (ownsStream || (this.sa is Xo))
				{
					try
					{
						this.sa.ew();
					}
					catch (Exception)
					{
						throw (new LM(304, "Logging file failed to close."));
					}
				}
				this.EndLog();
			} // end of finally

			if (failure != null)
				throw (failure);

			// ExportData is skipped when an InSitu id (uq) is set, and after any failure because
			// the throw above ends the method first.
			if (this.uq.Equals(""))
			{
				this.ExportData();
			}
		} // end of method ParseRequest

		/// <summary>
		/// Creates the .req log with the request headers and two bytes from eD.pm, then replaces sa
		/// with an Xo wrapper so body bytes read afterwards reach the log as well. ownsStream
		/// travels with the inner stream into Xo, and ey closes sa in its finally block. Creation
		/// errors become LM 701.
		/// </summary>
		private void MakeSourceLog(bool ownsStream)
		{
			fw file = new fw(this.th.ew() + ".req");
			try
			{
				fG output = new fG(file, false);
				byte[] headers = Lj.XA(this.ee());
				output.M(headers, 0, headers.Length);
				output.M(SFTPConnector10X.eD.pm, 0, 2);
				this.sa = new Xo(this.sa, output, ownsStream); // Essentially, this is a T-fitting.
			}
			catch (IOException ex)
			{
				string message = "Unable to write log file " + file.Xy() + ": " + LM.XR(ex);
				throw (new LM(701, message));
			}
		} // end of method MakeSourceLog

		/// <summary>
		/// Drops the disposition type up to the first ';' and reads the 'filename' parameter from
		/// the rest through Kw. Example: 'attachment; filename=po.edi' gives 'po.edi'. A ';' at
		/// position 0 is not stripped.
		/// </summary>
		private string GetDispositionFileName(string disposition)
		{
			int semicolon = LS.o(disposition, ";", 368, 316);
			if (semicolon > 0)
				disposition = Lj.eL(disposition, semicolon + 1);
			MM parameters = Kw.ef(disposition);
			string fileName = Kw.oy(parameters, "filename");
			return (fileName);
		}

		/// <summary>
		/// Stores a plain body while hashing it. fZ gets the output directory (rt when set, else
		/// rv), the request headers, the optional .dat log path and uj.eV(), and IQ wraps it; every
		/// chunk of up to 4096 bytes read from sa is passed to IQ. The digest is created with
		/// 'SHA1' and stored in st as the MIC; failures become LM 751. File name and output details
		/// then go into uh, ui and uj as in UnpackMessage.
		/// </summary>
		private void ExportMessage()
		{
			string logFile = "";

			if (this.ow(y))
			{
				logFile = this.th.ew() + ".dat";
			} // end of if-statement

			fZ output = new fZ(this.rt.Length > 0 ? this.rt : this.rv, this.ee(), false, logFile,
				this.uj.eV(), this);

			IQ digest = null;

			try
			{
				digest = new IQ("SHA1", output);
				int count;
				byte[] buffer = new byte[4096];
				while ((count = this.sa.ej(buffer)) > 0)
				{
					digest.M(buffer, 0, count);
				} // end of while-statement
				digest.ew();
			} // end of try
			catch (Exception ex)
			{
				string message = "Cannot calculate MIC: " + LM.XR(ex);
				throw (new LM(ex, 751, message));
			} // end of catch

			this.st = Lj.oB(digest.ey(), false);

			this.uh = output.XP();
			this.ui = this.uh;
			this.uj.oN(output.XS());
			this.uj.oZ(output.XD());
			this.uj.eI(output.XU());
			this.uj.ee(this.ui);
			this.uj.eo(this.uh);
		} // end of method ExportMessage

		/// <summary>
		/// tk and tl are parallel lists of custom field names and values. When name is in tk,
		/// 'name: value' is written and used[index] set so the final loop of
		/// BuildDispositionNotification skips it; false tells the caller to write its default.
		/// </summary>
		private bool AppendCustomField(string name, fS output, bool[] used)
		{
			int index = MelmeTro.SftpconnectorOps.AppGetTask.o(this.tk, name, 62, 16);
			bool found;

			if (index != -1)
			{
				output.XK(name + ": " + (string)this.tl.eA(index) + "\r\n");
				used[index] = true;
				found = true;
			}
			else
			{
				found = false;
			} // end of else-statement

			return (found);
		}

		/// <summary>
		/// Chooses the MIC algorithm from MDNMICAlgorithm (sp): 2 sha1, 3 md5, 5 sha-256, 6
		/// sha-384, 7 sha-512, 8 sha-224 and 4 none (''). Any other value first takes the partner's
		/// request, picked from tb by IK.G; failing that, 1 gives sha1 and all else ''. Example: sp
		/// = 1 with no Disposition-Notification-Options gives 'sha1', while sp = 0 gives ''.
		/// </summary>
		private string GetMicAlgorithm()
		{
			string requested;
			requested = null;

			if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.tb, "", 379, 294))
			{
				requested = IK.G(this.tb, null);
			} // end of if-statement

			string algorithm;

			if (this.sp == 3)
			{
				algorithm = "md5";
			}
			else if (this.sp == 2)
			{
				algorithm = "sha1";
			}
			else if (this.sp == 5)
			{
				algorithm = "sha-256";
			}
			else if (this.sp == 6)
			{
				algorithm = "sha-384";
			}
			else if (this.sp == 7)
			{
				algorithm = "sha-512";
			}
			else if (this.sp == 8)
			{
				algorithm = "sha-224";
			}
			else if (this.sp == 4)
			{
				algorithm = "";
			}
			else if (requested != null)
			{
				algorithm = requested;
			}
			else if (this.sp == 1)
			{
				algorithm = "sha1";
			}
			else
			{
				algorithm = "";
			} // end of default

			return (algorithm);
		}

		/// <summary>
		/// ReceiptSigningProtocol (sq) 1 forces a signed receipt and 2 an unsigned one; any other
		/// value signs only when the requested protocol ta contains pkcs7-signature. ta must not be
		/// null here.
		/// </summary>
		private string GetSignatureType()
		{
			var signed = 0;
			string type;
			if (LS.o(this.ta.ToLower(), "pkcs7-signature", 857, 789) != -1)
			{
				signed = 1;
			} // end of if-statement

			if (this.sq == 1)
			{
				type = "pkcs7-signature";
			}
			else if (this.sq == 2)
			{
				type = "";
			}
			else if (signed == 1)
			{
				type = "pkcs7-signature";
			}
			else
			{
				type = "";
			} // end of unsigned
			return (type);
		}

		/// <summary>
		/// errors is tr with the bits hidden by tq removed. Zero gives the success text plus any
		/// MDNWarning, exactly 32768 the no-data text, and otherwise each remaining bit adds its
		/// own line. Example: tr = 9 (decryption 1, authentication 8) with tq = 8 leaves 1, so only
		/// the decryption line appears. Bit 64 adds no line of its own.
		/// </summary>
		private string GetReportSummary()
		{
			long errors = this.tr & ~this.tq;
			string summary = "";

			string result;
			if (errors == 0)
			{
				summary = "The incoming message from " + this.oK() + " to " +
					this.oL() + " with Id " + this.t +
					" was received successfully. This is not a guarantee that the message has been processed by the receiving translator.\r\n";
				if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.tm, "", 1021, 928))
					summary = summary + "\r\nA warning has occurred: " + this.tm;
				result = summary;
			} // end of if-statement
			else if (errors == 32768)
			{
				result = "No EDI data has been processed.";
			}
			else
			{
				summary = "The incoming message from " + this.sx + " to " + this.sy + " with Id " + this.t +
					" was NOT processed successfully. The following error(s) have occurred:\r\n";
				if ((errors & 16) != 0)
				{
					summary = summary + "\r\nAn unsupported signature protocol was requested.";
				} // end of if-statement

				if ((errors & 32) != 0)
				{
					summary = summary + "\r\nUnsupported MIC algorithms were requested.";
				} // end of if-statement

				if ((errors & 1) != 0)
				{
					summary = summary + "\r\nThe message could not be decrypted.";
				} // end of if-statement

				if ((errors & 8) != 0)
				{
					summary = summary + "\r\nThe sender could not be authenticated.";
				} // end of if-statement

				if ((errors & 4) != 0)
				{
					summary = summary + "\r\nThe message integrity check failed.";
				} // end of if-statement

				if ((errors & 2) != 0)
				{
					summary = summary + "\r\nThe message could not be decompressed.";
				} // end of if-statement

				if ((errors & 128) != 0)
				{
					summary = (summary + "\r\nUnexpected processing error.");
				}

				summary = (summary + "\r\n");
				result = summary;
			} // end of else-statement

			return (result);
		}

		/// <summary>
		/// The mode prefix follows MDNSendingMode (sr) 0, 1 or 2 and stays empty for other values.
		/// After masking with tq, the first set bit in the order 16, 32, 1, 8, 4, 2, 64, 128 picks
		/// the disposition; 16 and 32 give 'failed', the rest 'processed/Error'. Example: sr = 0
		/// with bits 8 and 4 gives 'automatic-action/MDN-sent-automatically; processed/Error:
		/// authentication-failed'. A lone 32768 reaches the final branch.
		/// </summary>
		private string GetDispositionValue()
		{
			string mode = "";
			long errors;
			string value;

			if (this.sr == 0)
			{
				mode = mode + "automatic-action/MDN-sent-automatically; ";
			} // end of if-statement
			else if (this.sr == 1)
			{
				mode = mode + "manual-action/MDN-sent-automatically; ";
			} // end of if-statement
			else if (this.sr == 2)
			{
				mode = mode + "manual-action/MDN-sent-manually; ";
			} // end of else-statement

			errors = this.tr & ~this.tq;
			if ((errors == 0) && nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.tm, "", 951, 1002))
			{
				value = mode + "processed";
			} // end of no warning
			else if (errors == 0)
			{
				value = mode + "processed/Warning: " + this.tm;
			} // end of happy path, but with a warning
			else if ((errors & 16) != 0)
			{
				value = mode + "failed/Failure: unsupported format";
			} // end of if-statement
			else if ((errors & 32) != 0)
			{
				value = mode + "failed/Failure: unsupported MIC-algorithms";
			} // end of if-statement
			else if ((errors & 1) != 0)
			{
				value = mode + "processed/Error: decryption-failed";
			} // end of if-statement
			else if ((errors & 8) != 0)
			{
				value = mode + "processed/Error: authentication-failed";
			} // end of if-statement
			else if ((errors & 4) != 0)
			{
				value = mode + "processed/Error: integrity-check-failed";
			} // end of if-statement
			else if ((errors & 2) != 0)
			{
				value = mode + "processed/Error: decompression-failed";
			} // end of if-statement
			else if ((errors & 64) != 0)
			{
				value = mode + "processed/Error: insufficient-message-security";
			}
			else if ((errors & 128) != 0)
			{
				value = mode + "processed/Error: unexpected-processing-error";
			}
			else
			{
				value = mode + "processed/Error: unexpected-processing-error";
			} // end of else-statement

			string result = value;

			return (result);
		}

		/// <summary>
		/// Leaves the Received-Content-MIC field out when no MIC algorithm applies; otherwise it
		/// carries oG's text, which already ends with CRLF.
		/// </summary>
		private string GetReceivedContentMic()
		{
			string algorithm = this.GetMicAlgorithm();
			string result;

			if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(algorithm, "", 566, 619))
			{
				result = "";
			} // end of if-statement
			else if (nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.oG(), "", 123, 38))
			{
				result = "";
			}
			else
			{
				result = "Received-Content-MIC: " + this.oG();
			} // end of else-statement

			return (result);
		}

		protected internal string oK()
		{
			string result = this.sx;
			return (result);
		}

		protected internal string oL()
		{
			string result = this.sy;
			return (result);
		}

		/// <summary>
		/// Builds the machine-readable part of the receipt. Each standard field comes from the
		/// custom list when present there, otherwise from defaults: Reporting-UA from
		/// MDNReportingUA when non-empty, both recipient fields as 'rfc822;' with the encoded
		/// AS2-To name, the original message id, the disposition and the MIC. MDN-Gateway has no
		/// default. Custom fields not used above are appended last, in list order.
		/// </summary>
		private string BuildDispositionNotification()
		{
			fS output = new fS();
			bool[] used = new bool[this.tk.eA()];
			int index;

			for (index = 0; index < used.Length; index++)
			{
				used[index] = false;
			} // end of for-statement

			bool found;
			found = this.AppendCustomField("Reporting-UA", output, used);
			if (!found)
			{
				if (this.tn != null)
				{
					if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.tn, "", 743, 698))
					{
						output.XK("Reporting-UA: " + this.tn + "\r\n");
					} // end of if-statement
				} // end of if-statement
			} // end of if-statement

			this.AppendCustomField("MDN-Gateway", output, used);
			found = this.AppendCustomField("Original-Recipient", output, used);
			if (!found)
			{
				output.XK("Original-Recipient: rfc822;" + IK.eG(this.oL()) + "\r\n");
			} // end of if-statement

			found = this.AppendCustomField("Final-Recipient", output, used);
			if (!found)
			{
				output.XK("Final-Recipient: rfc822;" + IK.eG(this.oL()) + "\r\n");
			} // end of if-statement

			found = this.AppendCustomField("Original-Message-ID", output, used);
			if (!found)
			{
				output.XK("Original-Message-ID: " + this.t + "\r\n");
			} // end of if-statement

			found = this.AppendCustomField("Disposition", output, used);
			if (!found)
			{
				output.XK("Disposition: " + this.GetDispositionValue() + "\r\n");
			} // end of if-statement

			found = this.AppendCustomField("Received-Content-MIC", output, used);
			if (!found)
			{
				output.XK(this.GetReceivedContentMic());
			} // end of if-statement

			for (index = 0; index < used.Length; index++)
			{
				found = used[index];
				if (!found)
				{
					output.XK(this.tk.eA(index) + ": " + this.tl.eA(index) + "\r\n");
				} // end of if-statement
			} // end of for-statement

			string result = output.XD();

			return (result);
		}

		/// <summary>
		/// Builds the AS2 routing headers of the receipt, only when the AS2 header names are known.
		/// From and To are swapped relative to the request: the va header carries the request's
		/// receiver sy and vb its sender sx. The Message-ID uses rx, or what oH makes of '@' plus
		/// the sender while rx is unset.
		/// </summary>
		private string BuildHeaders()
		{
			string headers = "";
			if ((this.va != null) && (this.va.Length > 0))
			{
				headers = headers + this.va + ": " + IK.eG(this.sy) + "\r\n";
				headers = headers + this.vb + ": " + IK.eG(this.sx) + "\r\n";
				headers = headers + this.vc + ": " + this.sw + "\r\n";
				headers = headers + this.vd + ": " + ve + "\r\n";
				headers = headers + "Subject: " + this.um + "\r\n";
				headers = headers + "Content-Description: MIME Message\r\n";
				if (this.rx == null)
					this.oH("@" + this.sx);
				else
					this.oH(this.rx);
				headers = headers + "Message-ID: " + this.oV() + "\r\n";
			} // end of if-statement

			return (headers);
		}

		/// <summary>
		/// Builds the receipt ti. When fQ.I matches p against '@', its first character is dropped
		/// and the rest is the whole notification; otherwise BuildDispositionNotification is used
		/// with p appended. c is the readable text, defaulting to GetReportSummary, and X is extra
		/// header text, eD.pi when null. Both texts go into a multipart/report, signed when
		/// GetSignatureType asks for pkcs7-signature and a certificate is present.
		/// </summary>
		public void H(string X, string p, string c)
		{
			string notification;
			IL mime;

			if ((p != null) && fQ.I(p, "@", 886, 771))
			{
				p = Lj.eL(p, 1);
			}
			else
			{
				notification = this.BuildDispositionNotification();
				if ((p != null) && (p.Length > 0))
					notification = notification + p;
				p = notification;
			}

			if (c == null || (c.Length == 0))
			{
				c = this.GetReportSummary();
			} // end of if-statement

			if (X == null)
			{
				X = SFTPConnector10X.eD.pi;
			} // end of if-statement

			mime = new IL(null, this.px);
			mime.ot(true);
			mime.eD().ef(new IA("Content-Type: text/plain", Lj.XA(c)));
			mime.eD().ef(new IA("Content-Type: message/disposition-notification",
				Lj.XA(p)));
			mime.eR("MDNBoundary");
			mime.eC();

			string contentType;
			string signatureType;
			byte[] body;
			yA signer;
			contentType = "Content-Type: multipart/report; report-type=disposition-notification; " +
				"boundary=\"" + mime.ef() + "\"\r\n";

			signatureType = this.GetSignatureType();
			body = SFTPConnector10X.eD.pg;
			// Signing uses tu, or tv with SignWithSecondary, and the GetMicAlgorithm algorithm;
			// the signer then supplies the final content type and body.
			if (Lj.eC(signatureType, "pkcs7-signature") && this.HasCertificate())
			{
				signer = new yA(null, this.px);
				if (this.uz)
				{
					signer.eX("UseCryptoAPI=true");
				} // end of if-statement
				if (!this.uc)
				{
					signer.XC(this.tu);
				}
				else
				{
					signer.XC(this.tv);
				} // end of else-statement
				signer.XV(mime.ey());
				signer.Xf(contentType);
				signer.Xy(MelmeTro.AppOps.ListConnections.o(this.GetMicAlgorithm(), 1016, 968));
				signer.XN();

				contentType = ((yy)signer).jR();
				body = ((yy)signer).XZ();
			}
			else
			{
				body = mime.ey();
			} // end of else-statment

			// Header order in the receipt: AS2 routing headers, then the content type, then the
			// caller's extra headers X.
			X = this.BuildHeaders() + contentType + X;

			string mic = "";
			if (this.st != null && (this.st.Length > 0))
			{
				mic = Lj.Xf(this.st);
			} // end of if-statement

			// ti keeps the headers processed by IK.eP, the body, both texts and the MIC text
			// derived from st the same way oG does.
			this.ti = new IU(IK.eP(X), body, p,
				c, mic);

			// This check comes after ti was stored, so when LM 741 is thrown an unsigned receipt
			// is already in place.
			signatureType = this.GetSignatureType();
			if (Lj.eC(signatureType, "pkcs7-signature") && !this.HasCertificate())
			{
				string message = "The control has been configured to create a signed receipt, but a cert was not specified, or was not found.";
				throw (new LM(741, message));
			} // end of if-statement
		} // end of method MakeReceipt

		/// <summary>
		/// LM failures from ey go to S instead of propagating, so H still builds a receipt whose
		/// disposition reflects the tr bits. Failures in H also go to S, non-LM ones wrapped as LM
		/// 801, and eK on the eD view runs after both.
		/// </summary>
		public void oC()
		{
			try
			{
				this.ey();
			}
			catch (LM ex)
			{
				this.S(ex);
			}

			try
			{
				this.H("", "", "");
			}
			catch (Exception ex)
			{
				if (ex is LM)
					this.S(ex);
				else
					this.S(new LM(801, LM.XR(ex)));
			}

			((eD)this).eK();
		} // end of method ProcessRequest

		/// <summary>
		/// Looks up the InSitu directive for the current sender sx and receiver sy; vn must be set.
		/// </summary>
		protected internal XM ow()
		{
			return this.B(this.sx, this.sy);
		}

		internal XM B(string sender, string receiver)
		{
			XM directive = H(sender, receiver, true, this.vn, ref this.up);
			return (directive);
		}

		internal static XM H(string sender, string receiver, bool receiving, XK inSitu, ref string debug)
		{
			debug = debug + "[AS2Receiver, InSitu] Looking for InSitu File from " + sender +
				".\r\n";
			DirectoryInfo directory;
			directory = new DirectoryInfo(inSitu.ef());
			// Go through the directory and look for the latest directive file
			// that matches the sender and the receiver.
			FileInfo[] files;
			files = wD.o(directory, "*.xml", 320, 294);
			long latest = 0;
			int latestIndex = -1;
			XM latestDirective = null;

			int index;
			for (index = 0; index < files.Length; index++)
			{
				FileInfo file;
				file = files[index];
				try
				{
					debug = debug + "[AS2Receiver, InSitu] Examining file in " +
						"directory : " + VG.o(file, 412, 390) + "\r\n";
					XM directive = inSitu.et(VG.o(file, 454, 476));
					string fileFrom = receiving ? directive.I : directive.X;
					string fileTo = receiving ? directive.X : directive.I;
					debug = debug + "[AS2Receiver, InSitu] Looking for " +
						sender + "; this file from " + fileFrom + " to " + fileTo + ".\r\n";
					if ((LS.o(sender, fileFrom, 252, 176) > -1) && (LS.o(receiver, fileTo, 801, 877) > -1))
					{
						debug = debug + "[AS2Receiver, InSitu] Timestamp is " +
							VA.I(file, 858, 885).ToString("r", (IFormatProvider)MB.e(835, 895)) +
							".\r\n";
						DateTime modified = VA.I(file, 365, 322);
						long ticks;
						ticks = Uj.R(ref modified, 967, 954);
						// Strictly greater, so among files with equal timestamps the first one
						// listed wins.
						if (ticks > latest)
						{
							latest = ticks;
							latestIndex = index;
							latestDirective = directive;
						} // end of if-statement
					} // end of if-statement
				} // end of try
				catch (Exception ex)
				{
					debug = debug + "[AS2Receiver, InSitu] An InSitu error has occured. " +
						KD.L(ex, 912, 961) +
						"\r\n\r\nDebug info: \r\n" + inSitu.A;
				} // end of catch
			} // end of for-statement

			XM result;
			if (latestIndex == -1)
			{
				result = null;
			}
			else
			{
				FileInfo file = files[latestIndex];
				debug = debug + "[AS2Receiver, InSitu] Returning the file " +
					file.FullName + ".\r\n";
				File.Copy(file.FullName, inSitu.eB() + file.Name, true);
				File.Delete(file.FullName);
				result = latestDirective;
			} // end of else-statement

			return (result);
		}

		private void WriteTextFile(string path, string text)
		{
			this.WriteFile(path, Lj.XA(text));
		}

		/// <summary>
		/// FileMode.Create replaces an existing file of the same name.
		/// </summary>
		private void WriteFile(string path, byte[] data)
		{
			var fs = new FileStream(path, FileMode.Create);
			fs.Write(data, 0, data.Length);
			fs.Close();
		}

		/// <summary>
		/// A null item is never written. On success, an item whose R equals Xe.o is skipped; every
		/// other item is written, and on failure every non-null item is.
		/// </summary>
		private bool ShouldWrite(XI item, bool succeeded)
		{
			bool result;
			if (item == null)
			{
				result = false;
			}
			else if (succeeded && (item.R == Xe.o))
			{
				result = false;
			}
			else
			{
				result = true;
			} // end of else-statement
			return (result);
		}

		/// <summary>
		/// Opens a .uld log named after the route entry afy in the InSitu log directory, writes the
		/// request headers and two bytes from eD.pm, and wraps sa in an Xo as MakeSourceLog does,
		/// so the body is copied while read. vm.agm must be set.
		/// </summary>
		private void MakeInSituLog(bool ownsStream)
		{
			string directory = this.vn.eA();
			XH route = this.vm.agm;
			string path = directory + route.afy.afu + ".uld";
			var stream = new FileStream(path, FileMode.Create);
			byte[] headers = Lj.XA(this.ee());
			stream.Write(headers, 0, headers.Length);
			stream.Write(SFTPConnector10X.eD.pm, 0, 2);
			this.sa = new Xo(this.sa, stream, ownsStream);
		}

		/// <summary>
		/// Writes the InSitu files describing the parse outcome into the log directory vn.eA(). The
		/// failure message is kept in vo for the post-send status, and nothing is written when the
		/// directive has no route agm.
		/// </summary>
		private void ProcessAfterParse(LM failure)
		{
			string message = "";
			if (failure != null)
			{
				message = failure.XL();
				this.vo = message;
			} // end of if-statement

			this.up = this.up + "[AS2Receiver, InSitu] After-parse report. " +
				"Message: " + message + "\r\n";

			XH route = this.vm.agm;
			if (route == null)
			{
				return;
			}

			string directory = this.vn.eA();

			// The status entry is tested with succeeded forced to true, so it is skipped whenever
			// its R equals Xe.o, even after a failure.
			if (this.ShouldWrite(route.R, true))
			{
				string file = directory + route.R.afu + ".sts";
				this.WriteTextFile(file, "");
			} // end of status

			bool succeeded = (failure == null);
			// The first afx entry receives the payload as .uld: bytes held in uj are written to a
			// .wip file and passed with the .uld name to Lo.o; otherwise the stored payload file,
			// joined to rv, is passed instead.
			if (this.ShouldWrite((XX)Kj.R(route.afx, 0, 593, 551), succeeded))
			{
				string file = directory + ((XX)Kj.R(route.afx, 0, 376, 270)).afu + ".uld";
				string work = directory + ((XX)Kj.R(route.afx, 0, 854, 800)).afu + ".wip";
				if (this.uj != null)
				{
					byte[] payload = this.uj.eK();
					if (payload != null && payload.Length > 0)
					{
						this.WriteFile(work, this.uj.eK());
						Lo.o(work, file, 869, 815);
					}
					else if (this.uj.eC().Length > 0)
					{
						Lo.o(MC.R(this.rv, this.uj.eC(), 823, 800), file, 1007, 933);
					}
				}
			} // end of inbound data file

			// Attachments are written only when afx has one entry per attachment beyond the
			// payload: with 3 entries vj must hold 2 parts, and entry i takes part i - 1.
			if ((IQ.o(route.afx, 438, 490) > 1) && (this.vj.eD().eA() == IQ.o(route.afx, 368, 300) - 1))
			{
				int index;
				for (index = 1; index < IQ.o(route.afx, 399, 467); index++)
				{
					XX attachment = (XX)Kj.R(route.afx, index, 266, 380);
					if (this.ShouldWrite(attachment, succeeded))
					{
						string file = directory + attachment.afu + ".uld";
						Lo.o(((IB)this.vj.eD().eA(index - 1)).eU(), file, 139, 193);
					} // end of if-statement
				} // end of for-statement
			} // end of multipart

			if (this.ShouldWrite(route.o, succeeded))
			{
				// Step status files exist only for steps that happened: decryption when an
				// encryption type was recorded (_P while tr bit 1 is clear), signature when a
				// signature type was recorded (bits 4 and 8, mask 12), decompression when ss is
				// non-zero (bit 2). An _N file carries the failure message.
				if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.uf, "", 131, 222))
				{
					bool flag = (this.tr & 1) == 0;
					string file = directory + route.o.afu + (flag ? "_P" : "_N") + ".sts";
					this.WriteTextFile(file, flag ? "" : message);
				} // end of if-statement
			} // end of decryption status

			if (this.ShouldWrite(route.e, succeeded))
			{
				if (!nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ug, "", 324, 281))
				{
					bool flag = (this.tr & 12) == 0;
					string file = directory + route.e.afu + (flag ? "_P" : "_N") + ".sts";
					this.WriteTextFile(file, flag ? "" : message);
				} // end of if-statement
			} // end of signature status

			if (this.ShouldWrite(route.I, succeeded))
			{
				if (this.ss != 0)
				{
					bool flag = (this.tr & 2) == 0;
					string file = directory + route.I.afu + (flag ? "_P" : "_N") + ".sts";
					this.WriteTextFile(file, flag ? "" : message);
				} // end of if-statement
			} // end of decompression status

			// Each expected name in agi is compared with what arrived, position 0 against ui and
			// later positions against vj part names, after trimming quotes and spaces, so
			// '"po.edi"' matches 'po.edi'. A mismatch writes an _N file naming both.
			int position;
			for (position = 0; position < route.afz.Count; position++)
			{
				XI expected = (XI)Kj.R(route.afz, position, 292, 338);
				if (this.ShouldWrite(expected, succeeded))
				{
					string expectedName = (string)Kj.R(this.vm.agi, position, 426, 476);
					string receivedName;
					char[] trimChars = new char[2];
					trimChars[0] = '"';
					trimChars[1] = ' ';
					if (position == 0)
					{
						receivedName = Ko.e(this.ui, 433, 479).Trim(trimChars);
					}
					else
					{
						receivedName = ((IB)this.vj.eD().eA(position - 1)).eH().Trim(trimChars);
					} // end of else-statement
					bool flag = expectedName.Equals(receivedName);
					string file = directory + expected.afu +
						(flag ? "_P" : "_N") + ".sts";
					this.WriteTextFile(file, flag ? "" :
						"Expected " + expectedName + "; received " + receivedName);
				} // end of if-statement
			} // end of ids compare
		} // end of ProcessAfterParseErrors

		/// <summary>
		/// Compares the directive's expectations with the received message: encryption (agd),
		/// signature (agc), compression (agb), a requested MDN (age), a requested signed MDN (agf)
		/// and, for AS2 directives, a synchronous MDN (agg) or, when asynchronous, an https URL
		/// (agh). Every mismatch is appended to vo rather than stopping at the first, and file
		/// names are then compared as in ProcessAfterParse. N must not be null when an asynchronous
		/// MDN is expected.
		/// </summary>
		private bool CheckInSituExpectations()
		{
			bool matches = true;
			if (this.vm.agd != !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.uf, "", 648, 725))
			{
				matches = false;
				this.vo = this.vo + "\r\nEncryption mismatch. Expected: " +
					this.vm.agd + "; Received: " + !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.uf, "", 267, 342);
			} // end of if-statement

			if (this.vm.agc != !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ug, "", 66, 31))
			{
				matches = false;
				this.vo = this.vo + "\r\nSignature mismatch. Expected: " +
					this.vm.agc + "; Received: " + !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ug, "", 935, 1018);
			} // end of if-statement

			if (this.vm.agb != (this.ss == 1))
			{
				matches = false;
				this.vo = this.vo +
					"\r\nCompression mismatch. Expected: " + this.vm.agb +
					"; Received: " + (this.ss == 1);
			} // end of if-statement

			if (this.vm.age != !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 300, 369))
			{
				matches = false;
				this.vo = this.vo +
					"\r\nMDN request mismatch. Expected: " + this.vm.age +
					"; Received: " + !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.Q, "", 1004, 945);
			} // end of if-statement

			if (this.vm.agf != !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ta, "", 899, 990))
			{
				matches = false;
				this.vo = this.vo +
					"\r\nMDN signature request mismatch. Expected: " +
					this.vm.agf + "; Received: " + !nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.ta, "", 326, 283);
			} // end of if-statement

			if (nsoftware.Sys.Internal.Public.CSystemException.R(this.vm.M, "AS2", 136, 254))
			{
				if (this.vm.agg != nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 602, 519))
				{
					matches = false;
					this.vo = this.vo +
						"\r\nMDN sync request mismatch. Expected: " + this.vm.agg +
						"; Received: " + nsoftware.Sys.Internal.Public.SMIMECryptProv.e(this.N, "", 88, 5);
				} // end of if-statement

				if (!this.vm.agg)
				{
					if (this.vm.agh != (LS.o(this.N.ToLower(), "https", 39, 107) != -1))
					{
						matches = false;
						this.vo = this.vo +
							"\r\nMDN async SSL request mismatch. Expected: " + this.vm.agh +
							"; Received: " + this.N;
					} // end of if-statement
				} // end of async tests.
			} // end of MDN tests for AS2.

			if (this.vm.agm != null &&
				IQ.o(this.vm.agm.afz, 404, 456) > 0)
			{
				int index;
				for (index = 0; index < this.vm.agi.Count; index++)
				{
					string expectedName = (string)Kj.R(this.vm.agi, index, 808, 862);
					string receivedName;
					char[] trimChars = new char[2];
					trimChars[0] = '"';
					trimChars[1] = ' ';
					if (index == 0)
					{
						receivedName = Ko.e(this.ui, 1011, 925).Trim(trimChars);
					}
					else
					{
						receivedName = ((IB)this.vj.eD().eA(index - 1)).eH().Trim(trimChars);
					} // end of else-statement
					if (!expectedName.Equals(receivedName))
					{
						matches = false;
						this.vo = this.vo + "\r\nExpected " + expectedName +
							"; received " + receivedName;
					} // end of if-statement
				} // end of for-statement
			} // end of InSitu file names

			bool result;
			result = matches;
			return (result);
		}

		/// <summary>
		/// Writes the InSitu files describing the send. Receiving passes only when tr is 0 and the
		/// directive expectations match; expectations are not checked once an error bit is set. The
		/// route status, the receipt log afw (headers, CRLF, body) and each afv attachment (body
		/// only) follow the ShouldWrite skip rule, and ti must exist when afw or afv are present.
		/// The overall status ago is _P only when receiving and sending both passed, else it says
		/// which side failed.
		/// </summary>
		protected void ee(LM failure)
		{
			bool succeeded = (failure == null);
			string message = succeeded ? "" : failure.XL();
			bool received = (this.tr == 0);
			if (received)
			{
				received = this.CheckInSituExpectations();
			} // end of if-statement
			string directory;
			directory = this.vn.eA();
			Xj route = this.vm.agl;
			XI status = this.vm.ago;

			if (route != null)
			{
				string file;

				if (route.R != null)
				{
					if (!((route.R.R == Xe.o) && (failure == null)))
					{
						file = directory + route.R.afu + (succeeded ? "_P" : "_N") + ".sts";
						this.WriteTextFile(file, succeeded ? "" : message);
					} // end of status file
				} // end of status write

				if (route.afw != null)
				{
					if (!((((XI)route.afw).R == Xe.o) && (failure == null)))
					{
						file = directory + route.afw.afu + ".uld";
						var stream = new FileStream(file, FileMode.Create);
						byte[] data = Lj.XA(this.ti.eK() + "\r\n");
						stream.Write(data, 0, data.Length);
						data = this.ti.eL();
						stream.Write(data, 0, data.Length);
						stream.Close();
					} // end of if-statement
				} // end of message log

				if (route.afv != null)
				{
					int index;

					for (index = 0; index < IQ.o(route.afv, 98, 62); index++)
					{
						XX attachment = (XX)Kj.R(route.afv, index, 158, 232);
						if (!((((XI)attachment).R == Xe.o) && (failure == null)))
						{
							file = directory + attachment.afu + ".uld";
							this.WriteFile(file, this.ti.eL());
						} // end of if-statement
					} // end of for-statement
				} // end of attachments
			} // end of route != null

			if (status != null)
			{
				bool passed = succeeded && received;
				string details = "";
				if (!passed)
				{
					if (!received)
					{
						details = details + "Receive failed: " + this.vo + "\r\n";
					} // end of if-statement

					if (!succeeded)
					{
						details = details + "Send MDN failed: " + message + "\r\n";
					} // end of if-statement
				} // end of if-statement

				string statusFile = directory + status.afu + (passed ? "_P" : "_N") + ".sts";
				this.WriteTextFile(statusFile, passed ? "" : details);
			} // end of status
		} // end of ProcessAfterSend

		/// <summary>
		/// Sets the lowercase log option names that ow looks for, the lock object that keeps unique
		/// file naming to one request at a time, and ve, the value BuildHeaders writes with the vd
		/// header.
		/// </summary>
		static Io()
		{
			sh = new System.Object();
			sj = "all";
			sk = "status";
			sl = "errors";
			sm = "request";
			y = "payload";
			sn = "mdn";
			ve = "multiple-attachments";
		}
	}
}
