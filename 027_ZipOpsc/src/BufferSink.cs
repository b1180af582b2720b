/*
 * Adapts an offset handler to the write-sink and extract-callback interfaces. Each progress report
 * becomes a position change at the reported offset and origin. The other callbacks are empty and
 * leave their arrays as passed. Two static helpers wrap Substring and Path.GetTempFileName.
 */
namespace ZipOpsc
{
    internal sealed class BufferSink : IWriteSink, IExtractCallbacks
    {
        internal IOffsetHandler sink;
		
        public BufferSink(IOffsetHandler handler) : base()
        {
            this.sink = handler;
		
		}
        public void ReportProgress(byte[] data, string entryName, long offset, int origin)
        {
            bool hasSink = this.sink != null;
            if (hasSink)
            {
                this.sink.SeekPosition(offset, origin);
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
        /// <summary>
        /// text must be a string at run time, or the cast throws InvalidCastException.
        /// </summary>
        internal static string ExtractSubstring<T0>(T0 text, int startIndex, int length, char key, short salt) where T0 : class
        {
            return ((string)(object)text).Substring(startIndex, length);
		}
        internal static string CreateTempFilePath(int key, char salt)
        {
            return System.IO.Path.GetTempFileName();
		}
	}
}
