/*
 * Exposes the named-lock helper as an operation: the action input chooses between releasing and
 * acquiring, and the outcome is written to the result output as a formatted boolean.
 */
using System;
using System.Windows.Forms;
using MelmeTro;

namespace SFTPConnector10U
{
  public class LockerCommand
  {
    public string DescribeLocker()
    {
      object info = "<rsb:info desc='Get or release a specified locker.'><ns prefix='fa' name='http://www.vendor.example/ns?S3connectorOps/v1/'/><input name='name' desc='The locker name.' required='true'/><input name='action' desc='The action.' default='GET' values='GET,RELEASE' /><output name='result' desc='The result of action.'/></rsb:info>";
      return ((string)(info));
    }
    public void ExecuteLock(RSBContext context)
    {
      bool result = false;
      object name = context.GetInput("name");
      // Any exception is swallowed and leaves result false. The finally block still writes the
      // output and pushes the item, so each call yields one result row.
      try
      {
        // The action is upper-cased before comparison, so release in any case releases. Any other
        // value, including the default GET, tries to acquire.
        if (CodeLengthEncoder.AreStringsEqual<string, string>(StringHelper.ToUpperCase((string) context.GetInput("action")), "RELEASE", '\u0366', 850))
        {
          result = LockHelper.ReleaseLock(context, ((string)(name)));
        }
        else
        {
          result = LockHelper.AcquireLock(context, ((string)(name)));
        }
      }
      catch (Exception)
      {
      }
      finally
      {
        context.SetOutput("result", StringHelper.FormatBool(result));
        context.PushItem();
      }
    }
    internal sealed class LockRecord
    {
      internal int Retries;
      internal int Attempts;
      internal string Message;
      internal QuadeRix.StreamWrapper Request;
      internal QuadeRix.Hasher Response;
      internal LockRecord()
      {
      }
    }
    internal sealed class CryptoState
    {
      internal long Length;
      internal byte[] Buffer;
      internal uint[] Words;
      internal CryptoState()
      {
      }
    }
  }
}
