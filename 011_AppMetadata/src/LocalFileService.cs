/*
 * Carries out file-service calls on the local file system. Every public operation first maps its
 * path through ResolvePath, which reduces an absolute URI to its local path and resolves the
 * result against the request context with WebUtils.ResolvePath. The work itself goes through
 * FileEntry2 or System.IO. A false result from FileEntry2 becomes an RSBException, while System.IO
 * calls such as File.Open and File.Copy let their own exceptions through.
 */
namespace App.Metadata
{
    using System;
    using System.IO;
    using MelmeTro;

    internal sealed class LocalFileService : ExpressionEvaluator, RSBFileService
    {
        /// <summary>
        /// Request context that ResolvePath passes to WebUtils.ResolvePath.
        /// </summary>
        internal RequestContext Host;

        public LocalFileService(RequestContext host)
        {
            Host = host;
        }

        /// <summary>
        /// Builds the open arguments from letters in mode. r adds read access and lets others read,
        /// w adds write access and creates the file if needed, + switches to append, and f creates
        /// the parent directory first. "rw" opens or creates the file with read and write access
        /// and shared reading, while "w" alone opens it exclusively.
        /// </summary>
        private System.IO.Stream OpenStream(string path, string mode, bool truncate)
        {
            System.IO.FileAccess access = (System.IO.FileAccess)0;
            System.IO.FileShare share = System.IO.FileShare.None;
            System.IO.FileMode fileMode = System.IO.FileMode.Open;

            bool flag = mode.IndexOf('r') >= 0;
            if (flag == true)
            {
                access |= System.IO.FileAccess.Read;
                share |= System.IO.FileShare.Read;
            }

            flag = mode.IndexOf('w') >= 0;
            if (flag == true)
            {
                access |= System.IO.FileAccess.Write;
                fileMode = FileMode.OpenOrCreate;
            }

            // Append overrides the mode set by w. File.Open accepts Append only with write-only
            // access, so "r+" or "rw+" throw an ArgumentException.
            flag = mode.IndexOf('+') >= 0;
            if (flag == true)
            {
                fileMode = FileMode.Append;
            }

            // Creating the directory before File.Open lets "wf" write into a folder that does not
            // exist yet; CreateDir throws if the folder cannot be created.
            flag = mode.IndexOf('f') >= 0;
            if (flag == true)
            {
                string directory = new FileEntry2(ResolvePath(path)).GetDirectoryName();
                CreateDir(directory);
            }

            System.IO.Stream stream = System.IO.File.Open(ResolvePath(path), fileMode, access, share);
            // Truncation applies only with w, so a read-only open keeps the file's content
            // whatever truncate says.
            flag = truncate == true && mode.IndexOf('w') >= 0;
            if (flag == true)
            {
                stream.SetLength(0);
            }

            return stream;
        }

        /// <summary>
        /// Move and RenameFile both go through FileEntry2.MoveTo and turn a false result into the
        /// same RSBException.
        /// </summary>
        public void Move(string source, string target)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(source));

