/*
 * Sends a file through a port. The constructor registers the operation's inputs and an admin
 * restriction. At execution the page rejects requests whose referer fails the host check, sets a
 * framing header and hands the work to portSendFile. Each item that call yields is either run
 * through getSendResult.rsb or pushed, depending on a check of the formatresult input.
 */
using MelmeTro;
using MelmeTro.includes;
using QuadeRix;
using System.Web;

namespace MelmeTro.api
{
	sealed class sendFile_rsb: HelpPageBase, IKeywordResolver
	{
		public sendFile_rsb(): base(null, null, null, "*")
		{
			OperationInfo holder_3 = new OperationInfo("sendFile.rsb");
			holder_3.SetDefaultValidate(true);
			holder_3.Connect("<rsb:info title=\"SendFile\" description=\"Sends a file for this port.\" treatas=\"list\" >\n" +
				"<input name=\"PortId\" description=\"The id of the port.\" required=\"True\" />\n" +
				"<input name=\"File\" description=\"The file name.\" required=\"True\" />\n" +
				"<input name=\"Attachment#\" description=\"The attachment file.\" required=\"False\" />\n" +
				"<input name=\"FormatResult\" description=\"Is format result.\" required=\"False\" />\n" +
				"<output name=\"MessageId\" description=\"The message Id.\"/>\n" +
				"</rsb:info>");
			holder_3.SetMethods("");
			D(holder_3);
			// The restriction is built from the keyword "admin" and the role list
			// "melmetro_admin,Administrators". It is registered through S after the operation
			// info.
			RestrictKeyword op_11 = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
			S(op_11);
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor n = ContextFactory.CreateWrapper();
			// The referer check runs only when a wrapper exists and the validity depth is at most
			// 1, and a null request skips it. On failure the method returns, and it sets 403 only
			// if a response object exists.
			bool q_1 = n == null || ctxi.Format.Validity.Depth() > 1;
			if (!q_1)
			{
				IFileInfoReader w_7 = n.CreateRequest();
				q_1 = w_7 == null;
				if (!q_1)
				{
					string referer_9 = w_7.GetFormValue(@"referer");
					string i_12 = w_7.GetFormValue(@"host");
					q_1 = !RsbUtilities.IsNullOrEmpty((referer_9)) && RsbUtilities.IsRefererFromHost(referer_9, i_12);
					if (!q_1)
					{
						IDirectoryWriter u_13 = n.CreateResponse();
						q_1 = u_13 == null;
						if (!q_1)
						{
							u_13.SetStatusCode2(403);
						}
						return;
					}
				}
			}
			IFileAccessor h_1 = ContextFactory.CreateWrapper();
			q_1 = h_1 == null || ctxi.Format.Validity.Depth() > 1;
			if (!q_1)
			{
				IDirectoryWriter u_4 = h_1.CreateResponse();
				u_4.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portSendFile", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, (ItemCallback) delegate(ScriptContext ctxi_1)
			{
				// Runs once per item returned by portSendFile. A hasvalue test on formatresult,
				// defaulted to 'false', picks between calling getSendResult.rsb and pushing the
				// item.
				if (CheckStatement.EvaluateValue(new CheckStatement(null, null, "hasvalue", null, null, null, "[_input.formatresult | def('false')]"), ctxi_1))
				{
					RSBCallKeyWord.Execute(new RSBCallKeyWord("~/src/getSendResult.rsb", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
				}
				else
				{
					PushElement.PushItem(new PushElement(null, null, null, null, null, null), ctxi_1);
				}
			}
			, null, null, null), ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase W = this;
			return W;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
