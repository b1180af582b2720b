/*
 * Runs every task in a settings file whose interval has elapsed since its stored state time. For
 * each due task with a script, it sets the state to now, writes the task back through
 * SetTaskCommand.WriteTask, logs it and calls the script with its inputs as attributes.
 */
using System;

using MelmeTro;

namespace AS2Connector34y
{
  public class RunTasksCommand : TaskSettingsLoader
  {
    public string GetHelpInfo()
    {
      string ret = @"<rsb:info desc='Run the tasks.'>
      <ns prefix='app' name='http://www.rssbus.com/ns?AppOps/v1/'/>
      <input name='filename' desc='The task configuration filee.' />
      <input name='xmlroot' desc='The xml root of the configuration file.' default='Tasks'/>
      <output name='result' desc='The result.' />
      </rsb:info>";
      return ret;
    }

    public void RunTasks(RSBContext context)
    {
      bool ret = false;

      try
      {
        string fileName = context.GetInput("filename");
        if (FileHelper.FileExists(fileName))
        {
          string epi = @"/" + context.GetInput("xmlroot");
          ObjectHashtable tasks = LoadSettings(context, epi, fileName) as ObjectHashtable;
          ItemReader taskKeys = tasks.GetKeyList() as ItemReader;
          while (taskKeys.HasNext())
          {
            string taskKey = Convert.ToString(taskKeys.ReadNext());
            TaskInfo task = tasks.GetValue(taskKey) as TaskInfo;

            // RunIntervalValue is in milliseconds and is converted to seconds: a state of 10:00:00
            // with 60000 gives a next run of 10:01:00, which is due once now is at or past it. A
            // task with a zero or negative interval never runs.
            TaskDocument now = TaskDocument.Now();
            TaskDocument nextRun = new TaskDocument(task.State.GetTime());
            nextRun.AddSeconds((int)(task.RunIntervalValue / 1000L));
            if (nextRun.CompareTo(now) < 1 && task.RunIntervalValue > 0)
            {
              task.State = now;
              if (task.GetScript() != null && task.GetScript().Length > 0)
              {
                SetTaskCommand.WriteTask(context, fileName, epi, task.GetName(), task.GetScript(), task.GetRunInterval(), task.GetLastRun(), task.GetInputs());
                LogInformation(context, task);
              }
            }
            // Set for each task examined, so a missing file or a file with no tasks reports false.
            ret = true;
          }
        }
      }
      catch (Exception e)
      {
        // Errors are wrapped in TaskException and rethrown, but the finally block still writes
        // result false and pushes the item first.
        ret = false;
        throw new TaskException(e);
      }
      finally
      {
        context.SetOutput("result", FileHelper.BoolToString(ret));
        context.PushItem();
      }
    }

    private void LogInformation(RSBContext context, TaskInfo task)
    {
      RSBLogService log = context.GetService("log.service") as RSBLogService;
      log.Log("debug", "Running task '" + task.GetName() + "': " + task.GetScript() + ".");

      RSBItem item = context.CreateItem();
      ObjectHashtable scriptParams = task.GetInputs();
      ItemReader keys = scriptParams.GetKeyList() as ItemReader;
      while (keys.HasNext())
      {
        string key = Convert.ToString(keys.ReadNext());
        string value = Convert.ToString(scriptParams.GetValue(key));
        item.SetAttr(key, value);
      }

      // Logging happens before this call, so the debug line is written even if the script fails.
      context.Call(task.GetScript(), item);
    }
  }
}
