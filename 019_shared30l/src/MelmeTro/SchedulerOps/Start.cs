/*
 * Registers a recurring task and reports whether registration succeeded. The task is built from
 * the url, the five cron fields, a special schedule string, a run count, a log file and a
 * description. Exec reads the inputs inside a try block and passes them, with the application's
 * root and bin paths, to TimerTaskManager.CreateTask. The result is then added with AddTask. The
 * finally block writes the result and pushes an item, so a caller sees result false when creation
 * throws, and the exception still propagates.
 */
using System.Management;
using MelmeTro;
using Shared;

namespace MelmeTro.SchedulerOps
{
    public class Start : RSBOperation
    {
        public string Info()
        {
            // Declares defaults of * for each cron field, None for special and -1 for runcount.
            // Exec supplies its own fallbacks only for runcount and description.
            string info = @"<rsb:info desc='Start or update a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input   name='name'                           desc='The name of this task.' /><input   name='url'            required='true' desc='The url to be requested when the date time match to the cron expression.' /><input   name='minutes'        default='*'     desc='Minutes of cron expression. Allowed values 0-59. Allowed special characters * / , -. Default *.' /><input   name='hours'          default='*'     desc='Hours of cron expression. Allowed values 0-23. Allowed special characters * / , -. Default *.' /><input   name='daysofmonth'    default='*'     desc='Days of month of the cron expression. Allowed values 1-31. Allowed special characters * / , - ? L W. Default *.' /><input   name='months'         default='*'     desc='Months of the cron expression. Allowed values 1-12 or JAN-DEC. Allowed special characters * / , -. Default *.' /><input   name='daysofweek'     default='*'     desc='Days of week of the cron expression. Allowed values 0-7 or SUN-SAT, 0 and 7 are both equal to SUN. Allowed special characters * / , - ? L #. Default ?.' /><input   name='special'        default='None'  desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><input   name='runcount'       default='-1'    desc='The task will stop automatically if run count. -1 means unlimited.' /><input   name='logfile'                        desc='Logging task running messages to this file.' /><input   name='approot'                        desc='The app root path to find ops.' /><input   name='appbin'                         desc='The app bin path to find ops.' /><input   name='description'                    desc='The description of this timer task.' /><output  name='result'                         desc='True if start task successfully. Otherwise, false.' /></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {

            // Set to true only after AddTask returns, so any throw before that point leaves the
            // reported result false.
            bool success = false;
            string url = ctx.GetInput("url");
            // Checked outside the try, so a missing url throws before any result output or item is
            // written.
            if (Util.IsEmpty(url))
                throw new SchedulerException("The url must be specified.");
            try {
                string name = ctx.GetInput("name");
                string minutes = ctx.GetInput("minutes");
                string hours = ctx.GetInput("hours");
                string daysofmonth = ctx.GetInput("daysofmonth");
                string months = ctx.GetInput("months");
                string daysofweek = ctx.GetInput("daysofweek");
                string special = ctx.GetInput("special");
                // -1 is handed to Util.ToInt as the fallback, matching the unlimited value
                // declared in Info.
                int runCount = Util.ToInt(ctx.GetInput("runcount"), -1);
                object logfile = ctx.GetInput("logfile");
                // An empty description becomes an empty string before it reaches CreateTask.
                object descf = Util.DefaultIfEmpty(ctx.GetInput("description"), "");

                // The cast to EngineContext is needed to reach the request's application paths.
                // Any other context type throws here, and the result is reported as false.
                string approot = ((EngineContext)ctx).GetRequest().Application.RootPath;
                string appbin = ((EngineContext)ctx).GetRequest().Application.BinPath;
                // Argument order matters: minutes, hours, days of month, months and days of week
                // come in that order, followed by special.
                TimerTask task = TimerTaskManager.CreateTask(name, url, minutes, hours, daysofmonth, months, daysofweek, special,
                    approot, appbin, runCount, (string)logfile, descf as string);
                TimerTaskManager.AddTask(task);
                success = true;
            } finally {
                // Runs after both success and failure, and the pushed message names the requested
                // url.
                ctx.SetOutput("result", Util.ToBoolString(success));
                ctx.PushItem("Start Task", "Request " + url + ".");
            }
        } // Exec
    } // Start
} // MelmeTro.SchedulerOps
