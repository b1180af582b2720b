/*
 * Feeds request data into a QuerySession and builds the script context around it. CreateContext
 * makes the session, records the HTTP method and user agent, and copies proxy and logging values
 * from the profile store under the cache root. ApplyRequestValues, ApplyItem and WriteResponse
 * each refill the session's input or current item, apply format options and then rerun
 * UpdateMetaLink, so the stored query string follows the latest values. ReleaseResources, which
 * the finalizer also calls, stops the event hub.
 */
using System;

using System.Collections;
using MelmeTro;






namespace shared30l
{
	internal sealed class RssRequestProcessor
	{
		static private void UpdateMetaLink(QuerySession pK)
		{
			ItemAttributes top = pK.PeekItem();
			string str_link = WebUtils.BuildQueryString(top);
			ItemAttributes metaItem = pK.EnsureItem("_meta");
			metaItem.SetValue("rss:link", WebUtils.GetSiteUrl() + "?@html");
			pK.settings.q = str_link;
		}
		
		
		internal static string EmptyValue = "";
		internal static string CacheExtension = ".cache";
		internal static string Prefix = "x";
		internal static string LocalCacheScheme = "rsbcache://local/";
		public static string Version = "v2";
		internal static string InvalidSnoValue = "INVALID_UNDEFINED_SNO";
		/// <summary>
		/// Static initializers run in textual order, so Version must stay above this line; placed
		/// below, Version would still be null here and the namespace would lack the "v2" segment.
		/// </summary>
		public static string OpsNamespace = "http://www.feedserver.example/ns?BeldeVio/" + Version + "/";
		public static string AnonymousUser = OpsNamespace + "anonymous/";
		public static bool Initialized = false;
		public static string FrameworkName = ".NET";
		
		private INavigator navigator;
		private string cacheRoot;
		private string defaultKey;
		private CacheEntry cacheEntry;
		private EventHub eventHub;
		private string contextName;
		private int flags;
		
		public INavigator GetMetaWriter()
		{
			INavigator top = navigator;
			return top;
		}
		
		public string GetCacheRoot()
		{
			string ret = this.cacheRoot;
			return ret;
		}
		
		public string GetDefaultKey()
		{
			string ret = this.defaultKey;
			return ret;
		}

		public CacheEntry GetCacheEntry(){
			CacheEntry dc = cacheEntry;
			return dc;
		}

		public EventHub GetCacheStore(){
			EventHub dc = eventHub;
			return dc;
		}
		/// <summary>
		/// Clears every input attribute with "*" and refills it from pJ. A string value is set
		/// directly, and each element of a List&lt;string&gt; is set under the name plus "#", so
		/// {"tag": ["a","b"]} sets "tag#" twice; values of other types are ignored, and a null pJ
		/// leaves the input empty.
		/// </summary>
		public void ApplyRequestValues(RSBContext pC, Hashtable pJ)
		{
			QuerySession pK = ((RssScriptContext)pC).GetContext();
			ItemAttributes top = pK.EnsureItem(QuerySession.InputKey);
			top.ClearAttr("*");

			if (!(pJ == null)){
				foreach (string param in pJ.Keys)
				{ 
					object val = pJ[param];
					if(val is string){
						top.SetAttr(param,(string)val);
					}else if (val is System.Collections.Generic.List<string>){
						System.Collections.Generic.List<string> lv = (System.Collections.Generic.List<string>)val;
						foreach(string vlv in lv){
							top.SetAttr(param + "#",vlv);
						}
					}
				}
			}
			
			pK.ApplyFormatOptions();
			RssRequestProcessor.UpdateMetaLink(pK);
		}
		
		
		/// <summary>
		/// Like ApplyRequestValues but copies the input from pJ's attribute set, so pJ must be an
		/// RssItemWrapper or the cast throws.
		/// </summary>
		public void ApplyItem(RSBContext pC, RSBItem pJ)
		{
			QuerySession pK = ((RssScriptContext)pC).GetContext();
			ItemAttributes top = pK.EnsureItem(QuerySession.InputKey);
			top.ClearAttr("*");
			ItemAttributes nTop = ((RssItemWrapper)(pJ)).GetAttrSet();
			top.CopyFrom(nTop, false);
			
			pK.ApplyFormatOptions();
			RssRequestProcessor.UpdateMetaLink(pK);
		}
		
