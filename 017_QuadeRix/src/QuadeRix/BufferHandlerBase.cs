/*
 * Gives IEventSink implementations a base with do-nothing handlers, so subclasses override only
 * the events they care about, plus a static helper that turns an int address into a pointer.
 */
namespace QuadeRix;

internal abstract class BufferHandlerBase : IEventSink
{
    /// <summary>
    /// Every handler here has an empty body, so events a subclass leaves alone are received and
    /// dropped.
    /// </summary>
    public virtual void OnAllocate(int id, string value)
    {
    }

    public virtual void OnNameChanged(string name, string value)
    {
    }

    public virtual void OnFieldsWritten(string name, string first, string second, string third)
    {
    }

    public virtual void OnValueSet(string name, string key, string value)
    {
    }

    public virtual void OnArraysUpdated(string name, string[] values, string label, bool[] flags)
    {
    }

    /// <summary>The pointer to an address that ResolveIndex gave, moved on by the callers.</summary>
    internal static System.IntPtr AllocateBuffer(int address, int key1, int key2)
    {
        // The result depends on address alone; for example, 4096 becomes a pointer with value
        // 4096.
        return new System.IntPtr(address);
    }
}
