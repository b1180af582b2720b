/*
 * Wraps one path in a FileInfo and answers questions about it (existence, size, full name) or acts
 * on it (delete, create directories), so callers never handle FileInfo directly. The constructor
 * builds the FileInfo once, and every instance method then branches on whether that worked,
 * treating a missing FileInfo as "nothing there" rather than throwing. IsReadOnly checks the full
 * name with StringHelpers.DirectoryExists, and Exists and TryDelete both rely on that check.
 * Failures inside TryDelete, Size and EnsureDirectory are caught and reported as false or 0.
 */
using System;
using System.IO;
namespace XmlOpsu {
    internal sealed class FileHandle {
        private FileInfo fileInfo;
        private FileNotFoundException notFoundException = null;
        private string filePath;
        internal FileHandle(string path) {
            filePath = path;
            // An empty path, or one the FileInfo constructor rejects, leaves fileInfo null, but
            // the raw string stays in filePath so FullPath can still return it.
            bool hasPath = !HmacSha1.StringsEqual(path, "", 794, 848);
            if (!hasPath) {
                fileInfo = null;
            } else {
                try {
                    fileInfo = new FileInfo(path);
                }
                catch (Exception) {
                    fileInfo = null;
                }
            }
            // The exception object is built here with the path in its message, even when the path
            // was valid.
            this.notFoundException = new FileNotFoundException(NoMoreElementsException.ConcatStrings("File ", path, " not found.", 164, 156));
        }

        internal string ReadText() {
            string result;
            // Without a FileInfo the result is the empty string; otherwise it is whatever
            // DigestHelper.GetFileName yields for it.
            bool hasInfo = !(fileInfo == null);
            if (!hasInfo) {
                result = "";
            } else {
                result = DigestHelper.GetFileName(fileInfo, 592, 534);
            }
            return result;
        }

        internal bool Exists() {
            bool result;
            bool hasInfo = !(fileInfo == null);
            if (!hasInfo) {
                result = false;
            } else {
                // FileInfo.Exists is false for a directory, so the IsReadOnly check on the full
                // name is what lets an existing directory count as existing.
                result = StreamAdapter2.PathExists(fileInfo, 70, 95) || this.IsReadOnly();
            }
            return result;
        }

        internal bool TryDelete() {
            bool deleted;
            try {
                // A path for which IsReadOnly is true goes to DirectoryCleaner.DeleteDirectory by
                // full name, and any other goes to StreamPositionHelper.DeleteFileInfo; any
                // exception, including one caused by a null fileInfo, becomes false.
                bool isFile = !this.IsReadOnly();
                if (!isFile) {
                    DirectoryCleaner.DeleteDirectory(HeaderParser.GetFullName(fileInfo, 229, 209), 251, 160);
                } else {
                    StreamPositionHelper.DeleteFileInfo(fileInfo, 414, 511);
                }
                deleted = true;
            }
            catch (Exception) {
                deleted = false;
            }
            return deleted;
        }

        internal long Size() {
            try {
                // Any exception from the size lookup yields 0, so 0 does not tell an empty file
                // from a missing or unreadable one.
                return PropertyTable.GetFileSize(fileInfo, 988, 940);
            }
            catch (Exception) {
                return 0;
            }
        }

        internal string FullPath() {
            string result;
            bool noInfo = fileInfo == null;
            if (!noInfo) {
                result = HeaderParser.GetFullName(fileInfo, 541, 553);
            } else {
                // With no FileInfo, the path exactly as given to the constructor is returned, not
                // normalized.
                result = filePath;
            }
            return result;
        }

        internal bool IsReadOnly() {
            bool result;
            bool hasInfo = !(fileInfo == null);
            if (!hasInfo) {
                result = false;
            } else {
                result = StringHelpers.DirectoryExists(HeaderParser.GetFullName(fileInfo, 299, 287), 995, 977);
            }
            return result;
        }

        internal bool EnsureDirectory() {
            string fullName;
            bool created;
            try {
                fullName = HeaderParser.GetFullName(fileInfo, 420, 400);
                // HasFileExtension gets keys 178 and 145, whose XOR is 35, so it answers with
                // Path.HasExtension. A full name with an extension, such as "out.xml", goes
                // through CryptoProvider.FormatPath to RandomAccessStream.EnsureDirectory; one
                // without, such as "logs", is itself created by Directory.CreateDirectory,
                // together with any missing parent directories.
                bool isDirectory = !StreamAdapter2.HasFileExtension(HeaderParser.GetFullName(fileInfo, 454, 498), 178, 145);
                if (!isDirectory) {
                    RandomAccessStream.EnsureDirectory(CryptoProvider.FormatPath(HeaderParser.GetFullName(fileInfo, 280, 300), 465, 437), 255, 224);
                } else {
                    Directory.CreateDirectory(Path.GetFullPath(HeaderParser.GetFullName(fileInfo, 647, 691)));
                }
                created = true;
            }
            catch (Exception) {
                created = false;
            }
            return created;
        }

        /// <summary>
        /// Opens a FileStream with the given mode, access and share; the caller owns the returned
        /// stream and must dispose it.
        /// </summary>
        internal static Stream OpenStream(string path, FileMode mode, FileAccess access, FileShare share) {
            Stream stream = new FileStream(path, mode, access, share);
            return stream;
        }

        /// <summary>
        /// Forwards to CertLib.GetExtensionOid; key1 and key2 are not used.
        /// </summary>
        internal static string GetExtensionOid(System.IntPtr extension, int key1, int key2) {
            return nsoftware.Sys.Internal.Public.CertLib.GetExtensionOid(extension);
        }
    }
}
