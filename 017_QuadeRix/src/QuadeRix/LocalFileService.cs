using System;
using System.IO;
using MelmeTro;

namespace QuadeRix {
    /// <summary>
    /// Serves paths on local disk. Every path goes through ResolvePath first.
    /// </summary>
    internal sealed class LocalFileService : IFileService, RSBFileService {
        internal ScriptContext source;
        public LocalFileService(ScriptContext source) {
            this.source = source;
        }
        /// <summary>
        /// The mode letters combine. "r" adds read access and read sharing. "w" adds write access
        /// and sets OpenOrCreate. "+" switches to Append, overriding OpenOrCreate. "f" creates the
        /// parent directory first. For example, "rw" opens or creates the file for read and write,
        /// and "w+" appends.
        /// </summary>
        private Stream OpenStream(string path, string mode, bool truncate) {
            // If the mode holds no "r" or "w", access stays 0 and the open call has no access
            // rights.
            FileAccess access = 0; FileShare share = FileShare.None; FileMode fileMode = FileMode.Open;
            bool absent = SocketSupport.IndexOfChar<string>(mode, 'r', 573, 635) < 0;
            if (!absent) {
                access |= FileAccess.Read; share |= FileShare.Read;
            }

            absent = SocketSupport.IndexOfChar<string>(mode, 'w', 996, 930) < 0;
            if (!absent) {
                access |= FileAccess.Write; fileMode = FileMode.OpenOrCreate;
            }

            absent = SocketSupport.IndexOfChar<string>(mode, '+', 627, 565) < 0;
            if (!absent) {
                fileMode = FileMode.Append;
            }

            absent = SocketSupport.IndexOfChar<string>(mode, 'f', 413, 475) < 0;
            if (!absent) {
                // CreateDir throws when the directory cannot be created, so an "f" open fails
                // before the file is touched if the parent cannot be made.
                string directory = new FileInfoWrapper(ResolvePath(path)).GetParent(); CreateDir(directory);
            }

            object opened = FileOpenerBase.OpenFileStream<string>(ResolvePath(path), fileMode, access, share, '̳', 844);
            // Truncation happens only when the caller asks for it and the mode also contains "w".
            // A read-only stream is never cut to zero length.
            absent = !truncate || SocketSupport.IndexOfChar<string>(mode, 'w', 203, 141) < 0;
            if (!absent) {
                (opened as Stream).SetLength(0L);
            }

            Stream stream = (Stream)opened;
            return stream;
        }
        public void Move(string path, string target){ // Move
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            bool moved = file.RenameTo(new FileInfoWrapper(ResolvePath(target)));
            if (!moved) {
                throw new RSBException("file:FileService","The specified file could not be moved.");
            }
        }
        public void Delete(string path){ // Delete
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            bool deleted = file.Delete();
            if (!deleted) {
                throw new RSBException("file:FileService","The specified file could not be deleted.");
            }
        }
        public void CreateDir(string path){ // CreateDir
            FileInfoWrapper directory = new FileInfoWrapper(ResolvePath(path));
            bool created = directory.MakeDirectories();
            if (!created) {
                throw new RSBException("file:FileService","The specified directory could not be created.");
            }
        }
        public string GetFileName(string path) { // GetFileName
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            object name = file.GetName();
            return (string)name;
        }
        public long GetLastModified(string path) { // GetLastModified
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            long modified;
            bool exists = file.Exists();
            if (!exists) {
                throw new RSBException("file:FileService","The specified file does not exist.");
            }
            modified = file.GetLastModified();
            return modified;
        }
        public void CopyFile(string path, string target, string options){
            // Copy
            bool overwrite = true; bool hasFlag = ConnectionHandlerBase2.FindTextIndex<string, string>(options, "f", 423, 463) >= 0;
            if (!hasFlag) {
                overwrite = false;
            }
            path = ResolvePath(path);
            target = ResolvePath(target);

            // When the target passes CheckPathState, the source's file label is appended to it, so
            // copying into a folder keeps the source name.
            bool notDirectory = !ServiceHeaderWriter.CheckPathState<string>(target, 288, 'Ū');
            if (!notDirectory) {
                target = Path.Combine(target, ValidateElement.GetFileLabel<string>(path, 861, 875));
            }

            File.Copy(path, target, overwrite);
        }
        /// <summary>
        /// For an absolute URI (file:///x, or /x under Mono), its local path is used. If reading it throws, the raw
        /// path is kept. The result is then made absolute against the script context.
        /// </summary>
        public string ResolvePath(string path) { // Path
            object resolved = path; Uri uri = null;
            bool absolute = PortOperationBase.TryCreateUri<string>(path, UriKind.Absolute, ref uri, 820, 769);
            if (absolute) {
                try {
                    UriWrapper wrapper = new UriWrapper(path);
                    resolved = wrapper.GetLocalPath();
                } catch (Exception) {
                }
            }

            return RsbUtilities.ResolveFullPath(this.source, (string)resolved) as string;
        }
        public Stream Open(string path, string mode, bool truncate){ // Open
            Stream stream = OpenStream(path, mode, truncate);
            return stream;
        }
        public Stream OpenWrite(string path, string mode, bool truncate){
            // Open
            Stream stream = OpenStream(path, mode, truncate);
            return stream;
        }
        public void MoveFile(string path, string target, string options){
            // Move
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path)), destination = new FileInfoWrapper(ResolvePath(target)); bool moved = file.RenameTo(destination);
            if (!moved) {
                throw new RSBException("file:FileService","The specified file could not be moved.");
            }
        }
        public void DeleteFile(string path, string options){
            // Delete
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            bool deleted = file.Delete();
            if (!deleted) {
                throw new RSBException("file:FileService","The specified file could not be deleted.");
            }
        }
        public void CreateDirectory(string path, string options){
            // CreateDir
            FileInfoWrapper directory = new FileInfoWrapper(ResolvePath(path));
            // Nothing is done when the directory already exists, so repeated calls succeed.
            bool missing = !directory.IsDirectory();
            if (missing) {
                string parent = directory.GetParent();
                bool parentExists = false;
                if (parent != null) {
                    parentExists = new FileInfoWrapper(parent).Exists();
                }
                // Without the "f" option, creation is refused unless the parent directory already
                // exists. With "f", CreateDir is left to build the path.
                bool force = ConnectionHandlerBase2.FindTextIndex<string, string>(options, "f", 191, 215) > -1;
                if (!(parentExists || force)) {
                    string message = TransferPump.ReplaceText<string, string, string>("The specified directory \"", path, "\" could not be created.", '.', '%') as string;
                    throw new RSBException("fileService: createDir", message);
                }
                CreateDir(path);
            }
        }
        public RequestInfo[] ListFiles(string path, string pattern, string type){ // List
            FileInfoWrapper directory = new FileInfoWrapper(ResolvePath(path)); object names = null;
            RequestInfo[] result;
            // The type must be "file", "dir", "all" or empty. Any other value leaves names null,
            // so the method returns null rather than an empty array.
            if (TextHelper2.Matches<string, string>(type, "file", 193, 246)) {
                names = directory.List(new WildcardFilter(pattern));
            } else {
                if (TextHelper2.Matches<string, string>(type, "dir", 623, 600)) {
                    names = directory.List(new PatternFilter(pattern));
                } else {
                    if (TextHelper2.Matches<string, string>(type, "all", 18, 37) || TextHelper2.Matches<string, string>(type, "", 552, 543)) {
                        names = directory.List();
                    }
                }
            }

            string[] fileNames = names as string[];
            if (fileNames == null) {
                result = null;
            } else {
                RequestInfo[] entries = new RequestInfo[fileNames.Length];
                for (int i = 0; i < fileNames.Length; i++) {
                    entries[i] = new RequestInfo();
                    entries[i].Address = fileNames[i];
                    FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path), fileNames[i]);
                    // Each entry reuses the request fields: Address holds the name, Username the
                    // full path, Query, Fragment and Header hold timestamps in sortable "s"
                    // format, and Body holds the attribute flags.
                    entries[i].EndTicks = file.GetLastModified();
                    entries[i].Username = file.GetFullPath();
                    FileInfo info = new FileInfo(entries[i].Username);
                    RequestInfo entry = entries[i];
                    DateTime time = Atan2Function.FileTimestamp<FileSystemInfo>(info, 'ʚ', 'ˣ');
                    entry.Query = MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref time, "s", 707, 682);
                    time = X12FieldNames.GetLastAccessTime<FileSystemInfo>(info, 139, 140);
                    entry.Fragment = MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref time, "s", 876, 773);
                    time = Atan2Function.FileTimestamp<FileSystemInfo>(info, 'ǯ', 'Ƙ');
                    entry.Header = MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref time, "s", 439, 478);
                    FileAttributes attributes = FileAttributeHelper.q<FileSystemInfo>(info, 860, 844);
                    bool readOnly = (attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly; bool hidden = (attributes & FileAttributes.Hidden) == FileAttributes.Hidden; bool archive = (attributes & FileAttributes.Archive) == FileAttributes.Archive; bool system = (attributes & FileAttributes.System) == FileAttributes.System;
                    // This produces text such as "IsReadOnly:False IsHidden:False IsArchive:True
                    // IsSystem:False".
                    object[] parts = new object[8];
                    parts[0] = "IsReadOnly:";
                    parts[1] = readOnly;
                    parts[2] = " IsHidden:";
                    parts[3] = hidden;
                    parts[4] = " IsArchive:";
                    parts[5] = archive;
                    parts[6] = " IsSystem:";
                    parts[7] = system;
                    entry.Body = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 332, 'ď');
                    if (file.IsFile()) {
                        entry.Method = "file";
                        // StartTicks is set only for files. Directory entries keep the default
                        // value.
                        entry.StartTicks = file.R;
                    } else {
                        if (file.IsDirectory()) {
                            entry.Method = "dir";
                        } else {
                            entry.Method = "unknown";
                        }
                    }
                }

                result = entries;
            }

            return result;
        }
        public bool FileExists(string path, string options){ // Exists
            bool exists = new FileInfoWrapper(ResolvePath(path)).Exists();
            return exists;
        }
        public string GetFileType(string path, string options) {
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path)); string type;
            if (file.IsFile()) {
                type = "file";
            } else {
                if (file.IsDirectory()) {
                    type = "dir";
                } else {
                    type = "unknown";
                }
            }

            return type;
        }
        public string GetContentType(string path) {
            FileInfoWrapper file = new FileInfoWrapper(ResolvePath(path));
            // Only paths that are files are rewritten. A directory or missing path is returned
            // unchanged.
            if (file.IsFile()) {
                path = MelmeTro.includes.uploadCertModal_rst.GetDirectoryOf<string>(path, 859, 'ͧ');
                path = RfcConnection2.BuildPath<string>(path, 'ɀ', 622);
            }

            return path;
        }

        internal static void CopyBuffer(byte[] source, int sourceIndex, System.IntPtr destination, int length, int key1, int key2)
        {
            System.Runtime.InteropServices.Marshal.Copy(source, sourceIndex, destination, length);
        }
    }
}
