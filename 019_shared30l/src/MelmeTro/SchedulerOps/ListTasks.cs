/*
 * Reports every task held by TimerTaskManager and pushes one numbered item per task. Each task
 * gets a reduced set of fields, with the combined cron string but no separate cron parts. Every
 * iteration sets that task's outputs first and then pushes, so each push follows its own task's
 * values.
 */
using System;
using System.Management;
using MelmeTro;
using Shared;

namespace MelmeTro.SchedulerOps
{
    public class ListTasks : RSBOperation
    {

        public string Info()
        {

            string info = @"<rsb:info desc='List all timer tasks.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><output name='name'          desc='The name of this task.' /><output name='url'           desc='The url to be requested when the date time match to the cron expression.' /><output name='cron'          desc='The cron expression of this task.' /><output name='activate'      desc='True if activate this task otherwise false.' /><output name='runcount'      desc='The task will stop automatically if run count. -1 means unlimited.' /><output name='logfile'       desc='Logging task running messages to this file.' /><output name='lastrun'       desc='The last run time of this task.' /><output name='nextrun'       desc='The next run time of this task.' /><output name='status'        desc='The status of this task.' /><output name='description'   desc='The description of this timer task.' /></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            // With no tasks the loop body never runs, so nothing is pushed and no error is raised.
            TimerTaskList tasks = TimerTaskManager.GetTasks();
            for (int i = 0; i < tasks.Count(); i++)
            {
                // GetAt returns an untyped entry, which is cast here to TimerTask.
                TimerTask task = (TimerTask)tasks.GetAt(i);
                ctx.SetOutput("name", task.GetName());
                ctx.SetOutput("url", task.GetUrl());
                ctx.SetOutput("cron", task.GetCron());
                ctx.SetOutput("activate", Util.ToBoolString(task.IsActive()));
                ctx.SetOutput("runcount", "" + task.GetRunCount());
                ctx.SetOutput("logfile", task.GetLogFile());
                ctx.SetOutput("lastrun", task.GetLastRun() != null ? task.GetLastRun().ToString() : "");
                ctx.SetOutput("nextrun", task.GetNextRun() != null ? task.GetNextRun().ToString() : "");
                ctx.SetOutput("status", task.GetStatus());
                ctx.SetOutput("description", task.GetDescription());

                // Titles and messages number tasks from 1. For i = 0 and a task named backup, the
                // title is "Task#1 backup".
                ctx.PushItem(
                    string.Concat(new object[] { "Task#", i + 1, " ", task.GetName(), }),
                    string.Concat(new object[] { "Task#", i + 1, " ", task.GetUrl(), })
                );

            }
        }
    }

} // MelmeTro.SchedulerOps
