/*
 * Declares a callback that is handed one RSBItem at a time.
 */
namespace MelmeTro {
public interface RSBCallback {
  void FireItem(RSBItem item);
}
}
