/*
 * Sends an email through appSendEmail after the same referer guard and framing header used by the
 * other pages, declaring optional Subject, Message and Async inputs. Every item the call returns
 * is pushed back out. It is titled from rss:title, or 'untitled item' when that is missing, with
 * its values taken from [_.*].
 */
using MelmeTro;
using MelmeTro.includes;
using QuadeRix;
using System.Web;

namespace MelmeTro.src
{
	sealed class sendEmail_rsb: HelpPageBase, IKeywordResolver
	{
		public sendEmail_rsb(): base(null, null, null, "*")
		{
			OperationInfo holder_3 = new OperationInfo("sendEmail.rsb");
			holder_3.SetDefaultValidate(true);
			holder_3.Connect("<rsb:info title=\"sendEmail\" description=\"Send an email.\" treatas=\"list\" >\n" +
				"<input name=\"Subject\" description=\"The subject part of the message to be sent.\" required=\"False\" />\n" +
				"<input name=\"Message\" description=\"The text part of the message to be sent.\" required=\"False\" />\n" +
				"<input name=\"Async\" description=\"Is send asynchronously.&quot; values=&quot;true, false&quot; def=&quot;true\" required=\"False\" />\n" +
				"</rsb:info>");
			holder_3.SetMethods("");
			D(holder_3);
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor n = ContextFactory.CreateWrapper();
			// The guard is skipped when no wrapper is available or the validity depth exceeds 1,
			// and also when the request object is null.
			bool q_1 = n == null || ctxi.Format.Validity.Depth() > 1;
			if (!q_1)
			{
				IFileInfoReader w_7 = n.CreateRequest();
				q_1 = w_7 == null;
				if (!q_1)
				{
					string referer_9 = w_7.GetFormValue(@"referer");
					string i_12 = w_7.GetFormValue(@"host");
					// The request passes only if the referer is non-empty and its host and port
					// are the host. An empty referer is rejected with 403.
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
			// The wrapper is fetched again here, so the header is set under the same null and
			// depth conditions, independent of the guard above.
			q_1 = h_1 == null || ctxi.Format.Validity.Depth() > 1;
			if (!q_1)
			{
				IDirectoryWriter u_4 = h_1.CreateResponse();
				u_4.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			RSBCallKeyWord.Execute(new RSBCallKeyWord("appSendEmail", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, (ItemCallback) delegate(ScriptContext ctxi_1)
			{
				PushElement.PushItem(new PushElement(null, "[rss:title | def('untitled item')]", "[_.*]", null, null, null), ctxi_1);
			}
			, null, null, null), ctxi);
		}
		/// <summary>
		/// Returns this instance as the root keyword; ExecRSB passes it to
		/// HelpPageBase.ApplyContext.
		/// </summary>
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
