/*
 * Static helpers shared by the file operations: directory creation, file copy and move, text read
 * and write, timestamps, encoding round-trips, and error raising. Error and Rethrow always throw
 * RSBException, so no code after a call to either runs. The constants repeat fragments of the
 * operations' Info strings and the date format that Now uses.
 */
using System;
using System.IO;
using System.Text;
using MelmeTro;

namespace shared30f
{
	internal sealed class RSBUtil
	{
		public const string FilePrefix = "rsb:file";
		/// <summary>
		/// The format string passed to RSBDateTime.Format by Now.
		/// </summary>
		public const string DateFormat = "s";
		public const string NsFileOps = "<ns prefix='file' name='http://www.melmetro.com/ns?FileOps/2.0'/>";
		public const string ForceInput = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";

		// Create a directory.
		public static void CreateDirectory(string path)
		{
			string msg = "The specified directory \"" + path + "\" could not be created.";
			try
			{
				// Directory.CreateDirectory also creates any missing parent directories and does
				// nothing if the directory already exists.
				Directory.CreateDirectory(path);
			}
			catch (Exception e)
			{
				Rethrow(e, msg);
			}
		}

		// Copy a file, into the destination directory if one is given.
		public static void CopyFile(string source, string dest, bool overwrite)
		{
			// An existing destination directory receives the file under its own name. For example,
			// copying x.txt to an existing directory b writes b/x.txt.
			if (Directory.Exists(dest))
				dest = Path.Combine(dest, Path.GetFileName(source));

			File.Copy(source, dest, overwrite);
		}

		// Copy a file and remove the original.
		public static void Move(string source, string dest, bool overwrite)
		{
			// If deleting the original fails, the copy stays in place and Error throws.
			CopyFile(source, dest, overwrite);
			FileObject original = new FileObject(source);
			if (! original.Delete())
				Error("The specified file \"" + original.GetPath() + "\" could not be deleted.");
		}

		public static string GetError(Exception e)
		{
			return e.Message;
		}

		// Write text to a file, appending or truncating an existing one.
		public static void WriteFile(string path, string data, bool append, string encoding)
		{
			// A null or empty encoding falls back to UTF-8 further down.
			string enc = (encoding == null || encoding == "") ? null : encoding.Trim();
			FileStream stream = null;
			try
			{
				// A new file is created. An existing file is appended to or truncated depending on
				// append.
				if (! File.Exists(path))
					stream = new FileStream(path, FileMode.Create);
				else
					stream = new FileStream(path, append ? FileMode.Append : FileMode.Truncate);

				byte[] bytes;
				if (enc != null)
					bytes = Encoding.GetEncoding(enc).GetBytes(data);
				else
					bytes = Encoding.UTF8.GetBytes(data);

				stream.Write(bytes, 0, bytes.Length);
			}
			finally
			{
				// The stream is closed even when encoding or writing throws.
				if (stream != null)
					stream.Close();
			}
		}

		// Read the whole text of a file.
		public static string ReadFile(string path, string encoding)
		{
			// A null or empty encoding reads the file as UTF-8.
			string enc = (encoding == null || encoding == "") ? "UTF-8" : encoding.Trim();
			StreamReader reader = new StreamReader(path, Encoding.GetEncoding(enc));
			string text = reader.ReadToEnd();
			reader.Close();
			return text;
		}

		public static string Now()
		{
			return RSBDateTime.Now().Format(DateFormat);
		}

		public static void Error(string message)
		{
			throw new RSBException((string) null, message);
		}

		public static void Rethrow(Exception e, string message)
		{
			// An existing RSBException keeps its own message, and any other exception is replaced
			// by the given message.
			if (e is RSBException)
				throw (RSBException) e;

			throw new RSBException((string) null, message);
		}

		public static string Decode(string s, string encoding)
		{
			// Encodes and decodes with the same encoding. For UTF-8 this returns equal text,
			// except that characters the encoder cannot represent come back as replacement
			// characters.
			Encoding enc = Encoding.GetEncoding(encoding);
			byte[] bytes = enc.GetBytes(s);
			return Decode(bytes, encoding);
		}

		public static string Decode(byte[] data, string encoding)
		{
			Encoding enc = Encoding.GetEncoding(encoding);
			return enc.GetString(data);
		}
	}
}
