/*
 * Opens a file for writing through constructors that default to truncating and exclusive sharing,
 * keeping the stream in the inherited fsInput; any failure to open becomes an IOException with a
 * localized message.
 */
using System;
using System.IO;

namespace shared30q
{
    internal sealed class WebUserInputReaderFile : WebUserInputReader
    {
        internal WebUserInputReaderFile(FilePerformance fi) : this(fi.GetFullName(), false) { }
        internal WebUserInputReaderFile(FilePerformance fi, bool appendOutputIfFileExists) : this(fi.GetPath(), appendOutputIfFileExists) { }
        internal WebUserInputReaderFile(string path) : this(path, appendOutputIfFileExists: false) { }
        internal WebUserInputReaderFile(string path, bool appendOutputIfFileExists) : this(path, appendOutputIfFileExists, FileShare.None) { }
        /// <summary>
        /// FileMode.Create truncates an existing file, while FileMode.Append creates the file if it
        /// is absent.
        /// </summary>
        internal WebUserInputReaderFile(string path, bool appendOutputIfFileExists, FileShare fileShare)
        {
            try
            {
                fsInput = FilePerformance.stFileOpen(path, appendOutputIfFileExists ? FileMode.Append : FileMode.Create, FileAccess.Write, fileShare);
            }
            catch (Exception e)
            {
                // The original exception is appended as text and also kept as InnerException.
                throw new IOException(Engine.Strings("IDS_CLOSE_APP_OR_SERVER") + e, e);
            }
        }

        internal static void SetDetails<TException, TDetails>(TException exception, TDetails details, char key, char check)
            where TException : MelmeTro.RSBException
            where TDetails : class
        {
            // Details apply only when check XOR key equals 52; otherwise nothing happens.
            if ((check ^ key) - 52 == 0)
            {
                // This cast compiles for any class type, but it throws at run time unless details
                // is a string or null.
                exception.SetDetails((string)(object)details);
            }
        }
    }
}
