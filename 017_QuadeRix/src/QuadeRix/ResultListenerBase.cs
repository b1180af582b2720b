/*
 * Supplies empty virtual ILinkWriter callbacks, such as the sink DnsResolver forwards to, so
 * subclasses override only what they need.
 */
namespace QuadeRix;

internal abstract class ResultListenerBase : ILinkWriter
{
    public virtual void RecordReceived(int stageID, string message) { }

    public virtual void DetailReceived(int eventID, string message, int status, string description, bool cancel) { }

    protected ResultListenerBase()
    {
    }
}
