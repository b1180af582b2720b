/*
 * Renders the folder part of a port settings form: three text inputs for the send, receive and
 * sent folders, each pre-filled from the matching port value passed through htmlencode. Exec first
 * may set an X-Frame-Options header and then writes the markup into the script context through
 * PrintElement.WriteOutput. GetRootKeyWord and ExecRSB are the IKeywordResolver members, and both
 * work on the page itself.
 */
using System.Web;
using QuadeRix;

namespace MelmeTro.includes {
internal sealed class LocalFolders_rst: HelpPageBase, IKeywordResolver {
public LocalFolders_rst() : base((string)null, (string)null, (string)null, "*") {
	
}


protected internal override void Exec(ScriptContext ctxi) {{
	{
	// CreateWrapper may return null, and the test below then skips the header, so CreateResponse
	// is only called on a real wrapper.
	var ctx = ContextFactory.CreateWrapper();
	{
		var func = ctx == null || ctxi.Format.Validity.Depth() > 1;
		// The frame header is set only when a web context exists and ctxi.Format.Validity.Depth() is not
		// greater than 1; in all other cases the fragment is written without it.
		if(!func) {
			var hoe = ctx.CreateResponse();
			hoe.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}
	}
	}
	{
	// The whole fragment is a single literal, and its bracketed port expressions are part of the
	// text passed to PrintElement; each input carries the rsb-form-ifchange class and a hover
	// popover that describes the folder.
	PrintElement.WriteOutput(new PrintElement(@"  <div class=""form-group"">
    <label for=""sendfolder"" class=""col-sm-3 control-label"">Send Folder:</label>
    <div class=""col-sm-6"">
      <input type=""text"" class=""form-control rsb-form-ifchange"" name=""sendfolder"" id=""sendfolder"" placeholder=""Send Folder"" value=""[port.sendfolder | htmlencode]"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This is the folder where the port will pick up files to be processed."" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""receivefolder"" class=""col-sm-3 control-label"">Receive Folder:</label>
    <div class=""col-sm-6"">
      <input type=""text"" class=""form-control rsb-form-ifchange"" name=""receivefolder"" id=""receivefolder"" placeholder=""Receive Folder"" value=""[port.receivefolder | htmlencode]"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This is the folder where the port will place processed files."" ispaid=""true""/>
    </div>
  </div>

  <div class=""form-group"">
    <label for=""sentfolder"" class=""col-sm-3 control-label"">Sent Folder:</label>
    <div class=""col-sm-6"">
      <input type=""text"" class=""form-control rsb-form-ifchange"" name=""sentfolder"" id=""sentfolder"" placeholder=""Sent Folder"" value=""[port.sentfolder | htmlencode]"" data-toggle=""popover"" data-html=""true"" data-trigger=""hover"" data-content=""This is the folder where the port will place files after they have been sent.""  ispaid=""true""/>
    </div>
  </div>", false, false), ctxi);
	}
	}
}

/// <summary>
/// Returns this page as the root keyword; the local only types it as HelpPageBase.
/// </summary>
public HelpPageBase GetRootKeyWord() {
	HelpPageBase r = this;
	return r;
}

/// <summary>
/// Passes this page and the caller's context to HelpPageBase.ApplyContext and adds no steps of its
/// own.
/// </summary>
public void ExecRSB(ScriptContext ctxi) {
	HelpPageBase.ApplyContext(this, ctxi);
}
}
}
