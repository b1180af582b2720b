/*
 * Declares a formatter that turns a whole item and parameters into text.
 */
using System;

namespace MelmeTro {
public interface RSBItemFormatter {
  String FormatItem(RSBItem item, String[] param);
  String Info();
}
}
