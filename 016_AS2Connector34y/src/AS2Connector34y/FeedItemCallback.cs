/*
 * A callback that turns one feed item into lookup tables. FireItem copies every attribute into
 * Attributes, joining multi-valued ones, and collects a2p:headername/a2p:headervalue pairs into
 * Headers. It also groups the fa:Task_* attributes into RunPolicy objects held in Parts.
 * ReadString is the read path the partner-configuration getters rely on, and the constructor
 * creates Attributes before any FireItem call can use it.
 */
using System.Collections;
using MelmeTro;

namespace AS2Connector34y {
	public abstract class FeedItemCallback:RSBCallback {
		protected internal ObjectHashtable Attributes;
		protected internal ObjectHashtable Headers;
		protected internal RunPolicy[] Parts;
		private bool fired;
		internal bool IsReady;
		internal string FeedName;
		internal int[] Positions;
		internal RSBItem CurrentItem;
		public FeedItemCallback(RSBContext a) {
			Attributes = new ObjectHashtable();
		}
		public bool IsFired() {
			bool a = this.fired;
			return a;
		}
		public string ReadString(string a) {
			// Keys pass through GetTaskCommand.TransformString both here and when FireItem stores
			// them, so a value is found only if the two transformed forms match. A non-string
			// value yields null because of the as cast.
			return Attributes.GetValue(GetTaskCommand.TransformString<string>(a,'{','B')) as string;
		}
		public void FireItem(RSBItem a) {
			PrepareItem(a);
			bool v = Attributes==null;
			if(!v){
				this.fired=true;
			}
			string[] names = (string[])a.ListAttrs();
			// A single value is stored as it is. Several values are built into one string, with a
			// "," separator passed from the second value on, so three values pass the separator
			// twice.
			for (int e = 0; e < names.Length; e++) {
				if (a.GetAttrCount(names[e]) == 1) {
					Attributes.SetValue(GetTaskCommand.TransformString<string>(names[e],'ł','Ż'),a.GetAttr(names[e]));
				} else {
					string k = "";
					for (int l = 0; l < a.GetAttrCount(names[e]); l++) {
						k = MatchReader.JoinOrReplace<string,string,string>(k,l > 0 ? "," : "",a.GetAttr(names[e],l),973,909);
					}
					Attributes.SetValue(GetTaskCommand.TransformString<string>(names[e],'¿','\u0086'),k);
				}
			}
			int m = a.GetAttrCount("a2p:headername");
			// Headers is replaced only when at least one header name exists; otherwise it keeps
			// its earlier value. Names and values are paired by their shared index.
			if (m > 0) {
				Headers = new ObjectHashtable();
				for (int e = 0; e < m; e++) {
					string n = a.GetAttr("a2p:headername",e);
					string o = a.GetAttr("a2p:headervalue",e);
					Headers.SetValue(n,o);
				}
			}
			string[] tasks = a.ListAttrs("fa:Task_*") as string[];
			if (tasks != null && tasks.Length > 0) {
				ObjectHashtable p = new ObjectHashtable();
				for (int e = 0; e < tasks.Length; e++) {
					string[] q = (string[])FileHelper.r(tasks[e],false,"_");
					// Only names whose FileHelper.r result has exactly three entries count. The
					// second entry keys one RunPolicy, which is created on first sight with that
					// entry as its FilePath. The third entry names the setting that is applied
					// from the attribute's value.
					if (q.Length == 3) {
						RunPolicy s;
						if (EdiElementNode2.HasKey<object,Hashtable>(p,q[1],816,851)) {
							s = (RunPolicy)p.GetValue(q[1]);
						} else {
							s = new RunPolicy();
							s.FilePath = q[1];
							p.SetValue(q[1],s);
						}
						s.ApplySetting(q[2],a.GetAttr(tasks[e]));
					}
				}
				// Parts is sized to the number of distinct keys and filled in the order of the key
				// list. It is left untouched when no task attributes exist.
				Parts = new RunPolicy[p.GetCount()];
				int t = 0;
				ItemReader u = p.GetKeyList() as ItemReader;
				while (u.HasNext()) {
					Parts[t++] = (RunPolicy)p.GetValue(u.ReadNext());
				}
			}
		}
		protected internal void PrepareItem(RSBItem a) {
		}
	}
}
