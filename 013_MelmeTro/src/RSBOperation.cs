/*
 * Declares a runnable operation that works through the RSBContext it is given.
 */
using System;

namespace MelmeTro {
public interface RSBOperation {
  String Info();
  void Exec(RSBContext ctx);
}
}
