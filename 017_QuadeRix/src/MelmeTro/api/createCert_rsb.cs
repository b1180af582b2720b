/*
 * Exposes a certificate-creation operation that accepts only POST and is guarded by an admin role
 * restriction. The constructor registers the operation's input and output description and then the
 * restriction. Exec checks that the referer form value comes from the host, answering 403 and
 * stopping otherwise, sets a frame header, and then runs the portCreateCertificate keyword with
 * the caller's context through a wrapping HelpPageBase. GetRootKeyWord and ExecRSB let callers
 * resolve this object as its own root and run it by applying a context to it.
 */
using QuadeRix;

namespace MelmeTro.api {
    internal sealed class createCert_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public createCert_rsb() : base(null, null, null, "*") {
            QuadeRix.OperationInfo pro = new QuadeRix.OperationInfo("createCert.rsb");
            pro.SetDefaultValidate(true);
// The required inputs are Filename, CommonName, Serialnumber and Password; optional ones carry
// defaults such as Expiration 1 and KeySize 1024, chosen from 512, 1024 or 2048.
pro.Connect("<rsb:info title=\"CreateCertificate\" description=\"Create the public/private certificate key pair.\" treatas=\"list\" >\n<input name=\"Filename\" description=\"The file name.\" required=\"True\" />\n<input name=\"CommonName\" description=\"The common name.\" required=\"True\" />\n<input name=\"Serialnumber\" description=\"The serial number.\" required=\"True\" />\n<input name=\"Password\" description=\"The password.\" required=\"True\" />\n<input name=\"Country\" description=\"The country.\" required=\"False\" />\n<input name=\"Email\" description=\"The email.\" required=\"False\" />\n<input name=\"Expiration\" description=\"The expiration (in years).\" default=\"1\" required=\"False\" />\n<input name=\"KeySize\" description=\"The key size.\" default=\"1024\" values=\"512,1024,2048\" required=\"False\" />\n<input name=\"SignatureAlgorithm\" description=\"The signature algorithm.\" default=\"SHA256\" required=\"False\" />\n<input name=\"Locality\" description=\"The locality.\" required=\"False\" />\n<input name=\"Organization\" description=\"The organization.\" required=\"False\" />\n<input name=\"OrganizationalUnit\" description=\"The organizational unit.\" required=\"False\" />\n<input name=\"State\" description=\"The state.\" required=\"False\" />\n<output name=\"Name\" description=\"The file name.\"/>\n<output name=\"Password\" description=\"The password.\"/>\n<output name=\"Pubname\" description=\"The public cert file name.\"/>\n</rsb:info>");
            // Only the post method is registered, whereas PGP key creation passes an empty method
            // list.
            pro.SetMethods("post");
            D(pro);
            // The restriction names the admin keyword and the melmetro_admin and Administrators
            // groups, and it is attached with S only after D has registered the operation info.
            QuadeRix.RestrictKeyword fmi = new QuadeRix.RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, b());
            S(fmi);
        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // The referer check runs only when a wrapper exists and Validity.Depth() is at most 1;
            // otherwise execution goes straight on to the header and the keyword call.
            if (ctx != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IFileInfoReader request = ctx.CreateRequest();
                if (request != null) {
                    string referer = request.GetFormValue("referer");
                    string host = request.GetFormValue("host");
                    // A null or empty referer, or one that IsRefererFromHost does not match to the
                    // host value, yields 403; the return stops certificate work even when no
                    // response object could be made.
                    if (!(!QuadeRix.RsbUtilities.IsNullOrEmpty(referer) && QuadeRix.RsbUtilities.IsRefererFromHost(referer, host))) {
                        QuadeRix.IDirectoryWriter response = ctx.CreateResponse();
                        if (response != null) {
                            response.SetStatusCode2(403);
                        }
                        return;
                    }
                }
            }
            QuadeRix.IFileAccessor ctx_1 = QuadeRix.ContextFactory.CreateWrapper();
            // A fresh wrapper is made for the header under the same depth condition, so SAMEORIGIN
            // framing is set only after the referer check has passed.
            if (ctx_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IDirectoryWriter response_1 = ctx_1.CreateResponse();
                response_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The inner page carries the post method and a callback that runs
            // portCreateCertificate with _meta and every other string argument null, using the
            // context handed to the callback.
            QuadeRix.HelpPageBase execMeta = new QuadeRix.HelpPageBase("post", null, null, "*", new QuadeRix.ItemCallback((QuadeRix.ScriptContext ctxi_1) => {
                QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portCreateCertificate", (string)null, (string)null, "_meta", (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi_1);
                return;
            }), (QuadeRix.ErrorCallback)null, (QuadeRix.ItemCallback)null);
            // The wrapper gets the same b() and I() values that the keyword call inside it uses,
            // before ApplyContext runs it against ctxi.
            execMeta.v(b());
            execMeta.L(I());
            QuadeRix.HelpPageBase.ApplyContext(execMeta, ctxi);
        }

        /// <summary>
        /// The resolver's root is the page itself.
        /// </summary>
        public QuadeRix.HelpPageBase GetRootKeyWord() {
            QuadeRix.HelpPageBase root = this;
            return root;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
