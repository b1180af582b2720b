/*
 * Exposes a PGP key creation operation that forwards the request to the openpgpportCreatePGPKey
 * keyword. The constructor registers the operation description with an empty method list and,
 * unlike certificate creation, attaches no role restriction. Exec rejects requests whose referer
 * form value is empty or not from the host with 403 and sets X-Frame-Options. It then calls the
 * keyword directly with the caller's context rather than through a wrapping HelpPageBase.
 * GetRootKeyWord returns this instance, and ExecRSB runs it by applying a context.
 */
using QuadeRix;

namespace MelmeTro.src {
    internal sealed class createPGPKey_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver {
        public createPGPKey_rsb() : base(null, null, null, "*") {
            QuadeRix.OperationInfo pro = new QuadeRix.OperationInfo("createPGPKey.rsb");
            pro.SetDefaultValidate(true);
// PortId, FirstName, Email and Passphrase are required; the optional inputs default to
// ValidityPeriod 1, KeyAlgorithm RSA, KeyLength 1024, KeyEncryptionAlgorithm CAST5 and
// KeySignatureHashAlgorithm SHA1, each bounded by its values list where one is given.
pro.Connect("<rsb:info title=\"CreatePGPKey\" description=\"Create the PGP key.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"Port ID\" required=\"True\" />\n<input name=\"FirstName\" description=\"The firstName.\" required=\"True\" />\n<input name=\"LastName\" description=\"The lastName.\" required=\"False\" />\n<input name=\"Email\" description=\"The email.\" required=\"True\" />\n<input name=\"Passphrase\" description=\"The passphrase.\" required=\"True\" />\n<input name=\"ValidityPeriod\" description=\"Validity Period (in years).\" default=\"1\" required=\"False\" />\n<input name=\"KeyAlgorithm\" description=\"Key Algorithm.\" default=\"RSA\" values=\"RSA,DSA,RSA-Legacy\" required=\"False\" />\n<input name=\"KeyLength\" description=\"The Key length.\" default=\"1024\" values=\"512,1024,2048\" required=\"False\" />\n<input name=\"KeyEncryptionAlgorithm\" description=\"Key Encryption Algorithm.\" default=\"CAST5\" values=\"3DES,AES256,AES192,AES128,BLOWFISH,CAST5,IDEA\" required=\"False\" />\n<input name=\"KeySignatureHashAlgorithm\" description=\"Key Signature Hash Algorithm.\" default=\"SHA1\" values=\"MD5,SHA1,SHA256,SHA384,SHA512,SHA224\" required=\"False\" />\n<output name=\"UserId\" description=\"The key id of PGP key.\"/>\n<output name=\"KeyId\" description=\"The key id of PGP key.\"/>\n<output name=\"Passphrase\" description=\"The passphrase.\"/>\n</rsb:info>");
            pro.SetMethods("");
            D(pro);
        }

        protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
            QuadeRix.IFileAccessor ctx = QuadeRix.ContextFactory.CreateWrapper();
            // The referer check runs only when a wrapper exists and Validity.Depth() is at most 1.
            if (ctx != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IFileInfoReader request = ctx.CreateRequest();
                if (request != null) {
                    string referer = request.GetFormValue("referer");
                    string host = request.GetFormValue("host");
                    // A missing referer, or one that IsRefererFromHost rejects, leads to 403, and
                    // the return keeps the key from being created.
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
            // The header step uses its own wrapper and the same depth condition as the check
            // above.
            if (ctx_1 != null && ctxi.Format.Validity.Depth() <= 1) {
                QuadeRix.IDirectoryWriter response_1 = ctx_1.CreateResponse();
                response_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }
            // The keyword gets _meta, I(), b() and the flag true, with all callbacks left null.
            QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("openpgpportCreatePGPKey", (string)null, (string)null, "_meta", (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, (string)null, I(), b(), null, null, null, null, null, null, true, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ItemCallback)null, (QuadeRix.ErrorCallback)null), ctxi);
        }

        public QuadeRix.HelpPageBase GetRootKeyWord() {
            QuadeRix.HelpPageBase root = this;
            return root;
        }

        /// <summary>
        /// Applying the context to this instance is what drives Exec for the page.
        /// </summary>
        public void ExecRSB(QuadeRix.ScriptContext ctxi) {
            QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
    }
}
