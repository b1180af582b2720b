/*
 * Carries out file operations on the local disk. Each public method first maps its key through
 * ResolveLocalPath, which turns an absolute URI into its local path and then resolves the result
 * against Host with RequestHelpers.ResolvePath. Work is handed to FileEntry2 and System.IO. False
 * results from FileEntry2 become RSBException with the "file:FileService" code. Open and OpenWrite
 * share DoOpenWrite, so both accept the same mode letters.
 */
using MelmeTro;
using System;
using System.IO;

namespace FormulaEngine
{

    internal sealed class LocalFileService : IFileService, RSBFileService
    {

        /// <summary>
        /// The context handed to RequestHelpers.ResolvePath for every key.
        /// </summary>
        internal FeedContext Host;

        public LocalFileService(FeedContext svcMgr)
        {
            this.Host = svcMgr;
        }

        /// <summary>
        /// Maps mode letters to File.Open arguments: r adds read access and read sharing, w adds
        /// write access and OpenOrCreate, + switches to Append, and f creates the parent directory
        /// first. "rw" opens for read and write, creating the file if needed. "r" alone needs an
        /// existing file. Other processes may only read while the stream is open, or not at all
        /// when r is absent.
        /// </summary>
        private Stream DoOpenWrite(string key, string mode, bool truncate)
        {

            // A mode with neither r nor w leaves access at zero, which File.Open rejects.
            // File.Open also accepts Append only with write-only access.
            FileAccess access = 0;
            FileShare share = FileShare.None;
            FileMode modeFlag = FileMode.Open;

            string sParent;
            Stream stm;

            if (mode.IndexOf('r') >= 0)
            {
                access |= FileAccess.Read;
                share |= FileShare.Read;
            }

            if (mode.IndexOf('w') >= 0)
            {
                access |= FileAccess.Write;
                modeFlag = FileMode.OpenOrCreate;
            }

            if (mode.IndexOf('+') >= 0)
            {
                modeFlag = FileMode.Append;
            }

            if (mode.IndexOf('f') >= 0)
            {
                // The parent is taken from the resolved key, and CreateDir passes it through
                // ResolveLocalPath again.
                sParent = new FileEntry2(ResolveLocalPath(key)).GetDirectoryPath();
                CreateDir(sParent);
            }

            stm = File.Open(ResolveLocalPath(key), modeFlag, access, share);

            // Truncation applies only when the mode contains w. An open without w ignores
            // truncate.
            if ((truncate) && mode.IndexOf('w') >= 0)
            {
                stm.SetLength(0);
            }

            return stm;
        }


        /// <summary>
        /// Both paths are resolved first. A false result from FileEntry2.MoveTo becomes an
        /// RSBException.
        /// </summary>
        public void Move(string src, string trg)
        {
            FileEntry2 fsrc = new FileEntry2(ResolveLocalPath(src));
            bool bSuccess = fsrc.MoveTo(new FileEntry2(ResolveLocalPath(trg)));

            if (!bSuccess)
            {
                throw new RSBException("file:FileService", "The specified file could not be moved.");
            }
        }

        public void Delete(string key)
        {
            FileEntry2 target = new FileEntry2(ResolveLocalPath(key));
            bool bSuccess = target.DeleteEntry();

            if (!bSuccess)
            {
                throw new RSBException("file:FileService", "The specified file could not be deleted.");
            }
        }

        /// <summary>
        /// A failure reported by FileEntry2.CreateDirectory becomes an RSBException.
        /// EnsureDirectory and the f mode both go through here.
        /// </summary>
        public void CreateDir(string path)
        {
            FileEntry2 dir = new FileEntry2(ResolveLocalPath(path));
            bool bSuccess = dir.CreateDirectory();

            if (!bSuccess)
            {
                throw new RSBException("file:FileService", "The specified directory could not be created.");
            }
        }

        public string GetFileName(string path)
        {
            FileEntry2 file = new FileEntry2(ResolveLocalPath(path));
            string sFileName = file.GetFileName();

            return sFileName;
        }

        /// <summary>
        /// A missing path is refused before the time is read. FileEntry2 returns that time in Unix
        /// milliseconds.
        /// </summary>
        public long GetLastModified(string path)
        {
            FileEntry2 file = new FileEntry2(ResolveLocalPath(path));
            long lastModified;

            bool bExists = file.ExistsOnDisk();
            if (!bExists)
            {
                throw new RSBException("file:FileService", "The specified file does not exist.");
            }
            lastModified = file.GetLastWriteUnixMillis();

            return lastModified;
        }

