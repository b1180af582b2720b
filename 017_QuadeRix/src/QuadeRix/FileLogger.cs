/*
 * Appends timestamped UTF-8 entries to a log file that is opened lazily on the first WriteEntry.
 * The writer stays open across writes until Close; after that, a later WriteEntry opens it again.
 * The finalizer closes any writer still open. Every error is raised as an RSBException, prefixed
 * with the logger's name when one is set.
 */
using System;
using System.IO;
using MelmeTro;

namespace QuadeRix
{
    public class FileLogger
    {
        private string name = null;
        private string fileName = null;
        private ArchiveWriter2 writer = null;

        public FileLogger(string name, string fileName)
        {
            this.name = name;
            this.fileName = fileName;
        }

        /// <summary>
        /// Any error while closing here is ignored.
        /// </summary>
        ~FileLogger()
        {
            try
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void WriteEntry(string message)
        {
            EnsureOpen();
            // Each entry becomes "[timestamp] message" followed by FileUtils.ValueSeparator.
            // Flushing after every write keeps the file current between entries.
            message = string.Concat(new string[] { "[", FlexibleDateTime.Create().FormatWith("s"), "] ", message, FileUtils.ValueSeparator });
            try
            {
                writer.Write(FileUtils.GetUtf8Bytes(message));
                writer.Flush();
            }
            catch (IOException exception)
            {
                throw CreateException("Unable to write log file (" + FileUtils.ExceptionMessage(exception) + " ).");
            }
        }

        public void Close()
        {
            if (writer != null)
            {
                try
                {
                    writer.Close();
                }
                catch (IOException exception)
                {
                    throw CreateException("Close log file error (" + FileUtils.ExceptionMessage(exception) + " ).");
                }
                finally
                {
                    // Cleared even when Close throws, so the next WriteEntry opens a new writer
                    // instead of reusing the failed one.
                    writer = null;
                }
            }
        }

        private void EnsureOpen()
        {
            if (writer != null)
            {
                return;
            }

            // A null or empty file name fails on the first write rather than in the constructor.
            if (FileUtils.IsNullOrEmpty(fileName))
            {
                throw CreateException("Filename can't be can't be null or empty.");
            }

            // Makes sure the file's directory exists before opening, so a log in a new folder can
            // be created.
            FileUtils.EnsureDirectory(FileUtils.NormalizePath(fileName));
            try
            {
                writer = new ArchiveWriter2(fileName, true);
            }
            catch (FileNotFoundException)
            {
                throw CreateException("Unable to create logfile: " + fileName + ".");
            }
        }

        private RSBException CreateException(string message)
        {
            if (!FileUtils.IsNullOrEmpty(name))
            {
                message = "(" + name + ") " + message;
            }
            return new RSBException("FileLogger", message);
        }
    }
}
