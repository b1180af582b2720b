/*
 * Builds server-side pages that run inside a QuadeRix script context. oraclePortAdvancedForm_rst
 * sets a same-origin framing header and then includes databaseAdvancedForm.rst. pageurl_rst reads
 * request server variables into page.port, page.protocol, page.virtualdir and page.publicdomain,
 * and then combines them into page.puburl. When no settings item exists yet, pageurl_rst first
 * calls portGetProfile, whose callback stores the result as the settings item, so
 * settings.PublicDomain can replace the request host. Each step reads items that earlier steps
 * wrote, so the order of the SetTag calls matters.
 */
namespace MelmeTro.includes
{
    using System;
    
    internal   sealed class oraclePortAdvancedForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        public oraclePortAdvancedForm_rst() : 
                base(null, null, null, "*")
        {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // CreateWrapper can return null. The header is written only when a wrapper exists and
            // the context's Validity.Depth() is at most 1; otherwise the step is skipped and the
            // page still renders.
            QuadeRix.IFileAccessor head_rsbvariable_ = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter vttsvar_header;
            if ((((head_rsbvariable_ != null) 
                        && ctxi.Format.Validity.Depth() <= 1)))
            {
                vttsvar_header = head_rsbvariable_.CreateResponse();
                // SAMEORIGIN tells browsers to show the response in a frame only on pages of the
                // same origin.
                vttsvar_header.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }

                // The included template runs in the same context ctxi, so it shares items with
                // this page.
                QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("databaseAdvancedForm.rst", null, this.I()), ctxi);
        }

        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            // Returns this instance, so the page resolves as its own root keyword.
            return this;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
             // Passes this page and the context to HelpPageBase.ApplyContext.
             QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
        
        internal   sealed class PortRequestState
        {
            
            internal  System.String Target;
            
            internal  System.Boolean IsActive;
            
            internal  QuadeRix.CertificateRecord Session;
            
            internal  QuadeRix.ElementList Context;
            
            internal  QuadeRix.MimeMessage Handler;
            
            internal  System.String Message;
            
            internal  System.Boolean IsClosed;
            
            internal  System.Boolean IsPending;
            
            internal  System.String Source;

            internal PortRequestState()
            {
            }
        }
    }
    
    /// <summary>
    /// Works out the parts of the page's public URL from the request and an optional profile
    /// setting, and leaves them in page.* items for other code in the context to read.
    /// </summary>
    internal   sealed class pageurl_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>The aliases of a service entry, joined by spaces.</summary>
        internal static string GetHostAliases(nsoftware.Sys.Internal.Public.servent entry, char check1, char check2)
        {
            return zalvodor.ServiceLookup.GetServiceAliases(entry);
        }

        /// <summary>
        /// Created on first use in Exec and reused by every later call; it wraps
        /// CaptureProfileSettings.
        /// </summary>
        private   static QuadeRix.ItemCallback profileCallback;
        public pageurl_rst() : 
                base(null, null, null, "*")
        {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            QuadeRix.IFileAccessor head_rsbvariable_ = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter vttsvar_header;
            if ((((head_rsbvariable_ != null) 
                        && ctxi.Format.Validity.Depth() <= 1)))
            {
                vttsvar_header = head_rsbvariable_.CreateResponse();
                vttsvar_header.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }

                // SERVER_PORT falls back to '8001' when empty and is lowercased. Later steps
                // compare it as a string to '80' and '443'.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.port", "[_request.server:SERVER_PORT | def(\'8001\') | tolower]", null, null), ctxi);
                // Removes the port suffix when it matches page.port: with HTTP_HOST 'host:8001'
                // and page.port '8001', the ':8001' match is removed, leaving 'host'.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.localhost", "[_request.server:HTTP_HOST | def(\'localhost\') | tolower | regexreplace(\'(:[page.port])\',\'\')]", null, null), ctxi);
                // HTTPS is uppercased and compared to 'OFF', so a value of 'off' gives 'http' and
                // 'on' gives 'https'.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.protocol", "http[_request.server:HTTPS | toupper | equals(\'OFF\', \'\', \'s\')]", null, null), ctxi);
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.virtualdir", "[null | def(\'~/\') | tourl(false) | replace(\'[page.protocol]://\',\'\')]", null, null), ctxi);
                // tmp.idx is one past the first slash. In 'host:8001/app/' that slash is at index
                // 9, so tmp.idx is 10.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "tmp.idx", "[page.virtualdir | find(\'/\') | add(\'1\')]", null, null), ctxi);
                // Keeps the path after the first slash only when something follows it. Length 14 >
                // 10 gives 'app/', while 'host:8001/' (length 10) leaves the virtual directory
                // empty.
                if ((QuadeRix.MatchElement.IsMatch(new QuadeRix.MatchElement("true", 0, "[page.virtualdir | getlength() | greaterthan(\'[tmp.idx]\') | tolower()]"), ctxi) == true))
                {
                    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.virtualdir", "[page.virtualdir | substring(\'[tmp.idx]\')]", null, null), ctxi);
                }
                else
                {
                    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.virtualdir", "", null, null), ctxi);
                }

                // Defaults the public domain to the request host; it is replaced below only when
                // settings.PublicDomain has a value.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.publicdomain", "[page.localhost]", null, null), ctxi);
                // The profile is fetched only when the context has no settings item, so a settings
                // item set earlier is reused.
                if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement("settings", null, "notnull", null, null, null), ctxi) == false))
                {
                    try
                    {
                        // input.type is the only field this block sets on the input item before
                        // portGetProfile reads it.
                        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.type", "AS2", null, null), ctxi);
                        string vttsvar_path = "portGetProfile";
                        string vttsvar_oinput = "input";
                        string vttsvar_odata = "profile";
                        string vttsvar_eoptions = "_meta";
                        string vttsvar_ssqlInput = this.I();
                        string vttsvar_iusername = this.b();
                        System.Boolean vttsvar_bisAdmin = false;
                        if ((profileCallback == null))
                        {
                            profileCallback = new QuadeRix.ItemCallback(CaptureProfileSettings);
                        }

                        // Calls portGetProfile with input as the input item and profile as the
                        // output item, and hands it profileCallback so CaptureProfileSettings can
                        // set settings.
                        QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(vttsvar_path, vttsvar_oinput, vttsvar_odata, vttsvar_eoptions, null, null, null, null, null, null, null, null, null, null, null, null, null, vttsvar_ssqlInput, vttsvar_iusername, null, null, null, null, null, null, vttsvar_bisAdmin, null, profileCallback, null, null, null), ctxi);
                    }
                    catch (System.Exception vttsvar_svxeException)
                    {
                        RSBException vttsvar_vxrsbeInvalid = null;
                        // Every exception becomes an RSBException. One that already is an
                        // RSBException is kept as is; any other is wrapped with code 'system' and
                        // the message from ProtocolException.GetMessage.
                        bool bcatched1663_787 = ((object)vttsvar_svxeException is RSBException);
                        if (bcatched1663_787)
                        {
                            vttsvar_vxrsbeInvalid = ((RSBException)(vttsvar_svxeException));
                        }
                        else
                        {
                            vttsvar_vxrsbeInvalid = new RSBException("system", QuadeRix.ProtocolException.GetMessage(vttsvar_svxeException));
                        }

                        bool vttsvar_Z = false;
                        QuadeRix.CatchStatement vttsvar_R = new QuadeRix.CatchStatement("*");
                        // A catch-all CatchStatement gets the first chance to handle the error. If
                        // TryCatch accepts it, Cleanup runs in finally and Exec continues with
                        // page.publicdomain still set to the request host.
                        if (((vttsvar_Z == false) 
                                        && QuadeRix.CatchStatement.TryCatch(vttsvar_R, vttsvar_vxrsbeInvalid, ctxi)))
                        {
                            vttsvar_Z = true;
                            try
                            {
                            }
                            finally
                            {
                                QuadeRix.CatchStatement.Cleanup(vttsvar_R, ctxi);
                            }
                        }

                        // An unhandled error is rethrown as the RSBException built above, which
                        // ends Exec before page.puburl is set.
                        if ((vttsvar_Z == false))
                        {
                            throw vttsvar_vxrsbeInvalid;
                        }
                    }
                }

                // A non-empty settings.PublicDomain overrides the request host in the public URL.
                if ((QuadeRix.CheckStatement.EvaluateValue(new QuadeRix.CheckStatement(null, "settings.PublicDomain", "hasvalue", null, null, null, null), ctxi) == true))
                {
                    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.publicdomain", "[settings.PublicDomain]", null, null), ctxi);
                }

                // page.defaultport becomes true only for http on port 80 or https on port 443, and
                // the port checks are exact string matches.
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.defaultport", "false", null, null), ctxi);
                if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.protocol", "equalsignorecase", "http", null, null), ctxi) == true))
                {
                    if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.port", "equals", "80", null, null), ctxi) == true))
                    {
                        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.defaultport", "true", null, null), ctxi);
                    }
                }

                if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.protocol", "equalsignorecase", "https", null, null), ctxi) == true))
                {
                    if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.port", "equals", "443", null, null), ctxi) == true))
                    {
                        QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.defaultport", "true", null, null), ctxi);
                    }
                }

                if ((QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, "page.defaultport", "equals", "false", null, null), ctxi) == true))
                {
                    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.puburl", "[page.protocol]://[page.publicdomain]:[page.port]/[page.virtualdir]", null, null), ctxi);
                }
                else
                {
                    QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "page.puburl", "[page.protocol]://[page.publicdomain]/[page.virtualdir]", null, null), ctxi);
                }
        }

        public QuadeRix.HelpPageBase GetRootKeyWord()
        {
            return this;
        }

        public void ExecRSB(QuadeRix.ScriptContext ctxi)
        {
             QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
        }
        
        /// <summary>
        /// Swaps a new empty StreamBuffer in as the context's config field. It then stores the
        /// buffer's bytes, decoded as UTF-8, as the settings item under profile, and finally puts
        /// the saved field back.
        /// </summary>
        private   static void CaptureProfileSettings(QuadeRix.ScriptContext ctxi_1)
        {
            QuadeRix.InputStream originaloscript_ = null;
            try
            {
                QuadeRix.StreamBuffer smem_ = new QuadeRix.StreamBuffer();
                originaloscript_ = ctxi_1.GetConfigField();
                ctxi_1.SetConfigField(smem_);
                QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag("settings", null, QuadeRix.FileUtils.BytesToUtf8(smem_.ToArray()), null, "profile"), ctxi_1);
            }
            finally
            {
                // Runs in finally, so the saved config field is restored even when SetTag throws.
                ctxi_1.SetConfigField(originaloscript_);
            }
        }
    }
}
