using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Data.Common;

using MelmeTro;

namespace MelmeTro.includes
{
	internal sealed class eventSamples_rst : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		private static QuadeRix.ItemCallback selectPlatformSamplesCallback;
		
		public eventSamples_rst() : base(null, null, null, "*")
		{
		}		
		
		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{			
			QuadeRix.IFileAccessor rw = QuadeRix.ContextFactory.CreateWrapper();
			if (rw != null && ctxi.Format.Validity.Depth() <= 1)
			{
				QuadeRix.IDirectoryWriter res = rw.CreateResponse();
				res.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"<!-- NOTE: Do not edit rsb:info -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:info", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
            
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:info]
<rsb:info title=""Before Send"" desc=""This event is fired before sending a file."">
  <input name=""PortId""        desc=""The id of the port that is sending file."" />
  <input name=""Direction""     desc=""The direction of transaction."" />
  <input name=""Filename""      desc=""The name of the file to send."" />
  <input name=""FilePath""      desc=""The path of the file to send."" />
</rsb:info>

", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.beforeSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:info]
<rsb:info title=""After Send""     desc=""This event is fired after sending a file."">
  <input name=""PortId""           desc=""The id of the port that sent file."" />
  <input name=""Direction""        desc=""The direction of transaction."" />
  <input name=""Filename""         desc=""The name of the file that was sent."" />
  <input name=""FilePath""         desc=""The path of the file after sending."" />", false, false), ctxi);
                
					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null,@"port.porttype","equalsignorecase",@"as2", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""IsSynchronous""    desc=""The MDN delivery mode of the send message."" />
  <input name=""AS2MessageId""     desc=""The AS2 Id of the send message containing the file."" />
  <input name=""OriginalFilename"" desc=""The name of the file that was sent. If the file was renamed when it was moved to the Sent directory, this will retain the original value of the filename."" />", false, false), ctxi);
					}
					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null,@"port.porttype","equalsignorecase",@"rnif", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""PIPCode""          desc=""The PIP Code of the transaction."" />
  <input name=""PIPVersion""       desc=""The PIP Version of the transaction."" />
  <input name=""PIPInstanceID""    desc=""The PIP Instance ID of the transaction."" />", false, false), ctxi);
					}
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""MessageId""        desc=""The Id of the send message containing the file."" />
  <input name=""ErrorMessage""     desc=""If an error occurred, this will contain the error message."" />
</rsb:info>

", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.afterSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:info]
<rsb:info title=""After Receive""  desc=""This event is fired after receiving a file."">
  <input name=""PortId""           desc=""The id of the port that is receiving file."" />
  <input name=""Direction""        desc=""The direction of transaction."" />
  <input name=""Filename""         desc=""The name of the file that was received."" />
  <input name=""FilePath""         desc=""The path of the file that was received."" />
  <input name=""MessageId""        desc=""The Id of the transaction."" />", false, false), ctxi);
                
					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null,@"port.porttype","equalsignorecase",@"as2", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""IncomingFilename"" desc=""The filename that was included in the Content-Disposition header for the AS2 payload. This value will be empty if the sender does not support Filename Preservation."" />
  <input name=""AS2MessageId""     desc=""The AS2 Id of the transaction."" />", false, false), ctxi);
					}
					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null,@"port.porttype","equalsignorecase",@"rnif", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""PIPCode""          desc=""The PIP Code of the transaction."" />
  <input name=""PIPVersion""       desc=""The PIP Version of the transaction."" />
  <input name=""PIPInstanceID""    desc=""The PIP Instance ID of the transaction."" />
  <input name=""MessageDigest""    desc=""The base-64 encoded hash of the received data."" />", false, false), ctxi);
					}
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
  <input name=""ErrorMessage""     desc=""If an error occurred, this will contain the error message."" />
</rsb:info>

", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.afterReceive", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

            
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:info]
<rsb:info title=""Custom Script"" desc=""This script will be executed when a file is processed."">
  <input name=""PortId""        desc=""The id of this port."" />
  <input name=""MessageId""     desc=""The message id."" />
  <input name=""FilePath""      desc=""The path of the file being processed."" />
  <input name=""FileName""      desc=""The name of the file being processed."" />
  <output name=""Data""         desc=""The data that will be write to Receive folder."" />
  <output name=""FileName""     desc=""The name of the output file in Receive folder."" />
</rsb:info>

", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.translationScript", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<rsb:script xmlns:rsb=""http://www.scriptvendor.example/ns/rsbscript/2"">
  " + "\r\n" + @"  <rsb:info title=""SampleEndpoint"" desc=""Sample endpoint."">
    <input  name=""SampleInput""     desc=""Sample input.""  xs:type=""string""/>
    <output name=""SampleOutput""    desc=""Sample output."" xs:type=""string""/>
  </rsb:info>
  " + "\r\n" + @"  <rsb:set attr=""_input.PortId"" value=""[port.portid]"" />

</rsb:script>", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.endpointScript", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}


			//Sample Commands - Information

			//Code
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Code goes here -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:goes", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Log Information
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Log Information -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:loginfo", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Move File
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Move File -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:move", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Batch File
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Execute Batch File -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:batch", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Send Email
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Send Email -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:email", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Send To Port
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Send Message to Port -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:send", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//ReadXml 
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Read XML -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:readXml", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
			
			//Call Template
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<!-- Call Template File -->", false, false), ctxi);
                
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.comm:callTemplate", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		    
			//Log Info  -- Before Send  
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                        
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:loginfo]
<rsb:set attr=""_log.info"">
PortId          = \[PortId\]
Direction       = \[Direction\]
Filename        = \[Filename\]
FilePath        = \[FilePath\]
</rsb:set>", false, false), ctxi);
                        
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.info:beforeSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Log Info  -- After Send
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:loginfo]
<rsb:set attr=""_log.info"">
PortId          = \[PortId\]
Direction       = \[Direction\]
Filename        = \[Filename\]
FilePath        = \[FilePath\]", false, false), ctxi);

					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"port.porttype", "equalsignorecase", @"as2", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
OriginalFilename = \[OriginalFilename\]
IsSynchronous   = \[IsSynchronous\]
AS2MessageId    = \[AS2MessageId\]", false, false), ctxi);
					}
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
MessageId       = \[MessageId\]
ErrorMessage    = \[ErrorMessage\]
</rsb:set>", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.info:afterSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Log Info  -- After Receive
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:loginfo]
<rsb:set attr=""_log.info"">
PortId          = \[PortId\]
Direction       = \[Direction\]
Filename        = \[Filename\]
FilePath        = \[FilePath\]
MessageId       = \[MessageId\]", false, false), ctxi);

					if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"port.porttype", "equalsignorecase", @"as2", null, null), ctxi))
					{
						QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
IncomingFilename = \[IncomingFilename\]
AS2MessageId    = \[AS2MessageId\]", false, false), ctxi);
					}
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
ErrorMessage    = \[ErrorMessage\]
</rsb:set>", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.info:afterReceive", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Log Info  -- Custom Script
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);
                        
					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:loginfo]
