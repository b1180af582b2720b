/*
 * Declares a formatter that writes a whole feed: a start from a meta item and parameters, then one
 * item at a time, then an end.
 */
using System;

namespace MelmeTro {
public interface GalveMexFormatter {
  String FeedStart(RSBItem metaItem, String[] param);
  String FormatItem(RSBItem item);
  String FeedEnd();
  String Info();
}
}
