/*
 * Declares a callback that receives the result items of an event.
 */
namespace MelmeTro {
public interface RSBEventCallback {
  void OnComplete(RSBItem[] results);
}
}
