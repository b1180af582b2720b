/*
 * Provides a do-nothing IEventDispatchSink in which every handler is an empty virtual method. A
 * subclass overrides only the events it needs and can then be given to EdiConnection as its
 * listener. The static helpers each wrap a single library call.
 */
using System;
using System.IO;
using System.Reflection;
#pragma warning disable
namespace QuadeRix {
  abstract class EdiListener : IEventDispatchSink {
    public virtual void OnInterchangeStart(String tag, String name, int index, String path) {
    }

    public virtual void OnInterchangeEnd(String tag, String name, String path) {
    }

    public virtual void OnBatchComplete() {
    }

    public virtual void OnGroupStart(String tag, String name, int index, String path) {
    }

    public virtual void OnSegmentError(int code, String message) {
    }

    public virtual void OnTransactionStart(String tag, String path) {
    }

    public virtual void OnGroupEnd(String tag, String name, String value, String path) {
    }

    public virtual void OnTransactionEnd(String tag, String name, String path) {
    }

    public virtual void OnSegmentStart(String tag, String name, String path) {
    }

    public virtual void OnLoopStart(String path) {
    }

    public virtual void OnSegmentEnd(String tag, String name, String value, String path) {
    }

    public virtual void OnElementRead(int code, String message, int index, String tag, String name, String value, String path, int position) {
    }

    protected EdiListener() {
      return;
    }

    /// <summary>
    /// The key and check arguments of all three helpers are ignored. TryParseByte casts text to
    /// string, so a non-string argument throws InvalidCastException, while null only makes
    /// byte.TryParse return false.
    /// </summary>
    internal static String ReadMemberName<T0>(T0 member, int key, char check) where T0 : MemberInfo {
      return member.Name;
    }

    internal static String ReadTextToEnd<T0>(T0 reader, short key, int check) where T0 : TextReader {
      return reader.ReadToEnd();
    }

    internal static bool TryParseByte<T0>(T0 text, ref byte value, int key, short check) where T0 : class {
      return byte.TryParse((string)(object)text, out value);
    }
  }
}
