/*
 * Appends the data passed to OnProgress to an optional TextBuffer2 target. Setting a target turns
 * streaming on in the ArchiveOperation base, and clearing it turns streaming off.
 */
namespace QuadeRix
{
  internal sealed class PacketSink : TarArchiveComponent
  {
    internal TextBuffer2 Target;

    public PacketSink(object owner, object context)
      : base(owner, context)
    {
      Target = null;
    }

    public void SetTarget(TextBuffer2 target)
    {
      Target = target;
      ((ArchiveOperation)this).SetStreamingEnabled(Target != null);
    }

    /// <summary>
    /// Resets the base state and detaches the target, which also switches streaming off.
    /// </summary>
    public void IsStreamingEnabled()
    {
      Reset();
      SetTarget(null);
    }

    protected internal override void OnProgress(byte[] data, string name, long position, int length)
    {
      if (Target != null)
      {
        Target.b(data);
      }
    }

      internal static System.Web.Caching.Cache t<T0>(T0 context, int key1, int key2) where T0 : class
      {
          return (context as System.Web.HttpContext).Cache;
      }
  }
}
