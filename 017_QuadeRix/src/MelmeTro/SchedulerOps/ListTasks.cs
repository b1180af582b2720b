/*
 * Lists every task held in TaskRegistry, writing each one's name, url, cron expression, activation
 * flag, run count, log file, run times, status and description to the outputs and pushing one
 * numbered item per task. Unlike Get, it does not output the separate cron fields.
 */
using System.Web;
using System.Collections.Generic;
using QuadeRix;

namespace MelmeTro.SchedulerOps
{
public class ListTasks : RSBOperation 
{ 
    public string Info() {
        return @"<rsb:info desc='List all timer tasks.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><output name='name'          desc='The name of this task.' /><output name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='cron'          desc='The cron expression of this task.' /><output name='activate'      desc='True if activate this task otherwise false.' /><output name='runcount'      desc='The task will stop automatically if run count. -1 means unlimited.' /><output name='logfile'       desc='Logging task running messages to this file.' /><output name='lastrun'       desc='The last run time of this task.' /><output name='nextrun'       desc='The next run time of this task.' /><output name='status'        desc='The status of this task.' /><output name='description'   desc='The description of this timer task.' /></rsb:info>";

    }

    public void Exec(RSBContext context) {
        // GetAll builds a new list from the registry keys on each call, so tasks registered while
        // this loop runs are not added to it. An empty registry produces no outputs and no items.
        UntypedList arList = TaskRegistry.GetAll();
        for(var i = 0; i < arList.CountItems(); i++) {
            // The cast relies on every registry value being a ScheduledTask; TaskRegistry.Register
            // is the only writer and takes that type.
            ScheduledTask task = (ScheduledTask)(arList.PeekAt(i));
            context.SetOutput("name", task.GetUrl());
            context.SetOutput("url", task.GetName());
            context.SetOutput("cron", task.GetCronExpression());
            context.SetOutput("activate", FileUtils.BoolToString(task.IsActive()));
            context.SetOutput("runcount", task.GetRunCount().ToString());
            context.SetOutput("logfile", task.GetLogFile());
            // As in Get, a missing run time is written as an empty string.
            context.SetOutput("lastrun",  
                                    task.GetCurrentTask() != null ? 
                                    task.GetCurrentTask().ToString() : "");
            context.SetOutput("nextrun",  
                                    task.GetNextRunTime() != null ? 
                                    task.GetNextRunTime().ToString() : "");
            context.SetOutput("status",  task.GetStatus());
            context.SetOutput("description", task.GetLastError());

            // Items are numbered from 1: index 0 yields the label "Task#1 " followed by GetUrl().
            context.PushItem("Task#" + (i + 1) + " " + task.GetUrl(), 
                            "Task#" + (i + 1) + " " + task.GetName());                           
        }
    }
}
}
