/*
 * Shared helpers for the file operations. They hold constants for the namespace declaration, the
 * force input and a date format, and provide timestamp formatting. They also create directories,
 * copy and move files, read and write whole text files with an encoding chosen by name, and
 * round-trip strings through a named encoding. Errors are surfaced as RSBException through
 * ThrowFileError or RethrowAsRsbError, both of which always throw.
 */
using System;
using System.IO;
using MelmeTro;
using MelmeTro.FeedOps.Union;

namespace shared30l
{
	internal sealed class FileHelper
	{
		public static string FilePrefix = "rsb:file";
		/// <summary>
		/// The quoted slashes make the separators literal. The pattern gives year, month and day,
		/// then a 24-hour time to the second.
		/// </summary>
		public static string DateFormat = "yyyy'/'MM'/'dd HH:mm:ss";
		public static string NamespaceXml = "<ns prefix='file' name='http://www.scriptops.example/ns?FileOps/2.0'/>";
		public static string ForceInputXml = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";

		public static string FormatCurrentTime()
        {
            string formatted, result;
            DateTime now = ClockHelper.GetTime(442, 491);
            formatted = ExtendedChoice.FormatDate(ref now, DateFormat, 57, 79);
            result = formatted;
            return result;
        }

		public static void CreateDirectoryOrFail(string path)
        {
            // The message is built before the attempt so the catch can use it. An RSBException
            // raised during creation keeps its own message instead.
            string message = RandomSource.JoinParts("The specified directory \"", path, "\" could not be created.", 352, 277);
            try
            {
                SignatureAlgorithmReader.CreateDirectory(path, 925, 999);
            }
            catch (Exception ex)
            {
                RethrowAsRsbError(ex, message);
            }
        }

        public static void CopyFileChecked(string source, string destination, bool overwrite)
        {
            // When IsFileOrFolderPath accepts the destination, the source's file name is combined
            // onto it before File.Copy runs; otherwise the destination is used as given. With
            // overwrite false, File.Copy throws if the final destination already exists.
            if (MelmeTro.BeldeVio.DataServices.IsFileOrFolderPath(destination, 146, 166))
                destination = RSBTemplatePanel.CombinePath(destination, OperationEntry.ExtractFileName(source, 629, 558), 958, 952);
            System.IO.File.Copy(source, destination, overwrite);
        }

        public static void MoveFile(string source, string destination, bool overwrite)
        {
            // The copy comes first, so the source is deleted only after File.Copy succeeds. If
            // deletion then fails, the copy stays and an RSBException is thrown.
            CopyFileChecked(source, destination, overwrite);
            IndexFinder sourceFile = new IndexFinder(source);
            if (!sourceFile.Delete())
            {
                ThrowFileError(RandomSource.JoinParts("The specified file \"", sourceFile.GetPath(),
                    "\" could not be deleted.", 601, 556));
            }
        }

        public static string GetExceptionMessage(Exception ex)
        {
            String message = ResultCache.ExceptionMessage(ex, 895, 882);
            return message;
        }

        public static void WriteTextFile(String path, String text, bool append, String encoding)
        {
            // A null or empty encoding leaves encodingName null, which selects the default
            // encoding below. Any other name is upper-cased first.
            String encodingName = ((encoding == null) || StringChecks.AreEqual(encoding, "", 243, 144)) ? null : PrefixedEntry.ToUpperKey(encoding, 44, 8);
            FileStream stream = null;
            try
            {
                // A missing file is created. An existing one is appended to or truncated depending
                // on append; for example, append false on an existing file empties it before the
                // write.
                if (!RecordList.FileExists(path, 783, 878))
                    stream = new FileStream(path, FileMode.Create);
                else
                    stream = new FileStream(path, append ? FileMode.Append : FileMode.Truncate);

                byte[] bytes = null;
                if (encodingName != null)
                    bytes = TextComparer.GetBytes(Cookie.GetEncoding(encodingName, 212, 178), text, 22, 17);
                else
                    bytes = TextComparer.GetBytes(BlockCipherBase.GetDefaultEncoding(951, 897), text, 530, 533);

                stream.Write(bytes, 0, bytes.Length);
            }
            finally
            {
                // The stream is closed even when encoding or writing throws. It is null only if
                // opening failed.
                if (stream != null)
                    stream.Close();
            }
        }

        public static String ReadTextFile(String path, String encoding)
        {
            // Reading falls back to UTF-8 when no encoding is given, whereas WriteTextFile falls
            // back to the default encoding.
            String encodingName = ((encoding == null) || StringChecks.AreEqual(encoding, "", 305, 338)) ? "UTF-8" : PrefixedEntry.ToUpperKey(encoding, 819, 791);
            StreamReader reader = new StreamReader(path, Cookie.GetEncoding(encodingName, 673, 711));
            String text = RSBLinkButton.ReadToEnd(reader, 89, 20);
            reader.Close();
            String result = text;
            return result;
        }

        public static void ThrowFileError(string message)
        {
            // This always throws, with a null code, so callers can place it wherever control must
            // not continue.
            throw new RSBException(null, message);
        }

        public static void RethrowAsRsbError(Exception ex, String message)
        {
            // An RSBException is rethrown unchanged, keeping its code and message. Any other
            // exception is replaced by a new one carrying only the supplied message.
            if (ex is RSBException)
                throw (RSBException)ex;
            else
                throw new RSBException(null, message);
        }

        /// <summary>
        /// The text is encoded to bytes with the named encoding and decoded again by DecodeText
        /// with the same name, so the result is the text as that encoding carries it.
        /// </summary>
        public static string EncodeText(string text, string encodingName)
        {
            System.Text.Encoding encoding = Cookie.GetEncoding(encodingName, 131, 229);
            byte[] bytes = TextComparer.GetBytes(encoding, text, 1013, 1010);
            string result = DecodeText(bytes, encodingName);
            return result;
				}

        public static string DecodeText(byte[] bytes, string encodingName)
        {
            System.Text.Encoding encoding = Cookie.GetEncoding(encodingName, 657, 759);
            string result = UtcTime.DecodeString(encoding, bytes,  565,560);
				return result;
			}
		}
	}
