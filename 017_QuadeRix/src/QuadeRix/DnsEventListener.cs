/*
 * Gives each IPageSink report callback an empty virtual body, so a subclass overrides only the
 * reports it needs and the rest are ignored.
 */
namespace QuadeRix;

internal abstract class DnsEventListener : IPageSink
{
    public virtual void ReportError(string SrcRecord, int SrcOffset, string Description)
    {
    }

    public virtual void ReportState(int RowsAffected)
    {
    }

    public virtual void ReportMessage(int eventID, string message)
    {
    }

    public virtual void ReportWarning(int stageID, string message)
    {
    }

    public virtual void ReportCode(int RowsDeleted)
    {
    }

    public virtual void ReportProgress(int eventID, long bytesTransferred, int bytesLastTransfer)
    {
    }

    /// <summary>
    /// Protected, so only subclasses can create an instance.
    /// </summary>
    protected DnsEventListener()
    {
    }
}
