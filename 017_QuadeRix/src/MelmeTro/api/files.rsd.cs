/*
 * Exposes a files operation for get, post, put, merge, patch and delete, keyed by PortId, Folder,
 * Filename and MessageId, with a RestrictKeyword built from admin names attached in the
 * constructor. Exec applies a referer check that answers 403 and stops, then sets X-Frame-Options.
 * It then builds four handlers and applies each to the same ctxi in turn: get to GetFiles, post to
 * AddFiles, put, merge and patch to OverwriteFiles, and delete to DeleteFiles. AddFiles and
 * OverwriteFiles both call portSetFiles and differ only in the Overwrite tag they set first.
 */
using System;
using System.IO;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuadeRix;

namespace MelmeTro.api 
{
    internal sealed class files_rsd : HelpPageBase, IKeywordResolver
    {
   		public files_rsd():base(null, null, null, "*")
		{
			OperationInfo ctxi = new OperationInfo("files.rsd");
			ctxi.SetDefaultValidate(true);
			
			// START Standard Input/Attribute Section
			// This section constructs the builtin InputParameters, Attributes, and Columns collections.
			ctxi.Connect(@"<rsb:info title=""Files"" description=""Retrieves the unsent and received files for a port. NOTE: File contents will only be returned for GET requests for a specific file, using the second GET method with parenthesis defined below."" treatas=""list"" >
<input name=""InputName"" description=""The name of the form input when uploading files from a form."" required=""False"" />
<attr name=""PortId"" description=""The id of the port."" xs:type=""string"" key=""true"" required=""False"" />
<attr name=""Folder"" description=""The folder of the file."" xs:type=""string"" key=""true"" values=""Send,Receive"" required=""False"" />
<attr name=""Filename"" description=""The name of the file."" xs:type=""string"" key=""true"" required=""False"" />
<attr name=""MessageId"" description=""The message id of the file. This will only have a value if the file is a message."" xs:type=""string"" key=""true"" required=""False"" />
<attr name=""TimeCreated"" description=""The time the file was created."" xs:type=""datetime"" required=""False"" />
<attr name=""FilePath"" description=""The full path to the file."" xs:type=""string"" required=""False"" />
<attr name=""FileSize"" description=""The size of the file."" xs:type=""int"" required=""False"" />
<attr name=""Content"" description=""The Base64 encode file contents. This will only be returned when a specific file is requested. This field cannot be used when filtering results using the $filter parameter."" xs:type=""string"" required=""False"" />
</rsb:info>");
			// These are the methods of the four handlers in Exec: one each for get, post and
			// delete, and one shared by put, merge and patch.
			ctxi.SetMethods("get, post, put,merge,patch, delete");
			this.D(ctxi);

			RestrictKeyword restriction = new RestrictKeyword(0, "admin", "melmetro_admin,Administrators", null, true, this.b());
			this.S(restriction);

			// End Standard Input/Attribute Section
		}

		protected internal override  void Exec(ScriptContext ctxi)
		{
			
			IFileAccessor context = ContextFactory.CreateWrapper();
			// The referer test runs only at validity depth 0 or 1; deeper calls skip both this
			// block and the header block below.
			if(context != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IFileInfoReader request = context.CreateRequest();
				if(request != null)
				{
					string referer = request.GetFormValue("referer");
					string host = request.GetFormValue("host");
					// The request passes only when referer is non-empty and
					// IsRefererFromHost(referer, host) returns true; in every other case the
					// response gets status 403.
					bool accepted = !RsbUtilities.IsNullOrEmpty(referer) && 
						QuadeRix.RsbUtilities.IsRefererFromHost(referer, host);
					if(!accepted)
					{
						IDirectoryWriter response = context.CreateResponse();
						if(response != null)
						{
							response.SetStatusCode2(403);
						}
						// Returning here means none of the four handlers is applied, so no file is
						// read, written or deleted.
						return;
					}
				}
			}
			IFileAccessor context2 = ContextFactory.CreateWrapper();
			if(context2 != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IDirectoryWriter response2 = context2.CreateResponse();
				if(response2 != null)
				{
					response2.SetHeader("X-Frame-Options", "SAMEORIGIN");
				}
			}
			// Each handler gets this object's b() and I() before ApplyContext, and they are
			// applied in the order get, post, put/merge/patch, delete against the same ctxi.
			HelpPageBase getHandler = new HelpPageBase("get",null,null,"*",
				new ItemCallback(GetFiles), null, null);
			
			getHandler.v(b());
			getHandler.L(I());
			HelpPageBase.ApplyContext(getHandler, ctxi);
					
			HelpPageBase postHandler = new HelpPageBase("post",null,null,"*",
				new ItemCallback(AddFiles), null, null);
			
			postHandler.v(b());
			postHandler.L(I());
			HelpPageBase.ApplyContext(postHandler, ctxi);
					
			// One handler serves put, merge and patch, so all three reach portSetFiles through
			// OverwriteFiles with Overwrite set to true.
			HelpPageBase putHandler = new HelpPageBase("put,merge,patch",null,null,"*",
				new ItemCallback(OverwriteFiles), null, null);
			
			putHandler.v(b());
			putHandler.L(I());
			HelpPageBase.ApplyContext(putHandler, ctxi);
					
			HelpPageBase deleteHandler = new HelpPageBase("delete",null,null,"*",
				new ItemCallback(DeleteFiles), null, null);
			
			deleteHandler.v(b());
			deleteHandler.L(I());
			HelpPageBase.ApplyContext(deleteHandler, ctxi);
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

		private void GetFiles(ScriptContext ctxi)
		{
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetFiles",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}

		private void AddFiles(ScriptContext ctxi)
		{
			// Overwrite is set to false before portSetFiles runs, so the call finds it in ctxi;
			// this tag is the only difference from OverwriteFiles.
			SetTag.Execute(new SetTag(null,"Overwrite","false",null,null),ctxi);
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portSetFiles",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}

		private void OverwriteFiles(ScriptContext ctxi)
		{
			// Same call as AddFiles but with Overwrite set to true first, so put, merge and patch
			// reach portSetFiles with the opposite flag.
			SetTag.Execute(new SetTag(null,"Overwrite","true",null,null),ctxi);
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portSetFiles",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}

		private void DeleteFiles(ScriptContext ctxi)
		{
			// Deletion is left entirely to portDeleteFiles, with ctxi passed unchanged; none of
			// the key attributes is read here.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portDeleteFiles",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}
    }
}
