/*
 * Defines an abstract port connector whose settings are string key/value pairs, read through
 * GetValue and written through SetValue. A static constructor builds a table of display names and
 * a table of defaults, in which every display-name key without an explicit default gets an empty
 * string. Subclasses supply the connection kind, location resolution, query composition, dialect
 * and escaping. Typed getters turn raw settings into strings, ints, booleans or timestamps, with
 * fallbacks. Paths under the port directory locate the database and the Input and Output template
 * folders, which are created after each save.
 */
using System;
using MelmeTro;

namespace QuadeRix {
	public abstract class RssConnector : Port2 {
		public static TypedTable<string, string> DisplayNames;
		public static TypedTable<string, string> DefaultSettings7;

		public abstract string GetConnectionKind();
		public abstract string ResolveLocation(string location);
		public abstract string ComposeQuery(string first, string second);
		public abstract string GetDialect();
		public abstract string EscapeValue(string value);

		static RssConnector() {
			DisplayNames = new TypedTable<string, string>();
			DefaultSettings7 = new TypedTable<string, string>();
			DisplayNames.Put("other", "Other");
			DisplayNames.Put("autosend", "AutoSend");
			DisplayNames.Put("autoreceive", "AutoReceive");
			DisplayNames.Put("receiveinterval", "ReceiveInterval");
			DisplayNames.Put("localfilescheme", "LocalFileScheme");
			DisplayNames.Put("lastquerytimestamp", "LastQueryTimestamp");
			DisplayNames.Put("batchresults", "BatchResults");
			DisplayNames.Put("rootelement", "RootElement");
			DefaultSettings7.Put("autosend", "False");
			DefaultSettings7.Put("autoreceive", "False");
			DefaultSettings7.Put("receiveinterval", "60");
			// Fills the gaps so DefaultSettings7 ends with one entry per DisplayNames key:
			// "other", "localfilescheme", "lastquerytimestamp", "batchresults" and "rootelement"
			// map to "", while the three explicit defaults keep their values.
			ListCursor keys = (ListCursor)FileUtils.CopyMap<string, string>(DisplayNames);
			while (keys.HasNext()) {
				string sT = (string)keys.Next();
				if (!DefaultSettings7.ContainsKey(sT)) {
					DefaultSettings7.Put(sT, "");
				}
			}
		}

		public RssConnector(string a, string d) : base(a, d) {}

		public virtual string GetDefaultLocation() {
			object obj = ResolveLocation(null);
			return obj as string;
		}

		public virtual string GetPortDatabasePath() {
			object obj = FileUtils.CombineRelativePath(Port2.GetPortDirectory(DataDirectory(), GetPortId()), "port.db");
			return (string)obj;
		}

		public virtual bool IsMarkedValue(string a) {
			// True only for a non-null value that holds two adjacent markers, so "a@@b" matches
			// and "a@b" does not.
			bool flag = a != null && a.Contains("@@");
			return flag;
		}

		public virtual string GetNullValue() {
			return null as string;
		}

		public virtual char GetMarkerChar() {
			return '@';
		}

		public string GetPortType() {
			object obj = FileUtils.CombineRelativePath(GetTemplatesFolder(), "Input");
			return obj as string;
		}

		public string GetOutputTemplate() {
			object obj = FileUtils.CombineRelativePath(GetTemplatesFolder(), "Output");
			return obj as string;
		}

		public string GetUserName() {
			object obj = FileUtils.DefaultIfEmpty(GetValue("user"), "");
			return (string)obj;
		}

		public string GetSendFolder() {
			object obj = FileUtils.DefaultIfEmpty(GetValue("password"), "");
			return obj as string;
		}

		public string GetSettings() {
			object obj = FileUtils.DefaultIfEmpty(GetValue("other"), "");
			return (string)obj;
		}

		public int GetSentSubfolder() {
			// Falls back to 60 when receiveinterval is missing or is not a number.
			int num = FileUtils.ParseIntOrDefault(GetValue("receiveinterval"), 60);
			return num;
		}

		public string GetLocalFileScheme() {
			object obj = FileUtils.DefaultIfEmpty(GetValue("localfilescheme"), "");
			return (string)obj;
		}

		public FlexibleDateTime GetLastQueryTimestamp() {
			// A missing or unparseable value yields a FlexibleDateTime built from 0.
			object obj = FileUtils.ParseFlexibleDateOrDefault(GetValue("lastquerytimestamp"), new FlexibleDateTime(0L));
			return (FlexibleDateTime)obj;
		}

		public void SetLastQueryTimestamp(FlexibleDateTime a) {
			SetValue("lastquerytimestamp", EdiHelpers.FormatAsString<object>(a, 'f', 32));
		}

		public bool GetBatchResults() {
			bool flag = FileUtils.ParseBool(GetValue("batchresults"), false);
			return flag;
		}

		public string GetRootElement() {
			object obj = FileUtils.DefaultIfEmpty(GetValue("rootelement"), "");
			return (string)obj;
		}

		private string GetTemplatesFolder() {
			object obj = FileUtils.CombineRelativePath(Port2.GetPortDirectory(DataDirectory(), GetPortId()), "Templates");
			return obj as string;
		}

		protected override string MapKey(string a) {
			string mapped;
			// Null or empty keys pass through unchanged. Known keys map to their display form, so
			// "batchresults" becomes "BatchResults", and any other key is left to the base
			// mapping.
			if (FileUtils.IsNullOrEmpty(a)) {
				mapped = a;
			} else {
				if (DisplayNames.ContainsKey(a)) {
					mapped = DisplayNames.Get(a);
				} else {
					mapped = base.MapKey(a);
				}
			}
			return mapped;
		}

		protected override void PrepareSave() {
			// Defaults are merged before the base step runs, so the base save sees them.
			AddMissing(DefaultSettings7);
			base.PrepareSave();
		}

		protected override void OnSaved() {
			// The Input and Output template folders are created only after the base save has
			// completed.
			base.OnSaved();
			FileUtils.EnsureDirectory(GetPortType());
			FileUtils.EnsureDirectory(GetOutputTemplate());
		}

		protected override void OnLoaded() {
			AddMissing(DefaultSettings7);
			base.OnLoaded();
		}
	}
}
