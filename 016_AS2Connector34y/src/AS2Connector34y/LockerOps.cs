/*
 * Provides named in-process locks that a script can take or free by name. LockerCommand reads the
 * name and action and reports the result as a boolean. LockManager keeps every lock in one static
 * table shared by all callers in the process.
 */
using System;

using MelmeTro;

using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Web;
using System.Windows.Forms;

namespace AS2Connector34y
{
  public class LockerCommand
  {
    #region LockOperation
    public string GetHelpInfo()
    {
      string ret = @"<rsb:info desc='Get or release a specified locker.'>
      <ns prefix='fa' name='http://www.rssbus.com/ns?S3connectorOps/v1/'/>
      <input name='name' desc='The locker name.' required='true'/>
      <input name='action' desc='The action.' default='GET' values='GET,RELEASE' />
      <output name='result' desc='The result of action.'/>
      </rsb:info>";
      return ret;
    }

    /// <summary>
    /// Any exception from the lock calls is swallowed, leaving the result false; the finally block
    /// always writes the result and pushes one item.
    /// </summary>
    public void ExecuteLocker(RSBContext context)
    {
      bool blnRet = false;
      string name = context.GetInput("name");
      try
      {
        // A missing action is treated as the default, GET.
        if (String.Equals((context.GetInput("action") ?? "GET").ToUpper(), "RELEASE"))
        {
          blnRet = LockManager.ReleaseLock(context, name);
        }
        else
        {
          blnRet = LockManager.AcquireLock(context, name);
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        context.SetOutput("result", FileHelper.BoolToString(blnRet));
        context.PushItem();
      }
    }
    #endregion
  }

  internal sealed class LockManager
  {
    /// <summary>
    /// Maps each lock name to "lock" when held or to a blank value when free, and also serves as
    /// the monitor for the lock statements.
    /// </summary>
    private static ObjectHashtable Lockers = new ObjectHashtable();

    /// <summary>
    /// Marks the name free by storing a blank value instead of removing it, which AcquireLock
    /// treats as unlocked. It always returns true.
    /// </summary>
    public static bool ReleaseLock(RSBContext context, string name)
    {
      lock (LockManager.Lockers)
      {
        LockManager.Lockers.SetValue(name, "");
      }
      bool ret = true;
      return ret;
    }

    public static bool AcquireLock(RSBContext context, string name)
    {
      bool ret = false;
      // A name can be taken when it is absent or its value is blank; the check and the set are
      // done as one step.
      lock (LockManager.Lockers)
      {
        if (!(LockManager.Lockers.ContainsKey(name) && !FileHelper.IsBlank(Convert.ToString(LockManager.Lockers.GetValue(name)))))
        {
          LockManager.Lockers.SetValue(name, "lock");
          ret = true;
        }
        else
        {
          ret = false;
        }
      }
      return ret;
    }
  }
}
