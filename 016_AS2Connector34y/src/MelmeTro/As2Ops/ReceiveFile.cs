/*
 * Receives one AS2 message over HTTP and answers it. Exec builds self, partner, license and
 * local-setting objects from the context inputs, then calls Receive. Receive builds a decoder and
 * runs it between the OnBeforeParse and OnAfterParse hooks. In its finally block Receive writes
 * logs, finishes the reply through the decoder, pushes output items and calls OnAfterMDN. The
 * errorCode field carries an InEDIException's code into the exception that Exec throws.
 */
namespace MelmeTro.As2Ops
{
	using System;
	using System.IO;
	using System.Web;
	using System.Web.Security;
	using System.Security.Principal;
	using System.Security.Cryptography.X509Certificates;
	using MelmeTro.As2profileOps;


	public class ReceiveFile : As2Base, RSBOperation
	{
		public String Info()
		{
			return ("<rsb:info desc='Receive file from a partner'>" + Util.NS + "<input name='selffeed' desc='The self infomation feed.' required='true'/><input name='partnerfeed' desc='The trading partner feed.' required='true'/><input name='localsettingsfeed' desc='The local settings feed.' /><input name='mailfeed' desc='The send mail feed.' /><output name='as2from' desc='The sender of the transmission.' /><output name='file' desc='The file being received.' /><output name='messageid' desc='The message id of the transmission.' /><output name='encodedmessageid' desc='The encoded message id of the transmission.' /></rsb:info>");
		}


