/*
 * Serves the getTransactionLogs.rsb operation. The constructor registers the operation's input and
 * output description, its allowed method and an account restriction, and Exec handles each
 * request. Exec first answers with status 403, and stops, when the referer form value is empty or
 * does not match the host value. Otherwise it sets X-Frame-Options to SAMEORIGIN and runs a
 * post-only child page whose callback calls portGetTransactionDetails with the live context. Both
 * the referer check and the header run only when a wrapper is available and the validity depth is
 * at most 1.
 */
#pragma warning disable 1591

namespace MelmeTro.api {
	using System;
	
	using System.IO;
	using System.Web;
	using System.Web.Security;
	using System.Security;
	using System.Security.Principal;
	using System.Security.Cryptography;
	
	using System.Net.Mail;
	using System.Drawing.Imaging;
	using System.Resources;
	
	using MelmeTro;
	using QuadeRix;
	using Microsoft.Win32;

	/// <summary>
	/// getTransactionLogs_rsb: Retrieves the transaction details of the application.
	/// </summary>
	internal sealed class getTransactionLogs_rsb: HelpPageBase, IKeywordResolver
	{
		public getTransactionLogs_rsb(): base(null, null, null, "*")
		{			
			{
				OperationInfo _defObj = new OperationInfo("getTransactionLogs.rsb");
				_defObj.SetDefaultValidate(true);
				// The description marks PortId, MessageId and Direction as required, limits
				// Direction to Send or Receive, and makes IncludeContent default to False.
				_defObj.Connect("<rsb:info title=\"GetTransactionLogs\" description=\"Retrieves the transaction details of the application.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n<input name=\"MessageId\" description=\"The message Id.\" required=\"True\" />\n<input name=\"Direction\" description=\"The direction of the transaction.\" values=\"Send,Receive\" required=\"True\" />\n<input name=\"Type\" description=\"The type of the log file.\" required=\"False\" />\n<input name=\"IncludeContent\" description=\"Whether to return the content of the log file.\" default=\"False\" values=\"True,False\" required=\"False\" />\n<output name=\"TimeCreated\" description=\"The time the log file was created.\"/>\n<output name=\"Type\" description=\"The type of the log file.\"/>\n<output name=\"File\" description=\"The name of the log file.\"/>\n<output name=\"Path\" description=\"The path of the log file.\"/>\n<output name=\"Content\" description=\"The Base64 encoded content of the log file.\"/>\n</rsb:info>");
				_defObj.SetMethods("post");
				D(_defObj);
			
			}
			{
				RestrictKeyword vo_accounts = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
				S(vo_accounts);
			}

		}
		
		protected internal override void Exec (ScriptContext ctxi)
		{
				IFileAccessor vo_api_fileApi = ContextFactory.CreateWrapper();
				if(vo_api_fileApi != null && ctxi.Format.Validity.Depth() <= 1)
				{
					IFileInfoReader vo_objRequest = vo_api_fileApi.CreateRequest();
					if(vo_objRequest != null)
					{
						string vs_referer = vo_objRequest.GetFormValue("referer");
						string vs_host = vo_objRequest.GetFormValue("host");
						if (RsbUtilities.IsNullOrEmpty(vs_referer) || !RsbUtilities.IsRefererFromHost(vs_referer, vs_host))
						{
							IDirectoryWriter vo_objResponse = vo_api_fileApi.CreateResponse();
							if(vo_objResponse != null)
							{
								vo_objResponse.SetStatusCode2(403);
							}
							// Returning here skips both the frame header and the details call. If
							// no response object could be made, the request is still dropped, just
							// without the 403 status.
							return;
						}
					}
				}
				IFileAccessor vo_api_fileApi2 = ContextFactory.CreateWrapper();
				if(vo_api_fileApi2 != null && ctxi.Format.Validity.Depth() <= 1)
				{
					IDirectoryWriter vo_objResponse = vo_api_fileApi2.CreateResponse();
					vo_objResponse.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
				// Before ApplyContext hands it ctxi, the child page is given this page's b() and
				// I() values, the same I() and b() that the inner call also receives.
				HelpPageBase objRSB = new HelpPageBase("post", null, null, "*", new ItemCallback((ScriptContext context) => {
					RSBCallKeyWord action_0 = new RSBCallKeyWord("portGetTransactionDetails", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null);
					 RSBCallKeyWord.Execute(action_0, context);
				}), null, null);
				objRSB.v(b());
				objRSB.L(I());
				HelpPageBase.ApplyContext(objRSB, ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase _ret=this;
			return _ret;
		}
		
		public void ExecRSB (ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
	
}
