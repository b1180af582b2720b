/*
 * Looks up one scheduled task in the shared TaskRegistry and copies its settings, cron fields, run
 * count, log file, run times, status and description into the operation's outputs, then pushes one
 * item describing the match. Info returns the operation's declared inputs and outputs. Exec reads
 * the name and url inputs, picks one lookup key and calls TaskRegistry.Find, which only reads the
 * registry.
 */
using System.Web;

using QuadeRix;

namespace MelmeTro.SchedulerOps
{
public class Get : RSBOperation 
{ 
    public string Info() {
        return @"<rsb:info desc='Get a timer task by name or url.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input  name='name'          desc='The name of this task.' /><input  name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='name'          desc='The name of this task.' /><output name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='cron'          desc='The cron expression of this task.' /><output name='minutes'       desc='Minutes of cron expression. Allowed values 0-59. Allowed special characters * / , -. Default *.' /><output name='hours'         desc='Hours of cron expression. Allowed values 0-23. Allowed special characters * / , -. Default *.' /><output name='daysofmonth'   desc='Days of month of the cron expression. Allowed values 1-31. Allowed special characters * / , - ? L W. Default *.' /><output name='months'        desc='Months of the cron expression. Allowed values 1-12 or JAN-DEC. Allowed special characters * / , -. Default *.' /><output name='daysofweek'    desc='Days of week of the cron expression. Allowed values 0-7 or SUN-SAT, 0 and 7 are both equal to SUN. Allowed special characters * / , - ? L #. Default ?.' /><output name='special'       desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><output name='activate'      desc='True if activate this task otherwise false.' /><output name='runcount'      desc='The task will stop automatically if run count. -1 means unlimited.' /><output name='logfile'       desc='Logging task running messages to this file.' /><output name='lastrun'       desc='The last run time of this task.' /><output name='nextrun'       desc='The next run time of this task.' /><output name='status'        desc='The status of this task.' /><output name='description'   desc='The description of this timer task.' /></rsb:info>";
    }

    public void Exec(RSBContext context) {
        string url = context.GetInput("url");
        string name = context.GetInput("name");
        
        // An empty name falls back to the url, so either input can select the task; with name
        // empty and url "a" the lookup key is "a".
        if(FileUtils.IsNullOrEmpty(name))
            name = url;
            
        // The else branch throws BusException only when both inputs are empty; a non-empty key
        // that matches no task writes no outputs and pushes no item, and raises no error.
        if(!FileUtils.IsNullOrEmpty(name)) {
            // Find returns null for a key that is not in the registry; the registry stores each
            // task under the key its GetUrl() returns.
            ScheduledTask task = TaskRegistry.Find(name);
            if(task != null) {
                context.SetOutput("name", task.GetUrl());
                context.SetOutput("url", task.GetName());
                context.SetOutput("cron", task.GetCronExpression());
                // The activation flag is written as text through FileUtils.BoolToString rather
                // than as a bool.
                context.SetOutput("activate", FileUtils.BoolToString(task.IsActive()));
                context.SetOutput("minutes", 
                                    task.GetMinutes());
                context.SetOutput("hours", 
                                    task.GetHours());
                context.SetOutput("daysofmonth", 
                                    task.GetDaysOfMonth());
                context.SetOutput("months", task.GetMonths());
                context.SetOutput("daysofweek", 
                                    task.GetDaysOfWeek());
                context.SetOutput("special", 
                                    task.GetSpecial());
                // The run count is converted to a string; per the declared output, -1 means
                // unlimited runs.
                context.SetOutput("runcount", 
                                    task.GetRunCount().ToString());
                context.SetOutput("logfile", task.GetLogFile());
                // Missing run times become an empty string, so lastrun and nextrun are set for
                // every task found rather than left out.
                context.SetOutput("lastrun",  
                                    task.GetCurrentTask() != null ? 
                                    task.GetCurrentTask().ToString() : "");
                context.SetOutput("nextrun",  
                                    task.GetNextRunTime() != null ? 
                                    task.GetNextRunTime().ToString() : "");
                context.SetOutput("status",  task.GetStatus());
                // The description output is read through GetLastError; when
                // TaskRegistry.CreateOrUpdate updates an existing task, it stores the description
                // input with SetLastError.
                context.SetOutput("description", 
                                    task.GetLastError());
                // One item is pushed per successful lookup, labelled with GetUrl() and GetName().
                context.PushItem("Get Task " + task.GetUrl(), 
                                "Task " + task.GetName() + " found.");
            }
        }
        else {
            throw new BusException("The url or name must be specified.");
        }
    }
}
}
