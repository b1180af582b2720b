/*
 * Serves getReceipt.rsb, declaring PortId as its one input, and that input is required. When
 * ctxi.Format.Validity.Depth() is at most 1, Exec refuses a missing or off-host referer with 403
 * and otherwise adds X-Frame-Options: SAMEORIGIN. Any request not refused goes on to the
 * sellanexGetReceipt call.
 */
using System.Web;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;


namespace MelmeTro.src
{
    /// <summary>
    /// Handler for getReceipt.rsb. It checks that the request is same-site, forbids framing, then
    /// calls sellanexGetReceipt for one port.
    /// </summary>
    internal sealed class getReceipt_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{

		public getReceipt_rsb() : base(null, null, null, "*")
		{
			var __f = new QuadeRix.OperationInfo("getReceipt.rsb");
			__f.SetDefaultValidate(true);
			// PortId carries required="True", unlike the getMessageInfo inputs, which are all
			// declared optional.
			__f.Connect("<rsb:info title=\"RestartFile\" description=\"Get receipt from ARIS.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the partner/port.\" required=\"True\" />\n</rsb:info>");
			__f.SetMethods("");
			D(__f); 
		}

		


		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			#region user code
			
			QuadeRix.IFileAccessor r = QuadeRix.ContextFactory.CreateWrapper();
            // With Depth() above 1, or with no wrapper or request object, the referer test does
            // not run and the receipt call proceeds unchecked.
            if (r != null && (ctxi.Format.Validity.Depth() <= 1))
            {
                QuadeRix.IFileInfoReader hdr = r.CreateRequest();
                if (hdr != null)
                {
                    string __strReferer = hdr.GetFormValue("referer");
                    string __strhost = hdr.GetFormValue("host");
                    // An empty referer, or one whose host and port are not the request host, gets 403.
                    if (QuadeRix.RsbUtilities.IsNullOrEmpty(__strReferer) || !QuadeRix.RsbUtilities.IsRefererFromHost(__strReferer, __strhost))
                    {
                        QuadeRix.IDirectoryWriter __h = r.CreateResponse();
                        if (__h != null)
                        {
                            
__h.SetStatusCode2(403);
                        }
                        // Returning here means a refused request neither gets the framing header
                        // nor reaches sellanexGetReceipt.
                        return;
                    }
                }
            }
            {
                QuadeRix.IFileAccessor __resp = QuadeRix.ContextFactory.CreateWrapper();
                // This block takes a fresh wrapper and re-tests Depth(), so the header is set only
                // at depth 1 or less, and only when the request was not refused above.
                if (__resp != null && (ctxi.Format.Validity.Depth() <= 1))
                {
                    QuadeRix.IDirectoryWriter r_headers = __resp.CreateResponse();
                    r_headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
			// The receipt comes from sellanexGetReceipt, called with "_meta" and this handler's
			// I() and b() values.
			QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("sellanexGetReceipt", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
			#endregion
		}

        



		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			// Returning this makes the handler its own root keyword.
			return this;
		}


		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			// ExecRSB does no work of its own: it passes this handler and the context to
			// ApplyContext.
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}


        #region Embedded Resources

        #endregion

	}

}
