/*
 * Keeps per-port connection settings: maps lowercase setting keys to stored property names, fills
 * in missing defaults and exposes typed getters. Static tables for names, defaults and per-port
 * counters are built once in the static constructor and shared by every instance. Loading and
 * saving both add missing defaults and clear an ACK route that points back at the port itself, in
 * that order, before the base class runs. After a save, the pending, pending-info and schemas
 * folders are created. Each port id gets one lazily created sequence counter, which backs the
 * primary and secondary port getters.
 */
namespace QuadeRix
{
	using MelmeTro.includes;
	using System.Collections;

	public abstract class ConnectionSettingsBase : Port2
	{
		/// <summary>
		/// Lowercase lookup key to stored property name; MapKey uses it to translate keys.
		/// </summary>
		public static TypedTable<string, string> PropertyNames;

		/// <summary>
		/// After static construction this holds every PropertyNames key except schemasfolder, with
		/// an empty string where no explicit default was given.
		/// </summary>
		public static TypedTable<string, string> DefaultValues;

		/// <summary>
		/// Shared across all instances and keyed by port id; GetCounter fills it lazily under a
		/// lock.
		/// </summary>
		private static TypedTable<string, EdiSequenceCounter> Counters;

		internal TypedTable<string, string> settingOverrides;

		internal string hostName;

		internal int retryCount;

		public abstract int GetAutomationMode();

		public abstract int GetAckMode();

		public abstract int GetFileMode();

		public ConnectionSettingsBase(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
		}

