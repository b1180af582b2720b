/*
 * Removes a task from TaskRegistry by name, or by url when no name is given, and reports the
 * outcome in the result output.
 */
using QuadeRix;

namespace MelmeTro.SchedulerOps
{
public class Stop : RSBOperation 
{ 
    public string Info() {
        return @"<rsb:info desc='Stop a timer task.'><ns prefix=scheduler name=http://www.melmetro.com/ns?SchedulerOps/v1/><input  name='name'                   desc='The name of this task.' /><input  name='url'                    desc='The url to be requested when the date time match to the cron expression.' /><output name='result'                 desc='True if stop task successfully. Otherwise, false.' /></rsb:info>";
    }

    public void Exec(RSBContext context) {
        string url = context.GetInput("url");
        string name = context.GetInput("name");
        bool result;
        
        if(FileUtils.IsNullOrEmpty(name))
            name = url;
            
        // If both inputs are empty, the else branch throws BusException. Remove ignores a key that
        // is not registered, so result is true even when no task matched; it stays false only if
        // Remove throws.
        if(!FileUtils.IsNullOrEmpty(name)) {
            result = false;
            try {
                TaskRegistry.Remove(name);
                result = true;
            }
            finally {
                context.SetOutput("result", FileUtils.BoolToString(result));
                context.PushItem("Stop Task", 
                        "Stop request " + name + ".");                                    
            }
        }
        else {
            throw new BusException("The url or name must be specified.");
        }
    }
}
}
