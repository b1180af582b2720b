/*
 * Creates or reconfigures a task that runs its url once right away, registers and starts it, and
 * reports the resulting status. Exec passes fixed cron values to TaskRegistry.CreateOrUpdate, then
 * calls Register, then WaitForWorker. The finally block turns the task's final status into outputs
 * or an RSBException.
 */
using System;
using System.Web;

using QuadeRix;

namespace MelmeTro.SchedulerOps
{
public class Run : RSBOperation 
{ 
    public string Info() {
        return @"<rsb:info desc='Start or update a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input   name='name'                           desc='The name of this task.' /><input   name='url'            required='true' desc='The url to be execute.' /><input   name='approot'                        desc='The app root path to find ops.' /><input   name='appbin'                         desc='The app bin path to find ops.' /><input   name='description'                    desc='The description of this task.' /><output  name='status'                         desc='The status of the task.' /><output  name='description'                     desc='The description of the task.' /></rsb:info>";
        }
    public void Exec(RSBContext context) {
        ScheduledTask task = null;                
        try {
            
            // The cast requires context to be an OperationContext. The app root and bin paths come
            // from the server runtime, not from the approot and appbin inputs.
            string sAppRootPath = ((OperationContext)context).GetServerContext().Runtime.AppRootDir;
            string sAppBinPath = ((OperationContext)context).GetServerContext().Runtime.AppBinPath;
                                    
            // Because "@runnow" contains "@", CreateOrUpdate takes the special-string path and the
            // five "*" cron fields are not used; the run count is fixed at 1 and the log file is
            // empty.
            task = TaskRegistry.CreateOrUpdate(context.GetInput("name"),
                        context.GetInput("url"),
                        "*", "*", "*", "*", "*", "@runnow",
                        sAppRootPath,
                        sAppBinPath,
                        1,
                        "",
                        context.GetInput("description"));

            TaskRegistry.Register(task);

            // This call must come after Register, because Register is what calls Start on the
            // task.
            task.WaitForWorker();
            
        }
        finally {
            if(task != null) {           
                // Any status containing "Error" (TaskRegistry.StatusError) is raised as an
                // RSBException. Thrown from inside finally, it replaces any exception already
                // propagating, and the PushItem below is skipped.
                if(task.GetStatus().Contains("Error")) {
                    throw new RSBException("scheduler", task.GetLastError());
                }
                else {
                    context.SetOutput("status",  task.GetStatus());
                    context.SetOutput("description", 
                                    task.GetLastError());
                }
            }
            else {
                // A null task means CreateOrUpdate or an earlier step threw. These outputs are
                // written, and that exception keeps propagating after the finally block.
                context.SetOutput("status",  "Stopped");
                context.SetOutput("description", 
                                    "The task did not execute.");                
            }

            context.PushItem("Run Task", 
                    "Request " + context.GetInput("url") + ".");                                    
        }
    }
}
}
