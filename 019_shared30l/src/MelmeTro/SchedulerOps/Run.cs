/*
 * Creates a one-shot task for the given url, registers it and executes it at once during the
 * request, then reports its status. The finally block writes the outputs whether or not creation
 * or execution threw.
 */
using System.Management;
using MelmeTro;
using Shared;

namespace MelmeTro.SchedulerOps {
    public class Run: RSBOperation {

        public string Info() {
            string info = @"<rsb:info desc='Start or update a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input   name='name'                           desc='The name of this task.' /><input   name='url'            required='true' desc='The url to be execute.' /><input   name='approot'                        desc='The app root path to find ops.' /><input   name='appbin'                         desc='The app bin path to find ops.' /><input   name='description'                    desc='The description of this task.' /><output  name='status'                         desc='The status of the task.' /><output  name='description'                     desc='The description of the task.' /></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx) {
            // Stays null if anything fails before CreateTask returns. The finally block reports
            // that case as Stopped.
            TimerTask task = null;
            try {
                /*
                * run task manually
                */
                string approot = ((EngineContext)ctx).GetRequest().Application.RootPath;
                string appbin = ((EngineContext)ctx).GetRequest().Application.BinPath;
                // Every cron field is *, special is @runnow, the run count is 1 and there is no
                // log file.
                task = TimerTaskManager.CreateTask(ctx.GetInput("name"), ctx.GetInput("url"), "*", "*", "*", "*", "*", "@runnow",
                    approot, appbin, 1, "", ctx.GetInput("description"));
                // The task is registered before Execute, so it is in the manager's list while it
                // runs.
                TimerTaskManager.AddTask(task);
                task.Execute();
            } finally {
                if (task != null) {
                    // An Error status raises RSBException carrying the task description, and the
                    // outputs and pushed item are then skipped. As with any throw from a finally
                    // block, this exception replaces one that Execute may have thrown.
                    if (task.GetStatus() == "Error")
                        throw new RSBException("scheduler", task.GetDescription());
                    
                    ctx.SetOutput("status", task.GetStatus());
                    ctx.SetOutput("description", task.GetDescription());
                }
                else {
                    ctx.SetOutput("status", "Stopped");
                    ctx.SetOutput("description", "The task did not execute.");
                }

                // Reached on every path that did not throw above, whether the task succeeded or
                // not.
                ctx.PushItem("Run Task", "Request " + ctx.GetInput("url") + ".");
            }
        } // Exec
    } // Run
} // MelmeTro.SchedulerOps
