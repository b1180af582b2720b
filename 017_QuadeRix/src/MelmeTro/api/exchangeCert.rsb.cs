/*
 * Exposes a post-only ExchangeCert operation whose inputs are declared in an rsb:info block, with
 * a RestrictKeyword built from "admin" and "melmetro_admin,Administrators" attached in the
 * constructor. Exec first answers 403 and stops when the request's referer is empty or not from
 * the given host. It then sets an X-Frame-Options header and finally runs a post handler whose
 * callback, ExchangeCertificate, forwards the whole ScriptContext to portExchangeCert.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuadeRix;

namespace MelmeTro.api 
{
    internal sealed class exchangeCert_rsb : HelpPageBase, IKeywordResolver
    {
   		public exchangeCert_rsb():base(null, null, null, "*")
		{
			OperationInfo ctxi = new OperationInfo("exchangeCert.rsb");
			ctxi.SetDefaultValidate(true);
			
			// START Standard Input/Attribute Section
			// This section constructs the builtin InputParameters, Attributes, and Columns collections.
			ctxi.Connect(@"<rsb:info title=""ExchangeCert"" description=""Exchange the specified certificate."" treatas=""list"" >
<input name=""PortId"" description=""The port id."" required=""True"" />
<input name=""Certificate"" description=""The certificate to exchange."" required=""True"" />
<input name=""ExchangeType"" description=""The exchange type. Validate values are AS2(Request, Response), OFTP(Deliver, Request, Replace)"" required=""True"" />
<input name=""CertificatePassword"" description=""The password of certificate(AS2)."" required=""False"" />
<input name=""CertificateUsage"" description=""The cryptographic function(s) for the certificate. Validate values are &apos;Encryption,Verification,ServerTLS,ClientTLS&apos;(AS2)."" required=""False"" />
<input name=""ResponseURL"" description=""The URL which the response should be sent(AS2)."" required=""False"" />
</rsb:info>");
			// Post is the only method here, matching the single post handler that Exec builds.
			ctxi.SetMethods("post");
			this.D(ctxi);

			RestrictKeyword restriction = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
			this.S(restriction);

			// End Standard Input/Attribute Section
		}

		protected internal override  void Exec(ScriptContext ctxi)
		{
			
			IFileAccessor context = ContextFactory.CreateWrapper();
			// Both blocks below run only when the validity depth is 0 or 1; at depth 2 or more the
			// referer test and the header are skipped and execution goes straight to the handler.
			if(context != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IFileInfoReader request = context.CreateRequest();
				if(request != null)
				{
					string referer = request.GetFormValue("referer");
					string host = request.GetFormValue("host");
					// An empty or missing referer fails before IsRefererFromHost is called, so a
					// referer of "" gives accepted false and a 403 whatever the host is.
					bool accepted = !RsbUtilities.IsNullOrEmpty(referer) && 
						QuadeRix.RsbUtilities.IsRefererFromHost(referer, host);
					if(!accepted)
					{
						IDirectoryWriter response = context.CreateResponse();
						if(response != null)
						{
							response.SetStatusCode2(403);
						}
						// Returning here skips the header and the handler, so the certificate
						// exchange never runs for a rejected request.
						return;
					}
				}
			}
			// A second wrapper is fetched for the header step, so the header is still set when the
			// first block found no request object.
			IFileAccessor context2 = ContextFactory.CreateWrapper();
			if(context2 != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IDirectoryWriter response2 = context2.CreateResponse();
				if(response2 != null)
				{
					response2.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
			}
			// The handler is built for post with ExchangeCertificate as its callback and gets this
			// object's b() and I() values before ApplyContext runs it against ctxi.
			HelpPageBase handler = new HelpPageBase("post",null,null,"*",
				new ItemCallback(ExchangeCertificate), null, null);
			
			handler.v(b());
			handler.L(I());
			HelpPageBase.ApplyContext(handler, ctxi);
		}

                public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase root = this;
            return root;
        }

        public void ExecRSB(ScriptContext ctxi) 
		{ 
			HelpPageBase.ApplyContext(this, ctxi);
		}

		private void ExchangeCertificate(ScriptContext ctxi)
		{
			// No input is copied explicitly; portExchangeCert receives ctxi as it stands, together
			// with I() and b().
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portExchangeCert",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}
    }
}
