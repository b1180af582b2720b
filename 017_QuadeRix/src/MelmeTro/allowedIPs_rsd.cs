/*
 * Serves the "allowedIPs.rsd" resource, which lists and changes the IP addresses allowed to reach
 * the API. The constructor registers the resource's metadata and its accepted verbs. Exec first
 * rejects requests whose referer does not match the host, then sets a framing header. After that
 * it builds one handler for each verb group and applies each to the context, and each handler
 * calls a matching app operation. Every handler sends the operation's "out" items back through its
 * own PushItem callback.
 */
namespace MelmeTro {
	using System.IO.Compression;
	using System.Net;
	using System.Xml.Xsl;
	using System.Xml.XPath;
	using System.Web;
	using System.Web.Caching;
	using System.Web.SessionState;
	using MelmeTro;
	using QuadeRix;
	
	#region resource
	
namespace src {
internal sealed class allowedIPs_rsd: HelpPageBase, IKeywordResolver {
	/// <summary>
	/// Describes the resource as a list with two optional string attributes, IPAddress and
	/// RawIPAddress, and turns on default validation before passing the info to D.
	/// </summary>
	public allowedIPs_rsd() : base(null, null, null, "*") {
OperationInfo RUNNER = new OperationInfo("allowedIPs.rsd");
RUNNER.SetDefaultValidate(true);
RUNNER.Connect("<rsb:info title=\"Allowed IPs\" description=\"Retrieves a list of trusted IP addresses that can access the API.\" treatas=\"list\" >\n<attr name=\"IPAddress\" description=\"The IP address.\" xs:type=\"string\" required=\"False\" />\n<attr name=\"RawIPAddress\" description=\"The raw IP address to be updated.\" xs:type=\"string\" required=\"False\" />\n</rsb:info>");
// Accepted verbs are get, post, put, merge, patch and delete; the put handler below covers put,
// merge and patch together.
RUNNER.SetMethods("get, post, put,merge,patch, delete");
D(RUNNER);
}
		protected internal override void Exec ( ScriptContext ctxi )
		{
IFileAccessor apply_liRequest = ContextFactory.CreateWrapper();
if (apply_liRequest != null && ctxi.Format.Validity.Depth() <= 1) {
	// When no request object can be built, the referer check is skipped and processing goes on.
	IFileInfoReader request = apply_liRequest.CreateRequest(); if (request != null) { 
	string header_Referer = request.GetFormValue("referer");
	// A missing or empty referer, or one whose host and port are not the Host value, ends the
	// request before any operation runs.
	string header_Host = request.GetFormValue("host"); if (RsbUtilities.IsNullOrEmpty(header_Referer) || !QuadeRix.RsbUtilities.IsRefererFromHost(header_Referer, header_Host)) {
		// With no response object, no 403 status is set, but the method still returns without
		// running any operation.
		IDirectoryWriter apply_liResponse = apply_liRequest.CreateResponse(); if (apply_liResponse != null) 
		apply_liResponse.SetStatusCode2(403);
		return;
	}
}
}
		// Same framing rule as the about page: the header is only set when a wrapper exists and
		// the Validity depth is at most 1.
		IFileAccessor apply_liRequest_1 = ContextFactory.CreateWrapper();
		if (apply_liRequest_1 != null && ctxi.Format.Validity.Depth() <= 1) {
			IDirectoryWriter apply_liResponse_1 = apply_liRequest_1.CreateResponse();
			apply_liResponse_1.SetHeader("X-Frame-Options", "SAMEORIGIN");
		}
// Each verb handler is built, given the shared b() and I() values through v and L, and then
// applied; get calls "appGetAllowedIPs".
HelpPageBase get = new HelpPageBase("get", null, null, "*", 
	new ItemCallback(delegate (ScriptContext ctxi_1)
	{RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAllowedIPs",null,"out","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false,null,new ItemCallback(PushGetResult),null,null,null		), ctxi_1);
	}),	null, null );
		get.v(b());
		get.L(I());
		HelpPageBase.ApplyContext(get, ctxi);
HelpPageBase post = new HelpPageBase("post", null, null, "*", 
	new ItemCallback(delegate (ScriptContext ctxi_1)
	{RSBCallKeyWord.Execute(new RSBCallKeyWord("appCreateAllowedIP",null,"out","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false,null,new ItemCallback(PushPostResult),null,null,null		), ctxi_1);
	}),	null, null );
		post.v(b());
		post.L(I());
		HelpPageBase.ApplyContext(post, ctxi);
// A single handler serves put, merge and patch, all through "appUpdateAllowedIP".
HelpPageBase put = new HelpPageBase("put,merge,patch", null, null, "*", 
	new ItemCallback(delegate (ScriptContext ctxi_1)
	{RSBCallKeyWord.Execute(new RSBCallKeyWord("appUpdateAllowedIP",null,"out","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false,null,new ItemCallback(PushPutResult),null,null,null		), ctxi_1);
	}),	null, null );
		put.v(b());
		put.L(I());
		HelpPageBase.ApplyContext(put, ctxi);
HelpPageBase delete = new HelpPageBase("delete", null, null, "*", 
	new ItemCallback(delegate (ScriptContext ctxi_1)
	{RSBCallKeyWord.Execute(new RSBCallKeyWord("appDeleteAllowedIP",null,"out","_meta",null,null,null,null,null,null,null,null,null,null,null,null,null,I(),b(),null,null,null,null,null,null,false,null,new ItemCallback(PushDeleteResult),null,null,null		), ctxi_1);
	}),	null, null );
		delete.v(b());
		delete.L(I());
		HelpPageBase.ApplyContext(delete, ctxi);
		}
public HelpPageBase GetRootKeyWord() { return this; }
		public void ExecRSB ( ScriptContext ctxi )
		{
			HelpPageBase.ApplyContext(this, ctxi);
		}
/// <summary>
/// The push callbacks are identical; each pushes the current "out" item to the response with no
/// extra mapping.
/// </summary>
private static void PushGetResult(ScriptContext ctxi_2)
		{
			PushElement.PushItem(new PushElement(
				"out",
				null,
				null,
				null,
				null,
				null
				), ctxi_2);
		}
		private static void PushPostResult(ScriptContext ctxi_2)
		{
			PushElement.PushItem(new PushElement(
				"out",
				null,
				null,
				null,
				null,
				null
				), ctxi_2);
		}
		private static void PushPutResult(ScriptContext ctxi_2)
		{
			PushElement.PushItem(new PushElement(
				"out",
				null,
				null,
				null,
				null,
				null
				), ctxi_2);
		}
		private static void PushDeleteResult(ScriptContext ctxi_2)
		{
			PushElement.PushItem(new PushElement(
				"out",
				null,
				null,
				null,
				null,
				null
				), ctxi_2);
		}
}
} //end namespace src
	
	#endregion
}
