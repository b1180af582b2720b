/*
 * Deletes a file, or a directory together with everything under it, through the "file.service"
 * from the context. Exec maps the path, confirms it exists and reads its type. A "file" is deleted
 * at once. A "dir" is emptied depth-first by DeleteContents and DeleteEntries and then deleted
 * itself. Each deletion sets the "file" output and pushes an item, so the output ends as the last
 * path removed. Any other type deletes nothing and sets no output.
 */
using System;
using MelmeTro;
using System.IO;
using QuadeRix;
namespace MelmeTro.FileOps {
    public class Delete : RSBOperation {
        /// <summary>
        /// Set by Exec and read by the helpers, so DeleteContents and DeleteEntries must only run
        /// after Exec has stored it.
        /// </summary>
        internal RSBContext context;

        public string Info() {
            return "<mirorel:info desc='Deletes a file or directory.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=file desc='The name of the file or directory to be deleted.' required=true/><output name=file desc='The name of the file or directory that got deleted.'/></mirorel:info>";
        }

        public void Exec(RSBContext a) {
            this.context = a;
            IFileService service = (RoutingFileService)a.GetService("file.service");
            string path;
            try {
                path = FileHelper.ReencodeText(a.MapPath(a.GetInput("file")), "utf-8");
            } catch (Exception e) {
                throw new RSBException("file:delete", FileHelper.GetErrorMessage(e));
            }
            string type = "";
            try {
                // ThrowError raises an RSBException rather than an IOException, so a missing path
                // passes this catch with its own message.
                if (!service.FileExists(path, "")) {
                    FileHelper.ThrowError("The specified file or directory \"" + path + "\" could not be found.");
                }
                type = service.GetFileType(path, "");
            } catch (IOException e) {
                throw new RSBException("file:delte", FileHelper.GetErrorMessage(e));
            }
            if (TextHelper2.Matches<string, string>(type, "file", 342, 353)) {
                try {
                    service.DeleteFile(path, "");
                    a.SetOutput("file", path);
                    a.PushItem("File delete.", "Deleted file \"" + path + "\".");
                } catch (IOException) {
                    FileHelper.ThrowError("The specified file \"" + path + "\" could not be deleted.");
                }
            } else {
                if (TextHelper2.Matches<string, string>(type, "dir", 244, 195)) {
                    // The directory is emptied before DeleteFile is called on it.
                    this.DeleteContents(path);
                    try {
                        service.DeleteFile(path, "");
                        a.SetOutput("file", path);
                        a.PushItem("Directory delete", "Deleted directory \"" + path + "\".");
                    } catch (IOException) {
                        FileHelper.ThrowError("The specified directory \"" + path + "\" could not be deleted.");
                    }
                }
            }
        }

        /// <summary>
        /// Works in this order: the files at this level, then each subdirectory recursively, then
        /// the subdirectories again, now empty. Example tree a/{x.txt, b/{y.txt}}: x.txt goes
        /// first, then y.txt, then b, and finally Exec deletes a. Errors while listing are wrapped
        /// under "file:delete".
        /// </summary>
        private void DeleteContents(string directory) {
            IFileService service = (RoutingFileService)context.GetService("file.service");
            try {
                this.DeleteEntries(service.ListFiles(directory, "*", "file"));
                RequestInfo[] subdirectories = service.ListFiles(directory, "*", "dir");
                for (int i = 0; i < subdirectories.Length; i++) {
                    RequestInfo entry = subdirectories[i];
                    this.DeleteContents(entry.Username);
                }
                // The directories are listed a second time after the recursion rather than reusing
                // the earlier array.
                this.DeleteEntries(service.ListFiles(directory, "*", "dir"));
            } catch (IOException e) {
                throw new RSBException("file:delete", FileHelper.GetErrorMessage(e));
            }
        }

        /// <summary>
        /// Each entry's Username is the path that gets deleted. The entry type changes only the
        /// wording of the pushed message.
        /// </summary>
        private void DeleteEntries(RequestInfo[] entries) {
            IFileService service = (RoutingFileService)context.GetService("file.service");
            for (int i = 0; i < entries.Length; i++) {
                RequestInfo entry = entries[i];
                bool isDirectory = TextHelper2.Matches<string, string>(entry.Method, "dir", 662, 673);
                try {
                    service.DeleteFile(entry.Username, "");
                    context.SetOutput("file", entry.Username);
                    context.PushItem(entry.Username, "Deleted " + (isDirectory ? "directory " : "file \"") + entry.Username + "\".");
                } catch (IOException) {
                    FileHelper.ThrowError("The specified directory \"" + entry.Username + "\" could not be deleted.");
                }
            }
        }
    }
}
