/*
 * Creates or updates one task in an XML task-settings file by rewriting the whole file.
 * ExecuteSetTask makes sure the file exists, gathers the task name, script, run interval and
 * param:* inputs, and hands them to SaveTask. SaveTask reopens the root path element by element
 * and copies other elements found beside the tasks root. It then merges the changed task into the
 * tasks already stored, writes every task with ScheduleConfig.ToXml and closes the elements in
 * reverse order. RunTasksCommand also calls SaveTask to store a new last-run time.
 */
using System;
using System.IO;
using System.Windows.Forms;
using MelmeTro;

namespace SFTPConnector10U
{
  public class SetTaskCommand : ConnectorTask
  {
    public string DescribeSetTask()
    {
      object info = "<rsb:info desc='Set a task.'><ns prefix='app' name='http://www.vendor.example/ns?AppOps/v1/'/><input name='filename' desc='File where the tasks are stored' required='true'/><input name='xmlroot' desc='The xml root.' default='Tasks'/><input name='taskname' desc='The task name.' required='true'/><input name='script' desc='The script to set.'/><input name='param:*' desc='Parameters to the script.'/><output name='warning#' desc='Any warning messages during an update'  /></rsb:info>";
      return ((string)(info));
    }
    public void ExecuteSetTask(RSBContext context)
    {
      object fileName = context.GetInput("filename");
      TasksName = context.GetInput("xmlroot");
      // An empty file name sets a warning and skips to PushItem without writing anything.
      if (StringHelper.IsEmpty(((string) fileName)))
      {
        SetWarning(context, "The file name must be set.");
      }
      else
      {
        if (!StringHelper.FileExists(((string) fileName)))
        {
          // A missing file is first created holding only an empty root element, such as <Tasks>
          // and </Tasks> for the default root, because SaveTask reads the file before rewriting
          // it.
          object content = StringJoiner2.Concat<string, string, string>("<", TasksName, ">\n", 380, 360);
          content = ConcatHelper.Concat<string, string, string, string>(((string) content), "</", TasksName, ">", '\v', '8');
          StringHelper.WriteFile(context, StringHelper.EncodeContent(((string) content)), ((string) fileName), true, false);
        }
        object taskName = context.GetInput("taskname");
        object script = context.GetInput("script");
        object runInterval = context.GetInput("runinterval");
        object parameters = GetParams(context, "param");
        // lastRun is passed as null, so an existing task keeps its stored last-run time.
        SaveTask(context, ((string)(fileName)), TasksName, ((string) taskName), ((string)(script)), ((string)(runInterval)), null, ((PropertyTable) parameters));
        context.SetOutput("created", StringJoiner.JoinStrings<string, string>(((string) fileName), " has been created.", 931, 'ϑ'));
      }
      context.PushItem();
    }
    public static void SaveTask(RSBContext context, string fileName, string xmlRoot, string taskName, string script, string runInterval, string lastRun, PropertyTable parameters)
    {
      object tasks = new PropertyTable();
      object output = new TextBuilder();
      object indent = "";
      object content = StringHelper.DecodeContent(StringHelper.ReadFile(context, ((string)(fileName))));
      object resolver = new XPathResolver(context, ((string) content));
      // Each segment of the root path becomes one nesting level. For Config/Tasks, the loop opens
      // <Config> at no indent and <Tasks> at two spaces, leaving indent at four spaces for the
      // task entries.
      object segments = StringHelper.Split(xmlRoot, true, "/");
      object path = "";
      for (int segment = 0; segment < ((string[]) segments).Length; segment++)
      {
        ((TextBuilder) output).AppendString(ConcatHelper.Concat<string, string, string, string>(((string) indent), "<", ((string[]) segments)[segment], ">\n", '˔', '˧'));
        indent = StringJoiner.JoinStrings<string, string>(((string) indent), "  ", 760, 'ʊ');
        path = StringJoiner2.Concat<string, string, string>(((string)(path)), "/", ((string[]) segments)[segment], 835, 855);
        // Segments absent from the current file are still opened in the output, and indent and
        // path still advance, but nothing is copied for them.
        if (!((XPathResolver) resolver).HasXPath(((string)(path))))
          continue;
        ((XPathResolver) resolver).SetPath(((string) path));
        // When the element at this path is the last segment itself, its children are not copied
        // here, since the tasks are written later from the task table.
        if (CodeLengthEncoder.AreStringsEqual<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(((XPathResolver) resolver).GetRoot(), 989, 937), SetOfAttributeEntries.ReadEnvironmentVariable<string>(((string[]) segments)[((string[])(segments)).Length - 1], 902, 1010), '\b', 60))
          continue;
        int count = ((XPathResolver) resolver).GetCount();
        // Child positions are 1-based, matching XPath indexing, so the loop runs from 1 to count
        // inclusive.
        for (int index = 1; index <= count; index++)
        {
          XPathResolver current = ((XPathResolver) resolver);
          object pathParts = new object[4];
          ((object[]) pathParts)[0] = ((string) path);
          ((object[]) pathParts)[1] = "/[";
          ((object[]) pathParts)[2] = index;
          ((object[]) pathParts)[3] = "]/";
          current.SetPath(SftpConnectorException.JoinToString(((object[]) pathParts), 657, 729));
          // Children named like the last segment are skipped for the same reason. Every other
          // child is copied as one element holding its name and GetPathValue text.
          if (CodeLengthEncoder.AreStringsEqual<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(((XPathResolver) resolver).GetRoot(), 323, 311), SetOfAttributeEntries.ReadEnvironmentVariable<string>(((string[]) segments)[((string[])(segments)).Length - 1], 885, 769), '¹', 141))
            continue;
          ((TextBuilder) output).AppendString(KeyValueEncoder.JoinStrings(new string[] { ((string) indent), "<", ((XPathResolver) resolver).GetRoot(), ">", ((XPathResolver) resolver).GetPathValue(), "</", ((XPathResolver) resolver).GetRoot(), ">\n"}, 'Ť', 'ĕ'));
        }
      }
      // Existing tasks are loaded from the file so the rewrite keeps them, and only the named task
      // is changed.
      if (StringHelper.FileExists(((string)(fileName))))
      {
        tasks = ConnectorTask.BuildSettings(context, StringJoiner.JoinStrings<string, string>("/", xmlRoot, 374, 'Ą'), ((string)(fileName)));
      }
      object task = ((ScheduleConfig) ((PropertyTable) tasks).GetValue(((string)(taskName))));
      // An unknown task name creates a new entry, which is added to the table under that name.
      if (((ScheduleConfig)(task)) == null)
      {
        task = new ScheduleConfig();
        ((ScheduleConfig) task).SetName(((string)(taskName)));
        ((PropertyTable) tasks).ReplaceValue(((string)(taskName)), ((ScheduleConfig)(task)));
      }
      // Null or empty script, interval and last-run values leave the task's current values
      // untouched, so callers can update one field at a time.
      if (script != null && HttpFileReceiver.GetStringLength<string>(((string)(script)), 463, 'ƚ') > 0)
      {
        ((ScheduleConfig) task).SetScript(((string)(script)));
      }
      if (runInterval != null && HttpFileReceiver.GetStringLength<string>(((string)(runInterval)), 726, 'ʃ') > 0)
      {
        ((ScheduleConfig) task).SetRunInterval(((string)(runInterval)));
      }
      if (lastRun != null && HttpFileReceiver.GetStringLength<string>(((string)(lastRun)), 457, 'Ɯ') > 0)
      {
        ((ScheduleConfig) task).LoadDocument(((string)(lastRun)));
      }
      object keys = null;
      if (parameters != null)
      {
        // Each parameter is added as a script input of the task. A null table, which GetParams
        // returns when no param:* inputs exist, adds none.
        keys = parameters.GetKeyEnumerator();
        while (((ItemEnumerator) keys).HasNext())
        {
          object name = ObjectStack.ConvertToStringOrNull<object>(((ItemEnumerator) keys).NextItem(), 373, 'ŋ');
          object value = ObjectStack.ConvertToStringOrNull<object>(parameters.GetValue(((string)(name))), 521, 'ȷ');
          ((ScheduleConfig) task).AddScriptInput(((string) name), ((string) value));
        }
      }
      keys = ((PropertyTable) tasks).GetKeyEnumerator();
      // Every task in the table is written at the innermost indent, not just the changed one.
      while (((ItemEnumerator) keys).HasNext())
      {
        object name = ObjectStack.ConvertToStringOrNull<object>(((ItemEnumerator) keys).NextItem(), 203, 'õ');
        object entry = ((ScheduleConfig) ((PropertyTable) tasks).GetValue(((string) name)));
        ((TextBuilder) output).AppendString(((ScheduleConfig) entry).ToXml(((string)(indent))));
      }
      // Closing tags run in reverse order, and each first removes two spaces of indent. For
      // Config/Tasks this gives </Tasks> at two spaces, then </Config> at the margin.
      for (int segment = ((string[]) segments).Length - 1; segment >= 0; segment--)
      {
        int length = ((string) indent).Length - 2;
        indent = length >= 0 ? PemEncoding.Slice(((string)(indent)), 0, length) : ((string) indent);
        ((TextBuilder) output).AppendString(((string) indent) + "</" + ((string[]) segments)[segment] + ">\n");
      }
      StringHelper.WriteFile(context, StringHelper.EncodeContent(((TextBuilder) output).ToString()), ((string)(fileName)), true, false);
    }
    /// <summary>
    /// Collects inputs named prefix:* into a table keyed by the text after the prefix and its
    /// colon, so param:host becomes host. Returns null when there are no such inputs.
    /// </summary>
    private PropertyTable GetParams(RSBContext context, string prefix)
    {
      object parameters = null;
      object names = context.GetInputItem().ListAttrs(StringJoiner.JoinStrings<string, string>(((string)(prefix)), ":*", 42, 'X'));
      if ((((string[]) names)) != null && ((string[]) names).Length > 0)
      {
        parameters = new PropertyTable();
        for (int index = 0; index < ((string[]) names).Length; index++)
        {
          object name = ConfigEntry.SubstringFrom<string>(((string[])((names)))[index], HttpFileReceiver.GetStringLength<string>((string) prefix, 333, 'Ę') + 1, 'ɣ', 'Ȯ');
          object value = context.GetInput(((string[]) names)[index]);
          ((PropertyTable) parameters).ReplaceValue(SetOfAttributeEntries.ReadEnvironmentVariable<string>(((string) name), 377, 269), ((string) value));
        }
      }
      return (((PropertyTable) parameters));
    }
  }
}
