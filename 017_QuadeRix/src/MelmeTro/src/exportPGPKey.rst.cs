/*
 * Sends the output of openpgpportExportPGPKey as a file download. Exec sets the frame header, then
 * no-cache, close and download headers, and a Content-Disposition filename built from the fileName
 * input. It then calls the export with WritePublicKey as the callback for its output item out1.
 * The callback delegate lives in a static field that is created on the first Exec and reused
 * afterwards, and it prints the pubkickey value of out1.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuadeRix;

namespace MelmeTro.src 
{
    internal sealed class exportPGPKey_rst : HelpPageBase, IKeywordResolver
    {
        private static ItemCallback publicKeyCallback;
       
        public exportPGPKey_rst() : base(null, null, null, "*")
        {
			OperationInfo ctxi = new OperationInfo("exportPGPKey.rst");
			ctxi.SetDefaultValidate(true);
			
			// START Standard Input/Attribute Section
			// This section constructs the builtin InputParameters, Attributes, and Columns collections.
			ctxi.Connect(@"<rsb:info description=""Returns a file for download"" treatas=""list"" >
<input name=""portid"" description=""The port id."" required=""False"" />
<input name=""userid"" description=""The user id of the key."" required=""True"" />
<input name=""fileName"" description=""The name of the file."" required=""True"" />
</rsb:info>");
			ctxi.SetMethods("");
			this.D(ctxi);

			// End Standard Input/Attribute Section
        }
			
                
		protected internal override  void Exec(ScriptContext ctxi)
		{
			IFileAccessor context = ContextFactory.CreateWrapper();
			// The header is added only at validity depth 0 or 1 and only when a wrapper and
			// response exist.
			if(context != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IDirectoryWriter response = context.CreateResponse();
				if(response != null)
				{
					response.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
			}
			// These tags go into _httpheaders before the export call, so they are in place before
			// WritePublicKey prints anything.
			SetTag.Execute(new SetTag(null,"_httpheaders.Pragma","no-cache",null,null),ctxi);
			SetTag.Execute(new SetTag(null,"_httpheaders.Connection","close",null,null),ctxi);
			SetTag.Execute(new SetTag(null,"_httpheaders.Content-Type","application/force-download; charset=utf-8",null,null),ctxi);
			// fileName is URL-decoded, passed through two replace steps and stripped of double
			// quotes; for example my%22key.asc decodes to my"key.asc and ends up as
			// filename="mykey.asc".
			SetTag.Execute(new SetTag(null,"_httpheaders.Content-Disposition","inline; filename=\"[fileName | urldecode | replace('0D','','true') | replace('0A','','true') | replace('\"','')]\"",null,null),ctxi);
			// The delegate is created on the first call and kept in the static field for every
			// later Exec.
			if(publicKeyCallback == null)
			{
				publicKeyCallback = new ItemCallback(WritePublicKey);
			}
			// The output item is named out1, which is the name WritePublicKey reads in its
			// template.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("openpgpportExportPGPKey",null,"out1", "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false, null, publicKeyCallback, null, null,null),ctxi);
			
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
        
		private static void WritePublicKey(ScriptContext ctxi_1)
		{
			// The template writes the pubkickey field of out1 to the output, preceded by the line
			// break and two spaces that are part of the literal.
			PrintElement.WriteOutput(new PrintElement(@"
  [out1.pubkickey]", false, false), ctxi_1);
		}
    }
}
