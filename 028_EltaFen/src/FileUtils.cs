/*
 * Helpers for file operations: creating directories, copying or moving files, writing and reading
 * text in a chosen charset, and re-encoding strings. Failures are reported as RSBException.
 * CreateDirectory passes an existing RSBException through unchanged and wraps any other failure in
 * a fixed message. The constants hold the shared result key, the prefix and the XML fragments that
 * operations put in their descriptions.
 */
using System;
using System.IO;
using System.Text;
using MelmeTro;

internal sealed class FileUtils
{
	public const string FilePrefix = "rsb:file";
	public const string ResultKey = "s";
	public const string FileNamespaceXml = "<ns prefix='file' name='http://www.rssbus.com/ns?FileOps/2.0'/>";
	public const string ForceInputXml = "<input name=force desc='If force is set to true, the operation will create missing directories.' values='true,false' def='true'/>";

	public static void CreateDirectory(string path)
	{
		string message = AttributeEncoder.JoinText<string, string, string>("The specified directory \"", path, "\" could not be created.", 'ϒ', 900);
		try
		{
			// Any exception from this call, including an RSBException it raises itself, is handed
			// to ThrowRsbError, so callers see only RSBException.
			ExtendedCertificateOrCertificate.CreateDirectory<string>(path, 465, 'ǝ');
		}
		catch (Exception ex)
		{
			ThrowRsbError(ex, message);
		}
	}

	public static void CopyFile(string source, string destination, bool overwrite)
	{
		// When the check on destination passes, destination is replaced by its combination with a
		// path derived from source, so the copy lands inside it under that name.
		if (EmptyChecker.T<string>(destination, 'Õ', 146))
			destination = CacheTeeStream.CombinePath<string, string>(destination, PathNormalizer.NormalizePath<string>(source, 971, 'ϖ'), 112, '\u000B');

		// File.Copy throws if the target exists and overwrite is false; that exception is not
		// wrapped.
		File.Copy(source, destination, overwrite);
	}

	public static void MoveFile(string source, string destination, bool overwrite)
	{
		// The copy runs first, so if it throws the source is left in place and nothing is removed.
		CopyFile(source, destination, overwrite);

		EntryInfo entry = new EntryInfo(source);
		// If c() on the source entry returns false after the copy, an RSBException naming the
		// entry is thrown while the copy stays on disk.
		if (!entry.c())
			ThrowError(AttributeEncoder.JoinText<string, string, string>("The specified file \"", entry.Z(), "\" could not be deleted.", '1', 103));
	}

	public static string GetExceptionMessage(Exception ex)
	{
		return ErrorText.l<Exception>(ex, '\u008F', 128);
	}

	public static void WriteFile(string path, string content, bool append, string charset)
	{
		// A null or empty charset leaves encodingName null, which selects the default encoding
		// below; any other charset is normalized first.
		string encodingName = charset == null || S3FileService.S3Location.StringEquals<string, string>(charset, "", 394, 496) ? null : LockHolder.NormalizeAlgorithm<string>(charset, 875, '̳');
		FileStream stream = null;
		try
		{
			// A new file is created; an existing one is appended to or truncated, depending on
			// append.
			if (!DataEnvelope.FileExists<string>(path, 'Ƒ', 432))
				stream = new FileStream(path, FileMode.Create);
			else
				stream = new FileStream(path, append ? FileMode.Append : FileMode.Truncate);

			byte[] bytes;
			if (encodingName != null)
				bytes = PrivateKeyAttributes.EncodeToBytes<string, Encoding>(ConnectException.GetEncoding<string>(encodingName, 'ʇ', '˔'), content, 146, '·');
			else
				bytes = PrivateKeyAttributes.EncodeToBytes<string, Encoding>(SystemHelpers.GetDefaultEncoding(454, 417), content, 788, '̱');

			stream.Write(bytes, 0, bytes.Length);
		}
		finally
		{
			// The finally block closes the stream even when encoding or writing throws.
			if (stream != null)
				stream.Close();
		}
	}

	public static string ReadFile(string path, string charset)
	{
		// A null or empty charset falls back to UTF-8.
		string encodingName = charset == null || S3FileService.S3Location.StringEquals<string, string>(charset, "", 593, 555) ? "UTF-8" : LockHolder.NormalizeAlgorithm<string>(charset, 860, '̄');
		StreamReader reader = new StreamReader(path, ConnectException.GetEncoding<string>(encodingName, '͗', '̄'));
		string text = NodeCursor.ReadText<TextReader>(reader, '\'', '\u0006');
		reader.Close();
		return text;
	}

	public static string GetLookupValue()
	{
		// Copy puts this text after "on" in its status messages.
		return FeedDate.CreateDefault().FormatWith("s");
	}

	public static void ThrowError(string message)
	{
		throw new RSBException((string)null, message);
	}

	public static void ThrowRsbError(Exception ex, string message)
	{
		// Rethrowing an existing RSBException keeps its own message instead of replacing it.
		if (ex is RSBException)
			throw (RSBException)ex;

		throw new RSBException((string)null, message);
	}

	public static string Transcode(string text, string charset)
	{
		// The text is encoded and then decoded with the same charset, so the result holds what
		// that charset can carry.
		Encoding encoding = ConnectException.GetEncoding<string>(charset, 'K', '\u0018');
		byte[] bytes = PrivateKeyAttributes.EncodeToBytes<string, Encoding>(encoding, text, 72, 'm');
		return DecodeBytes(bytes, charset);
	}

	public static string DecodeBytes(byte[] data, string charset)
	{
		Encoding encoding = ConnectException.GetEncoding<string>(charset, '̩', 'ͺ');
		return HttpHelperModule.DecodeBytes<Encoding>(encoding, data, 'ŏ', 'Ġ');
	}
}
