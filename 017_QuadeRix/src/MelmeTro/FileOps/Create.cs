/*
 * Creates or writes a text file through the "file.service" from the context. Exec maps and
 * re-encodes the path, checks the name part, encodes the data in the requested encoding, and
 * writes it through a stream opened with flags built from mode and force. On success it sets the
 * "file" and "cdate" outputs and pushes an item describing the creation.
 */
using System;
using System.IO;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.FileOps {
    public class Create : RSBOperation {
        /// <summary>
        /// Reset from the "force" input on every Exec call. When true it adds "f" to the open
        /// flags.
        /// </summary>
        private bool force = false;

        public string Info() {
            return "<mirorel:info desc='Creates a text file, and optionally writes to it.'><ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/><input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/><input name=file desc='The name of the file to be created.' required=true/><input name=data desc='The data to be written in the file.' default=''/><input name=mode desc='The mode of writing.' values='truncate,append' default='truncate'/><input name=encoding desc='The encoding of the file.' default='UTF-8' /><output name=file desc='The full path of the file created.'/><output name=cdate desc='The creation date of the file.'/></mirorel:info>";
        }

        public void Exec(RSBContext a) {
            string path;
            try {
                path = FileHelper.ReencodeText(a.MapPath(a.GetInput("file")), "utf-8");
            } catch (Exception e) {
                throw new RSBException("file:create", FileHelper.GetErrorMessage(e));
            }
            RSBFileService service = (RoutingFileService)a.GetService("file.service");
            string fileName;
            try {
                fileName = service.GetFileName(path);
            } catch (IOException e) {
                throw new RSBException("file:create", FileHelper.GetErrorMessage(e));
            }
            this.force = ReadOnlyItemException.ParseBool<string>(a.GetInput("force"), 112, 40);
            // The name part must be non-null, not empty and not ".". For example, a path whose
            // name part comes back empty is refused before anything is written.
            if (!(fileName != null && !TextHelper2.Matches<string, string>(fileName, "", 711, 752) && !TextHelper2.Matches<string, string>(fileName, ".", 41, 30))) {
                FileHelper.ThrowError("The file name specified \"" + fileName + "\" is not a valid file name.");
            }
            string data = a.GetInput("data");
            string mode = a.GetInput("mode");
            string encoding = EnumParser.TrimText<string>(a.GetInput("encoding"), 459, 450);
            // A missing mode becomes "", so neither truncate nor append is set and the flags are
            // just "w", or "wf" with force.
            if (mode == null) {
                mode = "";
            }
            bool truncate = false;
            // Examples: mode "append" with force true gives flags "w+f" and truncate false. Mode
            // "truncate" with force false gives "w" and truncate true.
            if (TextHelper2.Matches<string, string>(mode, "truncate", 28, 43)) truncate = true;
            bool append = TextHelper2.Matches<string, string>(mode, "append", 306, 261);
            string flags = "w";
            if (append) flags = flags + "+";
            if (this.force) flags = flags + "f";
            try {
                // The data is encoded before the stream is opened, so an encoding problem occurs
                // before the file is touched.
                byte[] bytes = MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, '_', 24).GetBytes(data);
                InputStream stream = (InputStream)service.OpenWrite(path, flags, truncate);
                stream.uOW(bytes);
                stream.CloseStream();
            } catch (IOException e) {
                string message = FileHelper.GetErrorMessage(e);
                FileHelper.ThrowError("Unable to write data to \"" + path + "\". Error: " + message + ".");
            }
            a.SetOutput("file", path);
            // cdate and the pushed message each call GetTimestamp separately.
            a.SetOutput("cdate", FileHelper.GetTimestamp());
            a.PushItem("File creation.", "File \"" + path + "\" was created on " + FileHelper.GetTimestamp() + ".");
        }
    }
}
