/*
 * Sends an HTTP POST built from form-field inputs and reports the response through the context.
 * ExecInner collects every input named form:*, adds each one to an RssHttpClient as a form field,
 * and sets the content type and encoding type from inputs. When version is "1.0" or "2.0" it also
 * adds an OAuth Authorization header. After the post it writes the status, a hash of the body,
 * cookies, headers and content as outputs and pushes one item. Exec hands the context to the
 * inherited handleRSBExceptions.
 */
using System;
using System.Net;
using HttpOpsl;
using QuadeRix;

namespace MelmeTro.HttpOps {
	public class Form : DsaContext, RSBOperation {
		/// <summary>
		/// Replaced with the response cookies on each run, so it holds only the latest request's
		/// values.
		/// </summary>
		private ObjectTable _Cookies = new ObjectTable();
		private ObjectTable _Headers = new ObjectTable();

		public string Info() {
			return "<rsb:info desc='Post data to a Web form using the HTTP post method.'>"
				+ Core.COMMON
				+ Core.AUTH
				+ Core.OAUTH_INPUTS
				+ "<input name=header:name#            desc='The name for each custom header to pass with the request.' />"
				+ "<input name=header:value#           desc='The value for each custom header to pass with the request.' />"
				+ "<input name=url                 desc='The URL of the form.' default='' required='true'/>"
				+ "<input name=form:*              desc='Form input variable data to include in the post.' required=true default='' />"
				+ "<input name=contenttype         desc='The content type for the post.' default='application/x-www-form-urlencoded' />"
				+ "<input name=enctype             desc='The encoding type for the post. Valid values are URL, MULTIPARTFORMDATA, and QUERYSTRING. Default is URL.' values='URL,MULTIPARTFORMDATA,QUERYSTRING' default='URL' />"
				+ "</rsb:info>";
		}

		public void Exec(RSBContext ctx) {
			this.handleRSBExceptions(ctx);
		}

		protected override void ExecInner(RSBContext ctx) {
			RssHttpClient request = null;

			// Use SSL path if defined
			if (OAuthValidator.isSecureRun())
				OAuthValidator.handleSSLRunFlow(ctx, null);

			base.ctx = ctx;
			// The names keep their prefix, since the loop below reads each value by the full name.
			string[] formInputs = ctx.GetInputItem().ListAttrs("form:*");
			request = new RssHttpClient( ctx.GetInputItem() );
			request.SetContentType( ctx.GetInput("contenttype"));
			request.SetRequestType( ctx.GetInput("enctype"));
			 
			for ( int i = 0; i < formInputs.Length; i++ ) {
				string inputName = formInputs[i];
				// Substring(5) drops the five-character "form:" prefix, so input "form:email"
				// becomes the field "email".
				request.AddFormField( inputName.Substring(5) , ctx.GetInput(inputName) );
			}

			// Check for OAuth authorization
			string version = ctx.GetInput("version");
			// Only the exact strings "1.0" and "2.0" turn on OAuth; any other value, such as "1",
			// sends no Authorization header.
			if ( !OAuthValidator.IsNullOrEmpty( version)
				 && ( version.Equals("1.0") || version.Equals("2.0") ) ) {
				// Get authorization resource
				OAuthSettings authorization = OAuthSettings.getAuth( ctx );

				// Add authorization headers
				request.AddHeader( "Authorization" , AuthHeaderBuilder.generateAuthSignature( authorization , "POST" , request.GetUrl() ) );
			}
				
			request.Post();
			ctx.SetOutput("statuscode", request.GetStatusLine());

			string response = request.GetResponseText();
			ctx.SetOutput("rss:guid", Core.Hash(response));


			// The mime type and the file name must both be non-empty; if either is empty, neither
			// output is set.
			if ( !request.GetResponseMimeType().Equals("") && !request.GetResponseFileName().Equals(""))
			{
				ctx.SetOutput("ssl:issuer", request.GetResponseMimeType());
				ctx.SetOutput("ssl:subject", request.GetResponseFileName());
			}

			this._Cookies = request.GetCookies();
			this._Headers = request.GetResponseHeaders();

			Core.PrintCookies( ctx, this._Cookies );
			Core.PrintHeaders( ctx, this._Headers );
			ctx.SetOutput("content", response);
			ctx.PushItem( "Post to " + ctx.GetInput("url") , response);
			return;
		}
	}
}
