/*
 * Gives an empty-bodied base for IPublicEventSink, so a subclass overrides only the handlers it
 * needs. Its handlers match EdiListener's parameter lists under different names, such as
 * OnInterchangeBegin for OnInterchangeStart.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable
namespace QuadeRix {
  abstract class EdiSink : IPublicEventSink {
    public virtual void OnInterchangeBegin(String tag, String name, int index, String path) {
    }

    public virtual void OnInterchangeClose(String tag, String name, String path) {
    }

    public virtual void OnBatchDone() {
    }

    public virtual void OnGroupBegin(String tag, String name, int index, String path) {
    }

    public virtual void OnSegmentFault(int code, String message) {
    }

    public virtual void OnTransactionBegin(String tag, String path) {
    }

    public virtual void OnGroupClose(String tag, String name, String value, String path) {
    }

    public virtual void OnTransactionClose(String tag, String name, String path) {
    }

    public virtual void OnSegmentBegin(String tag, String name, String path) {
    }

    public virtual void OnLoopBegin(String path) {
    }

    public virtual void OnSegmentClose(String tag, String name, String value, String path) {
    }

    public virtual void OnElementParsed(int code, String message, int index, String tag, String name, String value, String path, int position) {
    }

    protected EdiSink() {
    }

    /// <summary>
    /// Plain holder of three long offsets with no logic of its own; each field starts at zero.
    /// </summary>
    internal sealed class OffsetState {
      internal long Start;
      internal long End;
      internal long Current;
      internal OffsetState() {
        return;
      }
    }

    /// <summary>
    /// Auto layout leaves field order to the runtime, so this struct has no fixed layout for
    /// interop.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct SinkState {
      internal ChannelInfo Source;
      internal String Label;
      internal ObjectTable Owner;
    }
  }
}
