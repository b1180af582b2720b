/*
 * Looks up one named task in a settings file and returns its name, last run, run interval and
 * script, plus each script input as a param:<key> output. The xmlroot input selects the section,
 * which is loaded through the inherited LoadSettings under a path of "/" plus that root.
 */
using System;

using MelmeTro;

namespace AS2Connector34y
{
  public class GetTaskCommand : TaskSettingsLoader
  {
    public string GetHelpInfo()
    {
      string ret = @"<rsb:info desc='Get task.'>
      <ns prefix='app' name='http://www.rssbus.com/ns?AppOps/v1/'/>
      <input name='filename' desc='File where the settings are stored' required='true'/>
      <input name='xmlroot' desc='The xml root.' default='Tasks'/>
      <input name='taskname' desc='The task name.' required='true'/>
      <output name='lastrun' desc='The last time the task was run.'/>
      <output name='runinterval' desc='The run interval for the task.'/>
      <output name='script' desc='The script to set.'/>
      <output name='param:*' desc='Parameters to the script.'/>
      <output name=* desc='The setting name and value.'/>
      </rsb:info>";
      return ret;
    }

    public void ExecuteTask(RSBContext context)
    {
      string fileName = context.GetInput("filename");
      TasksSection = context.GetInput("xmlroot");

      // A blank file name only writes a warning and pushes no item.
      if (FileHelper.IsBlank(fileName))
      {
        WriteWarning(context, "The file name must be set.");
      }
      else
      {
        if (FileHelper.FileExists(fileName))
        {
          string epi = @"/" + TasksSection;
          ObjectHashtable tasks = LoadSettings(context, epi, fileName) as ObjectHashtable;
          string taskname = context.GetInput("taskname");
          TaskInfo task = tasks.GetValue(taskname) as TaskInfo;
          // An unknown task name returns early, so no item is pushed at all.
          if (task == null)
          {
            return;
          }
          context.SetOutput("taskname", task.GetName());
          context.SetOutput("lastrun", task.GetLastRun());
          context.SetOutput("runinterval", task.GetRunInterval());
          context.SetOutput("script", task.GetScript());
          ObjectHashtable scriptParams = task.GetInputs();
          ItemReader keys = scriptParams.GetKeyList() as ItemReader;
          // Each script input becomes its own output, e.g. key "path" is output as "param:path".
          while (keys.HasNext())
          {
            string key = Convert.ToString(keys.ReadNext());
            string value = Convert.ToString(scriptParams.GetValue(key));
            context.SetOutput("param:" + key, value);
          }
        }
        else
        {
          WriteWarning(context, fileName + " does not exist.");
        }
        // Reached both after a found task and after the missing-file warning.
        context.PushItem();
      }
    }
  }  
}
