/*
 * Opens a file for writing as the base stream of a StreamWrapper2. Each shorter constructor chains
 * to the four-argument one, which by default truncates or creates the file and shares it with no
 * other opener.
 */
using System;
using System.IO;


namespace SmtpOpsu
{
    internal sealed class FileWriteStream : StreamWrapper2
    {
        internal FileWriteStream(FileEntry name) : this(name.GetParentPath(), false) { }

        internal FileWriteStream(string name) : this(name, false) { }

        internal FileWriteStream(string name, bool append) : this(name, append, FileShare.None) { }

        /// <summary>
        /// Any failure while opening becomes an IOException whose message comes from CryptoHelper,
        /// with the original exception kept as the inner exception.
        /// </summary>
        internal FileWriteStream(string name, bool append, FileShare share)
        {
            try
            {
                BaseStream = FileEntry.OpenStream(name,
                    append ? FileMode.Append : FileMode.Create,
                    FileAccess.Write,
                    share);
            }
            catch (Exception e)
            {
                throw new System.IO.IOException(CryptoHelper.GetExceptionMessage(e, 331, 300), e);
            }
        }
    }
}
