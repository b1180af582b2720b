/*
 * Creates or updates one named scheduled task in an XML task file and rewrites the whole file. Run
 * reads the inputs, writes a bare root skeleton when the file is missing, gathers the param:*
 * inputs and calls SaveTask. SaveTask re-emits the root path, copies other children, merges the
 * new values into one ScheduledTask2 and serializes every loaded task. ScheduledTask2 parses a
 * task element and writes it back, reusing the parsed text until a setter changes it.
 */
using System;
using System.IO;
using System.Web;
using MelmeTro;

namespace QuadeRix
{
	class SetTaskCommand : TransferHelper
	{
		public SetTaskCommand()
		{
		}
		
		public string GetInfo()
		{
			const string info = "<rsb:info desc='Set a task.'><ns prefix='app' name='http://www.ns.example/ns?AppOps/v1/'/><input name='filename' desc='File where the tasks are stored' required='true'/><input name='xmlroot' desc='The xml root.' default='Tasks'/><input name='taskname' desc='The task name.' required='true'/><input name='script' desc='The script to set.'/><input name='param:*' desc='Parameters to the script.'/><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";
			return info;
		}
		
		
		public void Run(RSBContext context)
		{
			string fileName = context.GetInput("filename");
			// TasksFolder is inherited state holding the root path that both the skeleton and
			// SaveTask use, for example Tasks or A/B.
			TasksFolder = context.GetInput("xmlroot");
			string text;
			ObjectTable parameters;
			if (FileUtils.IsNullOrEmpty(fileName))
			{
				SetWarningOutput(context, "The file name must be set.");
			}
			else
			{
				// A missing file gets a skeleton whose opening and closing tags come from the root
				// input, so SaveTask has a file to read.
				if (!FileUtils.FileExists(fileName))
				{
					text = TransferPump.ReplaceText<string, string, string>("<", TasksFolder, ">\n", '\u0333', '\u0338');
					text = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(text, "</", TasksFolder, ">", ')', 13);
					
					FileUtils.WriteBytesOptional(context, FileUtils.GetUtf8Bytes(text), fileName, true, false);
				}
				
				string taskName = context.GetInput("taskname");
				string script = context.GetInput("script");
				string interval = context.GetInput("runinterval");
				// Null when no param:* inputs were given; SaveTask then leaves the task's inputs
				// unchanged.
				parameters = CollectParams(context, "param");
				
				SaveTask(context, fileName, TasksFolder, taskName, script, interval, null, parameters);
			
				context.SetOutput("created", PathAndCryptoSupport.JoinPaths<string, string>(fileName, " has been created.", 289, 262));
			}
			
			context.PushItem();
		}
		
		/// <summary>
		/// Rebuilds the whole task file around the task named taskName. Only non-empty script,
		/// interval and lastRun values overwrite stored ones, so omitted inputs keep their earlier
		/// settings. Example with root A/B: output gets &lt;A&gt;, then children of A not named B,
		/// then &lt;B&gt; indented two spaces, the tasks at four spaces, &lt;/B&gt; and &lt;/A&gt;.
		/// </summary>
		public static void SaveTask(RSBContext context, String fileName, String root, String taskName, String script, String interval, String lastRun, ObjectTable parameters)
		{
			ObjectTable tasks = new ObjectTable();
			TextBuilder output = new TextBuilder();
			string indent = "";
			string path = "";
			ListCursor cursor;

			string xml = FileUtils.BytesToUtf8(FileUtils.ReadAllBytes(context, fileName));
			RssXmlNavigator nav = new RssXmlNavigator(context, xml);
			// The root is split on '/' so each level gets its own element; lastPart is the element
			// that directly contains the tasks.
			string[] parts = (string[])FileUtils.SplitByChar(root, true, '/');
			string lastPart = parts[parts.Length - 1];
			
			for (int index = 0; index < parts.Length; index++)
			{
				output.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(indent, "<", parts[index], ">\n", '\u02a8', 652));
				// Indent grows by two spaces per level and is unwound again by the closing loop at
				// the end.
				indent = PathAndCryptoSupport.JoinPaths<string, string>(indent, "  ", 868, 835);
				path = TransferPump.ReplaceText<string, string, string>(path, "/", parts[index], '\u02e8', '\u02e3');
				
				if (nav.HasXPathFilter(path))
				{
					nav.SetCurrentPath(path);
					// At the innermost level, where the name equals lastPart, nothing is copied
					// because its contents are the tasks regenerated below.
					if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(nav.GetCurrentName(), '\u0229', 562), TransferEventsBase.EncodeValue<string>(lastPart, '\u0355', 846), 206, 249))
					{
						continue;
					}