		public RSBContext CreateContext(FeedOutputHandler pO, ByteStream pQ, ByteStream pR)
		{
			QuerySession scp = null;
			scp = new QuerySession(this, pO, pQ, pR);
			RssRequestProcessor.UpdateMetaLink(scp);

			IFeedNode jV = RequestContextFactory.CreateRequestContext();
			if (!(jV == null || jV.GetChannel() == null)){
				string method = EncodedSettingsSequence.TransformText(jV.GetChannel().GetNamespace(),473,429);
				string xmethod = jV.GetChannel().GetText("X-HTTP-Method");
				// When StringSlicer.rr holds for the method and "post" and an X-HTTP-Method header
				// is present, that header is stored as the http method instead of the actual one.
				if(StringSlicer.rr(method,"post") && xmethod!=null){
					scp.PeekInput().SetValue(ConfigKeys.DataUriPrefix + "httpmethod", EncodedSettingsSequence.TransformText(xmethod,268,376));
				}else{
					scp.PeekInput().SetValue(ConfigKeys.DataUriPrefix + "httpmethod", EncodedSettingsSequence.TransformText(method,184,204));		
				}
				
				string agent = jV.GetChannel().GetText("User-Agent");
				if(agent!=null){
					scp.PeekInput().SetValue(ConfigKeys.DataUriPrefix + "useragent", EncodedSettingsSequence.TransformText(agent,888,780));
				}
			}
			
			scp.settings.U = this.defaultKey;

			// Each profile value below overwrites its settings field only when present, so missing
			// entries keep the session defaults.
			ProfileStore lib = new ProfileStore(this.cacheRoot);
			
			string _url = lib.GetValue(ConfigKeys.ProxyServer);
			if (!(_url == null))
			{
				scp.settings.s = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxyPort);
			if (!(_url == null))
			{
				scp.settings.f = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxyUser);
			if (!(_url == null))
			{
				scp.settings.e = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxyPassword);
			if (!(_url == null))
			{
				scp.settings.H = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxySsl);
			if (!(_url == null))
			{
				scp.settings.d = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxyAuthScheme);
			if (!(_url == null))
			{
				scp.settings.R = _url;
			}
			_url = lib.GetValue(ConfigKeys.ProxyAuto);
			if (!(_url == null))
			{
				scp.settings.p = _url;
			}
			_url = lib.GetValue(ConfigKeys.LogOperation);
			if (!(_url == null))
			{
				scp.settings.W = _url;
			}
			scp.settings.O = this.cacheRoot;
			scp.settings.c = this.contextName;
			RssScriptContext ret = new RssScriptContext(scp);
			return ret;
		}
		
		
		public void WriteDocument(RSBContext pC, IAttributeSet pJ)
		{
			QuerySession pK = ((RssScriptContext)pC).GetContext();
			ODataQueryWriter i = new ODataQueryWriter();
			i.ResolveItem(pK, pJ);
		}
		
		public void WriteResponse(RSBContext pC, IAttributeSet pJ)
		{
			QuerySession pK = ((RssScriptContext)pC).GetContext();
			IResolver dw;
			// The SOAP writer is chosen only when the "@soap" list exists.
			if (pJ.GetList("@soap") == null) 
			{
				dw = new ParameterAppender();
			}else{
			    dw = new SoapWriter();
			}
			
			dw.ResolveItem(pK, pJ);
			
			pK.ApplyFormatOptions();
			// With settings.cdx set, each "up_" attribute is copied to its name minus the
			// three-character prefix, so "up_city" also sets "city"; the prefixed one stays.
			if(pK.settings.cdx){
				ItemAttributes colTop = pK.PeekItem();
				NodeList hp = colTop.ListNames("up_*");
				for(int n=0;n<hp.nU();n++){
					string nelem = (string)hp.N(n);
					string nval = colTop.GetAttr(nelem);
					colTop.SetAttr(nelem.Substring(3), nval);
				}
			}
			
			RssRequestProcessor.UpdateMetaLink(pK);
		}
		
		
		
		/// <summary>
		/// Stops the event hub if one is present and drops both references, so a second call does
		/// nothing.
		/// </summary>
		public void ReleaseResources()
		{
			if (eventHub != null)
			{
				eventHub.Stop();
			}
			eventHub = null;
			cacheEntry = null;
		}
		
		/// <summary>
		/// Exceptions are swallowed so cleanup during finalization never throws.
		/// </summary>
		~RssRequestProcessor()
		{
			try{
				ReleaseResources();
			}catch{}
		}

	}
}
