/*
 * Fetches a URL with HTTP GET and reports the response through the context. ExecInner builds an
 * RssHttpClient from the input item and, when version is "1.0" or "2.0", adds an OAuth
 * Authorization header signed for "GET". It then reads the body as text. When localfile is given,
 * the raw response bytes are saved to that path after it is mapped through the context. The
 * status, body hash, cookies, headers and content then become outputs.
 */
using System;
using System.Net;
using HttpOpsl;
using QuadeRix;

namespace MelmeTro.HttpOps {
	public class Get : DsaContext, RSBOperation {

		private ObjectTable _Cookies = new ObjectTable();
		private ObjectTable _Headers = new ObjectTable();
		
		public string Info() {
			return "<rsb:info desc='Get a document from the Web using the HTTP get method.'>"
				+ Core.COMMON
				+ Core.AUTH
				+ Core.OAUTH_INPUTS
				+ "<input name=header:name#            desc='The name for each custom header to pass with the request.' />"
				+ "<input name=header:value#           desc='The value for each custom header to pass with the request.' />"
				+ "<input name=url                 desc='The URL to retrieve.' default='' required='true'/>"
				+ "<input name=ifmodifiedsince     desc='The if-modified-since date and time to use as a filter for the results retrieved (for example: Sat, 25 Feb 2006 04:11:47 GMT).' />"
				+ "<input name=localfile           desc='If specified, the results of the get will be written to this file.' />"
				+ "</rsb:info>";
		}
		public void Exec(RSBContext ctx) {
			this.handleRSBExceptions(ctx);
		}
		protected override void ExecInner(RSBContext ctx) {
			RssHttpClient request = null;

			// Use SSL path if defined
			if (OAuthValidator.isSecureRun())
				OAuthValidator.handleSSLRunFlow(ctx, new string[] { "localfile" });

			base.ctx = ctx;
			request = new RssHttpClient( ctx.GetInputItem() );

			String version = ctx.GetInput("version");
			// The header has to be added before request.Get below sends the request, and it is
			// signed over the URL the client already holds.
			if ( !OAuthValidator.IsNullOrEmpty( version)
				 && ( version.Equals("1.0") || version.Equals("2.0") ) ) {
				// Get authorization resource
				OAuthSettings authorization = OAuthSettings.getAuth( ctx );

				// Add authorization headers
				request.AddHeader( "Authorization" , AuthHeaderBuilder.generateAuthSignature( authorization , "GET" , request.GetUrl() ) );
			}
				
			//Read response text
			string response = request.Get();

			// write result to file
			string localfile = ctx.GetInput("localfile") ;
			// The file is written from GetResponseBytes, not from the decoded text, and the path
			// goes through ctx.MapPath first.
			if ( !OAuthValidator.IsNullOrEmpty( localfile) ) {
				OAuthValidator.WriteStreamToFile( ctx , request.GetResponseBytes(),
										 ctx.MapPath( localfile ) );
			}

			this._Cookies = request.GetCookies();
			this._Headers = request.GetResponseHeaders();
			ctx.SetOutput("statuscode", request.GetStatusLine());
			// The guid is a hash of the response text, so the same body gives the same guid on
			// every run.
			ctx.SetOutput("rss:guid", Core.Hash(response));
			if ( !request.GetResponseMimeType().Equals("") && !request.GetResponseFileName().Equals("") )
			{
				ctx.SetOutput("ssl:issuer", request.GetResponseMimeType());
				ctx.SetOutput("ssl:subject", request.GetResponseFileName());
			}
			Core.PrintCookies( ctx, this._Cookies );
			Core.PrintHeaders( ctx, this._Headers );
			ctx.SetOutput("content", response);
			ctx.PushItem("Get " + ctx.GetInput("url") , response);

			return;
		}
	}
}
