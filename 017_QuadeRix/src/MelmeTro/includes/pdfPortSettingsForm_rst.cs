/*
 * Renders the HTML settings form for a PDF port, submitted with PUT to api/ports.rsd, as a series
 * of writes to the script context's output. The static markup comes from PrintElement calls whose
 * bracketed expressions read the port item, so the port fields show values only if port is already
 * set in the context. The template dropdown is built in three steps: the first write opens the
 * select, a pdfportListTemplate call fills it through WriteTemplateOption for each row in out1,
 * and the next write closes it. LocalFolders.rst is included between the Local Folders heading and
 * the Other Settings section.
 */
namespace MelmeTro.includes
{
    using System;
    
    internal   sealed class pdfPortSettingsForm_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
        /// <summary>
        /// Created on first use in Exec and reused by later calls; it wraps WriteTemplateOption.
        /// </summary>
        private   static QuadeRix.ItemCallback templateOptionCallback;
        public pdfPortSettingsForm_rst() : 
                base(null, null, null, "*")
        {
        }
        
        protected internal override void Exec(QuadeRix.ScriptContext ctxi)
        {
            // The header is written only when CreateWrapper returns a wrapper and Validity.Depth()
            // is at most 1; otherwise rendering continues without it.
            QuadeRix.IFileAccessor head_rsbvariable_ = QuadeRix.ContextFactory.CreateWrapper();
            QuadeRix.IDirectoryWriter vttsvar_header;
            if ((((head_rsbvariable_ != null) 
                        && ctxi.Format.Validity.Depth() <= 1)))
            {
                vttsvar_header = head_rsbvariable_.CreateResponse();
                vttsvar_header.SetHeader("X-Frame-Options", "SAMEORIGIN");
            }

                // Opens the form and the template select and leaves the select open for the
                // options written next. The blank option is marked selected only when
                // port.templatefile is empty. The read-only Port Id box has no name attribute, so
                // a browser does not submit it; the hidden portid field carries page.currentportid
                // instead.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("<form class=\"form-horizontal form-settings sync-changes\" id=\"pdfPortSettings\" name=\"pdfPortSettings\" role=\"form\" action=\"api/ports.rsd\" method=\"PUT\" autocomplete=\"off\" data-success-message=\"Port profile was saved.\">\r\n\r\n" +
                        "  <div id=\"paidMention\">\r\n" +
                        "    <i><small>*These features are not available in the free version. Click <a href=\"http://www.vendor.example/order/\" target=\"_blank\">here</a> for other licensing options.</small></i" +
                        ">\r\n" +
                        "  </div>\r\n" +
                        "  \r\n" +
                        "  <input type=\"password\" name=\"no-password\" class=\"rsb-form-nosubmit\" value=\"\" style=\"dis" +
                        "play:none\"/>\r\n" +
                        "  <input type=\"hidden\" name=\"portid\" id=\"settingsPortId\" value=\"[page.currentportid]\"/>\r\n" +
                        "  \r\n" +
                        "  <h4 class=\"page-header\">Configuration</h4>\r\n\r\n" +
                        "  [SaveChanges()]\r\n\r\n" +
                        "  <div class=\"form-group\">\r\n" +
                        "    <label for=\"portid\" class=\"col-sm-3 control-label\">Port Id:</label>\r\n" +
                        "    <div class=\"col-sm-4\">\r\n" +
                        "      <input type=\"text\" class=\"form-control rsb-form-nosubmit\" id=\"portid\" placeholder=\"Port ID\" value=\"[port.portid | htmlenc" +
                        "ode]\" readonly/>\r\n" +
                        "    </div>\r\n" +
                        "  </div>\r\n\r\n  <div class=\"form-group\">\r\n    <label for=\"templatefile\" class=\"c" +
                        "ol-sm-3 control-label\">Template File:</label>\r\n" +
                        "    <div class=\"col-sm-4\">\r\n" +
                        "      <select class=\"form-control\" name=\"templatefile\" id=\"templatefile\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"\">\r\n" +
                        "        <option value=\"\" [port.templatefile | equals(\'\', \'selected\', \'\')]></option>", false, false), ctxi);
                // Unsets the whole input item before adding portid, so fields left in input by
                // earlier steps are not passed to pdfportListTemplate.
                QuadeRix.UnsetElement.Unset(new QuadeRix.UnsetElement("input", null, null), ctxi);
                QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "input.portid", "[port.portid]", null, null), ctxi);
                string vttsvar_path = "pdfportListTemplate";
                string vttsvar_oinput = "input";
                string vttsvar_odata = "out1";
                string vttsvar_eoptions = "_meta";
                string vttsvar_ssqlInput = this.I();
                string vttsvar_iusername = this.b();
                System.Boolean vttsvar_bisAdmin = false;
                if ((templateOptionCallback == null))
                {
                    templateOptionCallback = new QuadeRix.ItemCallback(WriteTemplateOption);
                }

                // Each row returned into out1 triggers WriteTemplateOption, which appends one
                // option to the open select. If no rows come back, only the blank option remains.
                QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(vttsvar_path, vttsvar_oinput, vttsvar_odata, vttsvar_eoptions, null, null, null, null, null, null, null, null, null, null, null, null, null, vttsvar_ssqlInput, vttsvar_iusername, null, null, null, null, null, null, vttsvar_bisAdmin, null, templateOptionCallback, null, null, null), ctxi);
                // Closes the select opened above. The automation checkbox declares 'false' as its
                // data-uncheckvalue. It is pre-checked when port.automationenabled lowercases to
                // 'true', so 'True' also matches.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n" +
                        "      </select>\r\n" +
                        "    </div>\r\n" +
                        "  </div>\r\n" +
                        "\r\n" +
                        "  <h4 class=\"page-header\"><span data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Automatio" +
                        "n settings control the behavior of the applicati" +
                        "on when translating is not initiated through th" +
                        "e admin console. The application will automatic" +
                        "ally attempt to translate files that are dropped in the send folder for this port.\">Automation Settings</span></h4>\r\n" +
                        "\r\n" +
                        "  <div class=\"form-group\">\r\n" +
                        "    <div class=\"col-sm-12 \">\r\n" +
                        "      <div class=\"checkbox\">\r\n" +
                        "        <label>\r\n" +
                        "          <input type=\"checkbox\" name=\"automationenabled\" id=\"automationenabled\" value=\"true\" data-uncheckvalue=\"false" +
                        "\" [port.automationenabled | tolower | equals(\'true\', \'checked\')]/> Enable automation\r\n" +
                        "        </label>\r\n" +
                        "      </div>\r\n" +
                        "    </div>\r\n" +
                        "  </div>\r\n" +
                        "\r\n" +
                        "  <h4 class=\"page-header\">Local Folders*</h4>\r\n", false, false), ctxi);
                // The included template writes its fields between the Local Folders heading and
                // the Other Settings heading, using the same context.
                QuadeRix.IncludeHandler.ExecuteIncluded(new QuadeRix.IncludeHandler("LocalFolders.rst", null, this.I()), ctxi);
                // Excluded extensions are shown HTML-encoded. Each LogDebug option is selected by
                // a lowercased match, so 'TRUE' selects True. If port.logdebug is neither value,
                // no option is marked and a browser shows the first one, True.
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n\r\n  <h4 class=\"page-header\">Other Settings</h4>\r\n\r\n  <div class=\"form-group\">\r\n    <label for" +
                        "=\"excludedextensions\" class=\"col-sm-3 control-label\">" +
                        "Excluded Extensions:</label>\r\n" +
                        "    <div class=\"col-sm-4\">\r\n" +
                        "      <input type=\"text\" class=\"form-control\" name=\"excludedextensions\" id=\"excludedextensions\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" placeholder=\"Ex" +
                        "cluded Extensions\" data-content=\"The port will not process files" +
                        " that contain these extensions. When specifying" +
                        " multiple extensions, separate them with a comm" +
                        "a (Ex: .tmp,.exe,.dll,.lib).\" value=\"[port.excludedextensions | htmlencode]\"/>\r\n" +
                        "    </div>\r\n" +
                        "  </div>\r\n" +
                        "\r\n" +
                        "  <div class=\"form-group\">\r\n" +
                        "    <label for=\"logdebug\" class=\"col-sm-3 control-label\">LogDebug:</label>\r\n" +
                        "    <div class=\"col-sm-2\">\r\n" +
                        "      <select class=\"form-control\" name=\"logdebug\" id=\"logdebug\" data-toggle=\"popover\" data-html=\"true\" data-trigger=\"hover\" data-content=\"Enables enhanced logging for the" +
                        " application.\">\r\n" +
                        "        <option value=\"true\" [port.logdebug | tolower | equals(\'true\', \'s" +
                        "elected\')]>True</option>\r\n" +
                        "        <option value=\"false\" [port.logdebug | tolower | equals(\'false\', \'se" +
                        "lected\')]>False</option>\r\n" +
                        "      </select>\r\n" +
                        "    </div>\r\n" +
                        "  </div>\r\n" +
                        "</form>", false, false), ctxi);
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
        
        /// <summary>
        /// Writes one option per row and skips rows with no out1.filename. The option is selected
        /// when port.templatefile equals the row's raw filename; for example, 'report.pdf' in both
        /// selects that row. The filename is HTML-encoded for both the value and the label.
        /// </summary>
        private   static void WriteTemplateOption(QuadeRix.ScriptContext ctxi_1)
        {
            if ((QuadeRix.CheckStatement.EvaluateValue(new QuadeRix.CheckStatement(null, "out1.filename", "hasvalue", null, null, null, null), ctxi_1) == true))
            {
                QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement("\r\n" +
                        "            <option value=\"[out1.filename | htmlencode]\" [port.te" +
                        "mplatefile | equals(\'[out1.filename]\', \'selecte" +
                        "d\', \'\')]>[out1.filename | htmlencode]</option>", false, false), ctxi_1);
            }
        }
    }
}
