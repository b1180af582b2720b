/*
 * Declares record I/O: receiving into a buffer, sending typed records with flags, writing whole
 * records, reporting errors, flushing, marking closed and closing.
 */
namespace SmtpOpsu
{
    internal interface RecordWriter
    {
        int Receive(byte[] buffer, int offset, int count);

        void Send(byte[] buffer, int offset, int count, int recordType, int flags);

        void WriteRecord(byte[] record);

        void OnError(SmtpException error);

        void Flush();

        void SetClosed(bool closed);

        void Close();
    }
}
