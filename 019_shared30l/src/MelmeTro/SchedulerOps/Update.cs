/*
 * Changes the settings of an existing scheduled TimerTask found by name, or by url when name is
 * blank. Each non-blank input is passed to its matching setter, and a blank input leaves that
 * setting as it was. If the lookup does not return a TimerTask, an RSBException is thrown. The
 * finally block sets result and pushes an item titled with the task name on both paths, and any
 * exception still propagates because there is no catch.
 */
using System;
using MelmeTro;
using MelmeTro.TimerOps;

namespace MelmeTro.SchedulerOps
{
    public class Update :  RSBOperation
    {
		public string Info()
		{
			return @"<rsb:info  desc='Update the task.'><ns prefix=scheduler name=http://www.ops.example/ns?SchedulerOps/v1/><input   name='name'                desc='The name of the task.' /><input   name='url'                 desc='The url to be requested when the date time match to the cron expression.' /><input   name='special'             desc='These special cron string to instead of other cron inputs like: minutes, hours, etc. If this input be specified other cron inputs will be ignored. @reboot: run at boot and reboot only, @monthly: run at midnight on the first day of each month, @weekly: run at midnight each Sunday, @daily: run at midnight each day, @hourly: run on the first second of every hour.' values='None,@reboot,@monthly,@weekly,@daily,@hourly,@runnow' /><input   name='minutes'             desc='Minutes of cron expression.' /><input   name='hours'               desc='Hours of cron expression.' /><input   name='daysofmonth'         desc='Days of month of the cron expression.' /><input   name='months'              desc='Months of the cron expression.' /><input   name='daysofweek'          desc='Days of week of the cron expression.' /><input   name='runcount'            desc='The task will stop automatically if run count. -1 means unlimited.' /><input   name='logfile'             desc='Logging task running messages to this file.' /><input   name='description'         desc='The description of this timer task.' /><output  name='result'              desc='True if start task successfully. Otherwise, false.' /></rsb:info>";
		}

        public void Exec(RSBContext ctx)
        {
			bool res = false;
			
			Object name = null;

			try
			{
			
				name = ctx.GetInput("name");
				
				if (String.IsNullOrWhiteSpace((string) name))
				{
					// When name is blank the url doubles as the task key, and the url input is
					// then also passed to setUri below.
					name = ctx.GetInput("url");
				}
				
                Object temp = Scheduler.getTask((string) name);
                
                // The is test is false for null as well, so a name with no task behind it takes
                // the else branch and throws.
                if (temp is TimerTask)
                {
                    String j = (String)ctx.GetInput("url");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask) temp).setUri(j);
                    }

                    j = (string) ctx.GetInput("special");
                    // Special is applied only when it contains "@" and its trimmed value is not
                    // "@runnow". For example, "@daily" is set, while "daily" and " @runnow " are
                    // ignored.
                    if (!String.IsNullOrWhiteSpace(j) && System.Text.RegularExpressions.Regex.IsMatch(j, "@") && j.Trim() != "@runnow")
                    {
                        ((TimerTask)temp).setSpecial(j);
                    }
					
					j = (string)ctx.GetInput("minutes");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setMinutes(j);
                    }
					
					j = (string)ctx.GetInput("hours");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setHours(j);
                    }
					
					j = (string)ctx.GetInput("daysofmonth");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setDaysOfMonth(j);
                    }
					
					j = (string)ctx.GetInput("months");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setMonths(j);
                    }
					
					j = (string)ctx.GetInput("daysofweek");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setDaysOfWeek(j);
                    }
					
					// runcount is converted with cInt(-1) before it is set; Info describes -1 as
					// unlimited runs.
					Object g = ctx.GetInput("runcount");
                    if (!String.IsNullOrWhiteSpace((string) g)) {
                        ((TimerTask)temp).setRunCount(((string)g).cInt(-1));
                    }
					
					j = (string)ctx.GetInput("logfile");
                    if (!String.IsNullOrWhiteSpace(j)) {
                        ((TimerTask)temp).setFilename(j);
                    }
					
                    g = ctx.GetInput("description");
                    if (!String.IsNullOrWhiteSpace((string) g)) {
                        ((TimerTask)temp).setDescription((string) g);
                    }
					
					// Reached only after every setter above has run without throwing, so result is
					// true only for a completed update.
					res = true;
                } else {
                    throw new RSBException("The url or name must be specified.");
                }
			}
			finally
			{
				// This runs on both paths: result is "true" after a full update and "false" when
				// an exception leaves the try block.
				ctx.SetOutput("result", res.cStr());
				ctx.PushItem("Update Task", (string) name);
			}
        }
    }
}
