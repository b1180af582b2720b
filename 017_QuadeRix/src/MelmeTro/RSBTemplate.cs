/*
 * Runs a template request through an RSBEngine whose output goes to the template stream; the
 * response stream is added only when the server context's Format.SerialNumber is "info". When the
 * requested file exists, a master template named after its directory plus ".rst" takes precedence:
 * it is registered as the "_master" item, with a "content" attribute holding the requested file
 * name, and called instead. Without a file on disk it tries a compiled master, then a compiled
 * page, then a routed local item, and otherwise writes a 404 message. Afterwards it logs, hides
 * the page and closes the config stream.
 */
using System;
using System.Web;
using System.Web.UI;

namespace MelmeTro
{
	public class RSBTemplate : Page, System.Web.SessionState.IRequiresSessionState {
		private RSBEngine		eng = null;
		internal QuadeRix.ObjectTable param = new QuadeRix.ObjectTable();

		protected override void OnInit(EventArgs e)
		{
			string filePath = this.Context.Request.AppRelativeCurrentExecutionFilePath;
			string path = this.Context.Server.MapPath("~/bin");
			eng = new RSBEngine(filePath,path);
			eng.SetTemplateStream(this.Context.Response.OutputStream);
			eng.SetInput(this.Context.Request);

			QuadeRix.ScriptContext la = ((QuadeRix.OperationContext)eng.context).GetServerContext();

			if(string.Equals(la.Format.SerialNumber, "info"))
			{
				eng.SetResponseStream(this.Context.Response.OutputStream);
			}

			string invoke = QuadeRix.RsbUtilities.ResolveFullPath(la, this.Context.Request.FilePath);

			if(System.IO.File.Exists(invoke))
			{
				string md = System.IO.Path.GetDirectoryName(invoke);
				// For ".../pages/list.rst" the directory is ".../pages", so the master looked for
				// is ".../pages.rst".
				string mda = md + ".rst";

				if(System.IO.File.Exists(mda))
				{
					QuadeRix.ChannelInfo mdc = la.GetOrCreateItem("_master");
					// The master name is also added to Format.A beside the item, as in the
					// compiled branch below.
					la.Format.A.Add("_master");
					mdc.AddAttribute("content",System.IO.Path.GetFileName(invoke));
					eng.Call(mda);
    		}
    		else
    		{
					eng.Call(invoke);
    		}
			}
			else
      {
				string jg = this.Context.Request.FilePath.Replace("~/","");
				string fe = System.IO.Path.GetDirectoryName(jg);
				// Same master naming as above, applied to the request path instead of the physical
				// file.
				string ig = fe + ".rst";

				if(la.GetProcessor().ResolveType(QuadeRix.CodeWriter.ToClassNameSimple(ig) + "." + QuadeRix.CodeWriter.ToClassNameFromFile(ig),5) != null)
				{
					QuadeRix.ChannelInfo igc = la.GetOrCreateItem("_master");
					la.Format.A.Add("_master");
					igc.AddAttribute("content",jg);
					eng.Call("compiled://" + ig);
				}
				else
				{

					if(la.GetProcessor().ResolveType(QuadeRix.CodeWriter.ToClassNameSimple(jg) + "." + QuadeRix.CodeWriter.ToClassNameFromFile(jg),5) != null)
					{
						eng.Call("compiled://" + jg);
					}
					else
					{

						// Last resort: the request path is resolved to a local item and checked
						// through the routing file service.
						QuadeRix.TextHelper2 resArr = QuadeRix.RsbUtilities.ResolveLocalItem(la,invoke);
						QuadeRix.RoutingFileService GetFile = new QuadeRix.RoutingFileService(la);

						if (GetFile.FileExists(resArr.PrimaryText,"") == true)
						{
							eng.Call(invoke);
						}
						else
						{
							Response.Write("Could not find page: "+HttpUtility.HtmlEncode(this.Context.Request.Path));
							Response.StatusCode = 404;
						}
					}
				}
			}

			eng.LogRequest();
			this.Visible = false;
			
			// Runs after every branch, including 404, once logging is done.
			if (la.config != null)
			{
			  la.config.CloseStream();
			}
		}

		private void Page_Error(object sender, EventArgs e) {
			// Stays as this message unless the error is an RSBException, which supplies its own
			// code.
			string code = "Code is not available, only MelmeTro exceptions have a code.";
			System.Exception err = Server.GetLastError();

			if (err is RSBException) {
				RSBException r = (RSBException)err;
				code = r.GetCode();
			}

			if (eng != null) {
				eng.LogException("MelmeTro encountered an error while processing the template: "+ Request.Path, err);
			}
			
			System.String msg = "";
			msg += "<br><b>Code</b>: "+HttpUtility.HtmlEncode(code);
			msg += "<br><b>Error</b>: "+HttpUtility.HtmlEncode(err.Message);
			msg += "<br><b>URL</b>: "+ HttpUtility.HtmlEncode(Request.RawUrl);

			// Each field is HTML-encoded before the fragment is converted to text and written.
			Response.Write(QuadeRix.DataCodec.TransformToText(9, msg.ToString()));
			Server.ClearError();
		}

		public bool IsReusable {
			get {
				return false;
			}
		}
	}
}
