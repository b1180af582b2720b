/*
 * Turns a send outcome, passed in as form inputs, into one pushed item carrying a result, a
 * message or exception fields, and a message id. Exec runs the same referer and frame-header
 * checks as the other operation pages, then includes English.rst so that the lang entries can be
 * referenced. A result of 3 builds an error item: its ex fields start from generic values and are
 * then overridden by code-specific ones. Other results map to sending, sent, pending, MDN warning
 * or pass-through text. Fields are gathered under the push prefix and emitted together by
 * PushItem.
 */
#pragma warning disable 1591

namespace MelmeTro.src {
	using System.Data;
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
	/// getSendResult_rsb: Get error detail.
	/// </summary>
	internal sealed class getSendResult_rsb: HelpPageBase, IKeywordResolver
	{
		public getSendResult_rsb(): base(null, null, null, "*")
		{			
			{
				OperationInfo _defObj = new OperationInfo("getSendResult.rsb");
				_defObj.SetDefaultValidate(true);
				_defObj.Connect("<rsb:info title=\"Send Error Detail\" description=\"Get error detail\" treatas=\"list\" >\n<input name=\"result\" description=\"The result.\" required=\"True\" />\n<input name=\"status\" description=\"The status.\" required=\"False\" />\n<input name=\"messageid\" description=\"The messageid.\" required=\"False\" />\n<input name=\"excode\" description=\"The error code.\" required=\"False\" />\n<input name=\"exmessage\" description=\"The error message.\" required=\"False\" />\n<input name=\"exdetail\" description=\"The error detail.\" required=\"False\" />\n<output name=\"result\" description=\"The result.\"/>\n<output name=\"messageid\" description=\"The messageid.\"/>\n<output name=\"ex:code\" description=\"The exception code.\"/>\n<output name=\"ex:type\" description=\"The exception type.\"/>\n<output name=\"ex:category\" description=\"The exception category.\"/>\n<output name=\"ex:generalmsg\" description=\"The exception general message.\"/>\n<output name=\"ex:specificmsg\" description=\"The exception specific message.\"/>\n<output name=\"ex:tip\" description=\"The exception tip.\"/>\n</rsb:info>");
				// Unlike getTransactionLogs, which lists post, no method name is given here.
				_defObj.SetMethods("");
				D(_defObj);
			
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
						// An empty referer is refused just like one from another host (its host and
						// port are compared with the request's Host).
						if (RsbUtilities.IsNullOrEmpty(vs_referer) || !RsbUtilities.IsRefererFromHost(vs_referer, vs_host))
						{
							IDirectoryWriter vo_objResponse = vo_api_fileApi.CreateResponse();
							if(vo_objResponse != null)
							{
								vo_objResponse.SetStatusCode2(403);
							}
							return;
						}
					}
				}
				IFileAccessor vo_api_fileApi2 = ContextFactory.CreateWrapper();
				// The header is reached only after the referer check has passed, because a refused
				// request returns above.
				if(vo_api_fileApi2 != null && ctxi.Format.Validity.Depth() <= 1)
				{
					IDirectoryWriter vo_objResponse = vo_api_fileApi2.CreateResponse();
					vo_objResponse.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
				// This include must run before any SetTag below, because the category, message and
				// tip values are built from lang entries.
				IncludeHandler action_0 = new IncludeHandler("../includes/English.rst", null, I());
				 IncludeHandler.ExecuteIncluded(action_0, ctxi);
				// A result equal to 3, compared ignoring case, takes the failure path. Any other
				// value falls to the else branch at the end.
				if(IfStatement.Evaluate(new IfStatement(null, "_input.result", "equalsignorecase", "3", null, null), ctxi)) 
				{
					SetTag.Execute(new SetTag(null, "push.result", "failed", null, null), ctxi);
					if(CheckStatement.EvaluateValue(new CheckStatement(null, "_input.excode", "hasvalue", null, null, null, null), ctxi)) 
					{
						// These six fields are the generic values. A matching case below
						// overwrites some of them, and any field that case does not set keeps the
						// value given here, with -1 standing in for the code when excode resolves
						// to nothing.
						SetTag.Execute(new SetTag(null, "push.ex:code", "[_input.excode | def('-1')]", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.ex:type", "error", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category1]", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[_input.exmessage | def]", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exdetail | def]", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip1]", null, null), ctxi);
						// The code is read again through SelectTag for the case tests. A null
						// result skips every case and leaves the generic fields as they are.
						string vs_excode = SelectTag.Evaluate(new SelectTag(null, "excode"), ctxi);
						if (vs_excode != null)
						{
							// The cases are separate if blocks rather than else-if chains, so each
							// one is tested, and a later SetTag on the same field replaces the
							// earlier value. For example, 500 replaces category, generalmsg,
							// specificmsg and tip, while 10060 replaces only category and tip, so
							// its generalmsg stays exmessage and its specificmsg stays exdetail.
							if(new CaseStatement(0, "151").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg1]", null, null), ctxi);
							}
							if(new CaseStatement(0, "500").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category1]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg1]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip500]", null, null), ctxi);
							}
							// For 531 the general message keeps the generic exmessage and the
							// specific message is also set to exmessage, so both fields carry the
							// same text.
							if(new CaseStatement(0, "531").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip531]", null, null), ctxi);
							}
							if(new CaseStatement(0, "532").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip532]", null, null), ctxi);
							}
							// Codes 611 to 613 share category and general message and differ only
							// in the specific message and tip. Their specific message comes from
							// lang text, so the incoming exdetail is dropped for them.
							if(new CaseStatement(0, "611").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[lang.ex_specificmsg2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip611]", null, null), ctxi);
							}
							if(new CaseStatement(0, "612").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[lang.ex_specificmsg3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip612]", null, null), ctxi);
							}
							if(new CaseStatement(0, "613").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[lang.ex_specificmsg4]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip613]", null, null), ctxi);
							}
							if(new CaseStatement(0, "614").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category4]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg4]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip614]", null, null), ctxi);
							}
							if(new CaseStatement(0, "615").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg5]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip615]", null, null), ctxi);
							}
							// 622 changes only the type, to warning. Category, messages and tip
							// keep the generic values.
							if(new CaseStatement(0, "622").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:type", "warning", null, null), ctxi);
							}
							if(new CaseStatement(0, "712").Matches(vs_excode, ctxi))
							{
								// For 712, 731 and 732, the general message is read from
								// lang.ex_specificmsg2, 3 and 4. These are the same entries that
								// 611 to 613 use for their specific message.
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_specificmsg2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip712]", null, null), ctxi);
							}
							if(new CaseStatement(0, "731").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_specificmsg3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip731]", null, null), ctxi);
							}
							if(new CaseStatement(0, "732").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_specificmsg4]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip732]", null, null), ctxi);
							}
							if(new CaseStatement(0, "762").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg6]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip762]", null, null), ctxi);
							}
							if(new CaseStatement(0, "999").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category3]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:generalmsg", "[lang.ex_generalmsg7]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:specificmsg", "[_input.exmessage | def]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip999]", null, null), ctxi);
							}
							// 10060 and 32000 change only category and tip.
							if(new CaseStatement(0, "10060").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip10060]", null, null), ctxi);
							}
							if(new CaseStatement(0, "32000").Matches(vs_excode, ctxi))
							{
								SetTag.Execute(new SetTag(null, "push.ex:category", "[lang.ex_category2]", null, null), ctxi);
								SetTag.Execute(new SetTag(null, "push.ex:tip", "[lang.ex_tip32000]", null, null), ctxi);
							}
						}
										 
						 // PushItem emits everything gathered under the push prefix as one item.
						 // It sits inside the excode check, so it is reached only when excode had
						 // a value.
						 PushElement.PushItem(new PushElement("push", null, null, null, null, null), ctxi);
					}
				}
				else
				{
					// The tests below are tried in order and the first match wins. Sending is
					// compared ignoring case, while 2, 1 and 4 are tested with the equals
					// formatter wrapped in a hasvalue check.
					if(IfStatement.Evaluate(new IfStatement(null, "_input.result", "equalsignorecase", "sending", null, null), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.result", "sending", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.message", "This file(s) is already sending.", null, null), ctxi);
					}
					else if(CheckStatement.EvaluateValue(new CheckStatement(null, null, "hasvalue", null, null, null, "[_input.result | equals('2')]"), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.result", "sent", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.message", "Transaction Successful.", null, null), ctxi);
					}
					else if(CheckStatement.EvaluateValue(new CheckStatement(null, null, "hasvalue", null, null, null, "[_input.result | equals('1')]"), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.result", "pending", null, null), ctxi);
						// The pending message includes the status input when one is given: a
						// status of X gives "Transaction Successful - X.". Without a status, the
						// fixed asynchronous MDN text is used.
						if(CheckStatement.EvaluateValue(new CheckStatement(null, "_input.status", "hasvalue", null, null, null, null), ctxi)) 
						{
							SetTag.Execute(new SetTag(null, "push.message", "Transaction Successful - [_input.status].", null, null), ctxi);
						}
						else
						{
							SetTag.Execute(new SetTag(null, "push.message", "Transaction Successful - Pending Asynchronous MDN.", null, null), ctxi);
						}
					}
					else if(CheckStatement.EvaluateValue(new CheckStatement(null, null, "hasvalue", null, null, null, "[_input.result | equals('4')]"), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.result", "MDNWarning", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.message", "Transaction Successful - MDN Warning.", null, null), ctxi);
					}
					else if(CheckStatement.EvaluateValue(new CheckStatement(null, "_input.exmessage", "hasvalue", null, null, null, null), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.result", "[_input.result]", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.message", "[_input.exmessage]", null, null), ctxi);
					}
					else
					{
						SetTag.Execute(new SetTag(null, "push.message", "Warning.", null, null), ctxi);
						SetTag.Execute(new SetTag(null, "push.message", "Transaction Warning.", null, null), ctxi);
					}
					// The message id is copied for every result other than 3 whenever it is
					// supplied.
					if(CheckStatement.EvaluateValue(new CheckStatement(null, "_input.messageid", "hasvalue", null, null, null, null), ctxi)) 
					{
						SetTag.Execute(new SetTag(null, "push.messageid", "[_input.messageid]", null, null), ctxi);
					}
					 // This push sits outside the branch chain, so every request whose result is
					 // not 3 reaches PushItem.
					 PushElement.PushItem(new PushElement("push", null, null, null, null, null), ctxi);
				}
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase _ret=this;
			return _ret;
		}
		
		/// <summary>
		/// Hands this page itself to ApplyContext with the caller's context; GetRootKeyWord above
		/// likewise returns this instance.
		/// </summary>
		public void ExecRSB (ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
	
}
