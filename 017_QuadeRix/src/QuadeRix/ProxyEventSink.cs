/*
 * Supplies empty virtual bodies for every callback it declares, so a subclass overrides only the
 * events it handles. The constructor is protected and the class is abstract, so it serves only as
 * a base type. It also nests WorkState, a field-only holder with no behaviour of its own.
 */
using System;

namespace QuadeRix {
    internal abstract class ProxyEventSink : IKeySink {
    
public virtual void OnRecordReceived(int b, string c) {}
public virtual void OnHeaderReceived(string b, int c, string d) {}
public virtual void OnResponseReceived(int b, string c) {}
public virtual void OnCountChanged(int b) {}
public virtual void OnErrorReceived(int b, string c) {}
public virtual void OnNameChanged(string b, string c) {}
public virtual void OnFlagsChanged(string b, bool[] c) {}
public virtual void OnSessionChanged(string b, string c, string d, string f, string i, bool j) {}
public virtual void OnTimeoutChanged(int b) {}
public virtual void OnMessageReceived(string b, int c, string d) {}
public virtual void OnProgressChanged(int b, long c, int d) {}
protected ProxyEventSink() {}

/// <summary>
/// Holds only fields and an empty constructor, so a new instance starts with null references, zero
/// ItemCount and Index, and IsCanceled false.
/// </summary>
internal sealed class WorkState
{
internal System.Collections.ArrayList Pending;

internal int ItemCount;


internal int Index;


internal AdapterEntry Buffer;


internal ElementList Task;


internal System.Threading.WaitCallback Callback;


internal bool IsCanceled;

internal WorkState()
{
}
}
}
}