		public void Exec(RSBContext ctx)
		{
			// The license is read first and passed into Receive, which uses it for the https check
			// and for the paid-only Ne.M calls.
			LicenseInfo licenseInfo = new LicenseInfo(ctx);

			context = ctx;
			try
			{
				AS2Connector32g.NN selfInfo = new AS2Connector32g.NN(ctx);
				As2Info partnerInfo = null;
				try
				{
					partnerInfo = new As2Info(ctx);
				}
				catch (RSBException ex)
				{
					// Only an RSBException from the partner lookup is rewritten like this; the new
					// error then reaches the outer catch, which wraps it again with errorCode.
					throw new AS2Connector32g.kB("The incoming request did not match a configured trading partner profile. " + "[AS2-From: " + ctx.GetInput("as2from") + "] [AS2-To: " + ctx.GetInput("as2to") + " (primary profile: " + selfInfo.IB() + ")] Please check to make sure that the AS2 Identifiers that have been exchanged are correct. AS2 Identifiers are case-sensitive.");
				}
				AS2Connector32g.NY localSettings = new AS2Connector32g.NY(ctx);
				
				Receive(context, selfInfo, partnerInfo, licenseInfo, localSettings);
			}
			catch (Exception ex)
			{
				String errorStr = "[ReceiveFile] ReceiveFile Failed: " + AS2Connector32g.ku.II(ex);
				// errorCode holds what Receive stored when the failure was an InEDIException, and
				// its earlier value otherwise.
				throw Util.CreateException(AS2Connector32g.ku.IC(errorCode), errorStr);
			}
		}
		
		
		/// <summary>
		/// InsituReceiveFile calls the six-argument form directly with its status directory; this
		/// form passes an empty incomingDir.
		/// </summary>
		internal void Receive(RSBContext ctx, AS2Connector32g.NN selfInfo, As2Info partnerInfo, LicenseInfo licenseInfo, AS2Connector32g.NY localSettings)
		{
			Receive(ctx, selfInfo, partnerInfo, licenseInfo, localSettings, "");
		}
		
		
		internal void Receive(RSBContext ctx, AS2Connector32g.NN selfInfo, As2Info partnerInfo, LicenseInfo licenseInfo, AS2Connector32g.NY localSettings, String incomingDir)
		{
			AS2Connector32g.qq decoder = null;
			String payloadData = "";
			String messageId = "";
			HttpRequest httpRequest = AS2Connector32g.Ne.dr(ctx);
			HttpResponse httpResponse = AS2Connector32g.Ne.dq(ctx);
			// Whether the request is HEAD is decided once and steers every later branch. A HEAD
			// request gets a bare decoder, no parse hooks and a 400 reply on error; other methods
			// get the full receiver, the hooks and the reply steps in finally.
			bool isHeadRequest = As2Info.B(nsoftware.Sys.Internal.Public.CSystemCrypto.B(AS2Connector32g.jZ.G(AS2Connector32g.oI.u(httpRequest, 133, 168), 274, 346), 935, 998), "head", 915, 1014);
			try
			{
				// Unlicensed callers are rejected only when the check against "https" matches;
				// with a paid version above 0 this passes for any request.
				if (!(licenseInfo.GetPaidVersion() > LicenseInfo.UNPAID_VERSION || !As2Info.B(nsoftware.Sys.Internal.Public.CSystemCrypto.B(AS2Connector32g.Mu.o(nsoftware.Sys.Internal.Public.NSSystemException.u(httpRequest, 525, 628), 487, 495), 566, 631), "https", 933, 960)))
				{
					throw Util.CreateException("ReceiveFile", "This partner uses SSL, which is a paid feature. Please purchase a license in order to send files to this partner.");
				}

				if (isHeadRequest)
				{
					// currently, we're only build a receiver for receiving post data and responding with acks
					decoder = new AS2Connector32g.qq();
				}
				else
				{
					decoder = EdiHelper.BuildReceiver(ctx, selfInfo, partnerInfo, licenseInfo, localSettings);
				}

				// Duplicate detection and warnings on MDN failure are switched on before the
				// decoder runs.
				decoder.dk("DetectDuplicates=True");
				decoder.dk("WarnOnMDNFailure=True");
				if (incomingDir != null && !(AS2Connector32g.eC.B(incomingDir, 416, 433) <= 0))
				{
					decoder.dj(incomingDir);
				}
				if (!(AS2Connector32g.ku.Iu(partnerInfo.GetDirRestart())))
				{
					decoder.dY(partnerInfo.GetDirRestart());
				}
				decoder.IH();
				String incomingFile = decoder.dM();
				messageId = decoder.de();
				// CheckInfos uses the message id and incoming file read from the decoder after
				// IH(), so a rejected message fails before OnBeforeParse.
				EdiHelper.CheckInfos(this, selfInfo, partnerInfo, licenseInfo, messageId, incomingFile);
				if (!isHeadRequest)
				{
					OnBeforeParse(decoder, payloadData);
				}
				if (isHeadRequest)
				{
					decoder.II();
				}
				else
				{
					decoder.Id();
				}

				if (AS2Connector32g.ku.Iu(payloadData))
				{
					// Only a paid license with a partner gets this Ne.M call; the catch block
					// makes a similar call with other partner settings after a failure.
					if (!(licenseInfo == null || partnerInfo == null || !(licenseInfo.GetPaidVersion() > LicenseInfo.UNPAID_VERSION)))
					{
						AS2Connector32g.Ne.M(partnerInfo.IY(), partnerInfo.Ir(), decoder, AS2Connector32g.ku.uF(ctx, decoder.dk("FileName")), partnerInfo);
					}
				}
			} catch (Exception ex) {
				// On failure, the code of an InEDIException is kept for Exec. A status file next
				// to decoder.dA() is written only for partners without a test case. The error goes
				// to the log service or to this operation's log, depending on the ku.Iu check of
				// partnerInfo.dq().
				if (ex is nsoftware.InEDI.InEDIException)
				{
					errorCode = ((nsoftware.InEDI.InEDIException)ex).dM();
				}
				try
				{
					if (!((partnerInfo.GetTc() != null) || decoder == null || (AS2Connector32g.ku.Iu(decoder.dA()))))
					{
						AS2Connector32g.Ne.N(ctx, decoder.dA() + ".sts", AS2Connector32g.ku.II(ex), true);
					}
				}
				catch (Exception ex2) { }
				String errMsg = "";
				if (!((AS2Connector32g.ku.Iu(partnerInfo.dq()))))
				{
					errMsg = "[ReceiveFile - " + partnerInfo.dq() + "] Error: " + AS2Connector32g.ku.II(ex);
					if ((localSettings.Io()))
					{
						errMsg += "\r\n" + AS2Connector32g.ku.IH(ex);
					}
					((RSBLogService)ctx.GetService("log.service")).LogError(errMsg);
				}
				else
				{
					errMsg = "[ReceiveFile] ReceiveFile Failed: " + AS2Connector32g.ku.II(ex);
					Log(errMsg);
				}
				// A HEAD caller gets a 400 reply here. For other methods, errMsg is carried
				// forward as payloadData, so the finally block hands it to decoder.Bd with
				// ProcessingError set.
				if (isHeadRequest)
				{
					try
					{
						AS2Connector32g.jG.u(httpResponse, 400, 77, 38);
						AS2Connector32g.Bd.C(httpResponse, AS2Connector32g.ku.II(ex), 380, 380);
						AS2Connector32g.eG.j(httpResponse, 598, 527);
					}
					catch (IOException ioe)
					{
						// ignore I/O exceptions; custom clients may not read the full HTTP response stream
					}
				}
				else
				{
					if (!(decoder == null))
					{
						decoder.dk("ProcessingError=true");
					}
					payloadData = errMsg;
				}

				if (licenseInfo.GetPaidVersion() > LicenseInfo.UNPAID_VERSION)
				{
					try
					{
						AS2Connector32g.Ne.M(partnerInfo.Iq(), partnerInfo.IF(), decoder, AS2Connector32g.ku.uF(ctx, decoder.dk("FileName")), partnerInfo);
					}
					catch (Exception enoex)
					{
						// no-op silent error as this is a non-essential (utility) function
					}
				}
				
				// Rethrown only after the reply handling above, so Exec can wrap it.
				throw ex;
			}
			finally
			{
				// OnAfterParse runs for non-HEAD requests even after a failure; in that case it
				// receives errMsg as payloadData.
				if (!(isHeadRequest))
				{
					OnAfterParse(decoder, payloadData);
				}
				
				// Filename and attachment logs are written only for ordinary partners; in-situ
				// test cases, where GetTc() is set, skip them.
				if (!(decoder == null || partnerInfo.GetTc() != null))
				{
					Util.CreateFilenameLog(ctx, decoder.dk(), decoder.dF());
					for (int i=0; i < decoder.dY(); ++i)
					{
						Util.CreateAttachmentLog(ctx, decoder.dk(), decoder.@do(i));
					}
				}

				String stsStr = "";
				if (!(isHeadRequest))
				{
					try
					{
						if (!(decoder == null))
						{
							decoder.Bd("", "", payloadData);
							httpResponse = AS2Connector32g.Ne.dq(ctx);
							
							decoder.Io();
							// The partner's AsyncMDNTimeout is applied only when decoder.IC()
							// fails the ku.Iu check.
							if (!(AS2Connector32g.ku.Iu(decoder.IC())))
							{
								decoder.dk("AsyncMDNTimeout="+partnerInfo.GetAsyncMDNTimeout());
							}
	
							decoder.IW();
						}
					}
					catch (Exception ex)
					{
						try
						{
							if (!((partnerInfo.GetTc() != null) || decoder == null || (AS2Connector32g.ku.Iu(decoder.dA()))))
							{
								AS2Connector32g.Ne.N(ctx, decoder.dA() + ".sts", AS2Connector32g.ku.II(ex), true);
							}
						}
						catch (Exception ie)
						{
							// no-op; if we're here, we're in an exception handler, and this operation is no essential
						}
						
						stsStr = "";
						// fcs records the ku.Iu check on payloadData. When it holds, the failure
						// is logged as a warning and not rethrown; otherwise it is logged as an
						// error and rethrown.
						bool fcs = AS2Connector32g.ku.Iu(payloadData);
						if (!((AS2Connector32g.ku.Iu(partnerInfo.dq()))))
						{
							stsStr = "[ReceiveFile - " + partnerInfo.dq() + "] " + (fcs ? "Warning" : "Error") + ": " + AS2Connector32g.ku.II(ex);
							if ((localSettings.Io()))
							{
								stsStr += "\r\n" + AS2Connector32g.ku.IH(ex);
							}
							if ((fcs))
							{
								((RSBLogService)ctx.GetService("log.service")).Log("warning", stsStr);
							}
							else
							{
								((RSBLogService)ctx.GetService("log.service")).LogError(stsStr);
							}
							String sender = "unknown";
							try
							{
								sender = decoder.dS();
							}
							catch (Exception ignore)
							{
								// no op; no essential
							}
						}
						else
						{
							stsStr = "[ReceiveFile] ReceiveFile Failed: " + AS2Connector32g.ku.II(ex);
							if (fcs)
							{
								((RSBLogService)ctx.GetService("log.service")).Log("warning", stsStr);
							}
							else
							{
								Log(stsStr);
							}
						}
						
						// The 400 reply is sent only when a response object exists and
						// decoder.IC() passes the ku.Iu check.
						if (!(httpResponse == null || !AS2Connector32g.ku.Iu(decoder.IC())))
						{
							try
							{
								AS2Connector32g.jG.u(httpResponse, 400, 1018, 913);
								AS2Connector32g.Bd.C(httpResponse, stsStr, 780, 780);
								AS2Connector32g.eG.j(httpResponse, 833, 792);
							} catch (IOException ioe) {
								// ignore I/O exceptions; custom clients may not read the full HTTP response stream
							}
						}
						
						if (!(fcs))
						{
							throw ex; // need to propogate the error to the application level (if prompted to do so)
						}
					}
					finally
					{
						// Output fields are pushed as one item whenever a decoder exists, whether
						// or not the reply steps failed.
						if (!(decoder == null))
						{
							ctx.SetOutput("as2from", decoder.dM());
							ctx.SetOutput("file", decoder.dF());
							ctx.SetOutput("messageid", decoder.dZ());
							ctx.SetOutput("encodedmessageid", decoder.dk("EncodedMessageId"));
							ctx.PushItem();
						}
					}
				}
				
				if (!(isHeadRequest))
				{
					// OnAfterMDN runs only if the reply block did not rethrow, and then receives
					// stsStr, which stays empty when that block succeeded.
					OnAfterMDN(decoder, stsStr, payloadData);
				}
			}
		}
	}
}