            bool failed = entry.MoveTo(new FileEntry2(ResolvePath(target))) == false;
            if (failed == true)
            {
                throw new RSBException("file:FileService", "The specified file could not be moved.");
            }
        }

        /// <summary>
        /// Delete and RemoveFile behave alike: a false result from FileEntry2.Delete becomes an
        /// RSBException.
        /// </summary>
        public void Delete(string path)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool failed = entry.Delete() == false;
            if (failed == true)
            {
                throw new RSBException("file:FileService", "The specified file could not be deleted.");
            }
        }

        /// <summary>
        /// A false result from FileEntry2.EnsureDirectory becomes an RSBException, which also ends
        /// OpenStream and EnsureDirectory when they call this method.
        /// </summary>
        public void CreateDir(string path)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool failed = entry.EnsureDirectory() == false;
            if (failed == true)
            {
                throw new RSBException("file:FileService", "The specified directory could not be created.");
            }
        }

        public string GetFileName(string path)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            string fileName = entry.GetFileName();
            return fileName;
        }

        /// <summary>
        /// A missing file raises an RSBException rather than returning a sentinel value.
        /// </summary>
        public long GetLastModified(string path)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool missing = entry.Exists() == false;
            if (missing == true)
            {
                throw new RSBException("file:FileService", "The specified file does not exist.");
            }

            long modified = entry.GetLastModifiedMilliseconds();
            return modified;
        }

        /// <summary>
        /// Overwrites only when options contain the file marker. A directory target receives a file
        /// with the source's name. Like the other methods, these paths are resolved first.
        /// </summary>
        public void CopyFile(string source, string target, string options)
        {
            bool overwrite = true;

            bool flag = options.IndexOf(IoConstants.FileMarker) >= 0;
            if (flag == false)
            {
                overwrite = false;
            }

            source = ResolvePath(source);
            target = ResolvePath(target);

            flag = System.IO.Directory.Exists(target);
            if (flag == true)
            {
                target = System.IO.Path.Combine(target, System.IO.Path.GetFileName(source));
            }

            // File.Copy throws an IOException when the target exists and overwrite is false.
            System.IO.File.Copy(source, target, overwrite);
        }

        /// <summary>
        /// Only strings that parse as absolute URIs are rewritten, to their Uri.LocalPath. Plain
        /// names go straight to WebUtils.ResolvePath, and if UriInfo cannot read the URI the
        /// original string is kept.
        /// </summary>
        public string ResolvePath(string path)
        {
            string localPath = path;
            bool isUri = true;

            Uri uri = null;
            isUri = Uri.TryCreate(path, UriKind.Absolute, out uri);

            if (isUri == true)
            {
                try
                {
                    UriInfo info = new UriInfo(path);
                    localPath = info.GetLocalPath();
                }
                catch (System.Exception )
                {
                }
            }

            string resolved = WebUtils.ResolvePath(Host, localPath);
            return resolved;
        }

        public System.IO.Stream Open(string path, string mode, bool truncate)
        {
            System.IO.Stream stream = OpenStream(path, mode, truncate);
            return stream;
        }

        public System.IO.Stream OpenWrite(string path, string mode, bool truncate)
        {
            System.IO.Stream stream = OpenStream(path, mode, truncate);
            return stream;
        }

        public void RenameFile(string source, string target, string options)
        {
            FileEntry2 sourceEntry = new FileEntry2(ResolvePath(source));
            FileEntry2 targetEntry = new FileEntry2(ResolvePath(target));

            bool failed = sourceEntry.MoveTo(targetEntry) == false;
            if (failed == true)
            {
                throw new RSBException("file:FileService", "The specified file could not be moved.");
            }
        }

        public void RemoveFile(string path, string options)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool failed = entry.Delete() == false;
            if (failed == true)
            {
                throw new RSBException("file:FileService", "The specified file could not be deleted.");
            }
        }

        /// <summary>
        /// Returns at once for an existing directory. Otherwise it creates the directory only when
        /// the parent exists or options contain the file marker, and when GetDirectoryName gives
        /// null only the marker allows it. For example, a/b/c with a/b absent and no marker throws
        /// fileService: createDir with the unresolved path in the message.
        /// </summary>
        public void EnsureDirectory(string path, string options)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool exists = entry.IsDirectory() == true;
            if (exists == true)
            {
                return;
            }

            string parent = entry.GetDirectoryName();

            exists = false;
            if (parent != null)
            {
                exists = new FileEntry2(parent).Exists();
            }

            bool force = (options.IndexOf(IoConstants.FileMarker) > -1);

            exists = exists || force;
            if (exists == false)
            {
                string message = "The specified directory \""
                           + path
                           + "\" could not be created.";
                throw new RSBException(
                        "fileService: createDir",
                        message);
            }

            CreateDir(path);
        }

        /// <summary>
        /// type selects the names: "file" and "dir" apply the wildcard pattern, "all" or "" list
        /// every name without it, and any other value returns null. Each entry then gets its full
        /// path, timestamps in the sortable "s" format (yyyy-MM-ddTHH:mm:ss), an attribute summary
        /// and a Kind from IoConstants.
        /// </summary>
        public FileEntry[] ListEntries(string path, string pattern, string type)
        {
            FileEntry2 directory = new FileEntry2(ResolvePath(path));
            string[] names = null;

            bool flag = type.Equals("file");
            if (flag == true)
            {
                names = directory.ListEntryNamesFiltered(new FileFilter(pattern));
            }
            else
            {
                flag = type.Equals("dir");
                if (flag == true) 
                {
                    names = directory.ListEntryNamesFiltered(new DirectoryFilter(pattern));
                }
                else
                {
                    flag = type.Equals("all") || type.Equals("");
                    if (flag == true)
                    {
                        names = directory.ListEntryNames();
                    }
                }
            }

            flag = names == null;
            if (flag == true)
            {
                return null;
            }

            FileEntry[] entries = new FileEntry[names.Length];
            
            for (int index = 0; index < names.Length; index++)
            {
                entries[index] = new FileEntry();
                entries[index].Name = names[index];

                FileEntry2 entry = new FileEntry2(ResolvePath(path), names[index]);
                
                entries[index].Path = entry.GetFullPath();
                entries[index].Size = entry.GetLastModifiedMilliseconds();

                FileInfo info = new System.IO.FileInfo(entries[index].Path);
                entries[index].Created = info.CreationTime.ToString("s");
                entries[index].Accessed = info.LastAccessTime.ToString("s");
                entries[index].Modified = info.LastWriteTime.ToString("s");

                FileAttributes attributes = info.Attributes;
                bool isReadOnly = (attributes & FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
                bool isHidden = (attributes & FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                bool isArchive = (attributes & FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                bool isSystem = (attributes & FileAttributes.System) == System.IO.FileAttributes.System;
                
                // Booleans print as True or False, for example "IsReadOnly:False IsHidden:False
                // IsArchive:True IsSystem:False".
                entries[index].Attributes = "IsReadOnly:" + isReadOnly + " IsHidden:" + isHidden + " IsArchive:" + isArchive + " IsSystem:" + isSystem;

                flag = entry.IsFile();
                if (flag == true)
                {
                    entries[index].Kind = IoConstants.FileType;
                    entries[index].ItemCount = entry.GetSize();
                }
                else
                {
                    flag = entry.IsDirectory();
                    if (flag == true)
                    {
                        entries[index].Kind = IoConstants.DirectoryType;
                    }
                    else
                    {
                        entries[index].Kind = IoConstants.UnknownType;
                    }
                }
            }

            return entries;
        }

        public bool FileExists(string path, string options)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool exists = entry.Exists();
            return exists;
        }

        /// <summary>
        /// Returns "file" or "dir", and "unknown" for any path that is neither.
        /// </summary>
        public string GetEntryType(string path, string options)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool flag = entry.IsFile() == true;
            if (flag == true)
            {
                return "file";
            }

            flag = entry.IsDirectory() == true;
            if (flag == true)
            {
                return "dir";
            }

            return "unknown";
        }

        /// <summary>
        /// Only a file is replaced by the full path of its directory. A directory or a missing path
        /// is returned exactly as given, unresolved.
        /// </summary>
        public string GetParentPath(string path)
        {
            FileEntry2 entry = new FileEntry2(ResolvePath(path));

            bool flag = entry.IsFile() == true;
            if (flag == true)
            {
                path = System.IO.Path.GetDirectoryName(ResolvePath(path));
                path = System.IO.Path.GetFullPath(path);
            }

            return path;
        }
    }
}
