/*
 * Serves getMessageInfo.rsb, whose metadata lists five optional inputs: PortId, MessageId,
 * Filename, Direction (Send or Receive) and Headers. When ctxi.Format.Validity.Depth() is at most
 * 1, Exec refuses a missing or off-host referer with 403 and otherwise sets X-Frame-Options to
 * SAMEORIGIN. Any request not refused is handed to portGetMessageInfo through RSBCallKeyWord.
 * OpenResourceStream opens a manifest resource of a given assembly by name.
 */
using System.Reflection;
using System.Web;
using System.Xml.Serialization;
using System.IO;
using System.Runtime.CompilerServices;


namespace MelmeTro.src
{
    internal sealed class getMessageInfo_rsb : QuadeRix.HelpPageBase, QuadeRix.IKeywordResolver
	{
		public getMessageInfo_rsb() : base(null, null, null, "*")
		{
			var __f = new QuadeRix.OperationInfo("getMessageInfo.rsb");
			__f.SetDefaultValidate(true);
			// Every input carries required="False", so the metadata declares each of them
			// optional. Direction lists Send and Receive as its allowed values.
			__f.Connect("<rsb:info title=\"GetMessageInfo\" description=\"Get the message info.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the port.\" required=\"False\" />\n<input name=\"MessageId\" description=\"The message Id.\" required=\"False\" />\n<input name=\"Filename\" description=\"The filename.\" required=\"False\" />\n<input name=\"Direction\" description=\"The direction of the file transaction.\" values=\"Send,Receive\" required=\"False\" />\n<input name=\"Headers\" description=\"The headers for processing.\" required=\"False\" />\n</rsb:info>");
			__f.SetMethods("");
			D(__f);

		}

		


		protected internal override void Exec(QuadeRix.ScriptContext ctxi)
		{
			#region user code
			
			QuadeRix.IFileAccessor r = QuadeRix.ContextFactory.CreateWrapper();
            // If the wrapper or the request object below is null, the call proceeds to the header
            // and portGetMessageInfo steps with no referer check.
            if (r != null && (ctxi.Format.Validity.Depth() <= 1))
            {
                QuadeRix.IFileInfoReader hdr = r.CreateRequest();
                if (hdr != null)
                {
                    string __strReferer = hdr.GetFormValue("referer");
                    string __strhost = hdr.GetFormValue("host");
                    // The referer's host and port must be the request host. An
                    // empty or absent referer is rejected outright, so direct calls without one
                    // get 403.
                    if (QuadeRix.RsbUtilities.IsNullOrEmpty(__strReferer) || !QuadeRix.RsbUtilities.IsRefererFromHost(__strReferer, __strhost))
                    {
                        QuadeRix.IDirectoryWriter __h = r.CreateResponse();
                        if (__h != null)
                        {
                            
__h.SetStatusCode2(403);
                        }
                        // Returning here skips both the framing header and the portGetMessageInfo
                        // call.
                        return;
                    }
                }
            }
            {
                QuadeRix.IFileAccessor __resp = QuadeRix.ContextFactory.CreateWrapper();
                if (__resp != null && (ctxi.Format.Validity.Depth() <= 1))
                {
                    QuadeRix.IDirectoryWriter r_headers = __resp.CreateResponse();
                    r_headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
                }
            }
			// Of the 31 arguments, only the keyword name, "_meta" as the fourth, this handler's
			// I() and b() values, and true are non-null. All other arguments are null.
			QuadeRix.RSBCallKeyWord.Execute(new QuadeRix.RSBCallKeyWord("portGetMessageInfo", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, this.I(), this.b(), null, null, null, null, null, null, true, null, null, null, null, null), ctxi);
			#endregion
		}

        



		public QuadeRix.HelpPageBase GetRootKeyWord()
		{
			return this;
		}


		public void ExecRSB(QuadeRix.ScriptContext ctxi)
		{
			QuadeRix.HelpPageBase.ApplyContext(this, ctxi);
		}


        #region Embedded Resources

        /// <summary>
        /// resourceName is cast through object to string, so a T0 other than string throws
        /// InvalidCastException at runtime. GetManifestResourceStream returns null when the
        /// assembly holds no resource of that name.
        /// </summary>
        internal static System.IO.Stream OpenResourceStream<T0, T1>(T1 assembly, T0 resourceName, int key, short check) where T0 : class where T1 : System.Reflection.Assembly
        {
            return assembly.GetManifestResourceStream((string)(object)resourceName);
        }

        #endregion
	}
}
