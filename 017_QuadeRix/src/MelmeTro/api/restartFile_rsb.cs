/*
 * Restarts an outgoing transmission through the portRestartFile operation. Exec applies the same
 * top-level referer test as requests_rsd, setting 403 and stopping when it fails. It then adds
 * X-Frame-Options SAMEORIGIN and calls the operation directly in the current context, with no
 * nested page. The constructor declares three inputs and the role limit.
 */
namespace MelmeTro.api
{
  using System.Web;
  using System.Data.Common;
  using MelmeTro;
  using QuadeRix;

  
  internal sealed class restartFile_rsb : HelpPageBase, IKeywordResolver
  {
    
    
    public  restartFile_rsb() : 
            base(null, null, null, "*")
    {
		OperationInfo attrs = new OperationInfo(@"restartFile.rsb");
        attrs.SetDefaultValidate(true);
        // PortId, Filename and etag are all marked required, and default validation is switched on
        // by the line above.
        attrs.Connect(@"<rsb:info title=""RestartFile"" description=""Restart an outgoing transmission for the specified file."" treatas=""list"" >
<input name=""PortId"" description=""The id of the partner/port."" required=""True"" />
<input name=""Filename"" description=""The file name."" required=""True"" />
<input name=""etag"" description=""The ETag."" required=""True"" />
</rsb:info>");
		attrs.SetMethods("");
		this.D(attrs);
        // Limits the page to the admin role or the melmetro_admin and Administrators groups.
        RestrictKeyword lUser = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
        this.S(lUser);
    }

	protected internal override void Exec(ScriptContext ctxi)
	{
		// Security Check - Referer
		IFileAccessor lconfig = ContextFactory.CreateWrapper();
		// If Depth() is above 1, or no wrapper or request exists, no referer test is made.
		if ((lconfig != null) && (ctxi.Format.Validity.Depth() <= 1))
		{
			IFileInfoReader lrequest = lconfig.CreateRequest();
			if (lrequest != null)
			{
				string lreferer = lrequest.GetFormValue("referer");
				string lhost = lrequest.GetFormValue("host");
				if (RsbUtilities.IsNullOrEmpty(lreferer) || (!RsbUtilities.IsRefererFromHost(lreferer, lhost)))
				{
					IDirectoryWriter lresponse = lconfig.CreateResponse();
					if (lresponse != null)
					{
						lresponse.SetStatusCode2(403);
					}
					return;
				}
			}
		}

		// Wire in X-Frame-Options
		IFileAccessor localconfig = ContextFactory.CreateWrapper();
		if ( localconfig != null && ctxi.Format.Validity.Depth() <= 1  )
		{
			IDirectoryWriter lResp = localconfig.CreateResponse();
			lResp.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}

		// Unlike requests_rsd, the call is made with ctxi itself rather than through an inner
		// page, passing this page's I() and b() along with _meta.
		RSBCallKeyWord.Execute(new RSBCallKeyWord("portRestartFile", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
		return;
	}

    public HelpPageBase GetRootKeyWord()
    {
        return this;
    }
    public void ExecRSB(ScriptContext ctxi)
    {
		HelpPageBase.ApplyContext(this, ctxi);
    }

  }
}
