namespace QuadeRix;

internal abstract class ProgressEventsBase : IRequestSink
{
  public virtual void OnNumericEvent(int code, string text)
  {
  }

  protected ProgressEventsBase()
  {
  }
}
