/*
 * Holds all scheduled tasks in one static table, keyed by string and shared by every operation.
 * CreateOrUpdate either reconfigures a task already in the table or builds a new one without
 * storing it. Register then stores the task and starts it, and Remove takes it out and disposes
 * it. Find and GetAll only read the table. Writes to the table happen inside lock(tasks), but the
 * ContainsKey and Get reads do not take the lock.
 */
using System;
using System.Collections;
using System.Linq;
using MelmeTro;

namespace QuadeRix
{
    internal sealed class TaskRegistry
    {
        /// <summary>
        /// This is the same ns element text that the operations' Info strings embed.
        /// </summary>
        public const string SchedulerNamespace = @"<ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/>";
        public const string StatusDone = "Done";
        public const string StatusScheduled = "Scheduled";
        public const string StatusStopped = "Stopped";
        /// <summary>
        /// Run treats any status containing this text as a failure.
        /// </summary>
        public const string StatusError = "Error";
        public const string StatusSuccess = "Success";
        public const string StatusStarted = "Started";
        public const string StatusRunning = "Running...";
        /// <summary>
        /// 60000 ms is one minute.
        /// </summary>
        public const int CheckIntervalMs = 60000;


        /// <summary>
        /// This is the single process-wide table; every method is static and uses it.
        /// </summary>
        private static ObjectTable tasks = new ObjectTable();
        
        public static ScheduledTask CreateOrUpdate(string name,
                            string url,
                            string minutes,
                            string hours,
                            string daysofmonth,
                            string months,
                            string daysofweek,
                            string special,
                            string sAppRootPath,
                            string sAppBinPath,
                            int runcount,
                            string logfile,                            
                            string desc)
        {
            ScheduledTask scheduler = null;

            // An empty name falls back to the url, matching the key choice in Get and Stop.
            if (FileUtils.IsNullOrEmpty(name))
                name = url;

            // An existing entry is changed in place, so the caller's Register call stores the same
            // object again under GetUrl() and calls Start on it again.
            if (tasks.ContainsKey(name))
            {
                scheduler = (ScheduledTask)tasks.Get(name);
                if (!FileUtils.IsNullOrEmpty(special) && special.Contains("@"))
                {
                    scheduler.ApplyCron(special);
                }
                else
                {
                    scheduler.ApplyCron(
                            minutes + " " +
                            hours + " " +
                            daysofmonth + " " +
                            months + " " +
                            daysofweek
                            );
                }
                scheduler.SetRunCount(runcount);
                scheduler.SetLogFile(logfile);
                // On update, the description input is stored through SetLastError, which is what
                // the Get and ListTasks description outputs read.
                scheduler.SetLastError(desc);
                scheduler.SetName(url);
            }
            else
            {
                // A new task is not added to the table here; it can be found only after Register.
                if (!FileUtils.IsNullOrEmpty(special) && special.Contains("@"))
                {
                    scheduler = new ScheduledTask(name, url,
                                    special,
                                    sAppRootPath,
                                    sAppBinPath,
                                    runcount,
                                    logfile,
                                    desc);
                }
                else 
                {
                    scheduler = new ScheduledTask(name, url,
                                    minutes,
                                    hours,
                                    daysofmonth,
                                    months,
                                    daysofweek,
                                    sAppRootPath,
                                    sAppBinPath,
                                    runcount,
                                    logfile,
                                    desc);
                }
            }

            return scheduler;
        }

        public static void Register(ScheduledTask myTask)
        {
            lock (tasks)
            {
                // The key is whatever GetUrl() returns, and it replaces any earlier entry with
                // that key; Start runs only after the lock is released.
                tasks.Set(myTask.GetUrl(), myTask);
            }
            myTask.Start();
        }

        public static void Remove(string name)
        {
            if (tasks.ContainsKey(name))
            {
                ScheduledTask myTask = (ScheduledTask)tasks.Get(name);
                lock (tasks)
                {
                    tasks.RemoveKey(name);
                }
                // Dispose runs after the entry is removed, so Find and GetAll no longer return the
                // task once disposal begins.
                myTask.Dispose();
            }
        }

        public static ScheduledTask Find(string name)
        {
            if (tasks.ContainsKey(name))
            {
                return (ScheduledTask)tasks.Get(name);
            }
            else
            {
                // Callers such as Get treat null as not found and write no outputs.
                return null;
            }
        }

        public static UntypedList GetAll()
        {
            // Keys are read through a cursor, and each value is fetched by key into a new list on
            // every call; the task objects in it are the same ones held in the table.
            ListCursor cursor = (ListCursor)tasks.KeyList();
            ArrayList list = new UntypedList();
            while (cursor.HasNext())
            {
                String key = (string)cursor.Next();
                list.Add(tasks.Get(key));
            }
            return (UntypedList)list;
        }
    }
}
