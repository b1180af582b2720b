/*
 * Serves a request by running it through an RSBEngine created for the app-relative path and the
 * site's bin directory. OnInit connects the response output stream and the request (plain and
 * OData input) to the engine, then calls the script file on disk, or else a compiled type whose
 * name is derived from the path, or else sets 404. After that it logs the request and hides the
 * page, so ASP.NET renders nothing beyond what the engine wrote. Page_Error logs the base
 * exception and writes an RSS-shaped XML error document.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Data.SqlTypes;
using MelmeTro;

namespace MelmeTro {
  public class RSBData : Page, System.Web.SessionState.IReadOnlySessionState {
    private RSBEngine		eng = null;
		private QuadeRix.ObjectTable param = new QuadeRix.ObjectTable();
  
    public RSBData() {	
    }

    protected override void OnInit(EventArgs e)
    {
			string filePath = this.Context.Request.AppRelativeCurrentExecutionFilePath;
			string path = this.Context.Server.MapPath("~/bin");
			eng = new RSBEngine(filePath,path);

      eng.SetResponseStream(this.Context.Response.OutputStream);
      // No template stream is set, so output goes only through the response stream set above.
      eng.SetTemplateStream(null);
      eng.SetInput(this.Context.Request);
      eng.SetOdataInput(this.Context.Request);

    	// The path is resolved through the engine's server context, so the engine must already be
    	// built and given its input.
    	string op = QuadeRix.RsbUtilities.ResolveFullPath(((QuadeRix.OperationContext)eng.context).GetServerContext(), filePath);
      if(System.IO.File.Exists(op))
			{
				eng.Call(op);
			}
			else
			{
				string jg = this.Context.Request.FilePath.Replace ("~/","");
				// The compiled lookup joins the simple name and the file-derived class name as
				// "simple.fromFile".
				string ig = QuadeRix.CodeWriter.ToClassNameFromFile(jg);

				if (((QuadeRix.OperationContext)eng.context).GetServerContext().GetProcessor().ResolveType(QuadeRix.CodeWriter.ToClassNameSimple(jg) + "." + ig,5) != null)
				{
					eng.Call("compiled://" + jg);
				}
      	else
      	{
					Response.StatusCode = 404;
      	}
      }
      
      // Runs for the file, compiled and 404 outcomes alike.
      eng.LogRequest();
			
      this.Visible = false;

    }

    private void Page_Error(object sender, EventArgs e) {
      System.Exception err = Server.GetLastError();

			if (err != null)
			{
				// Unwraps nested exceptions so the innermost message is what gets reported.
				err = err.GetBaseException();
			}
      
			// eng is still null if OnInit failed before constructing it.
			if (eng != null) {
				eng.LogException("MelmeTro encountered an error while processing the script: "+ Request.Path, err);
			}

      string resp = "";
      resp += "<?xml version=\"1.0\" encoding=\"UTF-8\"?>";
      resp += "<rss version=\"2.0\" ";
      resp += "xmlns:rsb=\"http://www.vendor.example/ns?BeldeVio/v2/\">";
      resp += "<channel>";
      resp += "<generator>" + QuadeRix.RsbUtilities.EscapeXml("MelmeTro - http://www.vendor.example") + "</generator>";
      resp += "<rsb:ecode>page_error</rsb:ecode>";
      resp += "<rsb:emessage>"+QuadeRix.RsbUtilities.EscapeXml(err.Message)+"</rsb:emessage>";
      resp += "</channel></rss>";

      this.Response.ContentType = "application/xml";
      this.Response.Write(resp.ToString());
      // Clearing the error keeps ASP.NET from replacing this XML with its own error page.
      Server.ClearError();

    }

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct RequestState
		{
			internal QuadeRix.As2Message Value;
		}

		public bool IsReusable {
			get {
				return false;
			}
		}
	}
}
