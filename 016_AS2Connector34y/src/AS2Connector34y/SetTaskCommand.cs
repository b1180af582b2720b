using System;
using MelmeTro;
using System.Collections;
using System.Text;


namespace AS2Connector34y
{
	/// <summary>
	/// This class has the logic for the set task operation.
	/// </summary>
	public class SetTaskCommand : TaskSettingsLoader {
		/// <summary>
		/// This method returns the XML documentation for the operation, which
		/// describes the inputs, outputs and string index/ids.
		/// </summary>
		public string GetSchemaXml() {
			// The param:* input is gathered by GetPrefixedInputs, which strips the "param:" prefix
			// from each name.
			return @"<rsb:info desc='Set a task.'><ns prefix='app' name='http://www.rssbus.com/ns?AppOps/v1/'/><input name='filename' desc='File where the tasks are stored' required='true'/><input name='xmlroot' desc='The xml root.' default='Tasks'/><input name='taskname' desc='The task name.' required='true'/><input name='script' desc='The script to set.'/><input name='param:*' desc='Parameters to the script.'/><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";
		}

		/// <summary>
		/// This is the function that inheriting classes must override in order to
		/// specificy the implementation for the operation. Inputs are read and
		/// Outputs are written from the RSBContext parameter.
		/// </summary>
		public void ExecuteSetTask(RSBContext rc) {
			// Get a handle to each of the inputs.
			IEnumerable filename;
			IComparable<String> taskname;
			Object script;
			Object runinterval;
			Hashtable param;
			// Read each of the inputs.
			filename = rc.GetInput("filename");
			// TasksSection is used both for the root of a new file and as the xmlroot passed to
			// WriteTask.
			TasksSection = (String)rc.GetInput("xmlroot");
			taskname = (String)rc.GetInput("taskname");
			script = rc.GetInput("script");
			runinterval = rc.GetInput("runinterval");
			// This is null when no param:* inputs are given, and WriteTask then leaves the task's
			// inputs unchanged.
			param = GetPrefixedInputs(rc, "param");
			// Verify that filename was provided.
			if (FileHelper.IsNullOrEmpty(filename as String)) {
				WriteWarning(rc, "The file name must be set.");
			}
			else {
				// If the file doesn't exist, create it.
				if (!FileHelper.Exists(filename as String)) {
					// A new file gets only an empty root element, e.g. "<Tasks>\n</Tasks>", so
					// that WriteTask has a document to read and parse.
					Object root;
					root = "<" + TasksSection + ">\n";
					root = (root as String) + "</" + TasksSection + ">";
					FileHelper.WriteBytes(rc,
				         FileHelper.ToBytes(root as String),
				         (filename as String),
				         true, false);
				}
				// lastrun is passed as null, so an existing LastRun value is kept as it is.
				WriteTask(rc,
			         (filename as String), TasksSection,
			         (String)taskname, (String)script, (runinterval as String), null, (param as ObjectHashtable));
				// Write each of the outputs.
				rc.SetOutput("created", (String)filename + " has been created.");
			}
			// This runs on both branches, so the item is pushed whether it carries a warning or
			// the created output.
			rc.PushItem();
		}
		/// <summary>
		/// This is a helper method that takes task name and values as arguments, loads the XML
		/// document, creates or updates the task contained and rewrites the output as XML.
		/// </summary>
		public static void WriteTask(RSBContext rc, String filename, String xmlroot,
		                    String taskname, String script, String runinterval, String lastrun, ObjectHashtable param) {
			ObjectHashtable tasks;
			StringBuilder output;
			Object tname;
			IComparable<String> indent;
			// Load the file that contains our tasks and grab xmlroot.
			tasks = new ObjectHashtable();
			output = new StringBuilder();
			indent = "";
			Object doc;
			doc = FileHelper.ToText(FileHelper.ReadBytes(rc, filename));
			Object app;
			app = new NamespaceReader(rc, (doc as String));
			Object parts;
			// Each part of xmlroot becomes one nested opening element, two spaces deeper than the
			// last. For parts {A, B} the output starts "<A>\n  <B>\n" and tasks are written with a
			// four-space indent.
			parts = FileHelper.SplitPath(xmlroot, true, "/");
			IEquatable<string> path;
			path = "";
			// Save all the stuff of the xmlroot.
			for (int i = 0; i < (parts as String[]).Length; i++) {
				output.Append((indent as String) + "<" + ((String[])parts)[i] + ">\n");
				indent = (indent as String) + "  ";
				// Increment the level by 1.
				path = (path as String) + "/" + (parts as String[])[i];
				// Grab the remaining values of the xmlroot.
				if ((app as NamespaceReader).HasXPath((String)path)) {
					(app as NamespaceReader).SetPath((String)path);
					// Skip the level that holds the tasks themselves.
					if (((app as NamespaceReader).GetBaseUri()).Trim() !=
					    ((parts as String[])[(parts as String[]).Length - 1]).Trim()) {
						// Find all xml elements with the same name for this
						// level.
						Int32 pathInstances = (app as NamespaceReader).NodeCount();
						for (Int32 a = 1; a <= pathInstances; a++) {
							(app as NamespaceReader).SetPath((String)path + "/[" + a + "]/");
							// Save the XML.
							if (((app as NamespaceReader).GetBaseUri()).Trim() ==
							    ((parts as String[])[(parts as String[]).Length - 1]).Trim()) {
								// A sibling named like the tasks element is skipped so that the
								// tasks are not written twice.
								continue;
							}
							// Other children at this level are kept, each written as one element
							// holding its read value.
							output.Append(String.Concat(new String[] { (indent as String), "<", 
							                            ((app as NamespaceReader).GetBaseUri()), ">", ((NamespaceReader) app).ReadValue(), "</",
							                            ((app as NamespaceReader).GetBaseUri()), ">\n" }));
						}
						
					}
				} // End if node exists.
			}
			
			// When the file exists, load its tasks and merge in the
			// new/updated info.
			if (FileHelper.Exists(filename)) {
				// When the file is missing, tasks stays an empty table and only the task set here
				// gets written.
				tasks = (ObjectHashtable)LoadSettings(rc, "/" + xmlroot, filename);
			}
			TaskInfo t = (TaskInfo)tasks.GetValue(taskname);
			// The task is looked up by name, and an unknown name adds a new entry.
			if ((t as TaskInfo) == null) {
				t = new TaskInfo();
				t.SetName(taskname);
				tasks.SetValue(taskname, t as TaskInfo);
			}
			// An empty script, interval or lastrun leaves the stored value alone, so a partial
			// update never blanks a field.
			if (script != null && (script as String).Length > 0) {
				t.SetScript((String)script);
			}
			if (runinterval != null && (runinterval as String).Length > 0) {
				t.SetRunInterval((String)runinterval);
			}
			if (lastrun != null && lastrun.Length > 0) {
				t.SetLastRun(lastrun);
			}
			Object paramEnum;
			paramEnum = null;
			// Write out any params.
			if (param != null) {
				// Params are merged into the existing inputs. Keys not given here are kept, and a
				// repeated key overwrites.
				paramEnum = param.GetKeyList();
				while (((ItemReader)paramEnum).HasNext()) {
					IComparable key;
					IEquatable<string> value;
					key = Convert.ToString(((ItemReader)paramEnum).ReadNext());
					value = Convert.ToString(param.GetValue(key));
					t.SetInput((String)key, (String)value);
				}
			}
			// Get each task and write out its XML representation.
			paramEnum = tasks.GetKeyList();
			// Every task is written back, not only the changed one. Unmodified loaded tasks return
			// their original XML.
			while (((ItemReader)paramEnum).HasNext()) {
				tname = Convert.ToString(((ItemReader)paramEnum).ReadNext());
				Object value2;
				value2 = (TaskInfo)tasks.GetValue((String)tname);
				output.Append(((TaskInfo)value2).ToXml((String)indent));
			}
			// Add the rest of the closing element.
			for (Int32 i = (parts as String[]).Length - 1; i >= 0; i--) {
				Int32 idx;
				// The indent shrinks by two before each closing tag, mirroring the openings: "
				// " becomes "  ", then "". The idx guard keeps an indent shorter than two
				// unchanged.
				idx = ((String)indent).Length - 2;
				indent = (idx >= 0 ? ((String)indent).Substring(0, idx) : (String)indent);
				output.Append(((String)indent) + "</" + (parts as String[])[i] + ">\n");
			}
			// Save the file.
			FileHelper.WriteBytes(rc, FileHelper.ToBytes(output.ToString()),
			     filename,
			     true, false);
			return;
		}
		/// <summary>
		/// This is a helper method to get the rsb:inputs that share the given prefix.
		/// </summary>
		private ObjectHashtable GetPrefixedInputs(RSBContext rc, String inp) {
			ObjectHashtable o;
			o = null;
			String[] names;
			// Names arrive as "param:foo". The Substring skips the prefix plus its colon, so
			// "param:foo" with prefix length 5 gives "foo".
			names = rc.GetInputItem().ListAttrs(inp + ":*");
			
			// Process each of the inputs
			if (names != null && (names as String[]).Length > 0) {
				o = new ObjectHashtable();
				for (Int32 i = 0; i < (names as String[]).Length; i++) {
					IComparable<String> inpname;
					Object value;
					inpname = ((String[])names)[i].Substring((inp as String).Length+1);
					value = rc.GetInput(((String[]) names)[i]);
					((ObjectHashtable) o).SetValue(((String)inpname).Trim(), (String)value);
				}
			}
			// This is null rather than an empty table when no prefixed inputs exist.
			return (ObjectHashtable)o;
		}
	}
}
