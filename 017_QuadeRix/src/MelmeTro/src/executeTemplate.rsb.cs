/*
 * Declares an executeTemplate operation with a required PortId and an optional Templates input,
 * and on Exec forwards the whole ScriptContext to databaseDownloadFile. Before that call it
 * answers 403 and returns when the referer is empty or not from the host, and it sets
 * X-Frame-Options to SAMEORIGIN. No per-method handler is built, so the call runs directly from
 * Exec.
 */
using System;
using System.Web;
using System.Xml.Serialization;
using System.Xml.XPath;
using QuadeRix;

namespace MelmeTro.src 
{
    internal sealed class executeTemplate_rsb : HelpPageBase, IKeywordResolver
    {
        internal sealed class TemplateState {
            internal bool IsActive;
            internal int RetryCount;
        }
   		public executeTemplate_rsb():base(null, null, null, "*")
		{
			OperationInfo ctxi = new OperationInfo("executeTemplate.rsb");
			ctxi.SetDefaultValidate(true);
			
			// START Standard Input/Attribute Section
			// This section constructs the builtin InputParameters, Attributes, and Columns collections.
			ctxi.Connect(@"<rsb:info title=""Files"" description=""Query data from relation database."" treatas=""list"" >
<input name=""PortId"" description=""The id of the port."" required=""True"" />
<input name=""Templates"" description=""Template names."" required=""False"" />
</rsb:info>");
			ctxi.SetMethods("");
			this.D(ctxi);

			// End Standard Input/Attribute Section
		}

		protected internal override  void Exec(ScriptContext ctxi)
		{
			
			IFileAccessor context = ContextFactory.CreateWrapper();
			if(context != null 
					&& ctxi.Format.Validity.Depth() <= 1)
			{
				IFileInfoReader request = context.CreateRequest();
				if(request != null)
				{
					string referer = request.GetFormValue("referer");
					string host = request.GetFormValue("host");
					bool accepted = !RsbUtilities.IsNullOrEmpty(referer) && 
						QuadeRix.RsbUtilities.IsRefererFromHost(referer, host);
					if(!accepted)
					{
						IDirectoryWriter response = context.CreateResponse();
						if(response != null)
						{
							response.SetStatusCode2(403);
						}
						// Returning skips both the header and the databaseDownloadFile call.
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
			// Called directly on ctxi with I() and b(), so it runs for every request that gets
			// past the check above.
			RSBCallKeyWord.Execute(new RSBCallKeyWord("databaseDownloadFile",null,null, "_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,true, null, null, null, null,null),ctxi);
		}

                public HelpPageBase GetRootKeyWord()
        {
            HelpPageBase root = this;
            return root;
        }

        public void ExecRSB(ScriptContext ctxi) 
		{ 
			// Applies ctxi to this object itself rather than to a separately built handler.
			HelpPageBase.ApplyContext(this, ctxi);
		}

        internal static bool IsFileUri<T0>(T0 uri, int key1, int key2) where T0 : System.Uri
        {
            return uri.IsFile;
        }
    }
}
