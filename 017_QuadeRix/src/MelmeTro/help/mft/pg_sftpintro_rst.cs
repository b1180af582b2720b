/*
 * Renders a fixed one-paragraph help page introducing SFTP, using the same steps as the
 * neighbouring help pages. It sets an X-Frame-Options header of SAMEORIGIN only when a context
 * wrapper exists and ctxi.Format.Validity.Depth() is at most 1. It then writes one HTML block and
 * two marker strings, in that order, to the script context.
 */
using QuadeRix;


namespace MelmeTro.help.mft
{
    sealed class pg_sftpintro_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
		
          /// <summary>
          /// Passes three nulls and "*" to the base constructor and sets nothing else.
          /// </summary>
          public pg_sftpintro_rst()
            : base(null,null,null,"*")
          {
          }

          protected internal override void Exec (QuadeRix.ScriptContext ctxi)
          {
            /******** Inline script Element ********/
			QuadeRix.IFileAccessor ctxt;
			ctxt = QuadeRix.ContextFactory.CreateWrapper();
			
			// Both conditions must hold. With a null wrapper, or a depth of 2 or more, the header
			// is skipped but the body below is still written. Because && evaluates left to right,
			// Depth() is only evaluated once a wrapper has been obtained.
			if (ctxt != null && ctxi.Format.Validity.Depth() <= 1) {
				QuadeRix.IDirectoryWriter httpResponse;
				
				httpResponse = ctxt.CreateResponse();
				httpResponse.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			// Doubled quotes in this verbatim string become single quotes in the output. Only the
			// heading and the one paragraph differ from the neighbouring pages' markup.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"

<link rel=""stylesheet"" type=""text/css"" href=""../../ui/common/css/help.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/tree.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shCore.css"" />
<link rel=""stylesheet"" type=""text/css"" href=""../lib/syntaxhighlighter/styles/shThemeDefault.css"" />

<table border=""0"" cellpadding=""0"" cellspacing=""0"" id=""whlayout"">
  <tr id=""whcontent""> 
        <td height=""100%"" id=whleftcol width=""1%"" style=""min-width:290px;"">        
      <div id='whsizer' style='width:280px;'>
            
      </div>
    </td>
        
    <td > 
      <div id=whiframe>        
                <div id=""wrapper"">
          <div id=""content"">
            <h1> SFTP</h1>



	
<p>SFTP is a popular B2B protocol. It is designed to provide the same functionality that is offered in an FTP transfer, but with the communications layer secured by an SSH connection to the server.
</p>



              </p>
              <table style=""width:450px;""><tbody><tr><td>&nbsp;</td></tr></tbody></table>
            </div>
          </div>
                  <table style=""width:450px;""><tr><td>&nbsp;</td></tr></table>
      </div>
    </td>
  </tr></table>

<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shCore.js""></script> 
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushXml.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushPowerShell.js""></script>
<script type=""text/javascript"" src=""../lib/syntaxhighlighter/scripts/shBrushCSharp.js""></script>
<script type=""text/javascript"" src=""../lib/help.js""></script>
  




", false, false), ctxi);
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          }
		

		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			// The cast widens to the base type and cannot throw, so the page acts as its own root
			// keyword.
			QuadeRix.HelpPageBase r = (QuadeRix.HelpPageBase)this;
			return r;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
		    // Passes this page and the given context to the static ApplyContext, whose effects
		    // come entirely from that method.
		    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}

}
