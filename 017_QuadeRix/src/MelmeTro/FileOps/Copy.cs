/*
 * Copies one file, or the entries of a directory, through the "file.service" obtained from the
 * context. Exec reads force and recurse, maps and re-encodes both paths, and sorts the source into
 * one of three cases: an existing file, an existing directory, or a path whose last part holds '*'
 * or '?' and supplies the mask. The matching branch makes sure the destination directory exists,
 * creating it only when force is true, and then calls CopyFile or CopyDirectory. Those helpers
 * depend on the fields Exec sets first (context, fileSystem, mask, overwrite, recurse). Each file
 * copied and each directory created sets the outputs and pushes an item.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.FileOps {
    public class Copy : RSBOperation {
        /// <summary>
        /// Holds the literal source path. For a wildcard source it holds only the part before the
        /// position that LastIndexOfValue finds.
        /// </summary>
        internal string sourcePath = null;
        /// <summary>
        /// Comes from the "mask" input, which may be null, or from the name part of a wildcard
        /// source. CopyDirectory copies a file only when this is null or equal to the file's name.
        /// </summary>
        internal string mask = null;
        internal bool sourceIsFile = false;
        /// <summary>
        /// Set from the "force" input, so this one flag both allows missing directories to be
        /// created and allows existing files to be replaced in CopyFile.
        /// </summary>
        internal bool overwrite = false;
        internal bool recurse = false;
        internal RSBContext context = null;
        internal IFileService fileSystem = null;

        public string Info() {
            return @"<mirorel:info desc='Copies a file or directory to the path specified.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=source desc='The name of the file to be copied.' required=true/><input name=destination desc='The name of the file after copying.' required=true/><input name=mask desc='The pattern that will be used to select the entries to be copied.' default='*'/><input name=recurse desc='Recursively copy files and directories. In this case the destination is assumed to be a directory.' values='false,true' defaul='false'/><output name=source desc='The full path of the source file.'/><output name=destination desc='The full path of the destination file.'/></mirorel:info>";
        }

        public void Exec(RSBContext a) {
            this.context = a;
            this.sourceIsFile = false;
            // The "force" input fills the overwrite field; nothing reads a separate overwrite
            // input.
            this.overwrite = ReadOnlyItemException.ParseBool<string>(a.GetInput("force"), 323, 283);
            this.recurse = ReadOnlyItemException.ParseBool<string>(a.GetInput("recurse"), 945, 1001);
            string source;
            string destination;
            try {
                // Each path is mapped through the context and then encoded and decoded as UTF-8. A
                // failure in either step is reported under "file:copy" with the message of the
                // underlying error.
                source = FileHelper.ReencodeText(a.MapPath(a.GetInput("source")), "utf-8");
                destination = FileHelper.ReencodeText(a.MapPath(a.GetInput("destination")), "utf-8");
            } catch (Exception e) {
                throw new RSBException("file:copy", FileHelper.GetErrorMessage(e));
            }
            this.mask = a.GetInput("mask");
            IFileService service = (RoutingFileService)a.GetService("file.service");
            this.fileSystem = service;
            if (TextHelper2.Matches<string, string>(source, destination, 18, 37)) {
                FileHelper.ThrowError("The source path must be different from the destination.");
            }
            // A source with no '*' and no '?' must already exist. Only a type of "file" sets
            // sourceIsFile, so an existing directory goes to the directory branch below.
            if (source.IndexOf('*') == -1 && source.IndexOf('?') == -1) {
                this.sourcePath = source;
                try {
                    if (service.FileExists(this.sourcePath, "")) {
                        if (TextHelper2.Matches<string, string>(service.GetFileType(this.sourcePath, ""), "file", 513, 566)) {
                            this.sourceIsFile = true;
                        }
                    } else {
                        // Throwing here sends a missing source to the same catch as a service
                        // IOException, so both produce the "does not exist" message.
                        throw new IOException();
                    }
                } catch (IOException) {
                    FileHelper.ThrowError("The source \"" + this.sourcePath + "\" specified in file copy does not exist.");
                }
            } else {
                // A wildcard source together with a mask input other than null or "*" is refused.
                // Otherwise the mask input is discarded and replaced below.
                if (this.mask != null && !TextHelper2.Matches<string, string>(this.mask, "*", 236, 219)) {
                    FileHelper.ThrowError("Mask cannot be repeated both as part of the source path and as an input attribute.");
                } else {
                    this.sourcePath = source;
                    int index = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(source, FileInfoWrapper.d, 799, 'ͤ');
                    if (index != -1) {
                        this.sourcePath = TextCodec.Substring(source, 0, index);
                    }
                    try {
                        // The name part that GetFileName returns for the full wildcard source
                        // becomes the mask that CopyDirectory filters on.
                        this.mask = service.GetFileName(source);
                    } catch (IOException) {
                        throw new RSBException("file:copy", "Could not get source mask");
                    }
                }
            }
            // The destination is treated as a file path. Its directory part is cut at the last
            // position LastIndexOfValue finds, and that directory must exist or be created under
            // force.
            if (this.sourceIsFile) {
                string directory = destination;
                int index = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(directory, FileInfoWrapper.d, 452, 'ƿ');
                if (index != -1) {
                    directory = TextCodec.Substring(directory, 0, index);
                }
                try {
                    if (!service.FileExists(directory, "")) {
                        if (this.overwrite) {
                            service.CreateDirectory(directory, "f");
                        } else {
                            FileHelper.ThrowError("The destination directory \"" + directory + "\" does not exist.");
                        }
                    }
                    this.CopyFile(this.sourcePath, destination);
                } catch (IOException e) {
                    // RSBExceptions raised inside, such as those from ThrowError, pass through
                    // with their own text. Other IO errors get a message naming both paths.
                    FileHelper.RethrowOrWrap(e, "Unable to copy file \"" + this.sourcePath + "\" to \"" + destination + "\". Error: " + FileHelper.GetErrorMessage(e) + ".");
                }
            } else {
                try {
                    // A destination that is an existing file is refused, because a directory or a
                    // wildcard can yield many files.
                    if (TextHelper2.Matches<string, string>(service.GetFileType(destination, ""), "file", 300, 283) && service.FileExists(destination, "")) {
                        FileHelper.ThrowError("The source specfied can be one or more files which cannot be copied to a single file.");
                    }
                    if (!service.FileExists(destination, "")) {
                        if (this.overwrite) {
                            service.CreateDirectory(destination, "f");
                        } else {
                            FileHelper.ThrowError("The destination directory \"" + destination + "\" does not exist.");
                        }
                    }
                    // For a wildcard source, sourcePath is the directory part, so the listing
                    // inside CopyDirectory covers the folder that holds the matches.
                    this.CopyDirectory(this.sourcePath, destination);
                } catch (IOException e) {
                    FileHelper.RethrowOrWrap(e, "Unable to copy directory \"" + this.sourcePath + "\" to \"" + destination + "\". Error: " + FileHelper.GetErrorMessage(e) + ".");
                }
            }
        }

        /// <summary>
        /// The copy is refused only when the destination exists, is a file, and overwrite is false.
        /// The outputs are replaced on every call, so after a directory copy they hold the last
        /// file copied.
        /// </summary>
        private void CopyFile(string source, string destination) {
            if (fileSystem.FileExists(destination, "") && TextHelper2.Matches<string, string>(fileSystem.GetFileType(destination, ""), "file", 113, 70) && !this.overwrite) {
                throw new IOException("Cannot overwrite existing file " + destination);
            }
            fileSystem.CopyFile(source, destination, "f");
            context.SetOutput("source", source);
            context.SetOutput("destination", destination);
            context.PushItem(source, "File \"" + source + "\" was copied to \"" + destination + "\" on " + FileHelper.GetTimestamp() + ".");
        }

        private void CopyDirectory(string source, string destination) {
            // The listing includes directories and files. Each entry's Address is joined to the
            // destination to form the target, and its Username serves as the entry's source path.
            RequestInfo[] entries = fileSystem.ListFiles(source, "*", "all");
            for (int i = 0; i < entries.Length; i++) {
                RequestInfo entry = entries[i];
                string target = RsbUtilities.CombinePath(destination, entry.Address);
                if (TextHelper2.Matches<string, string>(entry.Method, "dir", 172, 155)) {
                    // A directory that already exists at the target is neither created nor
                    // reported, but it is still entered when recurse is true.
                    if (!fileSystem.FileExists(target, "")) {
                        fileSystem.CreateDirectory(target, "f");
                        context.SetOutput("source", entry.Username);
                        context.SetOutput("destination", target);
                        context.PushItem(entry.Username, "Directory \"" + entry.Username + "\" was copied to \"" + target + "\" on " + FileHelper.GetTimestamp() + ".");
                    }
                    // Without recurse, subdirectories are created empty and none of their files
                    // are copied.
                    if (this.recurse) {
                        CopyDirectory(entry.Username, target);
                    }
                } else {
                    if (TextHelper2.Matches<string, string>(entry.Method, "file", 707, 756)) {
                        // The mask is tested with EqualsInvariant on the entry's name, not applied
                        // as a pattern here.
                        if (this.mask == null || RsbUtilities.EqualsInvariant(entry.Address, this.mask)) {
                            CopyFile(entry.Username, target);
                        }
                    }
                }
            }
        }
    }
}
