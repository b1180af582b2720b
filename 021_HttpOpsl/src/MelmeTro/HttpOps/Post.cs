using System;
using System.Net;
using System.Text;

using System.IO;
using HttpOpsl;
using QuadeRix;

namespace MelmeTro.HttpOps {
	/// <summary>
	/// Sends either postdata or a body rebuilt from paramname#/paramvalue# pairs. Postdata takes
	/// precedence when both are given.
	/// </summary>
	public class Post : DsaContext, RSBOperation {
		private ObjectTable _Cookies = new ObjectTable();
		private ObjectTable _Headers = new ObjectTable();

		public string Info() {
			return "<rsb:info desc='Post data to a URL using the HTTP post method.'>"
				    + Core.COMMON
					+ Core.AUTH
					+ Core.OAUTH_INPUTS
					+ "<input name=header:name#            desc='The name for each custom header to pass with the request.' />"
					+ "<input name=header:value#           desc='The value for each custom header to pass with the request.' />"
					+ Core.PARAM
					+ "<input name=url                 desc='The destination URL.' default='' required='true'/>"
					+ "<input name=postdata            desc='Data to include in the post. Use file:// followed by a file path to post the contents of a file.' default='' />"
					+ "<input name=contenttype         desc='The content type for the post.' default='application/x-www-form-urlencoded' />"
					+ "<input name=formencoding        desc='When encoding paramname# and paramvalue#, the format to use.' values='URLENCODED,FORMDATA' default='URLENCODED'/>"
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
			request = new RssHttpClient( ctx.GetInputItem() );
			string postdata = ctx.GetInput("postdata");
			string contenttype = ctx.GetInput("contenttype");
			string version = ctx.GetInput("version");

			StringBuilder tempPostData = new StringBuilder();

			// If there is no PostdataContents present, then we attempt to rebuild the post body
			// from the specified parameter inputs.  Note that if previous operation or attribute
			// resolution messes up the separator character that is passed, then this will not work
			// as expected and the postdata will have to be explicitly initalized from the caller.


			if ( OAuthValidator.IsNullOrEmpty( postdata) ) {
				// With no postdata and no paramname inputs, the body stays empty and SetPostData
				// is never called.
				if ( ctx.GetInputCount("paramname") > 0) {
					// Rebuild from paramname, paramvalue, sep
					int paramNameCount = ctx.GetInputCount("paramname");
					int paramValueCount = ctx.GetInputCount("paramvalue");
					// Names and values are paired by index, so the two counts must match.
					if ( paramNameCount != paramValueCount ) {
						throw new WrappedBusException("Mismatch between the paramname and paramvalue parameters.");
					}
					// Is it a FORMDATE request?  if so then handle it the special way
					bool isFormData = ctx.GetInput("formencoding").ToUpper().Equals("FORMDATA");
					// In multipart mode, fields go through AddFormField and UploadFile.
					// tempPostData stays empty, so no body is set below.
					if ( isFormData ) {
						// Set type
						request.SetRequestType("MULTIPARTFORMDATA");
					}

					for ( int i = 0; i < paramNameCount; i++ ) {
						string name = ctx.GetInput("paramname" , i);
						string value = ctx.GetInput("paramvalue" , i);
						if ( isFormData) {
							// FORMDATA file upload dectection
							if ( value.ToLower().StartsWith("file:///")) {
								// File attachment special case
								try {
									request.UploadFile( name , value.Substring(8) );
								} catch ( Exception e) {
									// Any failure from UploadFile surfaces only as this message,
									// and the caught exception is not carried along.
									throw new WrappedBusException("Unable to open the file.");
								}
							} else {
								// No file attachment
								request.AddFormField( name , value);
							}
						} else {
							// No file starter case
							if ( value.ToLower().StartsWith("file:///")) {
								throw new WrappedBusException("file:///filename is only supported for FORMDATA formencoding (URLENCODED,FORMDATA).");
							}
							// FormData not used, so append the sep to the amount
							// of param pairs that we have already indexed

							if ( i > 0 ) {
								// The separator goes before every pair but the first, giving
								// a=1&b=2.
								tempPostData.Append("&");
							}
							tempPostData.Append(name);
							tempPostData.Append("=");
							// OAuth versions use AuthHeaderBuilder.urlEncode and other runs use
							// OAuthValidator.Encode. The same rule applies to raw postdata below.
							if ( !OAuthValidator.IsNullOrEmpty( version)
								 && ( version.Equals("1.0") || version.Equals("2.0") ) ) {
								tempPostData.Append( AuthHeaderBuilder.urlEncode(value));
							} else {
								tempPostData.Append( OAuthValidator.Encode(value) );
							}
						}
					} // for(i) loop
				}
			} else {
				// Raw postdata is encoded only for this exact, case-sensitive content type. Any
				// other type is sent unchanged.
				if ( contenttype.Equals("application/x-www-form-urlencoded") ) {
					if ( OAuthValidator.IsNullOrEmpty( version)
						 || ( !version.Equals("1.0") && !version.Equals("2.0") ) )
						tempPostData.Append( OAuthValidator.Encode(postdata) );
					else
						tempPostData.Append( AuthHeaderBuilder.urlEncode(postdata) );
				} else {
					tempPostData.Append( postdata );
				}
			}

			if ( tempPostData.Length > 0 ) {
				request.SetPostData( tempPostData.ToString() );
			}

			// Check for OAuth authorization
			if ( !OAuthValidator.IsNullOrEmpty( version)
				 && ( version.Equals("1.0") || version.Equals("2.0") ) ) {
				// Get authorization resource
				OAuthSettings authorization = OAuthSettings.getAuth( ctx);
				// Content type and body are set on the settings before the signature is generated.
				// The body is read back from the request after SetPostData.
				authorization.setContentType(contenttype);
				if ( tempPostData.Length > 0 )
					authorization.setRequestMessage( request.GetPostData() );

				// Add authorization headers
				request.AddHeader( "Authorization" , AuthHeaderBuilder.generateAuthSignature( authorization , "POST" , request.GetUrl() ) );
			}
			// The content type is applied to the request after the Authorization header is built.
			request.SetContentType(contenttype);

			// Read response
			String response = request.Post();


			this._Cookies = request.GetCookies();
			this._Headers = request.GetResponseHeaders();

			ctx.SetOutput("statuscode", request.GetStatusLine());
			ctx.SetOutput("rss:guid", Core.Hash(response));
			if ( !request.GetResponseMimeType().Equals("") && !request.GetResponseFileName().Equals(""))
			{
				ctx.SetOutput("ssl:issuer", request.GetResponseMimeType());
				ctx.SetOutput("ssl:subject", request.GetResponseFileName());
			}

			Core.PrintCookies( ctx, this._Cookies );
			Core.PrintHeaders( ctx, this._Headers );
			ctx.SetOutput("content", response);
			ctx.PushItem( "Post to " + ctx.GetInput("url") , response);
			return;
		}
	}
}
