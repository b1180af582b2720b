/*
 * Renders the "Configuration in IIS" help page. Exec may set an X-Frame-Options header when the
 * wrapper exists and the depth test passes. It then writes, in order, the shared head and layout,
 * an introduction paragraph, a body fragment of whitespace only, the shared closing layout and
 * scripts, and two content markers. As an IKeywordResolver, the class returns itself as its root
 * and passes itself to HelpPageBase.ApplyContext.
 */
using System;

using QuadeRix;
namespace MelmeTro.help.mft{
internal sealed class  pg_serveriisconfigmft_rst : HelpPageBase ,IKeywordResolver{

 /// <summary>
 /// The constructor sets nothing beyond the values passed to the base class.
 /// </summary>
 public pg_serveriisconfigmft_rst() : base(null, null, null,"*")
	{

	}

/// <summary>
/// The header step has to come before the writes for it to run first. The opening and closing
/// fragments must stay paired, because the second closes what the first opens.
/// </summary>
protected internal  override void Exec(ScriptContext ctxi)
{
 				IFileAccessor gci=ContextFactory.CreateWrapper();
				if (gci!=null)
				{
						if(ctxi.Format.Validity.Depth()<=1)
						{		IDirectoryWriter lNgw;
								lNgw=gci.CreateResponse();
								lNgw.SetHeader("X-Frame-Options","SAMEORIGIN");
						}

			}
PrintElement.WriteOutput(new PrintElement(@"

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
            <h1> Configuration in IIS</h1>



".Replace(@""""+ @"", @""""),false,false),ctxi);
// Links to the Troubleshooting page by a relative path and to an external support address by an
// absolute one.
PrintElement.WriteOutput(new PrintElement(@"<p>This guide shows how to host the application using IIS. These instructions cover several versions of IIS and Windows. If you run into difficulties following one of these guides, see the last section, <a href=""pg_iistrouble.rst"">Troubleshooting</a>. If your version is not covered 
in this tutorial or if you have other questions, contact our <a href=""http://support.example/support/submit.aspx"">support team</a> for further assistance.</p>

".Replace(@""""+ @"", @""""), false,false),ctxi);

// Writes only whitespace, so this page adds no instructions between the introduction and the
// closing layout.
PrintElement.WriteOutput(new PrintElement(@"

", false,false),ctxi);

// Matches the opening fragment's table, cell and divs and then loads the scripts.
PrintElement.WriteOutput(new PrintElement(@"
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
  






".Replace(@""""+ @"", @""""),false,false),ctxi);

// The markers follow the closing layout and have no content between them.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false),ctxi);
}
		/// <summary>
		/// Returns this instance, so the page resolves to itself.
		/// </summary>
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase aDA=this;
				return aDA;
		}

        /// <summary>
        /// Forwards to HelpPageBase.ApplyContext with this page and the given context.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
		{
  HelpPageBase.ApplyContext(this, ctxi);
			
		}
	}
}
