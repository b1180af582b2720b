/*
 * Builds a runtime for one app key and connection string, then creates and fills the BusContext
 * behind each OperationContext it returns. The constructor reads operation names from the profile
 * into static fields and wires an EventDispatcher into a Logger, which the type discoverer then
 * uses. CreateContext copies request, proxy and identity settings into a new context. The Apply
 * and Execute methods refill its "_input" item, then call ApplyFormatOptions and UpdateMetadata in
 * that order. A static registry keeps three index-aligned lists: operations, their item arrays and
 * item slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class SolviTiaor
	{
		/// <summary>
		/// Pops the current item, stores its key in Options.ItemKey and sets "rss:link" on the
		/// "_meta" item, creating "_meta" first if needed.
		/// </summary>
		private static void UpdateMetadata(BusContext busContext)
		{
			object item = busContext.PopItem();
			IConvertible key = ValueConverter.GetItemKey(item as FeedData);
			object meta = busContext.GetOrAddItem("_meta");
			(meta as FeedData).SetAttrOrIgnore("rss:link", EventDispatcher.JoinPair<string, string>(ValueConverter.GetLinkBase(), "", 947, 1015));
			busContext.Options.ItemKey = (string)(object)key;
		}

		public SolviTiaor(string connectionString, string appKey)
		{
			this.state = new ContextSettingHandler.HandlerState();
			this.connectionString = null;
			this.state.Key = null;
			this.state.Connection = null;
			this.dispatcher = null;
			this.serialNumber = "INVALID_UNDEFINED_SNO";
			this.status = 0;
			this.state.Template = null;
			this.owner = null;
			// A null connection string becomes "", so ProfileStore and each context built later
			// get a non-null string.
			bool flag = connectionString == null;
			if (flag)
			{
				this.connectionString = "";
			}
			else
			{
				this.connectionString = connectionString;
			}
			this.state.Key = appKey;
			ProfileStore configfile = new ProfileStore(this.connectionString);
			// Putting the same key on every construction leaves sharedMap with a single "send"
			// entry.
			SolviTiaor.sharedMap.Put("send", "portSendToPort");
			// Each operation name comes from the profile and falls back to a built-in name when
			// missing or empty. The fields are static, so all instances share them and the most
			// recently constructed instance's values win.
			SolviTiaor.LogOperation = configfile.GetValue("logoperation");
			bool flag2 = LogSettings.IsNullOrEmpty(SolviTiaor.LogOperation);
			if (flag2)
			{
				SolviTiaor.LogOperation = "appSetAppLogs";
			}
			SolviTiaor.AccessOperation = configfile.GetValue("accessoperation");
			bool flag3 = LogSettings.IsNullOrEmpty(SolviTiaor.AccessOperation);
			if (flag3)
			{
				SolviTiaor.AccessOperation = "appSetRequestLogs";
			}
			SolviTiaor.AuthenticateOperation = configfile.GetValue("authenticateoperation");
			bool flag4 = LogSettings.IsNullOrEmpty(SolviTiaor.AuthenticateOperation);
			if (flag4)
			{
				SolviTiaor.AuthenticateOperation = "appAuthenticate";
			}
			SolviTiaor.AuthorizeOperation = configfile.GetValue("authorizeoperation");
			bool flag5 = LogSettings.IsNullOrEmpty(SolviTiaor.AuthorizeOperation);
			if (flag5)
			{
				SolviTiaor.AuthorizeOperation = "appAuthorize";
			}
			SolviTiaor.WebStartOperation = configfile.GetValue("webstartoperation");
			bool flag6 = LogSettings.IsNullOrEmpty(SolviTiaor.WebStartOperation);
			if (flag6)
			{
				SolviTiaor.WebStartOperation = "appWebStart";
			}
			SolviTiaor.WebEndOperation = configfile.GetValue("webendoperation");
			bool flag7 = LogSettings.IsNullOrEmpty(SolviTiaor.WebEndOperation);
			if (flag7)
			{
				SolviTiaor.WebEndOperation = "appWebEnd";
			}
			// Order matters: the Logger takes the dispatcher, and the type discoverer takes the
			// app key and the Logger.
			this.dispatcher = new EventDispatcher(this);
			this.state.Connection = new Logger(this.dispatcher);
			this.state.Template = new AssemblyTypeDiscoverer(this.state.Key, this.state.Connection);
		}

		public ITypeSource GetRequestHandler()
		{
			return this.state.Template;
		}

		public string GetConnectionString()
		{
			return this.connectionString;
		}

		public string GetStateText()
		{
			return this.state.Key;
		}

		public Logger GetSessionInfo()
		{
			return this.state.Connection;
		}

		public EventDispatcher GetSessionHandler()
		{
			return this.dispatcher;
		}

		/// <summary>
		/// Clears all of "_input" and refills it from attrs, escaping names that ParseName rejects.
		/// Strings are set once, string sequences add one value per element under "name#", and
		/// other value types are skipped; a null attrs leaves "_input" empty.
		/// </summary>
		public void ApplyInputParameters(MelmeTro.RSBContext context, Hashtable attrs)
		{
			BusContext busContext = (BusContext)((OperationContext)context).GetSession();
			FeedData input = (FeedData)busContext.GetOrAddItem("_input");
			input.ClearAttr("*");
			bool flag = attrs != null;
			if (flag)
			{
				foreach (string text in attrs.Keys)
				{
					string text2 = (string)text;
					bool flag2 = ValueConverter.ParseName(text2) == null;
					if (flag2)
					{
						text2 = LogSettings.EscapeName(text);
					}
					object obj = attrs[text];
					bool flag3 = obj is string;
					if (flag3)
					{
						input.SetAttr(text2, (string)obj);
					}
					else
					{
						bool flag4 = obj is IEnumerable<string>;
						if (flag4)
						{
							IEnumerable<string> enumerable = (IEnumerable<string>)obj;
							foreach (string str in enumerable)
							{
								input.SetAttr(string.Concat(text2, "#"), str);
							}
						}
					}
				}
			}
			busContext.ApplyFormatOptions();
			SolviTiaor.UpdateMetadata(busContext);
		}

		/// <summary>
		/// Replaces "_input" with a copy of the given item's attributes, then runs the same format
		/// and metadata steps as ApplyInputParameters.
		/// </summary>
		public void ApplyItemInput(MelmeTro.RSBContext context, MelmeTro.RSBItem item)
		{
			BusContext busContext = (BusContext)((OperationContext)context).GetSession();
			FeedData input = (FeedData)busContext.GetOrAddItem("_input");
			input.ClearAttr("*");
			FeedData item2 = (FeedData)((RssBusItem)(object)item).GetItem();
			input.CopyFrom(item2, false);
			busContext.ApplyFormatOptions();
			SolviTiaor.UpdateMetadata(busContext);
		}

		/// <summary>
		/// Inside a session with a request, updates metadata and stores the lowercased method and
		/// User-Agent on the output item before applying app key, proxy and identity options.
		/// </summary>
		public MelmeTro.RSBContext CreateContext(ListDirHandler operation, StreamAdapter2 input, StreamAdapter2 output)
		{
			BusContext busContext = new BusContext(this, operation, input, output);
			object service = SessionHost.GetCurrent();
			bool flag = service is Session && ((Session)service).GetRequest() != null;
			if (flag)
			{
				SolviTiaor.UpdateMetadata(busContext);
				string text = ((Session)service).GetRequest().GetMethod();
				object obj = ((Session)service).GetRequest().GetHeader("X-HTTP-Method");
				// A POST that carries X-HTTP-Method records that header instead; POST with
				// "X-HTTP-Method: PUT" yields "put".
				bool flag2 = text.ToLower() == "post" && obj != null;
				if (flag2)
				{
					busContext.PopOutput().SetAttrOrIgnore("data:httpmethod", obj.ToString().ToLower());
				}
				else
				{
					busContext.PopOutput().SetAttrOrIgnore("data:httpmethod", text.ToLower());
				}
				object obj2 = ((Session)service).GetRequest().GetHeader("User-Agent");
				bool flag3 = obj2 != null;
				if (flag3)
				{
					busContext.PopOutput().SetAttrOrIgnore("data:useragent", obj2.ToString().ToLower());
				}
			}
			busContext.Options.AppKey = this.state.Key;
			// The profile is read again on every call, and each proxy option is overwritten only
			// when its key is present.
			ProfileStore configfile = new ProfileStore(this.connectionString);
			string text2 = (string)configfile.GetValue("proxy_server");
			bool flag4 = text2 != null;
			if (flag4)
			{
				busContext.Options.ProxyServer = text2;
			}
			text2 = (string)configfile.GetValue("proxy_port");
			bool flag5 = text2 != null;
			if (flag5)
			{
				busContext.Options.ProxyPort = text2;
			}
			text2 = (string)configfile.GetValue("proxy_user");
			bool flag6 = text2 != null;
			if (flag6)
			{
				busContext.Options.ProxyUser = text2;
			}
			text2 = (string)configfile.GetValue("proxy_password");
			bool flag7 = text2 != null;
			if (flag7)
			{
				busContext.Options.ProxyPassword = text2;
			}
			text2 = (string)configfile.GetValue("proxy_ssl");
			bool flag8 = text2 != null;
			if (flag8)
			{
				busContext.Options.ProxySsl = text2;
			}
			text2 = (string)configfile.GetValue(LogSettings.GetText<int, int, string, int, string>(7));
			bool flag9 = text2 != null;
			if (flag9)
			{
				busContext.Options.ProxyOption = text2;
			}
			text2 = (string)configfile.GetValue("proxy_auto");
			bool flag10 = text2 != null;
			if (flag10)
			{
				busContext.Options.ProxyAuto = text2;
			}
			busContext.Options.ConnectionString = this.connectionString;
			// serialNumber still holds the undefined marker the constructor assigned.
			busContext.Options.SerialNumber = this.serialNumber;
			return new OperationContext(busContext);
		}

		public void ExecuteOperation(MelmeTro.RSBContext context, Channel parser, bool storeHeaders)
		{
			BusContext busContext = (BusContext)((OperationContext)context).GetSession();
			new ODataLinkWriter().BuildODataRequest(busContext, parser, storeHeaders);
		}

		public void ExecuteRequest(MelmeTro.RSBContext context, Channel httpheaders)
		{
			BusContext busContext = (BusContext)((OperationContext)context).GetSession();
			bool flag = false;
			string[] list = httpheaders.GetHeaderNames();
			for (int i = 0; !flag && list != null && i < list.Length; i++)
			{
				flag = LogSettings.Matches("@soap", list[i]);
			}
			bool flag2 = flag || !LogSettings.IsNullOrEmpty(httpheaders.GetHeader("SOAPAction"));
			OperationHandler handler;
			if (flag2)
			{
				handler = new SoapInputParser();
			}
			else
			{
				handler = new ScriptInputKeyword();
			}
			handler.BuildInputParams(busContext, httpheaders);
			busContext.ApplyFormatOptions();
			bool up = busContext.Options.UserProps;
			// With user properties on, each "up_*" attribute is also copied under its name minus
			// the first three characters, so "up_color" adds "color" and the original stays.
			if (up)
			{
				FeedData custom = (FeedData)busContext.PopItem();
				ArrayList userprops = custom.FindAttrs("up_*");
				for (int j = 0; j < userprops.Count; j++)
				{
					string key = (string)userprops[j];
					object obj = custom.GetAttr(key);
					custom.SetAttr(key.Substring(3), obj as string);
				}
			}
			SolviTiaor.UpdateMetadata(busContext);
		}

		/// <summary>
		/// Stops the dispatcher's worker and drops the dispatcher and Logger; a second call finds
		/// the dispatcher null and only clears the fields again.
		/// </summary>
		public void ReleaseSession()
		{
			bool flag = this.dispatcher != null;
			if (flag)
			{
				this.dispatcher.StopWorker();
			}
			this.dispatcher = null;
			this.state.Connection = null;
		}

		/// <summary>
		/// Exceptions are swallowed because an exception that escapes a finalizer terminates the
		/// .NET process.
		/// </summary>
		~SolviTiaor()
		{
			try
			{
				this.ReleaseSession();
			}
			catch
			{
			}
		}

		public OwnerReference GetOwner()
		{
			return this.owner;
		}

		public void SetOwner(OwnerReference owner)
		{
			this.owner = owner;
		}

		public static ArgumentTable GetSharedMap()
		{
			return SolviTiaor.sharedMap;
		}

		/// <summary>
		/// Null operations are ignored. Otherwise the operation, its item array (which may be null)
		/// and an empty item slot are appended together, so all three lists keep the same indexes.
		/// </summary>
		public static void RegisterOperation(MelmeTro.RSBOperation operation, MelmeTro.RSBItem[] items)
		{
			bool flag = operation != null;
			if (flag)
			{
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(SolviTiaor.operations, operation, 352, 358);
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(SolviTiaor.itemSets, items, 45, 43);
				SolviTiaor.items.Add(null);
			}
		}

		public static void ResetRegistry()
		{
			SolviTiaor.operations = new ObjectList();
			SolviTiaor.itemSets = new ObjectList();
			SolviTiaor.items = new ObjectList();
		}

		/// <summary>
		/// Compares the GetRuntimeType results of both operations by reference. The loop never
		/// stops early, so it returns the last matching index, or -1.
		/// </summary>
		public static int FindOperationIndex(MelmeTro.RSBOperation operation)
		{
			int result = -1;
			for (int i = 0; i < SolviTiaor.operations.Size(); i++)
			{
				MelmeTro.RSBOperation rsboperation = (MelmeTro.RSBOperation)SolviTiaor.operations.Get(i);
				bool flag = (object)SoapResponseWriter.GetRuntimeType<object>(operation, 'α', 992) == (object)SoapResponseWriter.GetRuntimeType<object>(rsboperation, 'p', 33);
				if (flag)
				{
					result = i;
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null for -1, and an empty array when the operation was registered with null
		/// items.
		/// </summary>
		public static MelmeTro.RSBItem[] GetItemsAt(int pos)
		{
			object obj = null;
			bool flag = pos != -1;
			if (flag)
			{
				obj = (SolviTiaor.itemSets.Get(pos) as MelmeTro.RSBItem[]);
				bool flag2 = obj == null;
				if (flag2)
				{
					obj = new MelmeTro.RSBItem[0];
				}
			}
			return obj as MelmeTro.RSBItem[];
		}

		/// <summary>
		/// Fills the slot at pos, the one RegisterOperation created for the operation at that
		/// index.
		/// </summary>
		public static void AddItemAt(MelmeTro.RSBItem item, int pos)
		{
			SolviTiaor.items.PutAt(pos, item);
		}

		/// <summary>
		/// Returns null when no registered operation matches or AddItemAt has not yet filled its
		/// slot.
		/// </summary>
		public static MelmeTro.RSBItem FindItemByOperation(MelmeTro.RSBOperation operation)
		{
			object result = null;
			int pos = SolviTiaor.FindOperationIndex(operation);
			bool flag = pos != -1;
			if (flag)
			{
				result = (SolviTiaor.items.Get(pos) as MelmeTro.RSBItem);
			}
			return result as MelmeTro.RSBItem;
		}

		/// <summary>
		/// Key is the app key, Connection the Logger and Template the type discoverer returned by
		/// GetRequestHandler; ReleaseSession nulls Connection.
		/// </summary>
		private ContextSettingHandler.HandlerState state;

		private string connectionString;

		private EventDispatcher dispatcher;

		private string serialNumber;

		private int status;

		private OwnerReference owner;

		internal const string EmptyString = "";

		internal const string CacheExtension = ".cache";

		internal const string DefaultPrefix = "x";

		internal const string CacheUriPrefix = "rsbcache://local/";

		public const string ApiVersion = "v2";

		internal const string UndefinedSnoMarker = "INVALID_UNDEFINED_SNO";

		public const string OpsNamespace = "http://www.feedops.example/ns?BeldeVio/v2/";

		public const string AnonymousOpsNamespace = "http://www.feedops.example/ns?BeldeVio/v2/anonymous/";

		public static bool VerboseLogging = false;

		/// <summary>
		/// Set or defaulted by each constructor call and shared by every instance.
		/// </summary>
		public static string LogOperation = "";

		public static string AccessOperation = "";

		public static string AuthenticateOperation = "";

		public static string AuthorizeOperation = "";

		public static string WebStartOperation = "";

		public static string WebEndOperation = "";

		public static string PlatformName = ".NET";

		private static ArgumentTable sharedMap = new ArgumentTable();

		/// <summary>
		/// Parallel lists: index i in operations, itemSets and items belongs to the same registered
		/// operation.
		/// </summary>
		private static ObjectList operations = new ObjectList();

		private static ObjectList itemSets = new ObjectList();

		private static ObjectList items = new ObjectList();
	}
}