<rsb:set attr=""_log.info"">
PortId          = \[PortId\]
MessageId       = \[MessageId\]
FilePath        = \[FilePath\]
</rsb:set>", false, false), ctxi);
                        
					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.info:script", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Move File to Windows Folder
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:move]
<rsb:set attr=""Source""       value=""\[FilePath\]"" />
<rsb:set attr=""Destination""  value=""C:\\\\temp\\\\\[Filename\]"" />
<rsb:call op=""fileMove"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.windows:move", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Move File to Windows Folder
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:move]
<rsb:set attr=""Source""       value=""\[FilePath\]"" />
<rsb:set attr=""Destination""  value=""C:\\\\temp\\\\\[FilePath | filename\]"" />
<rsb:call op=""fileMove"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.windows:move_script", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Execute program
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:batch]
<rsb:set attr=""Name""       value=""C:\\\\temp\\\\myfile.bat"" />
<rsb:set attr=""Arguments""  value='""\[FilePath\]""' />
<rsb:call op=""sysExecute"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.windows:batch", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Move File to Unix Folder
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:move]
<rsb:set attr=""Source""       value=""\[FilePath\]"" />
<rsb:set attr=""Destination""  value=""/temp/\[Filename\]"" />
<rsb:call op=""fileMove"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.unix:move", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Move File to Unix Folder
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:move]
<rsb:set attr=""Source""       value=""\[FilePath\]"" />
<rsb:set attr=""Destination""  value=""/temp/\[FilePath | filename\]"" />
<rsb:call op=""fileMove"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.unix:move_script", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		
			//Execute program
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:batch]
<rsb:set attr=""Directory""  value=""/temp/"" />
<rsb:set attr=""Name""       value=""/temp/myfile.sh"" />
<rsb:set attr=""Arguments""  value='""\[FilePath\]""' />
<rsb:call op=""sysExecute"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.unix:batch", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			//Send To the port
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:send]
<rsb:send port=""PORT_ID""/>", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.send", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
				
			//Email Message
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
<rsb:set attr=""Message""    value=""File \[Filename\] was processed.""/>
<rsb:call op=""appSendEmail"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.email:base", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
				
			if (QuadeRix.IfStatement.Evaluate(new QuadeRix.IfStatement(null, @"_about.env", "equals", @"net", null, null), ctxi))
			{
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move", @"[sample.windows:move]", null, null), ctxi);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move_script", @"[sample.windows:move_script]", null, null), ctxi);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.batch", @"[sample.windows:batch]", null, null), ctxi);
			}
			else
			{
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "propname", @"os.name", null, null), ctxi);
				string callName = "sysGetProperty";
				string callScope = "_meta";
				string callSource = I();
				string callLocation = b();
				bool callFlag = false;
				if (selectPlatformSamplesCallback == null)
				{
					selectPlatformSamplesCallback = new QuadeRix.ItemCallback(SelectPlatformSamples);
				}
				QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord(
					callName, null, null, callScope,
					null, null, null, null, null, null, null, null, null, null, null, null, null,
					callSource, callLocation,
					null, null, null, null, null, null,
					callFlag,
					null, selectPlatformSamplesCallback, null, null, null), ctxi);
			}
		
			//Email Before Send Message
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:email]
<rsb:set attr=""Subject""    value=""Before Send""/>
[sample.email:base | trimstart]", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.email:beforeSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			//Email After Send Message
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:email]
<rsb:set attr=""Subject""    value=""After Send""/>
[sample.email:base | trimstart]", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.email:afterSend", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			//Email After Receive Message
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:email]
<rsb:set attr=""Subject""    value=""After Receive""/>
[sample.email:base | trimstart]", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.email:afterReceive", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			//Email Custom Script Message
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:email]
<rsb:set attr=""Subject""    value=""Custom Script""/>
<rsb:set attr=""Message""    value=""File \[FilePath | filename\] was processed.""/>
<rsb:call op=""appSendEmail"" />", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.email:script", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}

			//Read XML File & Retrive fields
			{
				QuadeRix.InputStream __old_out = null;
				try
				{
					QuadeRix.StreamBuffer __out = new QuadeRix.StreamBuffer();
					__old_out = ctxi.GetConfigField();
					ctxi.SetConfigField(__out);

					QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(@"
[sample.comm:readXml]
<rsb:set attr=""input.uri"" value=""\[FilePath\]""/>
<rsb:call op=""xmlOpen"" input=""input"">
  <rsb:set attr=""xml.document"" value=""\[edi:document\]"" />
</rsb:call>
<rsb:set attr=""xml.map:quantity"" value=""/Document/RecordSet/Detail/Record/Field\\\[@name='quantity'\\\]/""/>
<rsb:set attr=""xml.map:unit"" value=""/Document/RecordSet/Detail/Record/Field\\\[@name='unit'\\\]/""/>

<rsb:try>
  <rsb:call op=""xmlDOMGet"" in=""xml"" out=""out1"">
    <rsb:set attr=""data.quantity"" value=""\[out1.quantity\]""/>
    <rsb:set attr=""data.unit"" value=""\[out1.unit\]""/>
  </rsb:call>
  <rsb:finally>
    <rsb:call op=""xmlClose"" input=""xml""/>
  </rsb:finally>
</rsb:try>", false, false), ctxi);

					{
						string scriptContent = QuadeRix.FileUtils.BytesToUtf8(__out.ToArray());
						QuadeRix.SetTag.Execute(new QuadeRix.SetCodeTag(null, "sample.readXml", scriptContent, null, null), ctxi);
					}
				}
				finally
				{
					ctxi.SetConfigField(__old_out);
				}
			}
		}

		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			QuadeRix.HelpPageBase __obj = this;
			return __obj;
		}

		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}
		
		private static void SelectPlatformSamples(QuadeRix.ScriptContext ctxi_1)
		{
			if (QuadeRix.MatchElement.IsMatch(new QuadeRix.MatchElement(@"true", 0, "[propvalue | startswith(\"Windows\", \"true\", \"false\")]"), ctxi_1))
			{
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move", @"[sample.windows:move]", null, null), ctxi_1);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move_script", @"[sample.windows:move_script]", null, null), ctxi_1);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.batch", @"[sample.windows:batch]", null, null), ctxi_1);
			}
			else
			{
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move", @"[sample.unix:move]", null, null), ctxi_1);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.move_script", @"[sample.unix:move_script]", null, null), ctxi_1);
				QuadeRix.SetTag.Execute(new QuadeRix.SetTag(null, "sample.batch", @"[sample.unix:batch]", null, null), ctxi_1);
			}
		}
	}

}
