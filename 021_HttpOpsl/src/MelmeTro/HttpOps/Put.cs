/*
 * Sends an HTTP PUT and reports the response through the context. The body comes from putdata when
 * it is given; otherwise it is rebuilt as name=value pairs from the paramname and paramvalue
 * inputs. The encoding depends on whether version is "1.0" or "2.0", and those same versions add
 * an OAuth Authorization header signed over the content type and body. The client is created first
 * so that a secure run can switch it to non-blocking mode, and the body must be set before the
 * signature step reads it back through GetPostData. After Put, the status, body hash, cookies,
 * headers and content are written as outputs and one item is pushed.
 */
using System;
using System.Net;
using System.Text;
using HttpOpsl;
using QuadeRix;

namespace MelmeTro.HttpOps {
    public class Put : DsaContext, RSBOperation {

        private ObjectTable _Cookies = new ObjectTable();
        private ObjectTable _Headers = new ObjectTable();
        public string Info() {
			return "<rsb:info desc='Put a Web document using the HTTP put method. (Usually requires authentication.)'>"
				 + Core.COMMON
                 + Core.AUTH
				 + Core.OAUTH_INPUTS
                 + "<input name=header:name#            desc='The name for each custom header to pass with the request.' />"
                 + "<input name=header:value#           desc='The value for each custom header to pass with the request.' />"
                 + Core.PARAM
                 + "<input name=url                 desc='The destination URL.' default='' required='true'/>"
                 + "<input name=putdata             desc='Data to include in the put. Use file:// followed by a file path to post the contents of a file.' default='' />"
                 + "<input name=contenttype         desc='The content type for the put.' default='text/html' />"
                 + "</rsb:info>";
		}

        public void Exec(RSBContext ctx) {
            this.handleRSBExceptions(ctx);
        }

        protected override void ExecInner(RSBContext ctx) {
            RssHttpClient request = new RssHttpClient( ctx.GetInputItem() );

            // Use SSL path if defined
            if (OAuthValidator.isSecureRun()) {
				OAuthValidator.handleSSLRunFlow(ctx, null);
				// Non-blocking mode is set only on a secure run; otherwise the client keeps its
				// default mode.
				request.SetBlocking( false );
			}
            
            base.ctx = ctx;

            string putdata = ctx.GetInput("putdata");
            string contenttype = ctx.GetInput("contenttype");
            string version = ctx.GetInput("version");
            StringBuilder tempPutData = new StringBuilder();

            // If there is no putdataContents present, then we attempt to rebuild the post body
            // from the specified parameter inputs.  Note that if previous operation or attribute
            // resolution messes up the separator character that is passed, then this will not work
            // as expected and the postdata will have to be explicitly initalized from the caller.
            if ( OAuthValidator.IsNullOrEmpty( putdata) ) {
				// This path runs only when putdata is empty and at least one paramname exists; if
				// neither is present, the body stays empty.
				if ( ctx.GetInputItem().GetAttrCount("paramname") > 0) {
                    // Rebuild from paramname, paramvalue, sep
                    int paramNameCount = ctx.GetInputItem().GetAttrCount("paramname");
                    int paramValueCount = ctx.GetInputItem().GetAttrCount("paramvalue");
                    // The counts must match before any pair is read, so ten names with nine values
                    // fail before any body is built.
                    if ( paramNameCount != paramValueCount ) {
                        throw new WrappedBusException("Mismatch between the paramname and paramvalue parameters.");
                    }
                    for ( int i = 0; i < paramNameCount; i++ ) {
                        string name = ctx.GetInput("paramname" , i);
                        string value = ctx.GetInput("paramvalue" , i);
                        // The separator goes before every pair except the first, so pairs a/1 and
                        // b/2 give "a=1&b=2".
                        if ( i > 0 ) {
                            tempPutData.Append("&");
                        }
                        tempPutData.Append(name);
                        tempPutData.Append("=");
                        // Values are encoded with AuthHeaderBuilder.urlEncode under the OAuth
                        // versions and with OAuthValidator.Encode otherwise; names are appended
                        // unencoded.
                        if ( !OAuthValidator.IsNullOrEmpty( version)
								&& ( version.Equals("1.0") || version.Equals("2.0") ) ) {
							tempPutData.Append( AuthHeaderBuilder.urlEncode(value));
						} else {
							tempPutData.Append( OAuthValidator.Encode(value) );
						}
                    } // for(i) loop
                }
			} else {
				// The comparison is exact and case-sensitive, so putdata is encoded only for this
				// content type; with any other type it is sent unchanged.
				if ( contenttype.Equals("application/x-www-form-urlencoded") ) {
					if ( OAuthValidator.IsNullOrEmpty( version)
						 || ( !version.Equals("1.0") && !version.Equals("2.0") ) )
						tempPutData.Append( OAuthValidator.Encode(putdata) );
					else
						tempPutData.Append( AuthHeaderBuilder.urlEncode(putdata) );
				} else {
					tempPutData.Append( putdata );
				}
			}

            // This is set unconditionally, so the body is an empty string when neither source
            // supplied data.
            request.SetPostData( tempPutData.ToString() );

            // Check for OAuth authorization
			if ( !OAuthValidator.IsNullOrEmpty( version)
				 && ( version.Equals("1.0") || version.Equals("2.0") ) ) {
				// Get authorization resource
				OAuthSettings authorization = OAuthSettings.getAuth( ctx);
				// The content type and, when non-empty, the body are handed to the OAuth settings
				// before the signature is generated from them with "PUT" and the request URL.
				authorization.setContentType(contenttype);
				if ( tempPutData.Length > 0 )
					authorization.setRequestMessage( request.GetPostData() );

				// Add authorization headers
				request.AddHeader( "Authorization" , AuthHeaderBuilder.generateAuthSignature( authorization , "PUT" , request.GetUrl() ) );
			}

			request.SetContentType(contenttype);

			//Read response text
			string response = request.Put();

            // Both fields are replaced on each run with the latest response values.
            this._Cookies = request.GetCookies();
            this._Headers = request.GetResponseHeaders();

            ctx.SetOutput("statuscode", request.GetStatusLine());
            ctx.SetOutput("rss:guid", Core.Hash(response));
            // The mime type and the file name must both be non-empty; if either is empty, neither
            // output is set.
            if ( !request.GetResponseMimeType().Equals("") && !request.GetResponseFileName().Equals(""))
            {
                ctx.SetOutput("ssl:issuer", request.GetResponseMimeType());
                ctx.SetOutput("ssl:subject", request.GetResponseFileName());
            }

            Core.PrintCookies( ctx, this._Cookies );
            Core.PrintHeaders( ctx, this._Headers );
            ctx.SetOutput("content", response);
            ctx.PushItem( "Put to " + ctx.GetInput("url") , response);

            return;
        }

    }
}
