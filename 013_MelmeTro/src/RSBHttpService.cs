/*
 * Declares access to the HTTP request, response and context as untyped objects.
 */
using System;

namespace MelmeTro {
public interface RSBHttpService {
  Object GetRequest();
  Object GetResponse();
  Object GetContext();
}
}
