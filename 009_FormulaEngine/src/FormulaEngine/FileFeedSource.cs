/*
 * Reads a feed file through the context's file service, collects its bytes into memory, converts
 * them to a string and passes it to a FeedParser bound to the context. Parser errors and I/O
 * errors are both rethrown as RSBException, and the stream is closed in every case. Only ReadFile
 * does work. GetInfo always throws.
 */
using MelmeTro;

namespace FormulaEngine
{
    class FileFeedSource : OperationSpec
    {
        string fileName = "";
        FeedParser parser = null;
        string basePath = "";

        /// <summary>
        /// The path read is basePath followed by fileName. fileName defaults to the empty string,
        /// so the base path alone can be the whole path.
        /// </summary>
        public FileFeedSource(string basePath)
        {
            this.basePath = basePath;
        }
        public FileFeedSource(string basePath, bool isCache)
        {
            this.basePath = basePath;
        }
        public void SetFileName(string fileName)
        {
            this.fileName = fileName;
        }
        public void ReadFile(FeedContext context, bool flag)
        {
            string path = this.basePath + this.fileName;
            StreamWrapper3 stream = null;
            byte[] buffer;
            int count;
            string target;
            RSBFileService fileService;
            string text;
            try
            {

                buffer = new byte[2048];
                count = 0;
                target = path;
                fileService = (RSBFileService)context.CreateHandler(ConfigKeys.FileService);
                stream = (StreamWrapper3)fileService.Open(target, "r", false);
                parser = new FeedParser(context);
                System.IO.MemoryStream content = new System.IO.MemoryStream();
                // Reads 2048-byte chunks until Read returns -1, so files of any length are
                // collected into one array before conversion.
                while ((count = stream.Read(buffer)) != -1)
                {
                    content.Write(buffer, 0, count);
                }
                byte[] allBytes = content.ToArray();
                text = TextConverter.BytesToStringRange(allBytes, 0, allBytes.Length);
                parser.ParseFeed(text);
                // A parser error code is turned into an RSBException with the parser's own code
                // and message.
                if (parser.GetErrorCode() != null)
                {
                    throw new RSBException(parser.GetErrorCode(), parser.GetErrorMessage());
                }
            }
            catch (System.IO.IOException ioError)
            {
                throw new RSBException("rsb:call", "The feed file " + path + " could not be read because of the following error. " + CodedException.GetExceptionMessage(ioError));
            }
            finally
            {
                try
                {
                    if (stream != null)
                    {
                        stream.Close();
                    }
                }
                catch (System.IO.IOException) { }
            }
        }
        public OperationInfo GetInfo(FeedContext context)
        {
            throw new RSBException("info_not_available", "Info is not available for file calls.");
        }
    }
}
