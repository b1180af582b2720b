/*
 * Renders the "Server Configuration" help page through the same fixed sequence as its sibling
 * pages. Exec may set an X-Frame-Options header, then writes the shared head and layout, a single
 * summary paragraph, a whitespace fragment, the closing layout with scripts, and two content
 * markers. The class resolves to itself as root keyword and delegates ExecRSB to
 * HelpPageBase.ApplyContext. It also nests a small holder type for server settings.
 */
using System;

using QuadeRix;

namespace MelmeTro.help.mft{
internal sealed class  pg_serverintromft_rst : HelpPageBase ,IKeywordResolver{

 public pg_serverintromft_rst() : base(null, null, null,"*")
	{

	}

/// <summary>
/// The same wrapper check and depth test as the other pages decide the header; the writes that
/// follow do not depend on either.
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
            <h1>Server Configuration</h1>



".Replace(@""""+ @"", @""""),false,false),ctxi);
// A one-line summary of the section, written without the Replace call that the other fragments
// use.
PrintElement.WriteOutput(new PrintElement(@"<p>This section discusses the server configuration settings and additional hosting options for the application, such as best practices for security and how to configure notifications. You can also configure the server to enable Windows, forms-based, and Kerberos authentication. </p>", false,false),ctxi);

// Whitespace only; it adds no visible content.
PrintElement.WriteOutput(new PrintElement(@"
", false,false),ctxi);

// Closes the elements opened by the first fragment, so it must stay after every content fragment.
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

// Both markers come after the closing layout markup.
PrintElement.WriteOutput(new PrintElement(@"<! -- BEGIN CONTENT -->",false,false),ctxi);
PrintElement.WriteOutput(new PrintElement(@"<! -- END CONTENT -->",false,false),ctxi);
}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase aDA=this;
				return aDA;
		}

        /// <summary>
        /// ApplyContext receives this page itself, not a copy or a new instance.
        /// </summary>
        public void ExecRSB(ScriptContext ctxi)
		{
  HelpPageBase.ApplyContext(this, ctxi);
			
		}
		
		/// <summary>
		/// Holds two ByteBuffer5 references, a port, a retry count and an enabled flag as plain
		/// mutable fields. It has no logic of its own.
		/// </summary>
		internal sealed class ServerState
		{
   internal ByteBuffer5 PrimaryHandler;
   internal ByteBuffer5 SecondaryHandler;
   internal int Port;
   internal int Retries;
   internal bool IsEnabled;

   /// <summary>
   /// The constructor assigns nothing, so a new instance starts with both handlers null, Port and
   /// Retries 0, and IsEnabled false until a caller sets them.
   /// </summary>
   internal ServerState()
   {
   }
		}
	}
}
