/*
 * Looks up one scheduled timer task and copies all of its stored fields into the operation's
 * outputs: the cron parts, run counters, run times and status. The lookup key is the name input,
 * or the url input when no name is given. TimerTaskManager.FindTask resolves that key. Info
 * returns the XML description of the inputs and outputs. Exec does the work against the RSBContext
 * passed in by the caller.
 */
using System.Management;
using MelmeTro;
using Shared;

namespace MelmeTro.SchedulerOps
{
    public class Get: RSBOperation
    {
        public string Info()
        {
            // Describes the operation to its host with two optional inputs and one output per task
            // field. The special values list includes @runnow, the value Run passes for manual
            // tasks.
            string info = @"<rsb:info desc='Get a timer task by name or url.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input  name='name'          desc='The name of this task.' /><input  name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='name'          desc='The name of this task.' /><output name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='cron'          desc='The cron expression of this task.' /><output name='minutes'       desc='Minutes of cron expression. Allowed values 0-59. Allowed special characters * / , -. Default *.' /><output name='hours'         desc='Hours of cron expression. Allowed values 0-23. Allowed special characters * / , -. Default *.' /><output name='daysofmonth'   desc='Days of month of the cron expression. Allowed values 1-31. Allowed special characters * / , - ? L W. Default *.' /><output name='months'        desc='Months of the cron expression. Allowed values 1-12 or JAN-DEC. Allowed special characters * / , -. Default *.' /><output name='daysofweek'    desc='Days of week of the cron expression. Allowed values 0-7 or SUN-SAT, 0 and 7 are both equal to SUN. Allowed special characters * / , - ? L #. Default ?.' /><output name='special'       desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><output name='activate'      desc='True if activate this task otherwise false.' /><output name='runcount'      desc='The task will stop automatically if run count. -1 means unlimited.' /><output name='logfile'       desc='Logging task running messages to this file.' /><output name='lastrun'       desc='The last run time of this task.' /><output name='nextrun'       desc='The next run time of this task.' /><output name='status'        desc='The status of this task.' /><output name='description'   desc='The description of this timer task.' /></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            string url = ctx.GetInput("url");

            // The name wins over the url. When the name is empty, the url becomes the lookup key
            // instead.
            object nameObj = ctx.GetInput("name");
            if (Util.IsEmpty(nameObj as string))
                nameObj = url;

            // When both are empty, Exec fails before any lookup, so no outputs are written.
            if (Util.IsEmpty(nameObj as string))
                throw new SchedulerException("The url or name must be specified.");

            string name = (string)nameObj;
            // A null result, meaning no such task, is not an error. Exec then returns without any
            // outputs or a pushed item.
            TimerTask task = TimerTaskManager.FindTask(name);
            if (task != null)
            {
                ctx.SetOutput("name", task.GetName());
                ctx.SetOutput("url", task.GetUrl());
                ctx.SetOutput("cron", task.GetCron());
                // The boolean is written in the text form that Util.ToBoolString gives.
                ctx.SetOutput("activate", Util.ToBoolString(task.IsActive()));
                ctx.SetOutput("minutes", task.GetMinutes());
                ctx.SetOutput("hours", task.GetHours());
                ctx.SetOutput("daysofmonth", task.GetDaysOfMonth());
                ctx.SetOutput("months", task.GetMonths());
                ctx.SetOutput("daysofweek", task.GetDaysOfWeek());
                ctx.SetOutput("special", task.GetSpecial());
                // Concatenating with an empty string turns the integer into text, so an unlimited
                // task reports "-1".
                ctx.SetOutput("runcount", "" + task.GetRunCount());
                ctx.SetOutput("logfile", task.GetLogFile());
                // An unset run time becomes an empty string rather than a null output. The nextrun
                // line below does the same.
                ctx.SetOutput("lastrun", task.GetLastRun() != null ? task.GetLastRun().ToString() : "");
                ctx.SetOutput("nextrun", task.GetNextRun() != null ? task.GetNextRun().ToString() : "");
                ctx.SetOutput("status", task.GetStatus());
                ctx.SetOutput("description", task.GetDescription());

                // The item is pushed only after every output is set, the same set-then-push order
                // ListTasks uses for each task.
                ctx.PushItem("Get Task " + task.GetName(),
                    "Task " + task.GetUrl() + " found.");
            }
        } // Exec
    } // Get
} // MelmeTro.SchedulerOps
