/*
 * Serves the request-log listing. Exec first turns away a top-level call whose referer value is
 * empty or does not match the host value, answering 403. It then sets X-Frame-Options to
 * SAMEORIGIN and runs a nested get page whose callback invokes appGetRequestLogs. The constructor
 * records the column metadata through D and the role limit through S before any execution.
 * GetRootKeyWord and ExecRSB expose the page through IKeywordResolver.
 */
namespace MelmeTro.api
{
  using System.Web;
  using System.Data.Common;
  using MelmeTro;
  using QuadeRix;

  
  /// <summary>
  /// Page behind requests.rsd, a read-only list of request logs restricted to the admin role or the
  /// melmetro_admin and Administrators groups.
  /// </summary>
  internal sealed class requests_rsd : HelpPageBase, IKeywordResolver
  {
      internal sealed class ConfigHolder {
          internal bool IsEnabled;
          internal QuadeRix.TextBuffer2 Options;
      }
      internal sealed class ValueHolder {
          internal QuadeRix.WhoisClient2 Value;
      }
    
    
    public  requests_rsd() : 
            base(null, null, null, "*")
    {
		OperationInfo attrs = new OperationInfo(@"requests.rsd");
        attrs.SetDefaultValidate(true);
        // Id is the only attribute marked as key, and none of the eight is marked required.
        attrs.Connect(@"<rsb:info title=""Requests"" description=""Retrieves request logs for the application."" treatas=""list"" >
<attr name=""Id"" description=""The Id of the request."" xs:type=""integer"" key=""true"" required=""False"" />
<attr name=""Timestamp"" description=""The time when the request was handled."" xs:type=""datetime"" required=""False"" />
<attr name=""URL"" description=""The URL of the request."" xs:type=""string"" required=""False"" />
<attr name=""Method"" description=""The HTTP method."" xs:type=""string"" required=""False"" />
<attr name=""User"" description=""The user."" xs:type=""string"" required=""False"" />
<attr name=""RemoteIP"" description=""The remote IP address from the request."" xs:type=""string"" required=""False"" />
<attr name=""Script"" description=""The script."" xs:type=""string"" required=""False"" />
<attr name=""Bytes"" description=""The size of the request."" xs:type=""long"" required=""False"" />
</rsb:info>");
		attrs.SetMethods("get");
		this.D(attrs);
        RestrictKeyword lUser = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
        this.S(lUser);
    }

	protected internal override void Exec(ScriptContext ctxi)
	{
		// Security Check - Referer
		IFileAccessor lconfig = ContextFactory.CreateWrapper();
		// The test runs only when Depth() returns 1 or less; if CreateWrapper or CreateRequest
		// yields null, the test is skipped and execution goes on.
		if ((lconfig != null) && (ctxi.Format.Validity.Depth() <= 1))
		{
			IFileInfoReader lrequest = lconfig.CreateRequest();
			if (lrequest != null)
			{
				string lreferer = lrequest.GetFormValue("referer");
				string lhost = lrequest.GetFormValue("host");
				// Example: an empty referer sets 403 and returns, so neither the header below nor
				// the log call runs.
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

		// The inner page is declared for get with its body as a callback, so appGetRequestLogs
		// runs when ApplyContext executes the page, not when it is built.
		HelpPageBase subrsb = new HelpPageBase("get", null, null, "*", new ItemCallback(
			delegate(ScriptContext ctxi_1)
			{
				RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetRequestLogs", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
				return;
			}
		), null, null);
		// v and L hand this page's b() and I() to the inner page before ApplyContext runs it.
		subrsb.v(this.b());
		subrsb.L(this.I());
		HelpPageBase.ApplyContext(subrsb, ctxi);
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
