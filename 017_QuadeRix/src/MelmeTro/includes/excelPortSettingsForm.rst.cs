/*
 * Renders a port's settings form as markup with bracketed placeholders, written to the script
 * context in pieces. Exec may first set a frame header. It then writes the form head, fills the
 * template-file dropdown by calling the "excelportListTemplate" keyword with WriteTemplateOption
 * as its per-item callback, writes the automation settings, pulls in LocalFolders.rst, and ends
 * with the other settings. The pieces must be written in this order because they all append to one
 * output, and the select element is opened in one piece and closed in a later one.
 */
using System.Configuration;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuadeRix;

namespace MelmeTro.includes 
{
    internal sealed class excelPortSettingsForm_rst : HelpPageBase, IKeywordResolver
    {
        /// <summary>
        /// Shared by all instances and created lazily in Exec on first use; it wraps a static
        /// method, so it holds no instance state.
        /// </summary>
        private static ItemCallback templateOptionCallback;
        
        public excelPortSettingsForm_rst() : base(null, null, null, "*")
        {
        }
                
        protected internal override  void Exec(ScriptContext ctxi)
        {
            IFileAccessor context = ContextFactory.CreateWrapper();
            // The frame header is added only when a wrapper exists and the format's validity depth
            // is at most one; if the response is null, the header is skipped and the page still
            // renders.
            if(context != null 
                    && ctxi.Format.Validity.Depth() <= 1)
            {
				IDirectoryWriter response = context.CreateResponse();
				if(response != null)
				{
					response.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
            }
            

            // Opens the form and the template select; placeholders such as [port.portid |
            // htmlencode] stay in the text for the output writer to resolve. The empty option is
            // marked selected only when port.templatefile equals the empty string.
            PrintElement.WriteOutput(new PrintElement(@"<form class=""form-horizontal form-settings sync-changes"" id=""excelPortSettings"" name=""excelPortSettings"" role=""form"" action=""api/ports.rsd"" method=""PUT"" autocomplete=""off"" data-success-message=""Port profile was saved."">

  <div id=""paidMention"">
    <i><small>*These features are not available in the free version. Click <a href=""http://www.vendor.example/order/"" target=""_blank"">here</a> for other licensing options.</small></i>
  </div>
  
  <input type=""password"" name=""no-password"" class=""rsb-form-nosubmit"" value="""" style=""display:none""/>
  <input type=""hidden"" name=""portid"" id=""settingsPortId"" value=""[page.currentportid]""/>
  
  <h4 class=""page-header"">Configuration</h4>

  [SaveChanges()]

  <div class=""form-group"">
    <label for=""portid"" class=""col-sm-3 control-label"">Port Id:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control rsb-form-nosubmit"" id=""portid"" placeholder=""Port ID"" value=""[port.portid | htmlencode]"" readonly/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""templatefile"" class=""col-sm-3 control-label"">Template File:</label>
    <div class=""col-sm-4"">
      <select class=""form-control"" name=""templatefile"" id=""templatefile"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content="""">
        <option value="""" [port.templatefile | equals('', 'selected', '')]></option>", false, false), ctxi);

            // Clears any earlier input item before setting input.portid, so the keyword call below
            // gets only the current port's id as its input.
            UnsetElement.Unset(new UnsetElement("input",null,null),ctxi);
			SetTag.Execute(new SetTag(null,"input.portid","[port.portid]",null,null),ctxi);
			if(templateOptionCallback == null)
			{
				templateOptionCallback = new ItemCallback(WriteTemplateOption);
			}
			// Runs the listing keyword with input as its argument and out1 as each result item;
			// the callback writes one option per item, so the options land between the select
			// opened above and closed in the next piece.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("excelportListTemplate","input","out1", "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false, null, templateOptionCallback, null, null,null),ctxi);
			
            // Closes the select; the automation checkbox is checked only when
            // port.automationenabled, lowercased, equals true, so values like True or TRUE also
            // count.
            PrintElement.WriteOutput(new PrintElement(@"
      </select>
    </div>
  </div>

  <h4 class=""page-header""><span data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""Automation settings control the behavior of the application when translating is not initiated through the admin console. The application will automatically attempt to translate files that are dropped in the send folder for this port."">Automation Settings</span></h4>

  <div class=""form-group"">
    <div class=""col-sm-12 "">
      <div class=""checkbox"">
        <label>
          <input type=""checkbox"" name=""automationenabled"" id=""automationenabled"" value=""true"" data-uncheckvalue=""false"" [port.automationenabled | tolower | equals('true', 'checked')]/> Enable automation
        </label>
      </div>
    </div>
  </div>

  <h4 class=""page-header"">Local Folders*</h4>
", false, false), ctxi);

            // The included page's output is placed directly under the Local Folders heading
            // written just before it.
            IncludeHandler.ExecuteIncluded(new IncludeHandler("LocalFolders.rst", null, I()), ctxi);
			
            // Ends the form opened in the first piece; the excluded-extensions value is
            // HTML-encoded like the port id.
            PrintElement.WriteOutput(new PrintElement(@"

  <h4 class=""page-header"">Other Settings</h4>

  <div class=""form-group"">
    <label for=""excludedextensions"" class=""col-sm-3 control-label"">Excluded Extensions:</label>
    <div class=""col-sm-4"">
      <input type=""text"" class=""form-control"" name=""excludedextensions"" id=""excludedextensions"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" placeholder=""Excluded Extensions"" data-content=""The port will not process files that contain these extensions. When specifying multiple extensions, separate them with a comma (Ex: .tmp,.exe,.dll,.lib)."" value=""[port.excludedextensions | htmlencode]""/>
    </div>
  </div>
</form>", false, false), ctxi);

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

        private static void WriteTemplateOption(ScriptContext ctxi)
        {
            // Items without a filename write nothing, so empty entries never become blank options.
            // For example, an item with filename a.xlsx yields an option that is marked selected
            // only when port.templatefile is also a.xlsx.
            if(CheckStatement.EvaluateValue(new CheckStatement(null, "out1.filename", "hasvalue", null, null, null, null), ctxi))
            {
                PrintElement.WriteOutput(new PrintElement(@"
            <option value=""[out1.filename | htmlencode]"" [port.templatefile | equals('[out1.filename]', 'selected', '')]>[out1.filename | htmlencode]</option>", false, false), ctxi);
            }
        }

    	/// <summary>The keys of a table; the last two arguments are not used.</summary>
    	internal static System.Collections.ICollection GetKeyCollection<T0>(T0 table, int key1, int key2) where T0 : System.Collections.IDictionary
    	{
    		return table.Keys;
    	}

    	/// <summary>A list cursor's list and the index of the next item.</summary>
    	internal sealed class FileListState
    	{
    		internal int Index;
    		internal System.Collections.ArrayList Items;
    	}
    }
}
