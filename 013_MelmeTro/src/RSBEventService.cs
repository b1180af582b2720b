/*
 * Declares event firing, either asynchronously with a completion callback or synchronously
 * returning the results.
 */
using System;

namespace MelmeTro {
public interface RSBEventService {
  void FireEventAsync(String eventName, RSBItem item, RSBEventCallback callback);
  RSBItem[] FireEventSync(String eventName, RSBItem item);
}
}
