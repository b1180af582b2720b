/*
 * Serves generateNewToken.rsb, whose metadata declares one output, authtoken. When
 * ctxi.Format.Validity.Depth() is at most 1, Exec refuses a missing or off-host referer with 403
 * and otherwise adds X-Frame-Options: SAMEORIGIN. Any request not refused then gets a "result"
 * item whose authtoken is set from a randomtext expression, and that item is pushed.
 */
using System.Web;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;


namespace MelmeTro.src
{
    internal sealed class generateNewToken_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		public generateNewToken_rsb() : base(null, null, null, "*")
		{
			var __f = new QuadeRix.OperationInfo("generateNewToken.rsb");
			__f.SetDefaultValidate(true);
			// The rsb:info XML declares no inputs and only the authtoken output, which is the one
			// attribute Exec sets.
			__f.Connect("<rsb:info title=\"generateNewToken\" description=\"Generate a new token.\" treatas=\"list\" >\n<output name=\"authtoken\" description=\"A new authtoken.\"/>\n</rsb:info>");
			__f.SetMethods("");
			D(__f);

		}

		


		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			#region user code
			QuadeRix.IFileAccessor r = QuadeRix.ContextFactory.CreateWrapper();
            // If the wrapper is null or Depth() is above 1, the referer check is skipped and
            // execution falls through to the header and token steps.
            if (r != null && (ctxi.Format.Validity.Depth() <= 1))
            {
                QuadeRix.IFileInfoReader hdr = r.CreateRequest();
                if (hdr != null)
                {
                    string __strReferer = hdr.GetFormValue("referer");
                    string __strhost = hdr.GetFormValue("host");
                    // A missing or empty referer counts as cross-site and is refused, as does one whose
                    // host and port are not the request's Host.
                    if (QuadeRix.RsbUtilities.IsNullOrEmpty(__strReferer) || !QuadeRix.RsbUtilities.IsRefererFromHost(__strReferer, __strhost))
                    {
                        QuadeRix.IDirectoryWriter __h = r.CreateResponse();
                        if (__h != null)
                        {
                            
__h.SetStatusCode2(403);
                        }
                        // This return runs even when no response object exists, so a refused
                        // request never reaches the token step, whether or not its 403 was set.
                        return;
                    }
                }
            }
            {
                QuadeRix.IFileAccessor __resp = QuadeRix.ContextFactory.CreateWrapper();
                if (__resp != null && (ctxi.Format.Validity.Depth() <= 1))
                {
                    QuadeRix.IDirectoryWriter r_headers = __resp.CreateResponse();
                    r_headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
// SetTag must run before PushItem: it fills the authtoken attribute of "result" by evaluating the
// bracketed expression, and PushItem then emits that item.
QuadeRix.SetTag.Execute(new QuadeRix.SetTag("result", "authtoken", "[foo | randomtext('20')]", null, null), ctxi);
QuadeRix.PushElement.PushItem(new QuadeRix.PushElement("result", null, null, null, null, null), ctxi);
			#endregion
		}

        



		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			return this;
		}


		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}


        #region Embedded Resources

        #endregion
	}
}
