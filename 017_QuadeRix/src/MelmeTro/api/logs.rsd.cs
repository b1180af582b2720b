/*
 * Serves a get-only list of application log entries with five optional attributes, keyed by Id.
 * The constructor registers that metadata and an access restriction. Exec then sends status 403
 * for a request whose referer is empty or points to another host, sets X-Frame-Options to
 * SAMEORIGIN, and runs appGetAppLogs through a nested get keyword applied to the incoming context.
 * GetRootKeyWord and ExecRSB give IKeywordResolver callers this same instance.
 */
namespace MelmeTro.api {
  using System;
  using System.Security.Cryptography;
  using QuadeRix;
  

  internal sealed class logs_rsd : HelpPageBase, IKeywordResolver{
		/// <summary>Reverses an array in place; the last two arguments are not used.</summary>
		internal static void e<T0>(T0 array, int key1, int key2) where T0 : class
		{
			System.Array.Reverse((System.Array)(object)array);
		}

		/// <summary>Reverses an array in place; the last two arguments are not used.</summary>
		internal static void ReverseArray<T0>(T0 array, int key1, int key2) where T0 : class
		{
			System.Array.Reverse((System.Array)(object)array);
		}

    
    public logs_rsd() 
      : base(null, null, null, "*") {
      // The info block declares a list result with Id, Type, Timestamp, Script and Message, and
      // SetMethods then accepts only get.
      OperationInfo info = new OperationInfo("logs.rsd");
      info.SetDefaultValidate(true);
      info.Connect("<rsb:info title=\"Logs\" description=\"Retrieves application logs for the application.\" treatas=\"list\" >\n" +
"<attr name=\"Id\" description=\"The Id of the log message.\" xs:type=\"integer\" key=\"true\" required=\"False\" />\n" +
"<attr name=\"Type\" description=\"The type of the log message.\" xs:type=\"string\" required=\"False\" />\n" +
"<attr name=\"Timestamp\" description=\"The time when the event occurred.\" xs:type=\"datetime\" required=\"False\" />\n" +
"<attr name=\"Script\" description=\"The app causing the error.\" xs:type=\"string\" required=\"False\" />\n" +
"<attr name=\"Message\" description=\"The message.\" xs:type=\"string\" required=\"False\" />\n" +
"</rsb:info>");
      info.SetMethods("get");
      this.D(info);

      // The restriction is built with the name admin and the comma-separated list
      // melmetro_admin,Administrators, then passed to S.
      RestrictKeyword methodRoleMap = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
      S(methodRoleMap);

    }

    protected internal override void Exec(ScriptContext ctxi){
      
      { IFileAccessor rsbContextInfo = ContextFactory.CreateWrapper();
        // Both the referer check and the later frame header are skipped when no wrapper exists or
        // Depth() is above 1.
        if( rsbContextInfo != null && ctxi.Format.Validity.Depth() <= 1){
          IFileInfoReader request = rsbContextInfo.CreateRequest();
          if((request != null)){
            {
              // Both values come from GetFormValue. A failing check returns right after the 403,
              // so no frame header is set and appGetAppLogs never runs. With a null response the
              // method still returns, only without a status.
              string referer = request.GetFormValue("referer");
              { string host = request.GetFormValue("host");
                // Allowed only when the referer is non-empty and its host and port are the request's
                // Host. An empty referer is rejected, and so is a request without a host.
                if (!(!RsbUtilities.IsNullOrEmpty(referer) && RsbUtilities.IsRefererFromHost(referer, host))) {
                  IDirectoryWriter response = rsbContextInfo.CreateResponse();
                  if ((response != null)) {
                    response.SetStatusCode2(403);
                  }
    
                  return;
                }
              }
            }
          }
        }
      }

      { IFileAccessor rsbContextInfo = ContextFactory.CreateWrapper();
        if(rsbContextInfo != null && ctxi.Format.Validity.Depth() <= 1){
          IDirectoryWriter response = rsbContextInfo.CreateResponse();
          response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      {//<do>
        // The nested get keyword holds the callback, and ApplyContext runs it against ctxi. The
        // callback calls appGetAppLogs with _meta as its fourth argument and with this page's I()
        // and b() values.
        HelpPageBase doRoot = new HelpPageBase("get", null, null, "*", 
          new ItemCallback(delegate(ScriptContext ctxi_1){
            QuadeRix.RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAppLogs", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi_1);
          })
          , null, null);
        doRoot.v(this.b());
        doRoot.L(this.I());
        
        HelpPageBase.ApplyContext(doRoot, ctxi);
      }
    }

    /// <summary>
    /// Returns this instance, so the resolver's root keyword is the page itself.
    /// </summary>
    public HelpPageBase GetRootKeyWord(){
      HelpPageBase rootKeyWord = this;
      return rootKeyWord;
    }

    public void ExecRSB(ScriptContext ctxi) {
      HelpPageBase.ApplyContext(this, ctxi);
    }

      internal static int n<T0>(T0 response, int key1, int key2) where T0 : class
      {
          return (response as System.Web.HttpResponse).StatusCode;
      }
  }
}
