/*
 * Builds on StreamFooterBase: the constructor registers this stream as the inflater's source, and
 * FlushSafely calls FillInputBuffer but swallows any IOException.
 */
namespace App.Metadata
{
    internal sealed class TolerantBlockStream : StreamFooterBase
    {
        public TolerantBlockStream(ArchiveStream source, StreamingInflater inflater, int size, int checksum, bool flag)
            : base(source, inflater, size, checksum, flag)
        {
            inflater.SetSource(this);
        }
        public void FlushSafely()
        {
            try
            {
                FillInputBuffer();
            }
            catch (System.IO.IOException)
            {
            }
        }
    }
}