        /// <summary>
        /// Resolves src and trg through ResolveLocalPath. Overwriting happens only when flags
        /// contain FileFlag.
        /// </summary>
        public void CopyFile(string src, string trg, string flags)
        {
            bool overwrite = true;

            if (flags.IndexOf(FileConstants.FileFlag) < 0)
            {
                overwrite = false;
            }

            src = ResolveLocalPath(src);
            trg = ResolveLocalPath(trg);

            // When the target is an existing directory, the file is copied into it under the
            // source name: src "a/x.txt" with trg "out" copies to "out/x.txt". Without FileFlag,
            // File.Copy throws an IOException if that target file already exists.
            if (Directory.Exists(trg))
            {
                trg = Path.Combine(trg, Path.GetFileName(src));
            }

            File.Copy(src, trg, overwrite);
        }

        public string ResolveLocalPath(string path)
        {

            // Turn the file IRI into a relative local path
            string name = path;
            bool bOk = true;
            System.Uri pathUri = null;

            bOk = System.Uri.TryCreate(path, UriKind.Absolute, out pathUri);

            if (bOk)
            {
                try
                {
                    UriInfo jURL = new UriInfo(path);
                    name = jURL.GetLocalPath();
                }
                catch (Exception)
                {
                }
            }

            string sPath = RequestHelpers.ResolvePath(this.Host, name);

            return sPath;
        }

        /// <summary>
        /// Same as OpenWrite: both go through DoOpenWrite, so the mode string alone decides read or
        /// write.
        /// </summary>
        public Stream Open(string key, string mode, bool truncate)
        {

            Stream stm = DoOpenWrite(key, mode, truncate);
            return stm;
        }

        public Stream OpenWrite(string key, string mode, bool truncate)
        {

            Stream stm = DoOpenWrite(key, mode, truncate);
            return stm;
        }

        /// <summary>
        /// flags is not consulted, so this behaves like Move.
        /// </summary>
        public void MoveEntry(string src, string trg, string flags)
        {
            FileEntry2 fsrc = new FileEntry2(ResolveLocalPath(src));
            FileEntry2 ftrg = new FileEntry2(ResolveLocalPath(trg));

            bool bSuccess = fsrc.MoveTo(ftrg);

            if (!bSuccess)
            {
                throw new RSBException("file:FileService", "The specified file could not be moved.");
            }
        }

        public void DeleteEntry(string key, string flags)
        {
            FileEntry2 file = new FileEntry2(ResolveLocalPath(key));

            bool bSuccess = file.DeleteEntry();

            if (!bSuccess)
            {
                throw new RSBException("file:FileService", "The specified file could not be deleted.");
            }
        }

        /// <summary>
        /// Returns at once when name is already a directory. Otherwise the parent must exist unless
        /// flags contain FileFlag. For "a/b/c" with "a/b" missing and no flag, it throws
        /// "fileService: createDir". With the flag, CreateDir is attempted anyway.
        /// </summary>
        public void EnsureDirectory(string name, string flags)
        {
            FileEntry2 dir = new FileEntry2(ResolveLocalPath(name));
            string newDir;
            bool bSuccess, bForce;
            string message;

            if (dir.IsDirectory())
            {
                return;
            }

            newDir = dir.GetDirectoryPath();
            bSuccess = false;
            // A null parent path counts as missing.
            if (newDir != null)
            {
                bSuccess = new FileEntry2(newDir).ExistsOnDisk();
            }
            bForce = (flags.IndexOf(FileConstants.FileFlag) > -1) ? true : false;

            if (!bSuccess && !bForce)
            {
                message = "The specified directory \"" + name + "\" could not be created.";
                throw new RSBException("fileService: createDir", message);
            }

            CreateDir(name);
        }

