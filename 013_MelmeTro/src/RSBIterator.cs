/*
 * Declares an enumerable iterator over RSBItems. A producer feeds it through Push and finishes it
 * with End, optionally with an error. A consumer pulls items with HasNext, which can wait, and
 * Next. Queue size, overflow policy and timeout are settable.
 */
using System.Collections;
using System.Collections.Generic;

namespace MelmeTro {
 public interface RSBIterator : IEnumerable<RSBItem> {
  bool HasNext();
  bool HasNext(int waitTimeMS);
  RSBItem Next();
  RSBItem Current();
  void Push(RSBContext ctx);
  void End();
  void End(RSBException error);

  RSBItem GetStatus();
  bool IsFinished();
  int GetQueueSize();
  void SetQueueSize(int size);
  int GetOverflowPolicy();
  void SetOverflowPolicy(int overflowPolicy);
  int GetTimeout();
  void SetTimeout(int timeout);
}

}
