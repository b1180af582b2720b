/*
 * Builds per-request script contexts over one shared set of long-lived services. The constructor
 * normalizes the base path and wires an EventManager, a Clock store fed by it, and a FeedNavigator
 * engine, and each RequestProcessor later pulls these back through the getters. CreateContext
 * makes a RequestProcessor, copies the library path, the optional settings and the base path into
 * its response, and wraps it in a ContextAdapter. ApplyRequestHeaders and ApplyItem refill that
 * processor's input item and then rerun format detection and query-string building, so they need a
 * context made by CreateContext. ReleaseCache stops the event manager and drops the shared
 * services.
 */
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
namespace App.Archiving
{
	internal sealed class ContextFactory
	{
		internal static string EmptyPrefix = "";
		private string basePath = null;
		private string libraryPath = null;
		private Clock store = null;
		private EventManager eventManager = null;
		internal static string CacheExtension = ".cache";
		internal static string MarkerPrefix = "x";
		/// <summary>
		/// Private and assigned nowhere else in this non-partial class, so every context gets
		/// InvalidSnoValue. Static fields are set before any instance exists, so declaring
		/// InvalidSnoValue further down does no harm.
		/// </summary>
		private string serialNumber = InvalidSnoValue;
		public static string ApiVersion = "v2";
		internal static string LocalCachePrefix = "rsbcache://local/";
		internal static string InvalidSnoValue = "INVALID_UNDEFINED_SNO";
		/// <summary>
		/// Static initializers run in textual order, so ApiVersion must stay above OpsNamespace,
		/// and OpsNamespace above AnonymousNamespace, or the concatenations would see null.
		/// </summary>
		public static string OpsNamespace = "http://www.melmetro.com/ns?BeldeVio/" + ContextFactory.ApiVersion + "/";
		private IFeedNavigator engine = null;
		public static string AnonymousNamespace = ContextFactory.OpsNamespace + "anonymous/";
		public static bool UseSharedLock = false;
		public static string PlatformName = ".NET";
		private static void ApplyQueryString(RequestProcessor processor)
		{
			AttributeCollection item = processor.GetCurrentItem();
			string query = UrlHelpers.BuildQueryString(item);
			AttributeCollection meta = processor.GetItem(RequestProcessor.MetaItemName);
			meta.SetNamedValue("rss:link", UrlHelpers.GetCurrentBaseUrl() + "?@html");
			processor.Response.QueryString = query;
		}
		public ContextFactory(string basePath, string libraryPath)
		{
			// A null or empty base path falls back to the current directory, and a separator is
			// then appended if missing; with '/' as separator, "." becomes "./" and "data/" stays
			// as it is.
			if (basePath != null && !basePath.Equals(""))
			{
				this.basePath = basePath;
			}
			else
			{
				this.basePath = ".";
			}
			if (this.basePath[this.basePath.Length - 1] != ConnectionStringParser.GetPathSeparator())
			{
				this.basePath += ConnectionStringParser.GetPathSeparator();
			}
			this.libraryPath = libraryPath;
			// The order matters: the store needs the event manager, and the engine needs the
			// store.
			this.eventManager = new EventManager(this);
			this.store = new Clock(this.eventManager);
			this.engine = new FeedNavigator(this.libraryPath, this.store);
		}
		public IFeedNavigator GetEngine()
		{
			return this.engine;
		}
		public string GetBasePath()
		{
			return this.basePath;
		}
		public Clock GetStore()
		{
			return this.store;
		}
		public EventManager GetCacheHandle()
		{
			return this.eventManager;
		}
		public void ApplyRequestHeaders(RSBContext context, Hashtable headers)
		{
			RequestProcessor processor = ((ContextAdapter)context).GetProcessor();
			AttributeCollection input = processor.GetItem(RequestProcessor.InputItemName);
			// Clears every existing input value first, so values from an earlier call do not
			// linger.
			input.Remove("*");
			if (headers != null)
			{
				IEnumerator enumerator = headers.Keys.GetEnumerator();
				while (enumerator.MoveNext())
				{
					string text = (string)enumerator.Current;
					string text2 = text;
					// Keys that already parse as an item address are kept as given; all other keys
					// are normalized into a plain name.
					if (UrlHelpers.ParseItemAddress(text) == null)
					{
						text2 = FileHelper.NormalizeName(text);
					}
					object obj = headers[text];
					if (obj is string)
					{
						input.AddValue(text2, (string)obj);
					}
					else
					{
						// Each string of a multi-valued header is added under the name plus "#".
						// Values of any other type are skipped.
						if (obj is IEnumerable<string>)
						{
							IEnumerable<string> enumerable = (IEnumerable<string>)obj;
							foreach (string text3 in enumerable)
							{
								input.AddValue(text2 + "#", text3);
							}
						}
					}
				}
			}
			// Format detection reads the freshly filled input, and only after that is the query
			// string rebuilt from the current item.
			processor.ApplyFormats();
			ContextFactory.ApplyQueryString(processor);
		}
		public void ApplyItem(RSBContext context, RSBItem item)
		{
			RequestProcessor processor = ((ContextAdapter)context).GetProcessor();
			AttributeCollection input = processor.GetItem(RequestProcessor.InputItemName);
			input.Remove("*");
			AttributeCollection node = ((ItemWrapper)item).GetNode();
			// The wrapped node replaces the input contents as a child, and then the same format
			// and query-string steps as in ApplyRequestHeaders run.
			input.AddChild(node, false);
			processor.ApplyFormats();
			ContextFactory.ApplyQueryString(processor);
		}
		public RSBContext CreateContext(ScriptRequest request, OutputWriter output, OutputWriter stream)
		{
			RequestProcessor processor = null;
			processor = new RequestProcessor(this, request, output, stream);
			ISession session = AppHost.GetSession();
			if (session != null)
			{
				session.Columns();
			}
			processor.Response.LibraryPath = this.libraryPath;
			UrlResolver resolver = new UrlResolver(this.basePath);
			// Each of the eight settings overrides the response value only when the resolver
			// returns non-null.
			string text = resolver.GetSetting(Constants.ConfigKeyA);
			if (text != null)
			{
				processor.Response.SettingA = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyB);
			if (text != null)
			{
				processor.Response.SettingB = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyC);
			if (text != null)
			{
				processor.Response.SettingC = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyD);
			if (text != null)
			{
				processor.Response.SettingD = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyE);
			if (text != null)
			{
				processor.Response.SettingE = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyF);
			if (text != null)
			{
				processor.Response.SettingF = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyG);
			if (text != null)
			{
				processor.Response.SettingG = text;
			}
			text = resolver.GetSetting(Constants.ConfigKeyH);
			if (text != null)
			{
				processor.Response.SettingH = text;
			}
			processor.Response.BasePath = this.basePath;
			processor.Response.SerialNumber = this.serialNumber;
			return new ContextAdapter(processor);
		}
		public void ReleaseCache()
		{
			// The null check makes repeated calls harmless. After release, GetStore and
			// GetCacheHandle return null to any processor created later.
			if (this.eventManager != null)
			{
				this.eventManager.Stop();
			}
			this.eventManager = null;
			this.store = null;
		}
		~ContextFactory()
		{
			// Exceptions are swallowed because one that escapes a finalizer ends the process.
			try
			{
				this.ReleaseCache();
			}
			catch
			{
			}
		}
	}
}
