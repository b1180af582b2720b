/*
 * Stores a chosen records-per-page count in the session, after the shared referer guard and
 * framing header. The declared count input is required and lists 10, 20, 50, 100, 200 and 500 as
 * its values.
 */
using MelmeTro;
using MelmeTro.includes;
using QuadeRix;
using System.Web;

namespace MelmeTro.src
{
	sealed class setPageRecordsCount_rst: HelpPageBase, IKeywordResolver
	{
		public setPageRecordsCount_rst(): base(null, null, null, "*")
		{
			OperationInfo holder_3 = new OperationInfo("setPageRecordsCount.rst");
			holder_3.SetDefaultValidate(true);
			holder_3.Connect("<rsb:info title=\"SetPageRecordsCount\" description=\"Set the default count of records for all pages.\" treatas=\"list\" >\n" +
				"<input name=\"count\" description=\"The count of records for all pages.\" values=\"10,20,50,100,200,500\" required=\"True\" />\n" +
				"</rsb:info>");
			holder_3.SetMethods("");
			D(holder_3);
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor n = ContextFactory.CreateWrapper();
			// A failed referer check returns before the session is touched. A null request, or a
			// validity depth above 1, lets execution continue to the assignment.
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
			// Copies the count input into _session.recordsperpage. No range check happens in this
			// method beyond what the declared info may apply.
			SetTag.Execute(new SetTag(null, "_session.recordsperpage", "[count]", null, null), ctxi);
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
