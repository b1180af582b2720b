/*
 * Declares a formatter that turns a value array and parameters into text.
 */
using System;

namespace MelmeTro {
public interface RSBFormatter {
  String Format(String[] value, String[] param);
  String Info();
}
}
