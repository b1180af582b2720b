/*
 * Wraps a file-system path as a FileInfo and exposes checks and operations on it. Most methods
 * catch errors and report success as a bool or a default value. Directories are detected through
 * the path, since FileInfo only describes files. Modification times cross the boundary as
 * Unix-epoch milliseconds through DateTimeConverter. Static helpers build entries for generated
 * file names, either from BufferSink or inside a given directory.
 */
using FenreNix;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Path = global::System.IO.Path;

namespace ZipOpsc
{
    internal sealed class FileEntry
    {
        private FileNotFoundException notFoundError = null;
        private FileInfo file;

        /// <summary>
        /// An empty path, or one that FileInfo rejects, leaves file null. The not-found exception
        /// is built either way and thrown later by GetFullName.
        /// </summary>
        internal FileEntry(string path)
        {
            bool flag = !path.Equals("");
            if (flag)
            {
                try
                {
                    file = new FileInfo(path);
                }
                catch (Exception)
                {
                    file = null;
                }
            }
            else
            {
                file = null;
            }
            notFoundError = new FileNotFoundException("File " + path + " not found.");
        }

        internal bool Exists()
        {
            bool result;
            if (file == null)
            {
                result = false;
            }
            else
            {
                // FileInfo.Exists is false for a directory, so the directory check lets an
                // existing folder count too.
                result = (file.Exists || IsDirectory());
            }
            return result;
        }

        /// <summary>
        /// A directory is removed only when empty, since recursive is false. Any failure, including
        /// a null file, yields false.
        /// </summary>
        internal bool TryRemove()
        {
            bool result;
            try
            {
                bool flag = IsDirectory();
                if (flag)
                {
                    new DirectoryInfo(file.FullName).Delete(false);
                }
                else
                {
                    file.Delete();
                }
                result = true;
            }
            catch (Exception)
            {
                result = false;
            }
            return result;
        }

        [SpecialName]
        internal long GetSize()
        {
            long result;
            try
            {
                result = file.Length;
            }
            catch (Exception)
            {
                result = 0L;
            }
            return result;
        }

        /// <summary>
        /// Reads the local last-write time and converts it to milliseconds since the Unix epoch.
        /// </summary>
        internal long GetModifiedTime()
        {
            return DateTimeConverter.ToUnixMilliseconds(file.LastWriteTime.Ticks);
        }

        /// <summary>
        /// Converts epoch milliseconds back to local ticks before setting the time. Only
        /// IOException is turned into false; other exceptions propagate.
        /// </summary>
        internal bool TrySetModifiedTime(long millisecondsSince1970)
        {
            bool result;
            try
            {
                bool flag = IsDirectory();
                if (flag)
                {
                    new DirectoryInfo(file.FullName).LastWriteTime = new DateTime(DateTimeConverter.FromUnixMilliseconds(millisecondsSince1970));
                }
                else
                {
                    file.LastWriteTime = new DateTime(DateTimeConverter.FromUnixMilliseconds(millisecondsSince1970));
                }
                result = true;
            }
            catch (IOException)
            {
                result = false;
            }
            return result;
        }

        private static string GetTemporaryPath()
        {
            return BufferSink.CreateTempFilePath(165, 'Þ');
        }

        /// <summary>
        /// Returns an entry for the path produced by GetTemporaryPath.
        /// </summary>
        internal static FileEntry CreateDefault(string prefix, string suffix)
        {
            return new FileEntry(GetTemporaryPath());
        }

        /// <summary>
        /// Appends a separator unless the directory is the root separator itself, so "/" plus a
        /// name gives "/name" rather than "//name". It then adds a name from GetDefaultFileName.
        /// </summary>
        internal static FileEntry CombineWith(string prefix, string suffix, FileEntry directory)
        {
            string path = directory.GetFullName();
            bool isSeparator = path.Equals(new string(Path.DirectorySeparatorChar, 1));
            if (!isSeparator)
            {
                path = path + Path.DirectorySeparatorChar;
            }
            path = path + GetDefaultFileName();
            return new FileEntry(path);
        }

        private static string GetDefaultFileName()
        {
            return SymmetricAlgorithmBase.GenerateRandomName(461, 435) as string;
        }

        /// <summary>
        /// Throws the not-found exception prepared in the constructor when no FileInfo could be
        /// made.
        /// </summary>
        internal string GetFullName()
        {
            bool flag = file == null;
            if (flag)
            {
                throw notFoundError;
            }
            return file.FullName;
        }

        internal bool IsDirectory()
        {
            bool result;
            if (file == null)
            {
                result = false;
            }
            else
            {
                result = Directory.Exists(file.FullName);
            }
            return result;
        }

        /// <summary>
        /// Creates the directory, choosing by a test on the full name between the path from
        /// ZipOutputStream.GetDirectoryPath and the full path itself. Any exception, including one
        /// from a null file, yields false.
        /// </summary>
        internal bool TryCreateDirectory()
        {
            bool result;
            try
            {
                bool flag = ZipReader.a<string>(file.FullName, 691, 640);
                if (flag)
                {
                    Directory.CreateDirectory(ZipOutputStream.GetDirectoryPath<string>(file.FullName, 'ĳ', 'ń'));
                }
                else
                {
                    Directory.CreateDirectory(Path.GetFullPath(file.FullName));
                }
            }
            catch (Exception)
            {
                result = false;
                return result;
            }
            result = true;
            return result;
        }

        [SpecialName]
        internal static char GetSeparatorChar()
        {
            return Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Opens a FileStream with exactly the mode, access and share flags given. The caller owns
        /// the stream and must dispose it.
        /// </summary>
        internal static Stream OpenStream(string p0, FileMode p1, FileAccess p2, FileShare p3)
        {
            return new FileStream(p0, p1, p2, p3);
        }

        /// <summary>
        /// Resets the hash algorithm's internal state through HashAlgorithm.Initialize.
        /// </summary>
        internal static void ResetHash<T>(T p0, char p1, short p2) where T : HashAlgorithm
        {
            p0.Initialize();
        }
    }
}
