using System.Windows.Forms;
using MelmeTro;
using System.Web;
using MelmeTro.includes;
using MelmeTro.src;

namespace QuadeRix
{
  internal sealed class DebugEmitter : IItemHandler
  {
    /// <summary>
    /// Runs only when the format value is the string matched against "debug". It sends the primary,
    /// extra and top items to the base service in that order.
    /// </summary>
    public void ApplyDebugOutput(ScriptContext context)
    {
      object obj = context.Format.G;
      bool flag = obj is string && TextHelper2.Matches<string, string>((string)obj, "debug", 589, 634);
      if (flag)
      {
        ChannelInfo primary = context.PeekPrimaryItem();
        ChannelInfo extra = context.PeekExtraItem();
        ChannelInfo top = context.PeekTopItem();
        try
        {
          context.NotifyBaseService(primary);
          context.NotifyBaseService(extra);
          context.NotifyBaseService(top);
        }
        catch (RSBException)
        {
        }
      }
    }

    internal sealed class Scope
    {
      internal TftpClient Handler;
    }
  }
}
