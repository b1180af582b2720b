/*
 * Writes content built from the request context to a file named by the "file" input. Exec
 * validates the path, refuses an existing file when overwrite is false, and then obtains a
 * ContentWriter from the same context. That writer sends its card output through a StreamWriter
 * laid over an ArchiveWriter2 opened on the path. Any failure while opening or writing becomes one
 * RSBException, and the finally block closes both layers whatever happens.
 */
using System;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.BeldeVio {
    public class WriteItem : RSBOperation {
        /// <summary>
        /// The descriptor lists five inputs, but Exec reads only "file" and "overwrite" from the
        /// context itself.
        /// </summary>
        public string Info() {
            return "<mirorel:info desc='Reads an mirorel item from a file.'>" + ProfileHelper.RsbNamespaceDecl + "<input name=file desc='The path of the file to write the item to.' required='true'/><input name=overwrite desc='Determines whether to overwrite the file if exists.' def='true' /><input name=format desc='The format of the file to output.' values='XML,JSON,RSS,ATOM,VCARD' def='XML'/><input name=prefix desc='The prefix used to filter the attributes.' def='*'/><input name=cardpropertyonly desc='Indicates whether to output vCard pre-defined properties only.' def='false'/><output name=file desc='The path of the file.'/></mirorel:info>";
        }

        public void Exec(RSBContext context) {
            string file = context.GetInput("file");
            if (RsbUtilities.IsNullOrEmpty(file)) {
                throw new RSBException("mirorel:read", "The file name cannot be null.");
            }
            bool overwrite = ReadOnlyItemException.ParseBool<string>(context.GetInput("overwrite"), 360, 304);
            FileInfoWrapper info = new FileInfoWrapper(file);
            // The existence check runs before anything is opened, so a refused request leaves an
            // existing file untouched.
            if (info.Exists() && !overwrite) {
                throw new RSBException("mirorel:write", "File exists and overwrite is set to false.");
            }
            ContentWriter content = ContentWriter.b(context);
            ArchiveWriter2 stream = null;
            System.IO.StreamWriter writer = null;
            try {
                stream = new ArchiveWriter2(file, false);
                writer = new System.IO.StreamWriter(stream, RsaKeyBase2.GetEncoding(12, '~'));
                content.WriteCard(writer);
                WriterHelper.y<System.IO.TextWriter>(writer, 391, 502);
            } catch (Exception) {
                throw new RSBException("mirorel:read", "Unable to open the file.");
            } finally {
                // The writer is closed before the stream it wraps, and close errors are swallowed
                // so they cannot replace an exception already thrown above.
                try {
                    if (writer != null) {
                        writer.Close();
                    }
                    if (stream != null) {
                        stream.CloseStream();
                    }
                } catch (Exception) {
                }
            }
        }
    }
}
