/*
 * Adapts a position seeker to the write-sink and extract-callback interfaces. A progress report
 * becomes a seek to the reported offset and origin. The overwrite, error and per-file callbacks
 * are empty, so their result, cancel and skip arrays come back exactly as the caller filled them.
 */
namespace ZipOpsc
{
    using System;
	
    internal sealed class ArchiveSink : IWriteSink, IExtractCallbacks
    {
        internal IPositionSeeker sink;
		
        public ArchiveSink(IPositionSeeker seeker) : base()
        {
            this.sink = seeker;
		
		}
        /// <summary>
        /// The data and entry name are ignored, and with no seeker the report is dropped without
        /// error.
        /// </summary>
        public void ReportProgress(byte[] data, string entryName, long offset, int origin)
        {
            bool hasSink = this.sink != null;
            if (hasSink)
            {
                this.sink.SeekTo(offset, origin);
            }
		
		}
        public void ConfirmOverwrite(string[] fileNames, bool[] result)
        {
		}
        public void ReportError(string message, int code, int index, string fileName, bool[] cancel)
        {
		}
        public void NotifyBeginFile(int index, bool[] skip)
        {
		}
        public void NotifyEndFile(int index)
        {
		}
        internal sealed class Counters
        {
            internal int position;
            internal int size;
            internal int mask;
		}
        internal static Type GetExceptionType<T0>(T0 exception, short key, char salt) where T0 : Exception
        {
            return exception.GetType();
		}
	}
}
