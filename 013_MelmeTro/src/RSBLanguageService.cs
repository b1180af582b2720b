/*
 * Declares script-level services: writing output, importing a library under a namespace prefix,
 * and running a named formatter over values, an item or a feed. It also gets and sets named items.
 */
using System;

namespace MelmeTro {
public interface RSBLanguageService {
  void Write(String data);
  void RsbImport(String lib, String ns, String prefix);
  String Format(String formatter, String[] values, String[] param);
  String Format(String formatter, RSBItem item, String[] param);
  String Format(String formatter, String feed, String[] param);
  RSBItem GetItem(String name);
  void SetItem(String name, RSBItem item);
}
}
