/*
 * Tests a port's connection through a single call. The constructor registers an info schema with a
 * required PortId input and an ErrorMessage output, along with an empty method list. Exec refuses
 * requests with a missing or foreign referer with status 403 and sets X-Frame-Options. It then
 * calls portTestConnection with "_meta" directly on the incoming context rather than through child
 * pages.
 */
using System;
using MelmeTro;
using QuadeRix;
using nsoftware.Sys;
namespace MelmeTro.src
{
	internal sealed class testConnection_rsb : HelpPageBase, IKeywordResolver
	{
		public testConnection_rsb()
			: base(null, null, null, "*")
		{
			OperationInfo __defInfo = new OperationInfo("testConnection.rsb");
			__defInfo.SetDefaultValidate(true);
			__defInfo.Connect((string)("<rsb:info title=\"RestartFile\" description=\"Test the connection to the server/partne.\" treatas=\"list\" >\n<input name=\"PortId\" description=\"The id of the partner/port.\" required=\"True\" />\n<output name=\"ErrorMessage\" description=\"If an error occurred, this will contain the error message.\"/>\n</rsb:info>"));
			__defInfo.SetMethods((string)(""));
			D(__defInfo);
		}
		protected internal override void Exec(ScriptContext ctxi)
		{
			IFileAccessor __request = ContextFactory.CreateWrapper();
			// As in the other pages, the referer check and the header are skipped unless a wrapper
			// exists and the format depth is at most 1.
			if ((__request != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IFileInfoReader __headers = __request.CreateRequest();
				if (__headers != null)
				{
					string __referer = __headers.GetFormValue("referer");
					string __host = __headers.GetFormValue("host");
					// An empty or missing referer is refused just like a foreign one, so direct
					// calls without a referer get 403. The referer's host and port must be the Host.
					if (!((!RsbUtilities.IsNullOrEmpty(__referer)) && RsbUtilities.IsRefererFromHost(__referer, __host)))
					{
						IDirectoryWriter __response = __request.CreateResponse();
						if (__response != null)
						{
							__response.SetStatusCode2(403);
						}
						return;
					}
				}
			}
			// Set the X-Frame-Options header
			IFileAccessor r = ContextFactory.CreateWrapper();
			if ((r != null) && (ctxi.Format.Validity.Depth() <= 1))
			{
				IDirectoryWriter o = r.CreateResponse();
				o.SetHeader("X-Frame-Options", "SAMEORIGIN");
			}
			RSBCallKeyWord.Execute(new RSBCallKeyWord("portTestConnection", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null,I(),b(),null, null, null, null, null, null,true, null, null, null, null, null), ctxi);
		}
		public HelpPageBase GetRootKeyWord()
		{
			HelpPageBase ret = this;
			return ret;
		}
		public void ExecRSB(ScriptContext ctxi)
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}

		/// <summary>
		/// A non-string name becomes null through the as cast, and Type.GetProperty then throws
		/// ArgumentNullException. Otherwise it returns the matching PropertyInfo, or null when none
		/// matches, and throws AmbiguousMatchException when several do.
		/// </summary>
		internal static object FindProperty<T0, T1>(T0 type, T1 name, System.Reflection.BindingFlags flags, int key1, int key2) where T0 : System.Type where T1 : class
		{
			return type.GetProperty(name as string, flags);
		}
	} //end testConnection_rsb
}
