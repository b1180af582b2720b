/*
 * Reads one named task from an XML task-settings file and returns its name, last run time, run
 * interval, script and each script parameter as outputs. ExecuteGetTask loads all tasks under the
 * configured root through the inherited BuildSettings and looks up the requested name. It then
 * prefixes each script input key with "param:" so the key matches the param:* output in the
 * description.
 */
using System.IO;
using System.Windows.Forms;
using MelmeTro;

namespace SFTPConnector10U
{
  public class GetTaskCommand : ConnectorTask
  {
    /// <summary>
    /// Returns the operation description, in which filename and taskname are required and xmlroot
    /// defaults to Tasks.
    /// </summary>
    public string DescribeGetTask()
    {
      object info = "<rsb:info desc='Get task.'><ns prefix='app' name='http://www.vendor.example/ns?AppOps/v1/'/><input name='filename' desc='File where the settings are stored' required='true'/><input name='xmlroot' desc='The xml root.' default='Tasks'/><input name='taskname' desc='The task name.' required='true'/><output name='lastrun' desc='The last time the task was run.'/><output name='runinterval' desc='The run interval for the task.'/><output name='script' desc='The script to set.'/><output name='param:*' desc='Parameters to the script.'/><output name=* desc='The setting name and value.'/></rsb:info>";
      return ((string)(info));
    }
    public void ExecuteGetTask(RSBContext context)
    {
      object fileName = context.GetInput("filename");
      TasksName = context.GetInput("xmlroot");
      object mask = context.GetInput("mask");
      // An empty file name only sets a warning and skips PushItem, so no result item is produced.
      if (StringHelper.IsEmpty(((string) fileName)))
      {
        SetWarning(context, "The file name must be set.");
      }
      else
      {
        if (StringHelper.FileExists(((string) fileName)))
        {
          object root = StringJoiner.JoinStrings<string, string>("/", TasksName, 942, 'Ϝ');
          object tasks = ConnectorTask.BuildSettings(context, ((string) root), ((string) fileName));
          object taskName = context.GetInput("taskname");
          object task = ((ScheduleConfig) ((PropertyTable) tasks).GetValue(((string)(taskName))));
          // An unknown task name returns at once, before PushItem, so no item is pushed in that
          // case.
          if (((ScheduleConfig)(task)) == null)
            return;
          context.SetOutput("taskname", (((ScheduleConfig)(task)).GetName()));
          context.SetOutput("lastrun", ((ScheduleConfig) task).GetLastRun());
          context.SetOutput("runinterval", (((ScheduleConfig)(task)).GetRunInterval()));
          context.SetOutput("script", ((ScheduleConfig) task).GetScript());
          object inputs = (((ScheduleConfig)(task)).GetScriptInputs());
          object keys = ((PropertyTable) inputs).GetKeyEnumerator();
          while (((ItemEnumerator) keys).HasNext())
          {
            // Each script input becomes an output named param: plus its key; for example, key host
            // with value a gives param:host = a.
            object name = ObjectStack.ConvertToStringOrNull<object>(((ItemEnumerator) keys).NextItem(), 82, 'l');
            object value = ObjectStack.ConvertToStringOrNull<object>(((PropertyTable)(inputs)).GetValue(((string)(name))), 620, 'ɒ');
            context.SetOutput(StringJoiner.JoinStrings<string, string>("param:", ((string) name), 822, '\u0344'), ((string)(value)));
          }
        }
        else
        {
          // A missing file sets a warning but still falls through to PushItem.
          SetWarning(context, ((string)(fileName)) + " does not exist.");
        }
        context.PushItem();
      }
    }
    internal sealed class StateHolder
    {
      internal CachedSession Source;
      internal StateHolder()
      {
      }
    }
  }
}
