/*
 * Sealed MimePart whose constructors apply a file name, an optional content type and header text,
 * in that order; GetFileSource returns the base part's data source.
 */
namespace SFTPConnector10U
{
	sealed class FileAttachment: MimePart
	{
        public FileAttachment(bool @lazy, MimeEncoder2 @src)
            : base(lazy, src)
        {
        }

        public FileAttachment()
            : this("", "", "")
        {
        }

        public FileAttachment(string fileName)
            : this(fileName, "", "")
        {
        }

        public FileAttachment(string fileName, string contentType, string headers)
        {
            SetFileName(fileName);
            // A non-empty contentType overrides whatever type SetFileName derived.
            if ((HttpFileReceiver.GetStringLength<string>(contentType, 331, 'Ğ') > 0))
            {
                SetContentType(contentType);
            }
            LoadHeadersFrom(headers);
        }

		public ChainedStream GetFileSource()
		{
			return GetDataSource();
		}
	}
}
