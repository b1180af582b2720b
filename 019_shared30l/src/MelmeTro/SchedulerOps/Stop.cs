/*
 * Removes a registered task chosen by name, or by url when no name is given. It reports whether
 * the removal returned without an exception.
 */
using System.Management;
using MelmeTro;
using Shared;

namespace MelmeTro.SchedulerOps {
    public class Stop: RSBOperation {

        public string Info() {
            string info = @"<rsb:info desc='Stop a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input  name='name'                   desc='The name of this task.' /><input  name='url'                    desc='The url to be requested when the date time match to the cron expression.' /><output name='result'                 desc='True if stop task successfully. Otherwise, false.' /></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx) {
            // The url is the fallback key when the name is empty. If both are empty, Exec throws
            // before any output is written.
            string url = ctx.GetInput("url");

            object nameObj = ctx.GetInput("name");
            if (Util.IsEmpty(nameObj as string))
                nameObj = url;

            if (Util.IsEmpty(nameObj as string))
                throw new SchedulerException("The url or name must be specified.");

            string name = (string)nameObj;
            bool success = false;

            try {
                // Any exception from RemoveTask leaves success false. The finally block still
                // reports that result, and then the exception propagates.
                TimerTaskManager.RemoveTask(name);
                success = true;
            } finally {
                ctx.SetOutput("result", Util.ToBoolString(success));
                ctx.PushItem("Stop Task", "Stop request " + name);
            }
        } // Exec
    } // Stop
} // MelmeTro.SchedulerOps
