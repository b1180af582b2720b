/*
 * Holds one queued event: the resolved script path, the event name (checked against "log"), the
 * payload given to the script, and an optional callback that receives the result.
 */
using MelmeTro;

namespace App.Archiving
{
  internal sealed class PendingEvent
  {

    public PendingEvent(string filePath, string eventName, AttributeCollection payload, ISink callback)
    {
      this.FilePath = filePath;
      Payload = payload;
      this.EventName = eventName;
      this.Callback = callback;

    }
    public string FilePath;
    public AttributeCollection Payload;
    public string EventName = "";
    public ISink Callback;
  }
}
