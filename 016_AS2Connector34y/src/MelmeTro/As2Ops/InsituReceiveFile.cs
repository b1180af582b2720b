/*
 * Receives an AS2 post or HEAD request for an in-situ test. It returns early unless the request
 * method check matches "post" or "head". It then reads the AS2_FROM and AS2_TO values from the
 * request and finds the matching InSituTestCase, first in the request directory and then in the
 * archive directory. The test case's directories are set, and it is handed to ReceiveFile.Receive,
 * with the status directory passed as the incoming directory.
 */
namespace MelmeTro.As2Ops
{
	using System;
	using System.Web;
	using System.Web.Security;
	using System.Security.Principal;
	using System.Security.Cryptography.X509Certificates;
	using MelmeTro.As2profileOps;


	public class InsituReceiveFile : InsituOpsBase, RSBOperation
	{

		public InsituReceiveFile() : base("InsituReceiveFile.java") { }


		public String Info()
		{
			return InfoInner();
		}


		public void Exec(RSBContext ctx)
		{
			ExecSafe(ctx);
		}


		/// <summary>
		/// Every error, including a missing test case, is logged rather than thrown. The finally
		/// block closes the log on every path, including the early return for other request
		/// methods.
		/// </summary>
		public override void ExecInner()
		{
			try
			{
				HttpRequest req = AS2Connector32g.Ne.dr(context);
				if (!(As2Info.B(nsoftware.Sys.Internal.Public.CSystemCrypto.B(AS2Connector32g.oI.u(req, 544, 525), 859, 794), "post", 555, 590) || As2Info.B(nsoftware.Sys.Internal.Public.CSystemCrypto.B(AS2Connector32g.oI.u(req, 133, 168), 274, 339), "head", 935, 962)))
				{
					return;
				}
				String as2From = (nsoftware.Sys.Internal.Public.SystemNTLM.B(AS2Connector32g.MW.B(req, 915, 1005), Util.AS2_FROM, 541, 539));
				String as2To = (nsoftware.Sys.Internal.Public.SystemNTLM.B(AS2Connector32g.MW.B(req, 237, 147), Util.AS2_TO, 971, 973));

				Log("Post to: " + as2To);
				Log("Post from: " + as2From);

				// The request directory is searched first, so a test case still pending there wins
				// over an archived one.
				InSituTestCase testCase = InSituTestCase.FindInSituFileFromTpInternal(context, as2From, as2To, true, this, GetRequestDir());
				if (testCase == null)
				{
					testCase = InSituTestCase.FindInSituFileFromTpInternal(context, as2From, as2To, true, this, GetArchiveDir());
				}

				if (testCase == null)
				{
					throw new Exception("Test case not found for partner " + as2From);
				}

				testCase.SetArchiveDir(GetArchiveDir());
				testCase.SetLog_dir(GetLogDir());
				testCase.SetPayloadDir(GetPayloadDir());
				testCase.SetStatusDir(GetStatusDir());
				testCase.SetTestRequestDir(GetRequestDir());
				ReceiveFile recv = new ReceiveFile();
				recv.SetLog(this);
				// The test case receives the receiver's events, and selfInfo and partnerInfo are
				// built from it rather than from context inputs as in ReceiveFile.Exec.
				recv.SetAs2Events(testCase);
				AS2Connector32g.NN selfInfo = new AS2Connector32g.NN(context, testCase);
				As2Info partnerInfo = new As2Info(testCase);
				LicenseInfo licenseInfo = new LicenseInfo(context);
				AS2Connector32g.NY localSettings = new AS2Connector32g.NY(context);

				Log("Partner's organization: " + partnerInfo.dq());
				Log("Partner's encryption cert: " + partnerInfo.GetEncryptCert());
				Log("Partner's signer cert: " + partnerInfo.GetSignCert());
				Log("Partner's alternate cert: " + partnerInfo.GetAlternateCert());

				Log("About to process.");
				Log("Parsing Request...");
				recv.Receive(context, selfInfo, partnerInfo, licenseInfo, localSettings, GetStatusDir());
			}
			catch (Exception ex)
			{
				Log(ex);
			}
			finally
			{
				Log("Receive finished.\r\n===================================================================================");
				CloseLog();
			}
		}
	}
}