					int count = nav.GetCount();
					for (int child = 1; child <= count; child++)
					{
						nav.SetCurrentPath(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{path, "/[", child, "]/"}, 843, '\u0308'));
						// Children named like the last root part are skipped, since that element
						// is opened by the outer loop itself.
						if (!TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(nav.GetCurrentName(), '\u00b7', 172), TransferEventsBase.EncodeValue<string>(lastPart, '\u03a6', 957), 604, 619))
						{
							// Each carried-over child is written as a single element holding only
							// its text, at the current indent.
							output.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{indent, "<", nav.GetCurrentName(), ">", nav.GetCurrentText(), "</", nav.GetCurrentName(), ">\n"}, 154, 165));
						}
					}
				}
			}
			
			if (FileUtils.FileExists(fileName))
			{
				// Existing tasks are loaded from under the root path; when the file is absent the
				// map stays empty and only the new task is written.
				tasks = (ObjectTable)TransferHelper.LoadItemMap(context, PathAndCryptoSupport.JoinPaths<string, string>("/", root, 79, 104), fileName);
			}
			
			// Create or update a task
			ScheduledTask2 task = (ScheduledTask2)tasks.Get(taskName);
			// An unknown name creates a fresh task registered under that name, so the
			// serialization loop below includes it.
			if (task == null) 
			{
				task = new ScheduledTask2();
				task.SetName(taskName);
				tasks.Set(taskName, task);
			}
			
			if (script != null && EncodeStream.GetStringLength<string>(script, 982, 993) > 0)
			{
				task.SetScript(script);
			}
			if (interval != null && EncodeStream.GetStringLength<string>(interval, 1016, 975) > 0)
			{
				task.SetInterval(interval);
			}
			if (lastRun != null && EncodeStream.GetStringLength<string>(lastRun, 761, 718) > 0)
			{
				task.SetLastRun(lastRun);
			}
			if (parameters != null) 
			{
				// Each parameter is added or replaced; inputs already on the task but not passed
				// here are kept.
				for (cursor = (ListCursor)parameters.KeyList(); cursor.HasNext(); )
				{
					string key = EdiHelpers.FormatAsString<object>(cursor.Next(), 'm', 43);
					string value = EdiHelpers.FormatAsString<object>(parameters.Get(key), '\u0313', 773);
					task.SetInput(key, value);
				}
			}
			
			// Every task in the map is written back, not only the changed one, at the innermost
			// indent.
			for (cursor = (ListCursor)tasks.KeyList(); cursor.HasNext(); )
			{
				string name = EdiHelpers.FormatAsString<object>(cursor.Next(), '\u032b', 877);
				ScheduledTask2 current = (ScheduledTask2)tasks.Get(name);
				output.Append(current.ToXml(indent));
			}

			for (int index = parts.Length - 1; index >= 0; index--)
			{
				// Trimming two characters per level restores each level's indent; the check keeps
				// the length from going negative.
				int length = indent.Length - 2;
				indent = length >= 0 ? TextCodec.Substring(indent, 0, length) : indent;
				output.Append(indent + "</" + parts[index] + ">\n");
			}
			
			FileUtils.WriteBytesOptional(context, FileUtils.GetUtf8Bytes(output.ToString()), fileName, true, false);
		}
		
		
		/// <summary>
		/// Collects inputs named prefix:something into a table keyed by the part after the colon.
		/// Example: prefix param and input param:city give key city, since the slice starts at
		/// length 5 plus 1. Returns null, not an empty table, when no such inputs exist.
		/// </summary>
		private ObjectTable CollectParams(RSBContext context, String prefix)
		{
			ObjectTable valuePairs = null;
			object names = context.GetInputItem().ListAttrs(PathAndCryptoSupport.JoinPaths<string, string>(prefix, ":*", 588, 619));
			if (names is String[] && ((String[])names).Length > 0)
			{
				valuePairs = new ObjectTable();
				for (int i = 0; i < ((String[])names).Length; i++)
				{
					string key = OpmlReader.SliceFrom<string>(((string[])names)[i], EncodeStream.GetStringLength<string>(prefix, 144, 167) + 1, 35, 45);
					string value = context.GetInput(((String[])names)[i]);
					valuePairs.Set(TransferEventsBase.EncodeValue<string>(key, '\u02a2', 697), value);
				}
			}
			
			return valuePairs;
		}

	}
	
	
	
	/// <summary>
	/// One task entry: a name used as its element tag, a script, a run interval, a last-run time
	/// and named script inputs.
	/// </summary>
	class ScheduledTask2
	{
		/// <summary>
		/// Set by every setter and cleared at the end of ParseXml; while false, ToXml returns the
		/// parsed Xml text unchanged.
		/// </summary>
		private bool isDirty = false;
		public string Name = "";
		public string Script = "";
		public string Xml = "";
		public FlexibleDateTime LastRunTime = FlexibleDateTime.Create();
		public long IntervalTicks = 0L;
		public const string LastRunName = "LastRun";
		public const string RunIntervalName = "RunInterval";
		public const string ScriptName = "Script";
		public const string ScriptInputsName = "ScriptInputs";
		public ObjectTable Inputs = new ObjectTable();
		
		
		public ScheduledTask2()
		{
		}
		
		public ScheduledTask2(string taskName, DateTime lastRun, long interval)
		{
			Name = taskName;
			LastRunTime = new FlexibleDateTime(lastRun);
			IntervalTicks = interval;
		}
		
		public ScheduledTask2(String taskName, FlexibleDateTime lastRun, long interval)
		{
			Name = taskName;
			LastRunTime = lastRun;
			IntervalTicks = interval;
		}
		
		/// <summary>
		/// Reads one task element: its root name becomes the task name, and each child is
		/// dispatched by name to the matching setter. Children of ScriptInputs become inputs named
		/// by their tag. Children with other names are ignored.
		/// </summary>
		public void ParseXml(RSBContext context, String xml)
		{
			Xml = xml;

			RssXmlNavigator nav = new RssXmlNavigator(context, xml);
			
			nav.SetCurrentPath("/");
			string taskName = nav.GetCurrentName();

			SetName(taskName);

			int count = nav.GetCount(), i;
			for (i = 1; i <= count; i++)
			{
				nav.SetCurrentPath(Asn1BitString.JoinValues<object, object, object>("/[1]/[", i, "]/", 486, 390));
				if (TextHelper2.Matches<string, string>(nav.GetCurrentName(), LastRunName, 271, 312))
				{
					SetLastRun(nav.GetCurrentText());
				}
				else if (TextHelper2.Matches<string, string>(nav.GetCurrentName(), "RunInterval", 65, 118))
				{
					SetInterval(nav.GetCurrentText());
				}
				else if (TextHelper2.Matches<string, string>(nav.GetCurrentName(), ScriptName, 929, 918))
				{
					SetScript(nav.GetCurrentText());
				}
				else if (TextHelper2.Matches<string, string>(nav.GetCurrentName(), ScriptInputsName, 322, 373))
				{
					int inputCount = nav.GetCount();
					for (int input = 1; input <= inputCount; input++)
					{
						nav.SetCurrentPath(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]{"/[1]/[", i, "]/[", input, "]/"}, 991, '\u039c'));
						SetInput(nav.GetCurrentName(), nav.GetCurrentText());
					}
				}
			}
			
			// Reset last, because the setters above each mark the task dirty; a freshly parsed
			// task would otherwise never reuse its original text.
			this.isDirty = false;
		}
		
		
		/**
		 * Returns the task formatted for outbound xml file.
		 * @param indent The string to indent with
		 * @returns Task as string
		 */
		public string ToXml(string indent)
		{
			string output;
			// Cached text is reused only when present and unchanged since parsing; the indent
			// argument is then not applied.
			if (this.Xml != null && EncodeStream.GetStringLength<string>(this.Xml, 589, 634) > 0 && (this.isDirty == false)) 
			{
				output = this.Xml;
			}
			else 
			{
				string taskName = GetName();
				if (FileUtils.IsNullOrEmpty(taskName))
				{
					// A task without a name yields no output, so it is left out of the saved file.
					output = "";
				}
				else
				{
					if (indent == null)
					{
						indent = "";
					}
					TextBuilder builder = new TextBuilder();
					builder.Append(indent).Append("<").Append(taskName).Append(">").Append(FileUtils.ValueSeparator);
					builder.Append(indent).Append("  ").Append(WrapElement(LastRunName, GetLastRunString()));
					builder.Append(indent).Append("  ").Append(WrapElement("RunInterval", GetIntervalText()));
					builder.Append(indent).Append("  ").Append(WrapElement(ScriptName, GetScript()));
					// ScriptInputs is written only when there is a script and at least one input;
					// otherwise stored inputs are not saved.
					if (Script != null && EncodeStream.GetStringLength<string>(Script, 293, 274) > 0 && this.Inputs.CountEntries() > 0)
					{
						builder.Append(indent).Append("  ").Append("<").Append(ScriptInputsName).Append(">").Append(FileUtils.ValueSeparator);
						for (ListCursor keys = (ListCursor)this.Inputs.KeyList(); keys.HasNext(); )
						{
							string key = EdiHelpers.FormatAsString<object>(keys.Next(), '\u01b4', 498);
							string value = EdiHelpers.FormatAsString<object>(this.Inputs.Get(key), '\u024d', 523);
							builder.Append(indent).Append("  ").Append("  ").Append(WrapElement(key, value));
						}
						builder.Append(indent).Append("  ").Append("</").Append(ScriptInputsName).Append(">").Append(FileUtils.ValueSeparator);
					}
					builder.Append(indent).Append("</").Append(taskName).Append(">").Append(FileUtils.ValueSeparator);
				
					output = builder.ToString();
				}
			}
			
			return output;
		}

		/** 
		 * Wraps data in an xml element.
		 * @param tag The xml tag name
		 * @param data The xml tag data
		 * @return Formatted xml tag containing data
		 */
		public static string WrapElement(string tag, string data)
		{
			// The data is escaped with SecurityElement.Escape, which replaces <, >, &, quotes and
			// apostrophes with entity references.
			return MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[]{"<", tag, ">", System.Security.SecurityElement.Escape(data), "</", tag, ">", FileUtils.ValueSeparator}, 570, 517);
		}
		
		
		/**
		 * Sets the task name.
		 * @param taskName The task name.
		 */
		public void SetName(string taskName)
		{
			Name = taskName;
			isDirty = true;
		}
		
		/**
		 * Gets the task name.
		 * @returns Task name
		 */
		public string GetName()
		{
			return Name;
		}

		/**
		 * Sets the run interval
		 * @param interval Run interval text
		 */
		public void SetInterval(string interval)
		{
			this.IntervalTicks = FileUtils.ParseTimeSpan(interval);
			isDirty = true;
		}
		
		/**
		 * Returns the run interval
		 * @returns The run interval as text.
		 */
		public string GetIntervalText()
		{
			return FileUtils.FormatTimeSpan(this.IntervalTicks);
		}
		
		/**
		 * Sets the last run date from a date string
		 * @param lastRun Date string
		 */
		public void SetLastRun(string lastRun)
		{	
			// Any parse failure is rethrown as a BusException wrapping the original, and the dirty
			// flag is then left as it was.
			try
			{
				this.LastRunTime = FlexibleDateTime.TryParse(lastRun);
			}
			catch (Exception e)
			{
				throw (new BusException(e));
			}

			isDirty = true;
		}
		
		/**
		 * Returns the last run date as a string.
		 * @returns the last run date
		 */
		public string GetLastRunString()
		{
			return this.LastRunTime.FormatWith("s");
		}
		
		/**
		 * Sets the script to run (as a service)
		 * @param script Script to run
		 */
		public void SetScript(string script)
		{
			Script = script;
			isDirty = true;
		}
		
		/**
		 * Returns the script to be executed.
		 * @returns The script to be executed
		 */
		public string GetScript()
		{
			return Script;
		}
		
		/**
		 * Sets a parameter name/value against
		 * which this task is to be executed.
		 * @param name The input name.
		 * @param value The input value.
		 */
		public void SetInput(string name, string value)
		{
			if (FileUtils.IsNullOrEmpty(name)) {
				return;
			}
			this.Inputs.Set(TransferEventsBase.EncodeValue<string>(name, '\u0351', 842), value);
			isDirty = true;
		}
		
		/**
		 * Returns the name/values against which
		 * the task is to be executed.
		 * @returns Parameter value pairs.
		 */
		public ObjectTable GetInputs()
		{
			return this.Inputs;
		}

		internal static byte[] ToBytes(System.IO.MemoryStream stream, int key1, int key2)
		{
			return stream.ToArray();
		}

		internal static byte[] ToBytes<T0>(T0 stream, int key1, int key2) where T0 : System.IO.MemoryStream
		{
			return stream.ToArray();
		}
	}
}
