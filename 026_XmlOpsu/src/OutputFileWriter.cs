using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace XmlOpsu
{
    /// <summary>
    /// Write-only file stream that keeps its opened handle in the inherited BaseStream. The shorter
    /// constructors forward here with defaults.
    /// </summary>
    internal sealed class OutputFileWriter : StreamWrapper2
    {
        internal OutputFileWriter(string path) : this(path, false)
        {
        }

        /// <summary>
        /// Defaults to FileShare.None, so no other handle can open the file while this one holds
        /// it.
        /// </summary>
        internal OutputFileWriter(string path, bool append) : this(path, append, FileShare.None)
        {
        }

        internal OutputFileWriter(string path, bool append, FileShare share)
        {
            try
            {
                // FileMode.Append keeps the existing bytes and writes at the end. FileMode.Create
                // truncates an existing file or creates a new one.
                BaseStream = FileHandle.OpenStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write, share);
            }
            catch (Exception ex)
            {
                // Any failure while opening is rethrown as an IOException, with the original
                // exception kept as InnerException.
                throw new IOException(HttpConnection2.GetErrorMessage(ex, 627, 549), ex);
            }
        }

        internal static object ReadRegistryValue(RegistryKey key, string name, object defaultValue, int key1, int key2)
        {
            // Returns defaultValue when name is absent from key.
            return key.GetValue(name, defaultValue);
        }

        internal static bool IsDigitChar(char value, int key1, int key2)
        {
            return char.IsDigit(value);
        }

        internal static bool IsMessageLoopRunning(int key1, int key2)
        {
            // True only while a Windows Forms message loop runs on the calling thread.
            return Application.MessageLoop;
        }

        internal static bool IsExtensionCritical(IntPtr extension, int key1, int key2)
        {
            return nsoftware.Sys.Internal.Public.CertLib.GetExtensionCritical(extension);
        }
    }
}
