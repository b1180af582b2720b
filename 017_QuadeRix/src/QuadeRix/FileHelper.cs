/*
 * Static helpers shared by the file operations. They build errors (ThrowError, RethrowOrWrap,
 * GetErrorMessage), round-trip text through an encoding, and give a timestamp. Several helpers
 * read, write, copy, move or create files directly through System.IO rather than through the file
 * service the operations obtain from the context. The constants hold the file namespace and the
 * force input as descriptor fragments.
 */
using System;
using System.IO;
using System.Text;
using MelmeTro;
namespace QuadeRix {
    internal sealed class FileHelper {
        public const string FileTagName = "mirorel:file";
        public const string SettingKey = "s";
        public const string FileNamespaceXml = "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>";
        public const string ForceInputXml = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";

        /// <summary>
        /// Directory.CreateDirectory also creates missing parent directories and does nothing when
        /// the directory already exists. Errors other than RSBException become the "could not be
        /// created" message.
        /// </summary>
        public static void EnsureDirectory(string path) {
            string message = "The specified directory \"" + path + "\" could not be created.";
            try {
                Directory.CreateDirectory(path);
            } catch (Exception e) {
                FileHelper.RethrowOrWrap(e, message);
            }
        }

        /// <summary>
        /// When CheckPathState holds for the destination, a label taken from the source is appended
        /// to it before copying. With overwrite false, File.Copy throws if the target already
        /// exists.
        /// </summary>
        public static void CopyFileSafe(string source, string destination, bool overwrite) {
            if (ServiceHeaderWriter.CheckPathState<string>(destination, 703, '˵')) {
                destination = destination + ValidateElement.GetFileLabel<string>(source, 998, 976);
            }
            System.IO.File.Copy(source, destination, overwrite);
        }

        /// <summary>
        /// The file is copied first and the source deleted afterwards. If the delete fails, both
        /// copies remain and an error names the source.
        /// </summary>
        public static void MoveFile(string source, string destination, bool overwrite) {
            FileHelper.CopyFileSafe(source, destination, overwrite);
            FileInfoWrapper file = new FileInfoWrapper(source);
            if (!file.Delete()) {
                FileHelper.ThrowError("The specified file \"" + file.GetPath() + "\" could not be deleted.");
            }
        }

        public static string GetErrorMessage(Exception error) {
            string message = ExceptionMessageReader.GetExceptionMessage<Exception>(error, 703, 748);
            return message;
        }

        /// <summary>
        /// A missing file is created. An existing one is appended to or truncated depending on
        /// append. A null or empty encoding falls back to ZipEntryWriter's encoding, and the stream
        /// is closed in finally.
        /// </summary>
        public static void WriteBytes(string path, string text, bool append, string encoding) {
            string charset = encoding != null && !TextHelper2.Matches<string, string>(encoding, "", 937, 926) ? encoding.Trim() : null;
            System.IO.Stream stream = null;
            try {
                if (!File.Exists(path)) {
                    stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
                } else {
                    stream = new System.IO.FileStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Truncate);
                }
                byte[] bytes;
                if (charset != null) {
                    bytes = MelmeTro.FeedOps.Sql.GetTextEncoding<string>(charset, 'ȁ', 582).GetBytes(text);
                } else {
                    bytes = ZipEntryWriter.GetEncoding('5', 'I').GetBytes(text);
                }
                stream.Write(bytes, 0, bytes.Length);
            } finally {
                if (stream != null) {
                    stream.Close();
                }
            }
        }

        public static string ReadAllText(string path, string encoding) {
            // A null or empty encoding defaults to "UTF-8". Any other value is trimmed first.
            string charset = (encoding == null || TextHelper2.Matches<string, string>(encoding, "", 606, 617)) ? "UTF-8" : encoding.Trim();
            System.IO.StreamReader reader = new System.IO.StreamReader(path, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(charset, '̢', 869));
            string text = EdiListener.ReadTextToEnd<TextReader>(reader, 33, 64);
            reader.Close();
            return text;
        }

        public static string GetTimestamp() {
            return FlexibleDateTime.Create().FormatWith("s");
        }

        /// <summary>
        /// Always throws, with a null code. Callers use it inside try blocks that catch only
        /// IOException, so it passes through them unchanged.
        /// </summary>
        public static void ThrowError(string message) {
            throw new RSBException((string)null, message);
        }

        /// <summary>
        /// Errors that are already RSBException pass through with their own message; all
        /// others are replaced by the given message, and the original detail is lost.
        /// </summary>
        public static void RethrowOrWrap(Exception error, string message) {
            if (error is RSBException) {
                throw (RSBException)error;
            }
            throw new RSBException((string)null, message);
        }

        /// <summary>
        /// Reads no file: it encodes the text and decodes it again with the
        /// same encoding, so characters the encoding cannot hold are replaced.
        /// </summary>
        public static string ReencodeText(string text, string encoding) {
            Encoding textEncoding = MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'ϐ', 919);
            byte[] bytes = textEncoding.GetBytes(text);
            string result = FileHelper.DecodeBytes(bytes, encoding);
            return result;
        }

        public static string DecodeBytes(byte[] bytes, string encoding) {
            Encoding textEncoding = MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, '̝', 858);
            string result = textEncoding.GetString(bytes);
            return result;
        }
    }
}
