/*
 * Runs every task from a task-settings file whose interval has elapsed since its last run. For
 * each due task that has a script, ExecuteRunTasks stamps the current time, saves the task back
 * through SetTaskCommand.SaveTask and then calls RunTask. RunTask passes the task's script inputs
 * as attributes of a new item to context.Call.
 */
using MelmeTro;
using System;

namespace SFTPConnector10U
{
  public class RunTasksCommand : ConnectorTask
  {
    public string DescribeRunTasks()
    {
      object info = "<rsb:info desc='Run the tasks.'><ns prefix='app' name='http://www.vendor.example/ns?AppOps/v1/'/><input name='filename' desc='The task configuration filee.' /><input name='xmlroot' desc='The xml root of the configuration file.' default='Tasks'/><output name='result' desc='The result.' /></rsb:info>";
      return ((string)(info));
    }

    public void ExecuteRunTasks(RSBContext context)
    {
      bool succeeded = false;
      try
      {
        object fileName = context.GetInput("filename");
        // A missing file returns early, and the finally block still outputs result false and
        // pushes the item.
        if (!StringHelper.FileExists(((string)(fileName))))
          return;
        object root = StringJoiner.JoinStrings<string, string>("/", context.GetInput("xmlroot"), 863, '\u032D');
        object tasks = ConnectorTask.BuildSettings(context, ((string) root), ((string) fileName));
        object keys = ((PropertyTable) tasks).GetKeyEnumerator();
        while (((ItemEnumerator) keys).HasNext())
        {
          object key = ObjectStack.ConvertToStringOrNull<object>(((ItemEnumerator) keys).NextItem(), 585, '\u0277');
          object task = ((ScheduleConfig) ((PropertyTable) tasks).GetValue(((string)(key))));
          object now = DateHelper.Now();
          // The next run is the stored last-run time plus RunInterval divided by 1000, so the
          // interval is held in milliseconds: 60000 adds 60 seconds.
          object nextRun = new DateHelper(((ScheduleConfig) task).Document.GetTime());
          ((DateHelper) nextRun).AddSeconds((int) (((ScheduleConfig) task).RunInterval / 1000));
          // A Compare result below 1 means the next run is not after now. A task with a
          // RunInterval of zero or less never runs.
          if (((DateHelper) nextRun).Compare(((DateHelper) now)) < 1 && ((ScheduleConfig) task).RunInterval > 0)
          {
            ((ScheduleConfig) task).Document = ((DateHelper) now);
            if (((ScheduleConfig) task).GetScript() != null && QuadeRix.EncodeStream.GetStringLength<string>(((ScheduleConfig) task).GetScript(), 131, 'Ö') > 0)
            {
              // The new last-run time is saved before the script is called, so a script that
              // throws still leaves the run recorded in the file.
              SetTaskCommand.SaveTask(context, ((string)(fileName)), ((string) root), ((ScheduleConfig)(task)).GetName(), ((ScheduleConfig) task).GetScript(), ((ScheduleConfig) task).GetRunInterval(), ((ScheduleConfig)(task)).GetLastRun(), ((ScheduleConfig) task).GetInputs());
              RunTask(context, ((ScheduleConfig) task));
            }
          }
          // succeeded becomes true only once a task has been processed, so a file with no tasks
          // reports false.
          succeeded = true;
        }
      }
      catch (Exception ex)
      {
        succeeded = false;
        // Failures force result to false and are rethrown wrapped in SftpConnectorException. The
        // finally block writes the output before the exception leaves the method.
        throw (new SftpConnectorException(((Exception)(ex))));
      }
      finally
      {
        context.SetOutput("result", StringHelper.FormatBool(succeeded));
        context.PushItem();
      }
    }

    private void RunTask(RSBContext context, ScheduleConfig task)
    {
      object log = ((RSBLogService) context.GetService("log.service"));
      ((RSBLogService) log).Log("debug", MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { "Running task '", task.GetName(), "': ", task.GetScript(), "."}, '¨', 'Ù'));
      object item = context.CreateItem();
      object inputs = task.GetScriptInputs();
      object keys = ((PropertyTable) inputs).GetKeyEnumerator();
      while (((ItemEnumerator) keys).HasNext())
      {
        object name = ObjectStack.ConvertToStringOrNull<object>(((ItemEnumerator) keys).NextItem(), 830, '\u0300');
        object value = ObjectStack.ConvertToStringOrNull<object>(((PropertyTable)(inputs)).GetValue(((string)(name))), 85, 'k');
        ((RSBItem) item).SetAttr(((string) name), (string)(value));
      }
      // The task's script name is the call target, and the built item is its input.
      context.Call((string) task.GetScript(), ((RSBItem) item));
    }
  }
}
