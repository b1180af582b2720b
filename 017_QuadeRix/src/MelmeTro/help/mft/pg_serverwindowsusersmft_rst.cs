/*
 * Renders a fixed help page about configuring application administrators and API users. Exec first
 * asks ContextFactory for a wrapper. When one exists and the format depth check passes, Exec sets
 * the X-Frame-Options header to SAMEORIGIN, so browsers only let pages of the same origin show
 * this page in a frame. It then writes one block of HTML followed by two marker strings to the
 * script context. GetRootKeyWord and ExecRSB fulfil the resolver interface: the first returns the
 * page itself, and the second hands the page and the context to HelpPageBase.ApplyContext.
 */
using QuadeRix;


namespace MelmeTro.help.mft
{
    sealed class pg_serverwindowsusersmft_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
    {
		
          /// <summary>
          /// Passes three nulls and "*" to the base constructor. The page keeps no fields of its
          /// own, so every instance writes the same markup.
          /// </summary>
          public pg_serverwindowsusersmft_rst()
            : base(null,null,null,"*")
          {
          }

          protected internal override void Exec (QuadeRix.ScriptContext ctxi)
          {
            /******** Inline script Element ********/
			QuadeRix.IFileAccessor ctxt;
			// The wrapper is a local fetched on each call and never stored, so one page instance
			// carries nothing from one render to the next.
			ctxt = QuadeRix.ContextFactory.CreateWrapper();
			
			// The header is added only when a current context exists and ctxi.Format.Validity.Depth() is at
			// most 1. Otherwise the page still renders, just without the header.
			if (ctxt != null && ctxi.Format.Validity.Depth() <= 1) {
				QuadeRix.IDirectoryWriter httpResponse;
				
				httpResponse = ctxt.CreateResponse();
				httpResponse.SetHeader ("X-Frame-Options", "SAMEORIGIN");
			}
			// In this verbatim string each doubled quote becomes a single quote in the output. The
			// stylesheet and script paths are relative, so they resolve against the page's own URL
			// and only work while the page stays at the same folder depth.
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
            <h1> User Management</h1>



	
<p>You can use standard ASP.NET configuration settings to configure application administrators.

	
<h2>Configure Application Administrators</h2>
</p>

<p> The application can be configured to use forms or Windows authentication to authenticate administrators. The default setting is forms authentication. If you are using the included Web server, you can choose Forms or Windows authentication by right-clicking the MelmeTro Connect icon running in the Windows system tray and then clicking Server Options.

	
<h2>Manage API Users</h2>
</p>

<p>You can manage API users in the application administration console by clicking Profile -> Security. Authtokens are used to authenticate users to access APIs. Authtokens uniquely identify an authorized user and represent the level of permissions for the user.</p>

<p>If you want to use ASP.NET to control access to the resources of the application, you will need to remove control from the application. To do so, delete the rsb:restrict element in the api.torratia file in the www subfolder. 

<br/><pre><rsb:restrict user=""admin""/></pre>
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
			// The begin and end markers are written after the whole body, begin first, with
			// nothing between them.
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- BEGIN CONTENT -->", false, false), ctxi);
			QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<! -- END CONTENT -->", false, false), ctxi);
          }
		

		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			// The cast widens to the base class and cannot fail, so the page serves as its own
			// root keyword.
			QuadeRix.HelpPageBase r = (QuadeRix.HelpPageBase)this;
			return r;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
		    // Passes this page and the caller's context to the static ApplyContext, and adds no
		    // behavior of its own.
		    QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// None of the four fields is set by the constructor, so a new instance has Label null and
		/// all three flags false.
		/// </summary>
		internal sealed class PageOptions
		{
			internal string Label;
			internal bool IsEnabled;
			internal bool IsVisible;
			internal bool IsCached;

			internal PageOptions()
			{
			}
		}
	}

}
