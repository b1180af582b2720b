/*
 * Holds one scheduled task (its name, last run time, run interval, script and named script inputs)
 * and converts it to and from a small XML fragment. SetXml keeps the raw text and parses it
 * through the same setters that callers use. ToXML hands that raw text back unchanged until a
 * setter marks the object changed, and only then rebuilds the fragment from the fields. Setters
 * take strings and getters return strings, converting the typed fields through Util.
 */
using System;
using System.Web;
using System.Data;
using System.Net.Mail;

using SFTPConnector10X;

namespace MelmeTro.AppOps {
	public class Task {
		/// <summary>
		/// Element names used both when parsing in SetXml and when writing in ToXML, so changing
		/// one changes the stored format in both directions.
		/// </summary>
		public static String LAST_RUN      = "LastRun";      //$NON-NLS-1$
		public static String RUN_INTERVAL  = "RunInterval";  //$NON-NLS-1$
		public static String SCRIPT        = "Script";       //$NON-NLS-1$
		public static String SCRIPT_INPUTS = "ScriptInputs"; //$NON-NLS-1$

		public String          name          = "";        //$NON-NLS-1$
		public String          script        = "";        //$NON-NLS-1$
		public String          xml           = "";        //$NON-NLS-1$
		/// <summary>
		/// Defaults to the moment of construction, so a task built with the parameterless
		/// constructor and never parsed reports that it last ran when it was created.
		/// </summary>
		public DateTime        lastRun       = Util.Now();
		public long            runInterval   = 0;
		public SyncHashtable   scriptInputs  = new SyncHashtable();

		public Task() {}

		public Task(String name, DateTime lastRun, long runInterval) {
			this.name = name;
			this.lastRun = lastRun;
			this.runInterval = runInterval;
		}

		/// <summary>
		/// Set by every setter that stores a value; ToXML reuses the stored xml text only while
		/// this is false.
		/// </summary>
		private bool _hasChanged = false;

		public void SetXml(RSBContext ctx, String xml) {
			this.xml = xml;
			// The root element's name becomes the task name; each child of the root is then
			// matched by element name, and children with any other name are skipped.
			Xml xp = new Xml(ctx, xml);
			xp.ToNode("/");  //$NON-NLS-1$
			SetName(xp.GetElemName());

			int count = xp.GetCurNodeChildCount();
			for (int i = 1; i <= count; ++i) {
				// The index path is built from the root on every pass, so where the nested
				// ScriptInputs loop leaves the cursor does not affect which child is read next.
				xp.ToNode("/[1]/[" + i + "]/");  //$NON-NLS-1$ //$NON-NLS-2$
				if (String.Equals(xp.GetElemName(), LAST_RUN)) {
					SetLastRun(xp.GetElemValue());
				} else if (String.Equals(xp.GetElemName(), RUN_INTERVAL)) {
					SetRunInterval(xp.GetElemValue());
				} else if (String.Equals(xp.GetElemName(), SCRIPT)) {
					SetScript(xp.GetElemValue());
				} else if (String.Equals(xp.GetElemName(), SCRIPT_INPUTS)) {
					int inCount = xp.GetCurNodeChildCount();
					for (int j = 1; j <= inCount; ++j) {
						xp.ToNode("/[1]/[" + i + "]/[" + j + "]/");  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
						SetScriptInput(xp.GetElemName(), xp.GetElemValue());
					}
				}
			}
			// The setters called above all raised the flag; clearing it here makes ToXML return
			// the parsed text as it is until something is modified afterward.
			_hasChanged = false;
		}

		/* ===============================================
		 * PUBLIC ACCESSORS
		 * ===============================================
		 */
		public String GetLastRun() {
			String val = Util.FormatDate(lastRun, "s");  //$NON-NLS-1$
			return val;
		}

		public void SetLastRun(String val) {
			// A parse failure is wrapped in ConnectorException, and lastRun and the changed flag
			// are left as they were.
			try {
				lastRun = Util.ParseDate(val);
			} catch (Exception e) {
				throw new ConnectorException(e);
			}
			_hasChanged = true;
		}

		public String GetName() {
			String val = name;
			return val;
		}

		public void SetName(String val) {
			name = val;
			_hasChanged = true;
		}

		public String GetRunInterval() {
			String val = Util.GetStr(runInterval);
			return val;
		}

		public void SetRunInterval(String val) {
			runInterval = Util.ToLong(val);
			_hasChanged = true;
		}

		public String GetScript() {
			String val = script;
			return val;
		}

		public void SetScript(String val) {
			script = val;
			_hasChanged = true;
		}

		public SyncHashtable GetScriptInputs() {
			SyncHashtable val = scriptInputs;
			return val;
		}

		public void SetScriptInput(String attr, String val) {
			// A null attr is ignored without marking the task changed; keys are lowercased, so
			// inputs whose names differ only in case end up under the same key.
			if (Util.IsNull(attr)) {
			} else {
				scriptInputs.Update(attr.ToLower(), val);
				_hasChanged = true;
			}
		}

		public String ToXML(String indent) {
			String ret;
			// The cached text is used only when it is non-empty and nothing has been set since
			// SetXml; any other state, including a task that was never parsed, rebuilds the
			// fragment.
			if (this.xml != null && this.xml.Length > 0 && !_hasChanged) {
				ret = this.xml;
			} else {
				String name = GetName();
				// A task without a name yields an empty string instead of an element with no tag.
				if (Util.IsNull(name)) {
					ret = "";  //$NON-NLS-1$
				} else {
					if (indent == null) indent = "";  //$NON-NLS-1$
					Str sb = new Str();
					// With indent "  " and name "Sync", the output starts with "  <Sync>", and
					// each field line gets two more spaces, for example "
					// <RunInterval>60</RunInterval>".
					sb.Add(indent).Add("<").Add(name).Add(">").Add(Util.NL);  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
					sb.Add(indent).Add("  ").Add(SimpleElement(LAST_RUN, GetLastRun()));  //$NON-NLS-1$
					sb.Add(indent).Add("  ").Add(SimpleElement(RUN_INTERVAL, GetRunInterval()));  //$NON-NLS-1$
					sb.Add(indent).Add("  ").Add(SimpleElement(SCRIPT, GetScript()));  //$NON-NLS-1$
					// ScriptInputs is written only when a script is set and at least one input
					// exists; otherwise the element is left out entirely.
					if (script != null && script.Length > 0) {
						if (scriptInputs.Size() > 0) {
							sb.Add(indent).Add("  ").Add("<").Add(SCRIPT_INPUTS).Add(">").Add(Util.NL);  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
							SyncHashtableEnumerator curs = scriptInputs.Enumerate();
							
							while (curs.MoveNext()) {
								String key = ((String)curs.Key());
								String val = (String)scriptInputs.Get(key);
								sb.Add(indent).Add("  ").Add("  ").Add(SimpleElement(key, val));  //$NON-NLS-1$ //$NON-NLS-2$
							}
							sb.Add(indent).Add("  ").Add("</").Add(SCRIPT_INPUTS).Add(">").Add(Util.NL);  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
						}
					}
					sb.Add(indent).Add("</").Add(name).Add(">").Add(Util.NL);  //$NON-NLS-1$ //$NON-NLS-2$
					ret = sb.GetValue();
				}
			}
			return ret;
		}

		/// <summary>
		/// Values are escaped, so a value holding markup characters keeps the output well formed.
		/// </summary>
		public static String SimpleElement(String name, String value) {
			return "<" + name + ">" + System.Security.SecurityElement.Escape(value) + "</" + name + ">" + Util.NL;  //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$ //$NON-NLS-4$
		}

	}
}