        /// <summary>
        /// The flag "file" or "dir" filters names with match through FileFilter or DirectoryFilter.
        /// "all" or "" lists every name and ignores match. Any other flag returns null, as does a
        /// null listing.
        /// </summary>
        public FileEntry[] ListEntries(string key, string match, string flag)
        {
            FileEntry2 fileDir = new FileEntry2(ResolveLocalPath(key));
            string[] fileList = null;

            if (flag.Equals("file"))
            {
                fileList = fileDir.ListFilteredNames(new FileFilter(match));
            }
            else if (flag.Equals("dir"))
            {
                fileList = fileDir.ListFilteredNames(new DirectoryFilter(match));
            }
            else if (flag.Equals("all") || flag.Equals(""))
            {
                fileList = fileDir.ListEntryNames();
            }

            if (fileList == null)
            {
                return null;
            }

            FileEntry[] returnList = new FileEntry[fileList.Length];

            for (int i = 0; i < fileList.Length; i++)
            {
                returnList[i] = new FileEntry();
                returnList[i].Name = fileList[i];

                // Each entry is rebuilt from the resolved directory and its name. Path holds the
                // entry's full path and feeds the FileInfo below.
                FileEntry2 file = new FileEntry2(ResolveLocalPath(key), fileList[i]);
                returnList[i].ContentLength = file.GetLastWriteUnixMillis();
                returnList[i].Path = file.GetFullPath();

                System.IO.FileInfo fileInfo = new System.IO.FileInfo(returnList[i].Path);
                // Times use the "s" sortable pattern yyyy-MM-ddTHH:mm:ss, in local time with no
                // zone suffix.
                returnList[i].CreatedTime = fileInfo.CreationTime.ToString("s");
                returnList[i].AccessedTime = fileInfo.LastAccessTime.ToString("s");
                returnList[i].ModifiedTime = fileInfo.LastWriteTime.ToString("s");

                System.IO.FileAttributes fa = fileInfo.Attributes;

                bool IsReadOnly = (fa & System.IO.FileAttributes.ReadOnly) == System.IO.FileAttributes.ReadOnly;
                bool IsHidden = (fa & System.IO.FileAttributes.Hidden) == System.IO.FileAttributes.Hidden;
                bool IsArchive = (fa & System.IO.FileAttributes.Archive) == System.IO.FileAttributes.Archive;
                bool IsSystem = (fa & System.IO.FileAttributes.System) == System.IO.FileAttributes.System;

                // Built with bool.ToString, giving for example "IsReadOnly:False IsHidden:False
                // IsArchive:True IsSystem:False".
                returnList[i].Attributes = "IsReadOnly:" + IsReadOnly +
                                      " IsHidden:" + IsHidden +
                                      " IsArchive:" + IsArchive +
                                      " IsSystem:" + IsSystem;

                // Size is set only for files. Directories and unknown entries keep 0.
                if (file.IsFile())
                {
                    returnList[i].Kind = FileConstants.FileKind;
                    returnList[i].Size = file.FileSize();
                }
                else if (file.IsDirectory())
                {
                    returnList[i].Kind = FileConstants.DirectoryKind;
                }
                else
                {
                    returnList[i].Kind = FileConstants.UnknownKind;
                }
            }
            return returnList;
        }

        /// <summary>
        /// flags is not consulted.
        /// </summary>
        public bool Exists(string key, string flags)
        {
            bool bRc = new FileEntry2(ResolveLocalPath(key)).ExistsOnDisk();
            return bRc;
        }

        /// <summary>
        /// Returns "file" or "dir", or "unknown" for anything FileEntry2 reports as neither.
        /// </summary>
        public string GetEntryType(string key, string flags)
        {
            FileEntry2 target = new FileEntry2(ResolveLocalPath(key));
            string str;

            if (target.IsFile())
            {
                str = "file";
            }
            else if (target.IsDirectory())
            {
                str = "dir";
            }
            else
            {
                str = "unknown";
            }
            return str;
        }

        /// <summary>
        /// Returns the input unchanged unless it names an existing file. The directory is taken
        /// from the resolved path.
        /// </summary>
        public string GetParentPath(string path)
        {

            String retPath = path;
            FileEntry2 file = new FileEntry2(ResolveLocalPath(path));

            // An existing file yields the absolute form of its resolved directory. Any other input
            // comes back exactly as passed, without resolution.
            if (file.IsFile())
            {
                path = System.IO.Path.GetDirectoryName(ResolveLocalPath(path));
                path = System.IO.Path.GetFullPath(path);
            }
            retPath = path;
            return retPath;
        }

   };

}
