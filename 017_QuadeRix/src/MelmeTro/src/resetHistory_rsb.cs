/*
 * Resets the stored query history for a port by calling databaseResetHistory. Exec runs the same
 * top-level referer test as the api pages, stopping with 403 on failure, adds X-Frame-Options
 * SAMEORIGIN, then calls the operation in the current context. Its constructor declares one
 * required PortId input and, unlike restartFile_rsb, registers no role limit through S.
 */
namespace MelmeTro.src
{
  using System.Web;
  using System.Data.Common;
  using MelmeTro;
  using QuadeRix;

  
  internal sealed class resetHistory_rsb : HelpPageBase, IKeywordResolver
  {
    
    
    public  resetHistory_rsb() : 
            base(null, null, null, "*")
    {
		OperationInfo attrs = new OperationInfo(@"resetHistory.rsb");
        attrs.SetDefaultValidate(true);
        attrs.Connect(@"<rsb:info title=""Reset History"" description=""Reset The Old Query History."" treatas=""list"" >
<input name=""PortId"" description=""Port ID"" required=""True"" />
</rsb:info>");
		attrs.SetMethods("");
		this.D(attrs);
    }

	protected internal override void Exec(ScriptContext ctxi)
	{
		// Security Check - Referer
		IFileAccessor lconfig = ContextFactory.CreateWrapper();
		// Example: a nested call with Depth() of 2 skips this test, and the header step below is
		// skipped as well.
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

		// Called with ctxi itself rather than through an inner page.
		RSBCallKeyWord.Execute(new RSBCallKeyWord("databaseResetHistory", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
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
