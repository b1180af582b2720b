using MelmeTro;

namespace EltaFen {
  /// <summary>
  /// Queued request to run a script. Any null data, meta or options are passed to the script as
  /// null instead of as an empty item.
  /// </summary>
  internal sealed class ScriptEvent {
    public FeedData data;
    public FeedData meta;
    public FeedData options;
    public RSBCallback callback;
    public string scriptName = "";

    public ScriptEvent(string name, FeedData data, RSBCallback callback, FeedData meta, FeedData options) {
      this.data = data;
      scriptName = name;
      this.callback = callback;
      this.meta = meta;
      this.options = options;
    }
  }
}
