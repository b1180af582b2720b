using System;
using MelmeTro;

namespace AS2Connector34y
{


	/// <summary>
	/// Holds one task's settings. The modified flag decides whether ToXml rebuilds the XML or
	/// reuses the text it was loaded from.
	/// </summary>
	public class TaskInfo
	{
	private bool modified=false;
	public String TaskName="";
	public String Script="";
	public String TaskPath="";
	public TaskDocument State = TaskDocument.Create();
	public long RunIntervalValue=0L;
	public ObjectHashtable Inputs=new ObjectHashtable();
		public TaskInfo()
		{
		}

		/// <summary>
		/// Get Task node XML values, positioned with "/Tasks"
		/// </summary>
		public void Load(RSBContext ctxt, String val)
		{

			// TaskPath keeps the task's raw XML text, which ToXml returns as is while nothing has
			// changed.
			TaskPath=val;
			// Get all the XmlObject node values.
			NamespaceReader xo = new NamespaceReader(ctxt, val);
			xo.SetPath("/");
			
			// The task element's own name is the task name.
			SetName((String)xo.GetBaseUri());
			
			Int32 level_taskInstances;
			level_taskInstances=xo.NodeCount();
			for (Int32 i=1; i<=level_taskInstances; i++) {
				// "/[1]/[i]/" addresses the i-th child of the task element.
				xo.SetPath("/[1]/[" + i + "]/");
				
				// <LastRun>
				if (xo.GetBaseUri() == "LastRun") {
					SetLastRun(xo.ReadValue());
				} // <RunInterval>
				else if (xo.GetBaseUri() == "RunInterval") {
					SetRunInterval(xo.ReadValue());
				} // <Script>
				else if (xo.GetBaseUri() == "Script") {
					SetScript(xo.ReadValue());
				} // <ScriptInputs>
				else if (xo.GetBaseUri() == "ScriptInputs") {
					Int32 script_inputs;
					script_inputs=xo.NodeCount();
					for (Int32 j=1; j<=script_inputs; j++) {
						// Each child of ScriptInputs becomes one input, keyed by its element name.
						xo.SetPath("/[1]/[" + i + "]/[" + j + "]/");
						
						SetInput(xo.GetBaseUri(), xo.ReadValue());
					}
				}
			} // Next task instances
			// The setters above all set modified, so it is cleared here to let an untouched task
			// serialize back to its loaded text.
			modified=false;
		}

		/// (LastRun)
		public String GetLastRun()
		{
			return (String)State.Format("s");
		}

		/// <summary>
		/// Set LastRun datetime
		/// </summary>
		/// <param name="val">DateTime object, a string representation of a DateTime
		/// that is converted to an object, or a numeric value that is the ticks
		/// of a DateTime object</param>
		public void SetLastRun(String val)
		{
			try {
				State = TaskDocument.Parse(val);
			}
			catch (Exception err) {
				throw new TaskException(err);
			}
			
			modified=true;
		}

		/// <summary>
		/// Name of the task
		/// </summary>
		public String GetName()
		{
			return (String)TaskName;
		}

		/// <summary>
		/// Name of the task
		/// </summary>
		/// <param name="val"></param>
		public void SetName(String val)
		{
			TaskName=val;
			modified=true;
		}

		/// <summary>
		/// Task RunInterval (datetime subtraction)
		/// </summary>
		public String GetRunInterval()
		{
			return (String)FileHelper.FormatInterval(RunIntervalValue);
		}

		public void SetRunInterval(String val)
		{
			RunIntervalValue=FileHelper.ParseInterval(val);
			modified=true;
		}

		/// <summary>
		/// Task scipt to execute
		/// </summary>
		public String GetScript()
		{
			return (String)Script;
		}

		/// <summary>
		/// Task scipt to execute
		/// </summary>
		/// <param name="val"></param>
		public void SetScript(String val)
		{
			Script=val;
			modified=true;
		}

		/// <summary>
		/// Task ScriptInputs (Hashtable with Key,Value of name value pairs)
		/// </summary>
		public ObjectHashtable GetInputs()
		{
			return (ObjectHashtable)Inputs;
		}

		public void SetInput(String key, String val)
		{
			// Null or empty keys are ignored. Keys are trimmed, so " a" and "a" share one entry
			// and the later value wins.
			if (FileHelper.IsNullOrEmpty(key)) {
				return;
			}
			Inputs.SetValue(key.Trim(), (String)val);
			modified=true;
		}

		/// <summary>
		/// Output the Task information (XML)
		/// </summary>
		public String ToXml(String indent)
		{
			// The indent argument is ignored when the loaded text is returned.
			if (TaskPath != null && TaskPath.Length > 0 && !modified) {
				return TaskPath;
			}
			
			// A task without a name writes nothing and so drops out of the file.
			if (GetName() == null || GetName().Length == 0) {
				return "";
			}
			
			if (indent == null) {
				indent="";
			}
			
			TextBuilder output=new TextBuilder();
			output.AppendString(indent).AppendString("<").AppendString(GetName()).AppendString(">").AppendString(FileHelper.NewLine);
			output.AppendString(indent).AppendString("  ").AppendString(Element("LastRun",
			                                GetLastRun()));
			output.AppendString(indent).AppendString("  ").AppendString(Element("RunInterval",
			                               GetRunInterval()));
			output.AppendString(indent).AppendString("  ").AppendString(Element("Script", GetScript()));
			// Inputs are written only when there is a script and at least one input.
			if (Script != null && Script.Length > 0 && Inputs.GetCount() > 0) {
				output.AppendString(indent).AppendString("  ").AppendString("<")
					.AppendString("ScriptInputs")
					.AppendString(">").AppendString(FileHelper.NewLine);
				IComparable key;
				Object enm;
				enm=Inputs.GetKeyList();
				string val;
				while (((ItemReader)enm).HasNext()) {
					key=Convert.ToString(((ItemReader)enm).ReadNext());
					val=Convert.ToString(
						Inputs.GetValue((String)key));
					// Only the value is escaped, while the key is used as the element name as is.
					output.AppendString(indent).AppendString("  ").AppendString("  ").AppendString(Element((String)key, (String)val));
				}
				output.AppendString(indent).AppendString("  ").AppendString("</")
					.AppendString("ScriptInputs")
					.AppendString(">").AppendString(FileHelper.NewLine);
			} // End ScriptInputs
			
			output.AppendString(indent).AppendString("</").AppendString((String)GetName()).AppendString(">").AppendString(FileHelper.NewLine);
			
			return ((TextBuilder)output).ToString();
		}

		/// <summary>
		/// Helper method to wrap tag names with content.
		/// </summary>
		public static String Element(String tag, String val)
		{
			String output;
			// SecurityElement.Escape turns <, >, &, " and ' into XML entities.
			String[] ret_0 = new String[] { "<",tag,
				">", System.Security.SecurityElement.Escape(val), "</", tag, ">",
				FileHelper.NewLine };
			output = String.Concat(ret_0);
			return (String)output;
		}

	}
}
