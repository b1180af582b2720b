/*
 * Static file helpers that create directories, copy, move, write and read text in a chosen
 * encoding, round-trip text through an encoding, and return the configuration value stored under
 * SessionKey's literal "s". Failures are reported as MelmeTro.RSBException through
 * ThrowMirorelError and RethrowAsMirorelError, which CreateDirectory and MoveFile both use.
 * MoveFile builds on CopyFile and then runs the delete step on the source. WriteFile and ReadFile
 * resolve the encoding name before they open the file, and NormalizeText encodes with a name and
 * then hands the bytes to DecodeBytes with that same name.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace shared30E
{
	internal sealed class FileOperations
	{
		public const string FileScheme = "mirorel:file";
		public const string SessionKey = "s";
		public const string NamespaceXml = "<ns prefix='file' name='http://www.feedplatform.example/ns?FileOps/2.0'/>";
		public const string ForceInputXml = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";

		public FileOperations()
		{
		}

		/// <summary>
		/// Any failure is reported as a RSBException with a message naming the directory; such
		/// an exception already thrown passes through unchanged.
		/// </summary>
		public static void CreateDirectory(string path)
		{
			// The message is built before the try so that the catch block can pass it to
			// RethrowAsMirorelError with the path between quotes.
			IComparable message = MessageFormatter.h<string, string, string>("The specified directory \"", path, "\" could not be created.", 402, 397);
			try
			{
				SqliteParameter.i<string>(path, 890, 832);
			}
			catch (Exception ec)
			{
				_Exception error = ec;
				RethrowAsMirorelError((object)error as Exception, (object)message as string);
			}
		}

		public static void CopyFile(string source, string destination, bool overwrite)
		{
			bool flag;
			// When ValueEventArgs.IsEmptyOrMissing reports true for destination, the result of
			// NormalizePathPart on source is appended to destination before the copy.
			flag = !ValueEventArgs.IsEmptyOrMissing<string>(destination, 996, 937);
			if (!flag)
			{
				destination = StringAppender.k<string, string>(destination, CipherTransformBase.NormalizePathPart<string>(source, 715, '˨'), 965, 1023);
			}
			// If overwrite is false and the destination already exists, File.Copy throws an
			// IOException.
			System.IO.File.Copy(source, destination, overwrite);
		}

		public static void MoveFile(string source, string destination, bool overwrite)
		{
			// Copying comes first, so an exception from CopyFile stops the method before the
			// source's delete step runs.
			CopyFile(source, destination, overwrite);
			Object entry = new PathResolver(source);
			bool deleted;
			deleted = ((PathResolver)entry).EE();
			// A false result from EE raises an RSBException that names the source path, after the
			// copy already exists at destination.
			if (!deleted)
			{
				ThrowMirorelError(MessageFormatter.h<string, string, string>("The specified file \"", ((PathResolver)entry).ER(), "\" could not be deleted.", 802, 829));
			}
		}

		public static string GetErrorMessage(Exception error)
		{
			Object message = ExceptionMessage.u<Exception>(error, '\u038D', 1021);
			Object text = (string)message;
			return text as string;
		}

		public static void WriteFile(string path, string content, bool append, string encoding)
		{
			bool flag;
			IComparable convertible;
			// An encoding that is null, or that ValueMatcher.y matches with "", leaves convertible
			// null, and the write then takes the DesTransform.GetEncoding branch.
			flag = encoding != null && !ValueMatcher.y<string, string>(encoding, "", 129, 'Á');
			if (flag)
			{
				convertible = TextNormalizer.k<string>(encoding, 596, 569);
			}
			else
			{
				convertible = null;
			}
			System.IO.Stream stream = null;
			System.Array bytes;
			try
			{
				// Create is used when DateFormatCheck.H reports false for the path. Otherwise the
				// file opens in Append or Truncate mode according to append, and Truncate throws
				// if the file is absent.
				flag = !DateFormatCheck.H<string>(path, 838, 833);
				if (flag)
				{
					stream = new System.IO.FileStream(path, System.IO.FileMode.Create);
				}
				else
				{
					stream = new System.IO.FileStream(path, append ? System.IO.FileMode.Append : System.IO.FileMode.Truncate);
				}
				flag = (object)convertible as string != null;
				if (flag)
				{
					bytes = CipherTransformBase2.EncodeToBytes<System.Text.Encoding, string>(ZalroRex.ServerForm.L<string>((string)convertible, 460, 509), content, 252, 'ù');
				}
				else
				{
					bytes = CipherTransformBase2.EncodeToBytes<System.Text.Encoding, string>(DesTransform.GetEncoding('\u001D', 63), content, 851, '͖');
				}
				(stream as System.IO.FileStream).Write((object)bytes as byte[], 0, (bytes as byte[]).Length);
			}
			finally
			{
				// The finally block closes the stream even when encoding or writing throws. The
				// null check covers a FileStream constructor that failed before stream was
				// assigned.
				flag = (object)stream as System.IO.FileStream != null;
				if (flag)
				{
					((System.IO.FileStream)(object)stream).Close();
				}
			}
		}

		public static string ReadFile(string path, string encoding)
		{
			Object text;
			Object reader;
			String result;
			ICloneable convertible;
			// An encoding name that is null, or that ValueMatcher.y matches with "", falls back to
			// "UTF-8".
			convertible = encoding == null || ValueMatcher.y<string, string>(encoding, "", 31, '_') ? "UTF-8" : TextNormalizer.k<string>(encoding, 993, 908);
			reader = new System.IO.StreamReader(path, ZalroRex.ServerForm.L<string>(convertible as string, 179, 130));
			ICloneable content;
			content = MelmeTro.FileOps.Copy.J<System.IO.TextReader>((System.IO.StreamReader)reader, 225, '\u008D');
			((System.IO.StreamReader)reader).Close();
			text = (string)content;
			result = (string)text;
			return result;
		}

		public static string GetSessionToken()
		{
			IComparable<string> convertible;
			convertible = ConfigStore.C().ox("s");
			return (string)convertible;
		}

		public static void ThrowMirorelError(string message)
		{
			throw new MelmeTro.RSBException((string)null, message);
		}

		/// <summary>
		/// Keeps the original RSBException and its message; any other exception is replaced by
		/// one carrying the given message, losing the original.
		/// </summary>
		public static void RethrowAsMirorelError(Exception error, string message)
		{
			if (error is MelmeTro.RSBException)
			{
				throw (MelmeTro.RSBException)error;
			}
			else
			{
				throw new MelmeTro.RSBException((string)null, message);
			}
		}

		public static string NormalizeText(string text, string encoding)
		{
			ICloneable enc;
			// The returned string holds only what survives encoding and decoding with the same
			// named encoding.
			enc = ZalroRex.ServerForm.L<string>(encoding, 360, 345);
			Array bytes = CipherTransformBase2.EncodeToBytes<System.Text.Encoding, string>((System.Text.Encoding)enc, text, 746, '˯');
			System.Collections.IEnumerable decoded = DecodeBytes((byte[])bytes, encoding);
			return decoded as string;
		}

		public static string DecodeBytes(byte[] data, string encoding)
		{
			ICloneable enc;
			IComparable<string> text;
			enc = ZalroRex.ServerForm.L<string>(encoding, 525, 572);
			text = EncodingDecoder.T<System.Text.Encoding>(enc as System.Text.Encoding, data, 561, 586);
			return (string)text;
		}
	}
}