		/// <summary>
		/// Explicit defaults are put first, so the loop below only adds empty strings for keys that
		/// still lack one.
		/// </summary>
		static ConnectionSettingsBase()
		{
			object obj;
			string str;
			ConnectionSettingsBase.PropertyNames = new TypedTable<string, string>();
			ConnectionSettingsBase.DefaultValues = new TypedTable<string, string>();
			ConnectionSettingsBase.Counters = new TypedTable<string, EdiSequenceCounter>();
			ConnectionSettingsBase.PropertyNames.Put("translationtype", "TranslationType");
			ConnectionSettingsBase.PropertyNames.Put("automationenabled", "AutomationEnabled");
			ConnectionSettingsBase.PropertyNames.Put("schemasfolder", "SchemasFolder");
			ConnectionSettingsBase.PropertyNames.Put("dataelementseparator", "DataElementSeparator");
			ConnectionSettingsBase.PropertyNames.Put("componentelementseparator", "ComponentElementSeparator");
			ConnectionSettingsBase.PropertyNames.Put("segmentterminator", "SegmentTerminator");
			ConnectionSettingsBase.PropertyNames.Put("edisuffix", "EDISuffix");
			ConnectionSettingsBase.PropertyNames.Put("xmlsuffix", "XMLSuffix");
			ConnectionSettingsBase.PropertyNames.Put("localfilescheme", "LocalFileScheme");
			ConnectionSettingsBase.PropertyNames.Put("includexmlcomments", "IncludeXMLComments");
			ConnectionSettingsBase.PropertyNames.Put("jsonuseid", "JsonUseId");
			ConnectionSettingsBase.PropertyNames.Put("encoding", "Encoding");
			ConnectionSettingsBase.PropertyNames.Put("routeackstoport", "RouteACKsToPort");
			ConnectionSettingsBase.DefaultValues.Put("automationenabled", "False");
			ConnectionSettingsBase.DefaultValues.Put("encoding", "utf-8");
			ConnectionSettingsBase.DefaultValues.Put("edisuffix", "0");
			ConnectionSettingsBase.DefaultValues.Put("xmlsuffix", "3");
			ConnectionSettingsBase.DefaultValues.Put("includexmlcomments", "True");
			// Walks a cursor built from PropertyNames, using each item as a key; for example
			// "segmentterminator" has no explicit default and gets "".
			obj = FileUtils.CopyMap<string, string>(ConnectionSettingsBase.PropertyNames);
			while ((obj as ListCursor).HasNext())
			{
				str = (string)(obj as ListCursor).Next();
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ConnectionSettingsBase.DefaultValues, str, 897, 'Ϛ'))
				{
					ConnectionSettingsBase.DefaultValues.Put(str as string, "");
				}
			}
			// Leaves DefaultValues with no schemasfolder entry; CreateFolderSettings is where a
			// Schemas path is put under that key.
			ConnectionSettingsBase.DefaultValues.RemoveAndGet("schemasfolder");
		}

		protected internal virtual string GetDefaultUserName()
		{
			return "";
		}

		/// <summary>
		/// Case-insensitive: "always" gives 1, "never" gives 2, and any other text gives 0.
		/// </summary>
		protected internal int ParseRouteMode(string mode)
		{
			int num;
			if (!TextCodec.EqualsIgnoreCase(mode, "always"))
			{
				if (!TextCodec.EqualsIgnoreCase(mode, "never"))
				{
					num = 0;
				}
				else
				{
					num = 2;
				}
			}
			else
			{
				num = 1;
			}
			return num;
		}

		protected internal virtual string GetDefaultPassword()
		{
			return "";
		}

		/// <summary>
		/// Reads the schemasfolder setting rather than base.DataDirectory(), and returns "" when
		/// that setting is empty.
		/// </summary>
		public string DataDirectory()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("schemasfolder"), "") as string;
		}

		/// <summary>
		/// Double-checked creation: the unlocked check skips the lock once a counter exists, and
		/// the check inside the lock stops two racing threads from each building one. The counter
		/// is initialized and loaded before it is published, and the finally block releases the
		/// lock even if Load throws.
		/// </summary>
		private EdiSequenceCounter GetCounter()
		{
			string portId = base.GetPortId();
			EdiSequenceCounter counter;
			if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ConnectionSettingsBase.Counters, portId, 841, '̒'))
			{
				TypedTable<string, EdiSequenceCounter> counters = ConnectionSettingsBase.Counters;
				mysqlPortSettingsForm_rst.SyncAcquire<object>(counters, '̀', 873);
				try
				{
					if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ConnectionSettingsBase.Counters, portId, 819, 'ͨ'))
					{
						counter = new EdiSequenceCounter(base.DataDirectory(), portId);
						counter.Initialize(this.GetDefaultUserName(), this.GetDefaultPassword());
						((PortBase2)counter).Load();
						ConnectionSettingsBase.Counters.Put(portId, counter);
					}
				}
				finally
				{
					ResponseWrapper.ReleaseLock<object>(counters, 'ƃ', 388);
				}
			}
			counter = ConnectionSettingsBase.Counters.Get(portId);
			return counter;
		}

		/// <summary>
		/// Returns the shared counter's sent-folder value as an int.
		/// </summary>
		public virtual int GetPrimaryPort()
		{
			EdiSequenceCounter counter = this.GetCounter();
			return counter.GetSentFolder();
		}

		public virtual int GetSecondaryPort()
		{
			EdiSequenceCounter counter = this.GetCounter();
			return counter.GetReceiveFolder();
		}

		/// <summary>
		/// When the ACK route target matches this port's own id, the route is blanked.
		/// </summary>
		private void ClearSelfAckRoute()
		{
			if (TextHelper2.Matches<string, string>(this.GetRouteAcksToPort(), base.GetPortId(), 998, 977))
			{
				this.SetValue("routeackstoport", "");
			}
		}

		/// <summary>
		/// Always reports inactive.
		/// </summary>
		public override bool IsActive()
		{
			bool flag = false;
			return flag;
		}

		/// <summary>
		/// Adds Pending, PendingInfo and Schemas paths under the port directory to the base folder
		/// settings.
		/// </summary>
		protected override TypedTable<string, string> CreateFolderSettings()
		{
			object obj = Port2.GetPortDirectory(base.DataDirectory(), base.GetPortId());
			object obj1 = base.CreateFolderSettings();
			(obj1 as TypedTable<string, string>).Put("pendingfolder", FileUtils.CombineRelativePath((string)obj, "Pending"));
			(obj1 as TypedTable<string, string>).Put("pendinginfofolder", FileUtils.CombineRelativePath((string)obj, "PendingInfo"));
			(obj1 as TypedTable<string, string>).Put("schemasfolder", FileUtils.CombineRelativePath((string)obj, "Schemas"));
			return obj1 as TypedTable<string, string>;
		}

		/// <summary>
		/// A null or empty key comes back unchanged, a known key maps to its property name (for
		/// example "edisuffix" to "EDISuffix"), and any other key goes to the base mapping.
		/// </summary>
		protected override string MapKey(string key)
		{
			object obj;
			if (!FileUtils.IsNullOrEmpty(key))
			{
				if (!SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(ConnectionSettingsBase.PropertyNames, key, 640, '˛'))
				{
					obj = base.MapKey(key);
				}
				else
				{
					obj = ConnectionSettingsBase.PropertyNames.Get(key);
				}
			}
			else
			{
				obj = key;
			}
			return obj as string;
		}

		/// <summary>
		/// Defaults and self-route cleanup run before base.PrepareSave, so the saved values include
		/// them.
		/// </summary>
		protected override void PrepareSave()
		{
			this.AddMissing(ConnectionSettingsBase.DefaultValues);
			this.ClearSelfAckRoute();
			base.PrepareSave();
		}

		/// <summary>
		/// Creates the folders only after the base save has finished.
		/// </summary>
		protected override void OnSaved()
		{
			base.OnSaved();
			FileUtils.EnsureDirectory(this.GetPendingFolder());
			FileUtils.EnsureDirectory(this.GetPendingInfoFolder());
			FileUtils.EnsureDirectory(this.DataDirectory());
		}

		/// <summary>
		/// Applies the same normalisation as PrepareSave before base.OnLoaded runs.
		/// </summary>
		protected override void OnLoaded()
		{
			this.AddMissing(ConnectionSettingsBase.DefaultValues);
			this.ClearSelfAckRoute();
			base.OnLoaded();
		}

		public string GetDataElementSeparator()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("dataelementseparator"), "") as string;
		}

		/// <summary>
		/// The fallback comes from Load(): when the automation mode is 1, an unparsable value gives
		/// 3, otherwise 0.
		/// </summary>
		public int GetEdiSuffix()
		{
			return FileUtils.ParseIntOrDefault(this.GetValue("edisuffix"), this.Load());
		}

		public int GetXmlSuffix()
		{
			return FileUtils.ParseIntOrDefault(this.GetValue("xmlsuffix"), this.Load());
		}

		/// <summary>
		/// Despite its name, returns the includexmlcomments flag, falling back to true.
		/// </summary>
		public bool GetPortId()
		{
			return FileUtils.ParseBool(this.GetValue("includexmlcomments"), true);
		}

		public bool GetJsonUseId()
		{
			return FileUtils.ParseBool(this.GetValue("jsonuseid"), true);
		}

		public string GetRouteAcksToPort()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("routeackstoport"), "") as string;
		}

		public string GetSendFolder()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("localfilescheme"), "") as string;
		}

		public string GetComponentElementSeparator()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("componentelementseparator"), "") as string;
		}

		/// <summary>
		/// Returns the segment terminator, or "" when it is empty.
		/// </summary>
		public string Save()
		{
			return FileUtils.DefaultIfEmpty(this.GetValue("segmentterminator"), "") as string;
		}

		/// <summary>
		/// Yields 3 when GetAutomationMode() is 1 and 0 otherwise; the suffix getters use it as
		/// their parse fallback.
		/// </summary>
		public int Load()
		{
			int num;
			if (this.GetAutomationMode() != 1)
			{
				num = 0;
			}
			else
			{
				num = 3;
			}
			return num;
		}
	}
}
