/*
 * Creates or reconfigures a cron-scheduled task from the operation's inputs and registers it,
 * which starts it. Exec validates the url and gathers the cron fields, special string, run count,
 * log file and description. It passes them, with the runtime's app paths, to
 * TaskRegistry.CreateOrUpdate and then calls Register. The result output reports whether those
 * calls completed; it is written in a finally block, so it is set even when they throw.
 */
using System.Web;

using QuadeRix;

namespace MelmeTro.SchedulerOps
{
public class Start : RSBOperation 
{ 
    public string Info() {
        return @"<rsb:info desc='Start or update a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input   name='name'                           desc='The name of this task.' /><input   name='url'            required='true' desc='The url to be requested when the date time match to the cron expression.' /><input   name='minutes'        default='*'     desc='Minutes of cron expression. Allowed values 0-59. Allowed special characters * / , -. Default *.' /><input   name='hours'          default='*'     desc='Hours of cron expression. Allowed values 0-23. Allowed special characters * / , -. Default *.' /><input   name='daysofmonth'    default='*'     desc='Days of month of the cron expression. Allowed values 1-31. Allowed special characters * / , - ? L W. Default *.' /><input   name='months'         default='*'     desc='Months of the cron expression. Allowed values 1-12 or JAN-DEC. Allowed special characters * / , -. Default *.' /><input   name='daysofweek'     default='*'     desc='Days of week of the cron expression. Allowed values 0-7 or SUN-SAT, 0 and 7 are both equal to SUN. Allowed special characters * / , - ? L #. Default ?.' /><input   name='special'        default='None'  desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><input   name='runcount'       default='-1'    desc='The task will stop automatically if run count. -1 means unlimited.' /><input   name='logfile'                        desc='Logging task running messages to this file.' /><input   name='approot'                        desc='The app root path to find ops.' /><input   name='appbin'                         desc='The app bin path to find ops.' /><input   name='description'                    desc='The description of this timer task.' /><output  name='result'                         desc='True if start task successfully. Otherwise, false.' /></rsb:info>";
        }

    public void Exec(RSBContext context) {
        bool result = false;
        string url = context.GetInput("url");
        
        // A missing url throws before the try, so in that case neither the result output nor an
        // item is written.
        if(FileUtils.IsNullOrEmpty(url)) {
            throw new BusException("The url must be specified.");
        }
        
        try {
            string name = context.GetInput("name");
            string minutes = context.GetInput("minutes");
            string hours = context.GetInput("hours");
            string daysofmonth = context.GetInput("daysofmonth");
            string months = context.GetInput("months");
            string daysofweek = context.GetInput("daysofweek");
            // The special input chooses the path in CreateOrUpdate: a value containing "@", such
            // as "@daily", replaces the five cron fields. The declared default "None" has no "@",
            // so the fields are joined into the cron string instead.
            string special = context.GetInput("special");
            // -1 is the fallback passed to ParseIntOrDefault; per the declared input, -1 means
            // unlimited runs.
            int runcount = FileUtils.ParseIntOrDefault(context.GetInput("runcount"), -1);
            string logfile = context.GetInput("logfile");
                    
            string description = FileUtils.DefaultIfEmpty(context.GetInput("description"), "");
            
            // As in Run, the cast requires an OperationContext, and the paths come from the
            // runtime rather than the approot and appbin inputs.
            string sAppRootPath = ((OperationContext)context).GetServerContext().Runtime.AppRootDir;
            string sAppBinPath = ((OperationContext)context).GetServerContext().Runtime.AppBinPath;

            // For an existing key, CreateOrUpdate reconfigures the registered task in place;
            // otherwise it returns a new task that is not yet registered, so Register must follow.
            ScheduledTask task = TaskRegistry.CreateOrUpdate(
                    name,
                    url,
                    minutes,
                    hours,
                    daysofmonth,
                    months,
                    daysofweek,
                    special,
                    sAppRootPath,
                    sAppBinPath,
                    runcount,
                    logfile,
                    description);

            TaskRegistry.Register(task);

            // result becomes true only after Register returns. If anything throws, it stays false,
            // the finally block writes that value through BoolToString, and the exception still
            // propagates.
            result = true;
        }
        finally {
            context.SetOutput("result", FileUtils.BoolToString(result));
            context.PushItem("Start Task", 
                    "Request " + url + ".");                                    
        }
    }
}
}
