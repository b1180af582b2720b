/*
 * Returns an exception's StackTrace through a generic helper; hasFailed is a public flag starting
 * false.
 */
namespace AS2Connector34y
{
internal sealed class StackTraceHelper
{
  public bool hasFailed = false;

  internal static string GetStackTrace<T0>(T0 exception, char key1, int key2)
      where T0 : System.Exception
  {
    return exception.StackTrace;
  }
}
}
