/*
 * Keeps a process-wide table of named locks held as string flags: a non-empty value marks a name
 * as taken, and an empty value or absent key marks it free. Every read and write of the table
 * happens inside lock (Locks).
 */
using System.Windows.Forms;
using MelmeTro;
using System.Collections;

namespace SFTPConnector10U
{
  internal sealed class LockHelper
  {

    /// <summary>
    /// Clears the flag unconditionally, so releasing a name that was never acquired still reports
    /// true.
    /// </summary>
    public static bool ReleaseLock(RSBContext context, string name)
    {
      lock (Locks)
      {
        Locks.ReplaceValue(((object)(name)), "");
      }
      bool released = true;
      return released;
    }

    public static bool AcquireLock(RSBContext context, string name)
    {
      bool acquired;
      lock (Locks)
      {
        if (DiffieHellmanKeySpec.HasEntry<System.Collections.Hashtable, object>(Locks, ((string) name), '\u02d4', 693) && !StringHelper.IsEmpty(ObjectStack.ConvertToStringOrNull<object>(Locks.GetValue(((string)(name))), 510, 'ǀ')))
        {
          acquired = false;
        }
        else
        {
          Locks.ReplaceValue(((object)(name)), "lock");
          acquired = true;
        }
      }
      return acquired;
    }
    private static PropertyTable Locks = new PropertyTable();
  }
}
