namespace MelmeTro.help.mft
{ 
	/// <summary>
	/// The class declares no fields, so each run depends only on the context passed in.
	/// </summary>
	internal sealed class default_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		public default_rst() : base(null, null, null, "*") {}

		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.IFileAccessor opctx_3 = QuadeRix.ContextFactory.CreateWrapper();

			if (opctx_3 != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter http_1 = opctx_3.CreateResponse();
				http_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}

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
            <h1>Introduction</h1>



", false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>MelmeTro Connect is a leading platform for EDI communications supporting many different protocols including AS2, OFTP, SFTP, EDIFACT, X12, and XML. 
</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>MelmeTro Connect is built on top of a flexible scripting engine which allows you to communicate with many different systems through a variety of protocols and message formats.  With just a few clicks, you can begin processing messages with your trading partner. 
</p>
"
, false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<p>The <a href=""pg_startintromft.rst"">Getting Started</a> section explains how to set up MelmeTro Connect. It covers setting up the server as well as configuring MelmeTro Connect for secure communication with your trading partners.
</p>
", false, false), ctxi);QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"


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
			QuadeRix.HelpPageBase rsk = this;
			return rsk;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
	}
}
