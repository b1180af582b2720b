/*
 * Gathers static helpers used across the runtime: file access routed either through the
 * "file.service" an RSBContext supplies or straight through System.IO, size-capped log writing
 * with timestamp-named rotation, and a large set of string, number, date, hex, Base64 and XML,
 * HTML and JSON escaping, splitting and joining routines. Methods that need the file service fetch
 * it on each call through GetFileService, which throws BusException when the context lacks it.
 * Most file and parse failures are rethrown as BusException. The log path runs from
 * WriteBytesRotating into WriteBytesRange, then into TrimLogFile and RotateLogFile once the
 * configured cap is reached. Shared state is limited to the static tables and cultures declared at
 * the top, and the XML entity table is filled on the first XmlEscape call.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// All members are static; callers use the class through its name and never need an instance.
	/// </summary>
	internal class FileUtils
	{
		/// <summary>
		/// Encoding names handed to GetEncodedBytes and DecodeBytesChecked, which resolve them
		/// through MelmeTro.FeedOps.Sql.GetTextEncoding; WriteText encodes its text with the ASCII
		/// one.
		/// </summary>
		public const string AsciiEncodingName = "US-ASCII";

		public const string Utf8EncodingName = "utf-8";

		public const string Latin1EncodingName = "ISO-8859-1";

		public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

		/// <summary>
		/// Layout of the timestamp RotateLogFile puts into a rotated file's name. It resolves to
		/// whole seconds, so a second rotation within the same second finds the same name taken,
		/// and RotateLogFile keeps looping until the clock moves on.
		/// </summary>
		private const string TimeStampFilenameFormat = "yyyyMMddHH-mmss";

		/// <summary>
		/// Multipliers for the size suffixes; lFactors repeats each one so that it lines up index
		/// by index with sFactors.
		/// </summary>
		private const int KB = 1024;

		private const int MB = 1048576;

		private const int GB = 1073741824;

		/// <summary>
		/// Service names passed to RSBContext.GetService by GetHttpService and GetFileService.
		/// </summary>
		private const string SrvHttp = "http.service";

		private const string SrvFile = "file.service";

		/// <summary>
		/// Joined with a tab by ItemToString to form its default separator; its text comes from
		/// HmacSha256.GetErrorText and is computed once by the static initializer.
		/// </summary>
		public static string ValueSeparator = HmacSha256.GetErrorText(280, 281);

		public static string IsoDateFormat = @"yyyy-MM-dd'T'HH:mm:ss.fffzzzz";

		/// <summary>
		/// Suffixes ParseSizeBytes tries in this order. The first one MatchesSuffix accepts decides
		/// both how many characters are cut from the end of the input and which lFactors entry, at
		/// the same index, multiplies the number.
		/// </summary>
		private static string[] sFactors = new String[] { "k", "kb", "m", "mb", "g", "gb" };

		private static int[] lFactors = new int[] { KB, KB, MB, MB, GB, GB };

		/// <summary>
		/// Culture used by EqualsIgnoreCaseDefault, ToLowerDefault and ToUpperDefault, fetched once
		/// through MelmeTro.ExcelOps.Open.GetInvariantCulture.
		/// </summary>
		private static CultureInfo DefaultCulture = MelmeTro.ExcelOps.Open.GetInvariantCulture('M', 'u');

		/// <summary>
		/// Cache of XML replacements keyed by a character's decimal code as text; it stays null
		/// until the first XmlEscape call builds it.
		/// </summary>
		private static ObjectTable xmlreplacehashentity = null;

		/// <summary>
		/// Digit tables indexed by a nibble value from 0 to 15; WriteHex picks one according to its
		/// upperCase flag.
		/// </summary>
		private static char[] LowerHexDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7',
			'8', '9', 'a', 'b', 'c', 'd', 'e', 'f'};

		private static char[] UpperHexDigits = new char[]{'0', '1', '2', '3', '4', '5', '6', '7',
			'8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

		/// <summary>
		/// Opens filename for reading through the context's file service in mode "r". Any failure,
		/// a missing service included, becomes a BusException whose message ExceptionMessageReader
		/// derives from the original exception. If the service returns something that is not a
		/// Stream, the result is null.
		/// </summary>
		public static Stream OpenRead(RSBContext ctx, string filename)
		{
			object stream;
			try
			{
				RSBFileService fileservice = GetFileService(ctx);
				stream = fileservice.Open(filename, "r", false);
			}
			catch (Exception ex)
			{
				throw new BusException(ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 280, 331));
			}
			return stream as Stream;
		}

		/// <summary>
		/// Same as OpenRead; a second entry point with identical behavior.
		/// </summary>
		public static Stream OpenReadStream(RSBContext ctx, string filename)
		{
			return OpenRead(ctx, filename);
		}

		/// <summary>
		/// Opens through the file service in mode "frw" and passes append as the service's third
		/// argument. Failures are rewrapped as in OpenRead, and a non-Stream result comes back as
		/// null.
		/// </summary>
		public static Stream OpenWriteStream(RSBContext ctx, string filename, bool append)
		{
			object stream;
			try
			{
				RSBFileService fileservice = GetFileService(ctx);
				stream = fileservice.OpenWrite(filename, "frw", append);
			}
			catch (Exception ex)
			{
				throw new BusException(ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 326, 277));
			}
			return stream as Stream;
		}

		/// <summary>
		/// Returns the last component of filepath as the file service reports it. When that call
		/// throws for any reason, a missing service included, the name is cut locally after the
		/// last '\', '/' or ':' instead. So C:\in\a.txt yields "a.txt", and a path with none of
		/// these separators comes back whole.
		/// </summary>
		public static string GetFileName3(RSBContext ctx, string filepath)
		{
			string name;
			try
			{
				RSBFileService fileservice = GetFileService(ctx);
				name = fileservice.GetFileName(filepath);
			}
			catch (Exception)
			{
				int length = EncodeStream.GetStringLength<string>(filepath, 447, 392);
				int index = length;
				name = filepath;
				// Pre-decrement starts the scan at length - 1 and walks toward the front, so the
				// last separator wins.
				while (--index >= 0)
				{
					char c = DotStuffedReader.CharAt<string>(filepath, index, 'Λ', 907);
					if (c == '\\' || c == '/' || c == ':')
					{
						// Keeps the length - index - 1 characters after the separator: in
						// "dir/a.txt" the slash is at 3, and 9 - 3 - 1 = 5 characters, "a.txt",
						// remain.
						name = MonthNameProvider.SubstringOf<string>(filepath, index + 1, length - index - 1, 840, 798);
						break;
					}
				}
			}
			return name;
		}

		/// <summary>
		/// Re-keys htInput in place. Each string key is replaced by the result of
		/// TransferEventsBase.EncodeValue, other keys are kept, and values follow their keys. A
		/// null table is left alone.
		/// </summary>
		public static void CopyHashtable(ObjectTable htInput)
		{
			if (htInput == null)
			{
				return;
			}

			// Collects the new pairs in a separate table first, so htInput is not changed while
			// its own keys are being enumerated.
			ObjectTable htChanged = new ObjectTable();
			ListCursor itr = GetHashtableEnumerator(htInput);
			while (itr.HasNext())
			{
				object objKey = itr.Next();
				object objValue = htInput.Get(objKey);
				if (objKey is string)
				{
					htChanged.Set(TransferEventsBase.EncodeValue<string>((string)objKey, 'j', 113), objValue);
				}
				else
				{
					htChanged.Set(objKey, objValue);
				}
			}

			// Empties the input before refilling it, so the old string keys do not stay beside
			// their re-keyed copies.
			TripleDesHelper.ClearTable<Hashtable>(htInput, 53, '\u0014');

			itr = GetHashtableEnumerator(htChanged);
			while (itr.HasNext())
			{
				object objKey = itr.Next();
				object objValue = htChanged.Get(objKey);
				htInput.Set(objKey, objValue);
			}
		}

		/// <summary>
		/// Last path component of path, after ResolvePath has turned a URI into a local path.
		/// </summary>
		public static string GetPathName(string path)
		{
			return new FileInfoWrapper(ResolvePath(path)).GetName();
		}

		/// <summary>
		/// Length in bytes from FileInfoWrapper, after the same URI resolution as GetPathName.
		/// </summary>
		public static long GetFileSize(string path)
		{
			return new FileInfoWrapper(ResolvePath(path)).GetLength();
		}

		/// <summary>
		/// An absolute URI (a file URI, or a rooted path, which parses as one) is replaced by its
		/// local path. Non-URIs, and URIs whose lookup throws, come back unchanged.
		/// </summary>
		public static string ResolvePath(string path)
		{
			object resolved = path;
			Uri uri = null;
			// Only an absolute URI goes on to conversion; text that TryCreateUri cannot read as
			// one is returned as given.
			if (PortOperationBase.TryCreateUri<string>(path, UriKind.Absolute, ref uri, 187, 142))
			{
				try
				{
					// Any exception from the conversion is swallowed below, leaving resolved at
					// the original path.
					resolved = new UriWrapper(path).GetLocalPath();
				}
				catch (Exception)
				{
				}
			}
			return resolved as string;
		}

		/// <summary>
		/// Keeps pumping events under the lock on key until millisec milliseconds have passed. Each
		/// round calls DoEventsLocked with timeout 50, which that method caps at a wait of at most
		/// 20 ms, so the deadline is rechecked after each short wait. A millisec of 0 or less runs
		/// no rounds at all.
		/// </summary>
		public static void ProcessEventsFor(object key, int millisec)
		{
			long ticksDone = ArrayUtil.CurrentTimeMillis() + millisec;

			while (ArrayUtil.CurrentTimeMillis() < ticksDone)
			{
				DoEventsLocked(key, 50, true);
			}
		}

		/// <summary>
		/// Acquires the monitor of key, pumps pending events when yield is set, then waits on key
		/// for at most 20 ms. The monitor is released in the finally block, so the RSBException for
		/// a negative timeout, thrown after the lock is taken, still leaves the lock free.
		/// </summary>
		public static void DoEventsLocked(object key, int timeout, bool yield)
		{
			object syncKey;
			// The acquired object is kept in syncKey so the finally block exits the same monitor
			// it entered. An exception from the acquire itself happens before the try and needs no
			// release.
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncKey = key, 'Ƌ', 418);
			try
			{
				if (timeout < 0)
				{
					throw new RSBException("UtilitiesDoEvents", "Timeout.");
				}
				if (yield)
				{
					ConnectionForwarder.PumpEvents(369, 335);
				}
				if (timeout > 0)
				{
					// A timeout of 50 becomes a 20 ms wait and one of 5 stays 5; zero skips the
					// wait entirely.
					ConnectionSettings4.WaitOnLock<object>(key, timeout > 20 ? 20 : timeout, 435, 477);
				}
			}
			finally
			{
				Monitor.Exit(syncKey);
			}
		}

		/// <summary>
		/// Tries to create a lock file named from GetPathName(fileName) joined with ".lock" inside
		/// lockDir, which defaults to NormalizePath(fileName). Returns the lock file's path when
		/// this call created it. Returns "" when the file already existed or creation failed with
		/// an IOException, and any other creation error becomes RSBException. Callers must treat ""
		/// as "not acquired".
		/// </summary>
		public static string AcquireLockFile(string lockDir, string fileName)
		{
			if (lockDir == null)
			{
				lockDir = NormalizePath(fileName);
			}
			string lockFile = CombineRelativePath(lockDir, PathAndCryptoSupport.JoinPaths<string, string>(GetPathName(fileName), ".lock", 594, 629));
			// The existence check is only a shortcut; the result of CreateNewFile below is what
			// decides the return value.
			if (FileExists(lockFile))
			{
				return "";
			}

			// The folder is created first, so a missing lockDir does not surface as an IOException
			// from CreateNewFile and get reported as a lock that was not acquired.
			EnsureDirectory(lockDir);
			bool created = false;
			try
			{
				created = new FileInfoWrapper(lockFile).CreateNewFile();
			}
			catch (Exception ex)
			{
				if (!(ex is IOException))
				{
					throw new RSBException("CoreException", ExceptionMessage(ex));
				}
			}
			return created ? lockFile : "";
		}

		/// <summary>
		/// Deletes path only if FileExists sees it, so a missing file is not an error; FileExists
		/// also returns false for a path it cannot check.
		/// </summary>
		public static void DeleteFile(string path)
		{
			if (FileExists(path))
			{
				new FileInfoWrapper(path).Delete();
			}
		}

		/// <summary>
		/// Reads the whole file through the context's file service. The stream is closed by
		/// ReadStreamBytes, and any failure, a missing service included, is rethrown as
		/// BusException wrapping the original.
		/// </summary>
		public static byte[] ReadAllBytes(RSBContext ctx, string filename)
		{
			byte[] data;
			try
			{
				RSBFileService fileservice = GetFileService(ctx);
				data = ReadStreamBytes(fileservice.Open(filename, "r", false));
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
			return data;
		}

		/// <summary>
		/// Copies input to its end in 10240-byte chunks and returns the collected bytes. The stream
		/// is closed in the finally block whether reading succeeded or not, and errors from closing
		/// are dropped so they cannot replace the read result or its exception.
		/// </summary>
		internal static byte[] ReadStreamBytes(InputStream input)
		{
			ByteBuffer2 output = new ByteBuffer2();
			try
			{
				byte[] buffer = new byte[10240];
				int count;
				// The loop ends on the first read that returns 0 or less, which marks the end of
				// the stream.
				while ((count = input.Read(buffer, 0, 10240)) > 0)
				{
					output.AppendRange(buffer, 0, count);
				}
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
			finally
			{
				try
				{
					if (input != null)
					{
						input.Close();
					}
				}
				catch (Exception)
				{
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// Writes the whole array with overwrite on and append off.
		/// </summary>
		public static void WriteAllBytes(RSBContext ctx, byte[] data, string destName)
		{
			WriteBytesOverwrite(ctx, data, destName, true);
		}

		public static void WriteBytesOverwrite(RSBContext ctx, byte[] data, string destName, bool overwrite)
		{
			WriteBytesOptional(ctx, data, destName, overwrite, false);
		}

		/// <summary>
		/// Writes the whole array from offset 0; a null data throws NullReferenceException here,
		/// before any file is opened.
		/// </summary>
		public static void WriteBytesOptional(RSBContext ctx, byte[] data, string destName, bool overwrite, bool append)
		{
			WriteBytesRange(ctx, data, destName, overwrite, append, 0, data.Length);
		}

		/// <summary>
		/// Opens destName through the file service and writes length bytes of data starting at
		/// offset. The mode is "fw", joined with "+" when appending, and overwrite goes to
		/// OpenWrite unchanged. Only IOException is wrapped into BusException; other exceptions,
		/// such as the missing-service BusException, pass through unchanged. An opened stream is
		/// closed in finally, and close errors are ignored.
		/// </summary>
		private static void WriteBytesRange(RSBContext ctx, byte[] data, string destName, bool overwrite, bool append, int offset, int length)
		{
			object fos = null;
			try
			{
				RSBFileService fileservice = GetFileService(ctx);
				string flag = "fw";

				if (append)
				{
					flag = PathAndCryptoSupport.JoinPaths<string, string>(flag, "+", 934, 897);
				}
				fos = fileservice.OpenWrite(destName, flag, overwrite);

				RsaPublicKeyDecoder.WriteToStream<Stream>((Stream)fos, data, offset, length, 493, 472);
			}
			catch (IOException ex)
			{
				throw new BusException(ex);
			}
			finally
			{
				try
				{
					if (fos as Stream != null)
					{
						IoHelper.CloseStream<Stream>(fos as Stream, 'ʙ', 658);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Writes data while keeping destName under the size given by the maxlogfilesize input.
		/// With no cap, which is what a missing or unparsable input gives (-1 from ParseSizeBytes),
		/// it is a plain WriteBytesOptional. Otherwise each pass writes the amount
		/// ProtocolHandler.SelectLimit allows, given the free room and the bytes still to write.
		/// TrimLogFile then rotates the file once it reaches the cap.
		/// </summary>
		public static void WriteBytesRotating(RSBContext ctx, byte[] data, string destName, bool overwrite, bool append)
		{
			long logSize = ParseSizeBytes(ctx.GetInput("maxlogfilesize"));
			int size = data.Length;
			if (logSize <= 0)
			{
				WriteBytesOptional(ctx, data, destName, overwrite, append);
			}
			else
			{
				int offset = 0;
				while (size > 0)
				{
					long current = GetFileSizeSafe(destName);
					// Free room is the cap minus the current size. GetFileSizeSafe reports 0 for a
					// file that was just rotated away, so the pass after a rotation sees the whole
					// cap as free.
					int length = (int)ProtocolHandler.SelectLimit(logSize - current, size, 'Ʉ', 619);
					// A pass that gets no room writes nothing; the TrimLogFile call below then
					// rotates the full file, which gives the next pass room.
					if (length > 0)
					{
						WriteBytesRange(ctx, data, destName, overwrite, append, offset, length);
						offset += length;
						size -= length;
					}
					TrimLogFile(destName, logSize);
				}
			}
		}

		/// <summary>
		/// Same as TrimLogFile, with the cap given as text such as "10m" and parsed by
		/// ParseSizeBytes.
		/// </summary>
		public static void TrimLogFileTo(string destName, string logSize)
		{
			TrimLogFile(destName, ParseSizeBytes(logSize));
		}

		/// <summary>
		/// Rotates destName once its size has reached logSize. A cap of 0 or less turns trimming
		/// off, and a file smaller than the cap is left untouched.
		/// </summary>
		public static void TrimLogFile(string destName, long logSize)
		{
			if (logSize <= 0)
			{
				return;
			}
			FileInfoWrapper f = new FileInfoWrapper(destName);

			if (f.Size < logSize)
			{
				return;
			}
			RotateLogFile(destName);
		}

		/// <summary>
		/// Renames srcFile within its parent folder to a name built from its base name, the current
		/// timestamp and its extension. The name is split at the dot position FindTextIndex
		/// reports, and the part after that dot is kept as the extension. When the candidate
		/// already exists, the loop rebuilds it with a fresh timestamp until a free name turns up,
		/// so this rename does not replace an earlier rotated file.
		/// </summary>
		public static void RotateLogFile(string srcFile)
		{
			FileInfoWrapper file = new FileInfoWrapper(srcFile);
			while (true)
			{
				DateTime now = OpmlReader.GetTimestamp(404, 402);
				string timestamp = MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref now, TimeStampFilenameFormat, 70, 47);
				string baseName = file.GetName();
				string ext = "";
				int dotPos = ConnectionHandlerBase2.FindTextIndex<string, string>(baseName, ".", 48, 88);
				if (dotPos > -1)
				{
					ext = TextCodec.TailOfString(baseName, dotPos + 1);
					baseName = TextCodec.Substring(baseName, 0, dotPos);
				}

				string fn = TransferPump.ReplaceText<string, string, string>(baseName, "-", timestamp, 'ā', 'Ċ');
				// A file name without an extension gets no extension part.
				if (EncodeStream.GetStringLength<string>(ext, 514, 565) > 0)
				{
					fn = TransferPump.ReplaceText<string, string, string>(fn, ".", ext, 'Ǆ', 'Ǐ');
				}

				FileInfoWrapper newFile = new FileInfoWrapper(file.GetParent(), fn);
				if (!newFile.Exists())
				{
					file.RenameTo(newFile);
					break;
				}
			}
		}

		/// <summary>
		/// Turns a size text into bytes. Null or empty gives -1, a recognized suffix multiplies the
		/// number by 1024, 1048576 or 1073741824, and a number that long.Parse rejects gives -1.
		/// Any parsed result below 102400 is raised to 102400, so "10" gives 102400, and a negative
		/// number also gives 102400 rather than -1. If EncodeValue leaves "5m" unchanged, the
		/// result is 5 × 1048576 = 5242880.
		/// </summary>
		public static long ParseSizeBytes(string logSize)
		{
			if (logSize == null || EncodeStream.GetStringLength<string>(logSize, 437, 386) <= 0)
			{
				return -1;
			}
			// The input goes through TransferEventsBase.EncodeValue before suffix matching, and
			// numstr starts from that transformed text.
			logSize = TransferEventsBase.EncodeValue<string>(logSize, '͐', 843);
			int logSizeFactor = 1;
			string numstr = logSize;
			for (int i = 0; i < sFactors.Length; i++)
			{
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(logSize, sFactors[i], 43, '6'))
				{
					// Removes as many characters from the end as the matched suffix has, leaving
					// the number.
					numstr = TextCodec.Substring(numstr, 0, EncodeStream.GetStringLength<string>(numstr, 946, 901) - EncodeStream.GetStringLength<string>(sFactors[i], 1, 54));
					logSizeFactor = lFactors[i];
					break;
				}
			}

			long amount;
			try
			{
				// The factor is an int, but long.Parse makes the product a long, so "3g" (3 ×
				// 1073741824 = 3221225472) does not overflow an int.
				amount = Math.Max(102400L, logSizeFactor * long.Parse(numstr));
			}
			catch (Exception)
			{
				amount = -1;
			}
			return amount;
		}

		/// <summary>
		/// Reads the whole text at path with a StreamReader, without the file service. Any failure
		/// becomes BusException, and a created reader is handed to ConsumeReader in finally.
		/// </summary>
		public static string ReadAllText(string path)
		{
			TextReader tr = null;
			string text;

			try
			{
				tr = new StreamReader(path);
				text = EdiListener.ReadTextToEnd<TextReader>(tr, 209, 176);
			}
			catch (Exception ex)
			{
				throw new BusException(ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 476, 399));
			}
			finally
			{
				if (tr != null)
				{
					MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader<TextReader>(tr, 448, 501);
				}
			}
			return text;
		}

		/// <summary>
		/// Overwriting form of WriteText.
		/// </summary>
		public static void WriteText(RSBContext ctx, string data, string destfile)
		{
			WriteText(ctx, data, destfile, true);
		}

		/// <summary>
		/// Writes data, encoded with the ASCII encoding name, through the file service. When
		/// overwrite is set, the mode becomes "fw" joined with "+" and OpenWrite gets false as its
		/// third argument. When it is not set, the mode stays "fw" and OpenWrite gets true. Only
		/// IOException is wrapped, and the stream is closed in finally with close errors ignored.
		/// </summary>
		public static void WriteText(RSBContext ctx, string data, string destfile, bool overwrite)
		{
			// Encoding happens before the try, so null data, which GetEncodedBytes turns into
			// null, fails with NullReferenceException at datas.Length rather than with
			// BusException.
			byte[] datas = GetEncodedBytes(data, AsciiEncodingName);

			object os = null;

			try
			{
				RSBFileService fileservice = GetFileService(ctx);

				string flag = "fw";
				if (overwrite)
				{
					flag = PathAndCryptoSupport.JoinPaths<string, string>(flag, "+", 635, 604);
				}

				os = fileservice.OpenWrite(destfile, flag, !overwrite);
				RsaPublicKeyDecoder.WriteToStream<Stream>(os as Stream, datas, 0, datas.Length, 549, 528);
			}
			catch (IOException ex)
			{
				throw new BusException(ex);
			}
			finally
			{
				try
				{
					if ((Stream)os != null)
					{
						IoHelper.CloseStream<Stream>((Stream)os, 'ǚ', 465);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		/// <summary>
		/// Appends str through EdiHelpers.WriteLineTo with a StreamWriter opened in append mode,
		/// which creates the file when it is absent. Errors become BusException, and the writer is
		/// closed in finally.
		/// </summary>
		public static void AppendText(string str, string destfile)
		{
			TextWriter bufferwriter = null;

			try
			{
				bufferwriter = new StreamWriter(destfile, true);
				EdiHelpers.WriteLineTo<TextWriter, string>(bufferwriter, str, '˞', 664);
			}
			catch (Exception ex)
			{
				throw new BusException(ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 946, 993));
			}
			finally
			{
				if (bufferwriter != null)
				{
					bufferwriter.Close();
				}
			}
		}

		/// <summary>
		/// Any failure creating the directory becomes a BusException that carries only the original
		/// message, without the inner exception.
		/// </summary>
		public static void CreateDirectoryOrThrow(string path)
		{
			try
			{
				BreakOutsideLoopException.EnsureDirectory<string>(path, 340, 'đ');
			}
			catch (Exception ex)
			{
				throw new BusException(ex.Message);
			}
		}

		/// <summary>
		///   Combine the two filenames.
		/// </summary>
		public static string CombineRelativePath(string f1, string f2)
		{
			// Returns null when f2 is null. Returns f2 when f1 is null or empty, or when
			// TextAccumulator2.IsRootedPath accepts f2. Otherwise returns f1 joined with f2 by
			// PathAndCryptoSupport.JoinPaths.
			if (f2 == null)
			{
				return null;
			}
			if (IsNullOrEmpty(f1))
			{
				return f2;
			}
			string ret = f2;
			if (!(TextAccumulator2.IsRootedPath(f2, 'ɐ', 'Ȟ') || f1 == null))
			{
				ret = PathAndCryptoSupport.JoinPaths<string, string>(f1, f2, 111, 71);
			}
			return ret;
		}

		/// <summary>
		/// File length in bytes, or 0 both for a missing file and for a path FileInfo cannot
		/// handle, so callers cannot tell an empty file from an absent one.
		/// </summary>
		public static long GetFileSizeSafe(string path)
		{
			try
			{
				FileInfo file = new FileInfo(path);
				if (!file.Exists)
				{
					return 0;
				}
				return file.Length;
			}
			catch (Exception)
			{
				return 0;
			}
		}

		/// <summary>
		/// Returns "" whenever ServiceHeaderWriter.CheckPathState rejects value; otherwise returns
		/// the value as Cookie2.DecodeSegment gives it back.
		/// </summary>
		public static string ToStringOrEmpty(string value)
		{
			if (ServiceHeaderWriter.CheckPathState<string>(value, 906, 'ρ'))
			{
				return Cookie2.DecodeSegment<string>(value, 'í', 237);
			}
			return "";
		}

		/// <summary>
		/// Treats any exception from the existence check, such as one from a malformed path, as
		/// "does not exist".
		/// </summary>
		public static bool FileExists(string fileName)
		{
			try
			{
				return new FileInfoWrapper(fileName).Exists();
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Reports whether the command's first space-separated word matches "EXEC" or "EXECUTE", as
		/// TextHelper2.Matches decides. The command is trimmed first, so leading spaces do not
		/// produce an empty first word.
		/// </summary>
		public static bool IsExecCommand(string command)
		{
			string trimmed = EnumParser.TrimText<string>(command, 372, 381);
			string[] words = SplitByString(trimmed, false, " ");
			return words.Length > 0 && (TextHelper2.Matches<string, string>(words[0], "EXEC", 216, 239) || TextHelper2.Matches<string, string>(words[0], "EXECUTE", 404, 419));
		}

		/// <summary>
		/// Directory part of path, taken by GetDirectoryOf and then passed through
		/// RfcConnection2.BuildPath; AcquireLockFile uses it as the default lock folder.
		/// </summary>
		public static string NormalizePath(string path)
		{
			string directory = MelmeTro.includes.uploadCertModal_rst.GetDirectoryOf<string>(path, 348, 'Š');
			return RfcConnection2.BuildPath<string>(directory, 'ˏ', 737);
		}

		/// <summary>
		/// Creates path through the file service only when CheckPathState returns false for it. The
		/// service is fetched first, so a context without one throws even when nothing would be
		/// created.
		/// </summary>
		public static void CreateDirectory(RSBContext ctx, string path)
		{
			RSBFileService fileservice = GetFileService(ctx);
			if (!ServiceHeaderWriter.CheckPathState<string>(path, 783, 'ͅ'))
			{
				fileservice.CreateDir(path);
			}
		}

		/// <summary>
		/// Same check as CreateDirectory but done locally. Directory.CreateDirectory also creates
		/// any missing parent folders and does nothing for a folder that already exists.
		/// </summary>
		public static void EnsureDirectory(string path)
		{
			if (!ServiceHeaderWriter.CheckPathState<string>(path, 906, 'π'))
			{
				Directory.CreateDirectory(path);
			}
		}

		/// <summary>
		/// Always returns true; a failure, such as a destination that already exists, surfaces as
		/// the exception System.IO throws.
		/// </summary>
		public static bool MoveFile(string srcFile, string destFile)
		{
			// A folder moves as a whole, as the retention's archive moves old log folders.
			if (Directory.Exists(srcFile)) Directory.Move(srcFile, destFile);
			else File.Move(srcFile, destFile);
			return true;
		}

		/// <summary>
		/// Relocates srcFile and always returns true; nothing here compares timestamps. A source
		/// folder goes through File.Move and a file through MelmeTro.api_rst.MoveFile. The target
		/// is destFile itself or, when destFile is an existing folder, the source's own name inside
		/// it.
		/// </summary>
		public static bool CopyFileIfNewer(string srcFile, string destFile)
		{
			FileInfoWrapper dest = new FileInfoWrapper(destFile);
			FileInfoWrapper source = new FileInfoWrapper(srcFile);
			if (source.IsDirectory())
			{
				File.Move(srcFile, CombineRelativePath(destFile, source.GetName()));
			}
			else if (dest.IsDirectory())
			{
				MelmeTro.api_rst.MoveFile<string, string>(srcFile, CombineRelativePath(destFile, source.GetName()), 991, 'η');
			}
			else
			{
				MelmeTro.api_rst.MoveFile<string, string>(srcFile, destFile, 595, 'Ȼ');
			}
			return true;
		}

		/// <summary>
		/// Copies one file. A missing source or a folder source is rejected, and a folder
		/// destination receives the source's name inside it. An existing destination is an error
		/// unless overwrite is set. Full paths are resolved before the copy is handed to
		/// UserDataSettings.CopyFile.
		/// </summary>
		public static void CopyFile(string srcFile, string destFile, bool overwrite)
		{
			FileInfoWrapper source = new FileInfoWrapper(srcFile);
			if (!source.Exists())
			{
				throw new BusException("Source file is not exist.");
			}
			if (source.IsDirectory())
			{
				throw new BusException("Source file is not a file.");
			}
			FileInfoWrapper dest = new FileInfoWrapper(destFile);
			if (dest.IsDirectory())
			{
				dest = new FileInfoWrapper(CombineRelativePath(destFile, source.GetName()));
			}
			if (!overwrite && dest.Exists())
			{
				throw new BusException("Dest file is exist and overwrite is set to false");
			}
			UserDataSettings.CopyFile<string, string>(source.GetFullPath(), dest.GetFullPath(), overwrite, 551, 'ɒ');
		}

		/// <summary>
		/// ctx is not consulted; the lookup is the same as ResolveFirstExisting.
		/// </summary>
		public static string ResolveTemplatePath(RSBContext ctx, string fileName, string folder)
		{
			return ResolveFirstExisting(fileName, folder);
		}

		/// <summary>
		/// Returns the first path in folder that does not exist yet. The first candidate is the
		/// base name joined with the extension part. After that, Asn1BitString.JoinValues combines
		/// the base name, the counter 1, 2 and so on, and the extension part in that order. The
		/// base name comes from GetBaseName and the extension part from ToStringOrEmpty, each
		/// applied to fileName.
		/// </summary>
		public static string ResolveFirstExisting(string fileName, string folder)
		{
			string baseName = GetBaseName(fileName);
			string ext = ToStringOrEmpty(fileName);
			string candidate = PathAndCryptoSupport.JoinPaths<string, string>(baseName, ext, 902, 929);
			int counter = 0;
			string path = CombineRelativePath(folder, candidate);
			while (FileExists(path))
			{
				candidate = (string)Asn1BitString.JoinValues<object, object, object>(baseName, ++counter, ext, 863, 831);
				path = CombineRelativePath(folder, candidate);
			}
			return path;
		}

		public static string GetBaseName(RSBContext ctx, string fileName)
		{
			return GetBaseName(fileName);
		}

		/// <summary>
		/// The base name as ValidateElement.GetFileLabel returns it.
		/// </summary>
		public static string GetBaseName(string fileName)
		{
			return ValidateElement.GetFileLabel<string>(fileName, 850, 869);
		}

		/// <summary>
		/// Delegates to UdpConnection.GetFilesMatching with the path and pattern.
		/// </summary>
		public static string[] SplitString(string path, string pattern)
		{
			return UdpConnection.GetFilesMatching(path, pattern, 910, 917);
		}

		/// <summary>
		/// The files a path names: the path itself when it is a file, the files in it when it is a
		/// folder (with its subfolders too unless filesOnly), null when it does not exist.
		/// </summary>
		public static string[] ListFiles(string path, bool filesOnly)
		{
			if (File.Exists(path))
			{
				return new string[] { path };
			}
			if (!Directory.Exists(path))
			{
				return null;
			}
			// Neither branch descends into subfolders. GetFileSystemEntries lists the folder's
			// immediate subfolders next to its files, and GetFiles lists only files, both prefixed
			// with path.
			return filesOnly ? Directory.GetFiles(path) : Directory.GetFileSystemEntries(path);
		}

		/// <summary>
		/// Names of the immediate subfolders of path that match pattern; Directory.GetDirectories
		/// throws when path does not exist.
		/// </summary>
		public static string[] SplitStringStrict(string path, string pattern)
		{
			return Directory.GetDirectories(path, pattern);
		}

		/// <summary>
		/// Reorders target by the keys at the same positions in sortBy, using an insertion sort.
		/// Each key goes after every earlier key that compares less than or equal to it, so equal
		/// keys keep their input order. Keys [3, 1, 3] with target [a, b, c] give [b, a, c]. Any
		/// IComparable value is accepted as a key, strings included; any other value throws.
		/// </summary>
		public static UntypedList SortByKeys(UntypedList target, UntypedList sortBy)
		{
			if (target == null)
			{
				throw new BusException("The target list can not be null.");
			}
			if (sortBy == null)
			{
				throw new BusException("The sortby list can not be null.");
			}
			if (target.CountItems() != sortBy.CountItems())
			{
				throw new BusException("The target list and sortby list must have the same length.");
			}

			UntypedList sorted = new UntypedList();
			UntypedList keys = new UntypedList();
			for (int i = 0; i < sortBy.CountItems(); i++)
			{
				object value = sortBy.PeekAt(i);
				if (!(value is IComparable))
				{
					throw new BusException("Non-numeric value can not be used to sort the list.");
				}
				IComparable key = (IComparable)value;

				int pos = 0;
				// Scans for the first stored key greater than the new one; this scan makes the
				// sort quadratic in the list length.
				while (pos < keys.CountItems() && ((IComparable)keys.PeekAt(pos)).CompareTo(key) <= 0)
				{
					pos++;
				}

				// No greater key exists, so the pair goes to the end of both lists, which keeps
				// them the same length and aligned.
				if (pos >= keys.CountItems())
				{
					SessionHandler.CollectState<ArrayList, object>(sorted, target.PeekAt(i), 982, 947);
					SessionHandler.CollectState<ArrayList, object>(keys, key, 811, 846);
				}
				else
				{
					sorted.InsertValue(target.PeekAt(i), pos);
					keys.InsertValue(key, pos);
				}
			}
			return sorted;
		}

		/// <summary>
		/// Delegates to XPathNode.DeleteFile with path.
		/// </summary>
		public static void DeleteDirectory(string path)
		{
			XPathNode.DeleteFile<string>(path, 169, 135);
		}

		/// <summary>
		/// Passes path to DirectoryCleaner.DeleteFolder with true and always reports true.
		/// </summary>
		public static bool CreateFolderRecursive(string path)
		{
			DirectoryCleaner.DeleteFolder<string>(path, true, 295, 289);
			return true;
		}

		public static bool IsDirectory(string path)
		{
			return new FileInfoWrapper(path).IsDirectory();
		}

		/// <summary>
		/// Null and empty paths are returned unchanged, and a path that RfcConnection2.BuildPath
		/// fails on is returned as given rather than throwing.
		/// </summary>
		public static string GetFullPath(string path)
		{
			if (path != null && EncodeStream.GetStringLength<string>(path, 560, 519) > 0)
			{
				try
				{
					path = RfcConnection2.BuildPath<string>(path, 'Ω', 903);
				}
				catch (Exception)
				{
				}
			}
			return path;
		}

		public static string TrimValue(string value)
		{
			return EnumParser.TrimText<string>(value, 135, 140);
		}

		public static bool IsBlank(string value)
		{
			return TextAccumulator2.IsRootedPath(value, 'Z', '\u0014');
		}

		/// <summary>
		/// Tests only whether value parses as a double in the current culture; the parsed number is
		/// discarded.
		/// </summary>
		public static bool TryParseDouble(string value)
		{
			double result = 0d;
			return double.TryParse(value, out result);
		}

		public static bool IsAsciiLetter(char c)
		{
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z');
		}

		/// <summary>
		/// Reads the named input, trims it and parses it as a long before narrowing to int. A
		/// missing or non-numeric input throws BusException naming the input.
		/// </summary>
		public static int GetIntInput(RSBContext ctx, string name, string label)
		{
			try
			{
				return (int)MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong<string>(EnumParser.TrimText<string>(ctx.GetInput(name), 663, 669), '˃', 747);
			}
			catch (Exception)
			{
				throw new BusException("You must provide an integer value for " + name);
			}
		}

		/// <summary>
		/// Indexed form: reads the index-th value of the named input, and the error names it as
		/// name#index, for example "port#2".
		/// </summary>
		public static int GetIntInputOrDefault(RSBContext ctx, string name, int index, string label)
		{
			try
			{
				return (int)MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong<string>(EnumParser.TrimText<string>(ctx.GetInput(name, index), 208, 218), '¼', 148);
			}
			catch (Exception)
			{
				throw new BusException(string.Concat(new object[] { "You must provide an integer value for ", name, "#", index }));
			}
		}

		/// <summary>
		/// Parses through NumberParser.ParseIntValue; any failure becomes a BusException built from
		/// the offending value.
		/// </summary>
		public static int ParseIntOrThrow(string value)
		{
			try
			{
				return NumberParser.ParseIntValue<string>(value, 277, 324);
			}
			catch (Exception)
			{
				throw new BusException(TransferPump.ReplaceText<string, string, string>("The value ", value, " is not a valid integer.", 'Â', 'É'));
			}
		}

		public static double ParseDoubleOrDefault(string doubleStr, double defaultValue)
		{
			return ParseDoubleCore(doubleStr, defaultValue, null);
		}

		public static double ParseDouble(string doubleStr, double defaultValue, CultureInfo culture)
		{
			return ParseDoubleCore(doubleStr, defaultValue, culture);
		}

		/// <summary>
		/// Returns defaultValue only for null or empty text; non-empty text that does not parse
		/// throws BusException instead of falling back.
		/// </summary>
		public static double ParseDoubleCore(string doubleStr, double defaultValue, CultureInfo culture)
		{
			double modifyValue = defaultValue;

			if (IsNullOrEmpty(doubleStr))
			{
				return defaultValue;
			}
			// Exactly one TryParse runs. With no culture, the first clause parses in the current
			// culture and the second is true. With a culture, the first clause is true and the
			// second parses with NumberStyles.Any in that culture. So "1,5" with a culture that
			// uses a decimal comma gives 1.5, and NumberStyles.Any also admits thousands
			// separators, currency symbols and parentheses.
			if ((culture != null || double.TryParse(doubleStr, out modifyValue)) && (culture == null || double.TryParse(doubleStr, NumberStyles.Any, culture, out modifyValue)))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing double value [", doubleStr, "].", 'ĵ', 'ľ'));
		}

		public static float ParseFloatOrDefault(string floatStr, float defaultValue)
		{
			return ParseFloat(floatStr, defaultValue, null);
		}

		/// <summary>
		/// Same rules as ParseDoubleCore, for float: empty text gives the default, unparsable text
		/// throws.
		/// </summary>
		public static float ParseFloat(string floatStr, float defaultValue, CultureInfo culture)
		{
			float modifyValue = defaultValue;

			if (IsNullOrEmpty(floatStr))
			{
				return modifyValue;
			}
			if ((culture != null || float.TryParse(floatStr, out modifyValue)) && (culture == null || float.TryParse(floatStr, NumberStyles.Any, culture, out modifyValue)))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing float value [", floatStr, "].", 'Ń', 'ň'));
		}

		public static short ParseShortOrDefault(string shortStr, short defaultValue)
		{
			return ParseShort(shortStr, defaultValue, null);
		}

		/// <summary>
		/// Same rules for short; a value outside -32768 to 32767, such as "40000", fails TryParse
		/// and throws rather than returning the default.
		/// </summary>
		public static short ParseShort(string shortStr, short defaultValue, CultureInfo culture)
		{
			short modifyValue = defaultValue;

			if (IsNullOrEmpty(shortStr))
			{
				return modifyValue;
			}
			if ((culture != null || short.TryParse(shortStr, out modifyValue)) && (culture == null || short.TryParse(shortStr, NumberStyles.Any, culture, out modifyValue)))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing short value [", shortStr, "].", 'Ψ', 'Σ'));
		}

		public static byte ParseByteOrDefault(string byteStr, byte defaultValue)
		{
			return ParseByte(byteStr, defaultValue, null);
		}

		/// <summary>
		/// Same rules for byte, with the two parse attempts made through EdiListener.TryParseByte
		/// and AddressResolver2.TryParseByte.
		/// </summary>
		public static byte ParseByte(string byteStr, byte defaultValue, CultureInfo culture)
		{
			byte modifyValue = defaultValue;

			if (IsNullOrEmpty(byteStr))
			{
				return modifyValue;
			}
			if ((culture != null || EdiListener.TryParseByte<string>(byteStr, ref modifyValue, 795, 788)) && (culture == null || AddressResolver2.TryParseByte<IFormatProvider, string>(byteStr, NumberStyles.Any, culture, ref modifyValue, 642, 'ʝ')))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing short value [", byteStr, "].", 'Ȝ', 'ȗ'));
		}

		public static int ParseIntOrDefault(string intStr, int defaultValue)
		{
			return ParseInt(intStr, defaultValue, null);
		}

		/// <summary>
		/// Same rules for int.
		/// </summary>
		public static int ParseInt(string intStr, int defaultValue, CultureInfo culture)
		{
			int modifyValue = defaultValue;

			if (IsNullOrEmpty(intStr))
			{
				return modifyValue;
			}
			if ((culture != null || int.TryParse(intStr, out modifyValue)) && (culture == null || int.TryParse(intStr, NumberStyles.Any, culture, out modifyValue)))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing int value [", intStr, "].", 'ρ', 'ϊ'));
		}

		public static long ParseLongOrDefault(string longStr, long defaultValue)
		{
			return ParseLong(longStr, defaultValue, null);
		}

		/// <summary>
		/// Same rules for long, through ProgressOutputSink.TryParseLong and
		/// ObjectStack.TryParseNumber.
		/// </summary>
		public static long ParseLong(string longStr, long defaultValue, CultureInfo culture)
		{
			long modifyValue = defaultValue;
			if (IsNullOrEmpty(longStr))
			{
				return modifyValue;
			}
			if ((culture != null || ProgressOutputSink.TryParseLong<string>(longStr, ref modifyValue, 951, 1011)) && (culture == null || ObjectStack.TryParseNumber<IFormatProvider, string>(longStr, NumberStyles.Any, culture, ref modifyValue, 175, 'ê')))
			{
				return modifyValue;
			}
			throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing long value [", longStr, "].", 'Ν', 'Ζ'));
		}

		/// <summary>
		/// Maps "1", "y", "yes" and "true" to true and "0", "n", "no" and "false" to false, after
		/// trimming and TransferEventsBase.EncodeValue. Null or empty gives defaultValue, and any
		/// other word throws BusException quoting the transformed text.
		/// </summary>
		public static bool ParseBool(string boolStr, bool defaultValue)
		{
			if (IsNullOrEmpty(boolStr))
			{
				return defaultValue;
			}
			boolStr = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(boolStr, 835, 841), '̑', 778);
			if (TextHelper2.Matches<string, string>(boolStr, "1", 294, 273) || TextHelper2.Matches<string, string>(boolStr, "y", 864, 855) || TextHelper2.Matches<string, string>(boolStr, "yes", 866, 853) || TextHelper2.Matches<string, string>(boolStr, "true", 487, 464))
			{
				return true;
			}
			else if (TextHelper2.Matches<string, string>(boolStr, "0", 686, 665) || TextHelper2.Matches<string, string>(boolStr, "n", 378, 333) || boolStr.Equals("no") || boolStr.Equals("false"))
			{
				return false;
			}
			throw new BusException("Error parsing boolean value [" + boolStr + "].");
		}

		public static DateTime ParseDateTimeOrDefault(string str, DateTime defaultValue)
		{
			return ParseDateTimeOrDefault(str, defaultValue, null);
		}

		public static DateTime ParseDateTimeOrDefault(string str, DateTime defaultValue, string formatStr)
		{
			return ParseDateTime(str, defaultValue, formatStr, false);
		}

		/// <summary>
		/// Empty str returns defaultValue, a missing format uses the loose parser, and a given
		/// format uses exact parsing. Every parse failure is rethrown as BusException quoting str.
		/// </summary>
		public static DateTime ParseDateTime(string str, DateTime defaultValue, string formatStr, bool isISODate)
		{
			if (IsNullOrEmpty(str))
			{
				return defaultValue;
			}

			DateTime dateobj;
			try
			{
				if (IsNullOrEmpty(formatStr))
				{
					dateobj = ParseDateLoose(str, isISODate);
				}
				else
				{
					dateobj = ParseDateWithFormat(str, formatStr, isISODate);
				}
			}
			catch (Exception)
			{
				throw new BusException(TransferPump.ReplaceText<string, string, string>("Error parsing Date value [", str, "].", 'ϛ', 'ϐ'));
			}
			return dateobj;
		}

		public static FlexibleDateTime ParseFlexibleDateOrDefault(string str, FlexibleDateTime defaultValue)
		{
			return ParseFlexibleDateOrDefault(str, defaultValue, null);
		}

		public static FlexibleDateTime ParseFlexibleDateOrDefault(string str, FlexibleDateTime defaultValue, string formatStr)
		{
			return ParseFlexibleDate(str, defaultValue, formatStr, false);
		}

		/// <summary>
		/// Only empty input falls back to defaultValue. Everything else, a null formatStr included,
		/// goes to FlexibleDateTime.ParseExactStrict, and its failures are not caught here.
		/// </summary>
		public static FlexibleDateTime ParseFlexibleDate(string str, FlexibleDateTime defaultValue, string formatStr, bool isISODate)
		{
			if (IsNullOrEmpty(str))
			{
				return defaultValue;
			}
			return FlexibleDateTime.ParseExactStrict(str, formatStr, isISODate);
		}

		public static string DefaultIfEmpty(string str, string defaultValue)
		{
			return (IsNullOrEmpty(str) ? defaultValue : str);
		}

		/// <summary>
		///   Returns a string representation of an object - if the object is
		///   null, an empty string is returned.
		/// </summary>
		public static string FormatValue(object value)
		{
			return FormatObject(value, MelmeTro.ExcelOps.Open.GetInvariantCulture('ˑ', '˩'));
		}

		/// <summary>
		/// Null gives "". DateTime values use the fixed DateTimeFormat pattern in culture rather
		/// than the culture's own pattern. Other IFormattable values use their general format in
		/// culture, so 1.5 with the invariant culture gives "1.5". Anything else goes through
		/// EdiHelpers.FormatAsString.
		/// </summary>
		public static string FormatObject(object value, CultureInfo culture)
		{
			if (value == null)
			{
				return "";
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToString(DateTimeFormat, culture);
			}
			if (value is IFormattable)
			{
				return ((IFormattable)value).ToString(null, culture);
			}
			return EdiHelpers.FormatAsString<object>(value, '\u000C', 74);
		}

		public static bool EqualsIgnoreCase(string str1, string str2)
		{
			return EqualsIgnoreCase(str1, str2, null);
		}

		/// <summary>
		/// When either side is null, SendFileOpBase.AreEqual decides. With a culture,
		/// CompareInfo.Compare with IgnoreCase decides, so the result follows that culture's casing
		/// rules. Without one, TextCodec.EqualsIgnoreCase decides.
		/// </summary>
		public static bool EqualsIgnoreCase(string str1, string str2, CultureInfo culture)
		{
			if (str1 == null || str2 == null)
			{
				return MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(str1, str2, 'ȗ', 'Ȫ');
			}
			else if (culture == null)
			{
				return TextCodec.EqualsIgnoreCase(str1, str2);
			}
			else
			{
				return culture.CompareInfo.Compare(str1, str2, CompareOptions.IgnoreCase) == 0;
			}
		}

		public static bool EqualsIgnoreCaseDefault(string str1, string str2)
		{
			return EqualsIgnoreCase(str1, str2, DefaultCulture);
		}

		public static string ToLowerCase(string str)
		{
			return ToLowerCase(str, null);
		}

		/// <summary>
		/// Null stays null. With a culture, string.ToLower applies that culture's casing rules;
		/// without one, the text goes through TransferEventsBase.EncodeValue.
		/// </summary>
		public static string ToLowerCase(string str, CultureInfo culture)
		{
			if (str == null)
			{
				return null;
			}
			if (culture == null)
			{
				return TransferEventsBase.EncodeValue<string>(str, 'Ζ', 909);
			}
			return str.ToLower(culture);
		}

		public static string ToUpperCase(string str)
		{
			return ToUpperCase(str, null);
		}

		/// <summary>
		/// Null stays null; a given culture is passed on to WebEnd.ToUpperWithCulture.
		/// </summary>
		public static string ToUpperCase(string str, CultureInfo culture)
		{
			if (str == null)
			{
				return null;
			}
			if (culture == null)
			{
				return EnumParser.TrimText<string>(str, 157, 148);
			}
			return MelmeTro.As4portOps.WebEnd.ToUpperWithCulture<CultureInfo, string>(str, culture, 902, 978);
		}

		public static string ToLowerDefault(string str)
		{
			return ToLowerCase(str, DefaultCulture);
		}

		public static string ToUpperDefault(string str)
		{
			return ToUpperCase(str, DefaultCulture);
		}

		/// <summary>
		/// Fixed "True" and "False" text, independent of culture.
		/// </summary>
		public static string BoolToString(bool value)
		{
			return (value ? "True" : "False");
		}

		public static string IntToString(int value)
		{
			return value.ToString();
		}

		public static string LongToString(long value)
		{
			return value.ToString();
		}

		/// <summary>
		/// Uses the current culture, so the decimal separator follows the thread's culture;
		/// FormatValue is the culture-fixed alternative.
		/// </summary>
		public static string DoubleToString(double value)
		{
			return value.ToString();
		}

		public static string StringToString(string data)
		{
			return data;
		}

		public static string ItemToString(RSBItem item)
		{
			return ItemToString(item, null);
		}

		/// <summary>
		/// An empty indent gives a tab as the header; otherwise the header comes from ReplaceText
		/// over the indent, ValueSeparator and a tab. Entries are separated by ValueSeparator
		/// joined with a tab.
		/// </summary>
		public static string ItemToString(RSBItem item, string indent)
		{
			return ItemToString(item, IsNullOrEmpty(indent) ? "\t" : TransferPump.ReplaceText<string, string, string>(indent, ValueSeparator, "\t", 'ǚ', 'Ǒ'), PathAndCryptoSupport.JoinPaths<string, string>(ValueSeparator, "\t", 324, 355));
		}

		/// <summary>
		/// Lists each attribute of item after header, as "name: value" or, for a multi-valued
		/// attribute, as "name#1: v", "name#2: v" and so on. separator goes before every entry but
		/// the first, and a null header becomes "". If reading the item throws, the text gathered
		/// so far is kept, and "Exception: " with the message is appended after the separator.
		/// </summary>
		public static string ItemToString(RSBItem item, string header, string separator)
		{
			TextBuilder sb = new TextBuilder(header == null ? "" : header);
			string tmpBuff = "";

			try
			{
				string[] attrs = item.ListAttrs();
				for (int i = 0; i < attrs.Length; i++)
				{
					string name = attrs[i];
					int count = item.GetAttrCount(name);
					// An attribute whose count is 0 falls into the loop below and adds nothing.
					if (count == 1)
					{
						sb.Append(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(tmpBuff, name, ": ", item.GetAttr(name), 'ȗ', 563));
						// From the second entry on, the separator precedes each one.
						tmpBuff = separator;
					}
					else
					{
						for (int j = 0; j < count; j++)
						{
							sb.Append(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { tmpBuff, name, "#", j + 1, ": ", item.GetAttr(name, j) }, 94, '\u001D'));
							tmpBuff = separator;
						}
					}
				}
			}
			catch (Exception e)
			{
				sb.Append(TransferPump.ReplaceText<string, string, string>(tmpBuff, "Exception: ", ExceptionMessage(e), 'ͅ', '͎'));
			}

			return sb.ToString();
		}

		public static string CapitalizeFirst(string str)
		{
			return PathAndCryptoSupport.JoinPaths<string, string>(EnumParser.TrimText<string>(TextCodec.Substring(str, 0, 1), 848, 857), TextCodec.TailOfString(str, 1), 809, 782);
		}

		/// <summary>
		/// Length comes from EncodeStream.GetStringLength; only a null string or one of length 0
		/// counts as empty, and whitespace does not.
		/// </summary>
		public static bool IsNullOrEmpty(string str)
		{
			return str == null || !(EncodeStream.GetStringLength<string>(str, 16, 39) > 0);
		}

		/// <summary>
		/// Passes the normalized text to ReplaceText together with "'" and "%27".
		/// </summary>
		public static string EscapeSingleQuote(string str)
		{
			return TransferPump.ReplaceText<string, string, string>(StringHelpers.NormalizeString(str), "'", "%27", 'G', 'K');
		}

		public static string TokenizeString(string str)
		{
			return StringHelpers.Tokenize(str);
		}

		/// <summary>
		/// After EscapeSingleQuote, optionally upper-cases the two characters after each '%', so
		/// "a%2f" becomes "a%2F". A '%' in either of the last two positions is left alone, because
		/// the loop stops two characters before the end and never reads past it.
		/// </summary>
		public static string UrlEncode(string str, bool normalizeEscapes)
		{
			string encoded = EscapeSingleQuote(str);
			if (IsNullOrEmpty(encoded) || !normalizeEscapes)
			{
				return encoded;
			}

			char[] chars = ConfigKeys5.ConvertToChars<string>(encoded, 978, 959);
			for (int i = 0; i < chars.Length - 2; i++)
			{
				if (chars[i] == '%')
				{
					chars[i + 1] = char.ToUpperInvariant(chars[i + 1]);
					chars[i + 2] = char.ToUpperInvariant(chars[i + 2]);
				}
			}
			return new string(chars);
		}

		public static string ToSnakeCase(string str)
		{
			return ToSnakeCase(str, false);
		}

		/// <summary>
		/// Builds an identifier from str. Lower-case letters, digits, '-' and '_' are kept.
		/// Upper-case letters are kept or, with lowerCase, shifted to lower case. Any character
		/// above 'z', non-ASCII included, becomes two letters from 'a' to 'p' per UTF-8 byte. Every
		/// other character, or run of them, becomes a single '_'.
		/// </summary>
		public static string ToSnakeCase(string str, bool lowerCase)
		{
			TextBuilder sb = new TextBuilder();
			char[] chars = ConfigKeys5.ConvertToChars<string>(str, 100, 9);
			bool colonSeen = false;
			bool underscoreKept = false;
			// '.' as the starting "last" value means a leading replaced character still yields
			// '_'.
			char last = '.';
			for (int i = 0; i < chars.Length; i++)
			{
				char c = chars[i];
				bool special = !((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == ':');
				if (!special)
				{
					if (c == ':')
					{
						// Keeps the first colon unless it is the final character; a trailing or
						// repeated colon becomes '_' unless an underscore was just written.
						if (!colonSeen && i < EncodeStream.GetStringLength<string>(str, 196, 243) - 1)
						{
							last = c;
							sb.Append(c);
							colonSeen = true;
						}
						else if (last != '_')
						{
							sb.Append('_');
							last = '_';
							underscoreKept = false;
						}
					}
					else if (c == '_')
					{
						// Drops an input '_' that directly follows an underscore this method
						// generated, so " _" gives one '_'. Consecutive literal underscores are
						// all kept, because underscoreKept is then true.
						if (!(last == '_' && !underscoreKept))
						{
							sb.Append(c);
						}
						underscoreKept = true;
						last = '_';
					}
					else
					{
						last = c;
						sb.Append(c);
					}
				}
				else if (c >= 'A' && c <= 'Z')
				{
					last = c;
					if (lowerCase)
					{
						// Adds 32, the distance between 'A' and 'a' in ASCII.
						sb.Append((char)(c + 97 - 65));
					}
					else
					{
						sb.Append(c);
					}
				}
				else if (c > 'z')
				{
					byte[] bytes = null;
					try
					{
						bytes = GetEncodedBytes(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(c, "", 412, 401), Utf8EncodingName);
					}
					catch (Exception)
					{
					}
					// Each byte gives its low nibble, then its high nibble, as 'a' + value. 'é' is
					// UTF-8 C3 A9, so C3 gives "dm" and A9 gives "jk", making "dmjk".
					for (int b = 0; b < bytes.Length; b++)
					{
						int low = bytes[b] & 15;
						int high = bytes[b] >> 4;
						sb.Append((char)(low + 97));
						sb.Append((char)(high + 97));
						last = (char)(high + 97);
					}
				}
				else if (last != '_')
				{
					sb.Append('_');
					last = '_';
					underscoreKept = false;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Builds a name of ASCII letters, digits and '_' no longer than 127 characters. Any run of
		/// other characters becomes one '_', and consecutive underscores collapse into one. A
		/// result that is too long is cut at the last generated '_' found among the first 127 input
		/// characters, dropping that '_'. When no such '_' was found, it is hard-cut at 127.
		/// </summary>
		public static string ToSafeIdentifier(string str)
		{
			TextBuilder sb = new TextBuilder();
			char last = '.';
			int cut = -1;
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 842, 893); i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'υ', 981);
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
				{
					if (!(last == '_' && c == '_'))
					{
						sb.Append(c);
					}
					last = c;
				}
				else if (last != '_')
				{
					sb.Append('_');
					last = '_';
					// Output never outgrows the input, so a cut point recorded while i is below
					// 127 always lies inside the first 127 output characters.
					if (i < 127)
					{
						cut = sb.Length - 1;
					}
				}
			}
			if (sb.Length > 127)
			{
				if (cut > 0)
				{
					sb.SetLength(cut);
				}
				else
				{
					sb.SetLength(127);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Replaces '[', ']' and '\'' with '_', writing nothing when the previous output character
		/// is already '_'. Both "a[0]" and "a_[0]" become "a_0_".
		/// </summary>
		public static string ReplaceBrackets(string str)
		{
			TextBuilder sb = new TextBuilder();
			char last = '.';
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 521, 574); i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, '˷', 743);
				if (c == '[' || c == ']' || c == '\'')
				{
					if (last != '_')
					{
						sb.Append('_');
						last = '_';
					}
				}
				else
				{
					sb.Append(c);
					last = c;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Copies str without any '.' characters.
		/// </summary>
		public static string RemoveDots(string str)
		{
			TextBuilder sb = new TextBuilder();
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 352, 343); i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'ʘ', 648);
				if (c != '.')
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Trims each element in place, turns nulls into "", and returns the same array instance.
		/// </summary>
		public static string[] TrimAll(string[] values)
		{
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = TrimOrEmpty(values[i]);
			}
			return values;
		}

		public static string TrimOrEmpty(string str)
		{
			if (str == null)
			{
				return "";
			}
			return EnumParser.TrimText<string>(str, 309, 319);
		}

		/// <summary>
		/// Replaces the five XML special characters with entities by looking up each character's
		/// decimal code in the cached table. The keys "39", "34", "38", "60" and "62" are the codes
		/// of ', ", &amp;, &lt; and &gt;, so "a&lt;b" becomes "a&amp;lt;b". str must not be null.
		/// </summary>
		public static string XmlEscape(string str)
		{
			if (xmlreplacehashentity == null)
			{
				xmlreplacehashentity = new ObjectTable();
				xmlreplacehashentity.Set("39", "&apos;");
				xmlreplacehashentity.Set("34", "&quot;");
				xmlreplacehashentity.Set("38", "&amp;");
				xmlreplacehashentity.Set("60", "&lt;");
				xmlreplacehashentity.Set("62", "&gt;");
			}
			TextBuilder sb = new TextBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'Ȫ', 570);
				if (SumXMinusY2Function.HashtableContainsKey<Hashtable, object>(xmlreplacehashentity, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (int)c, 126, 115), 660, 'ˏ'))
				{
					sb.Append(xmlreplacehashentity.Get(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (int)c, 264, 261)));
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes &amp;lt;, &amp;gt;, &amp;amp;, &amp;apos;, &amp;quot; and numeric references in
		/// decimal (&amp;#65;) or hex (&amp;#x41;), both of which give 'A'. Input without '&amp;'
		/// comes back as the same instance. An '&amp;' that starts none of these is copied, and
		/// scanning goes on at the next character.
		/// </summary>
		public static string XmlUnescape(string str)
		{
			if (SocketSupport.IndexOfChar<string>(str, '&', 481, 423) == -1)
			{
				return str;
			}
			TextBuilder sb = new TextBuilder();
			for (int i = 0; i < str.Length; i++)
			{
				if (DotStuffedReader.CharAt<string>(str, i, 'Ϻ', 1002) == '&')
				{
					if (EncodeStream.GetStringLength<string>(str, 269, 314) >= i + 4 && TextHelper2.Matches<string, string>(TextCodec.Substring(str, i, i + 4), "&lt;", 767, 712))
					{
						sb.Append('<');
						// Adding 3 here and 1 from the loop skips the four characters of "&lt;".
						i += 3;
					}
					else if (EncodeStream.GetStringLength<string>(str, 791, 800) >= i + 4 && TextHelper2.Matches<string, string>(TextCodec.Substring(str, i, i + 4), "&gt;", 537, 558))
					{
						sb.Append('>');
						i += 3;
					}
					else if (EncodeStream.GetStringLength<string>(str, 826, 781) >= i + 5 && TextHelper2.Matches<string, string>(TextCodec.Substring(str, i, i + 5), "&amp;", 290, 277))
					{
						sb.Append('&');
						i += 4;
					}
					else if (EncodeStream.GetStringLength<string>(str, 703, 648) >= i + 6 && TextHelper2.Matches<string, string>(TextCodec.Substring(str, i, i + 6), "&apos;", 532, 547))
					{
						sb.Append('\'');
						i += 5;
					}
					else if (EncodeStream.GetStringLength<string>(str, 421, 402) >= i + 6 && TextHelper2.Matches<string, string>(TextCodec.Substring(str, i, i + 6), "&quot;", 993, 982))
					{
						sb.Append('"');
						i += 5;
					}
					else if (EncodeStream.GetStringLength<string>(str, 205, 250) >= i + 3 && TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(TextCodec.Substring(str, i, i + 3), 'Ϙ', 963), "&#x", 415, 424))
					{
						if (i + 3 >= EncodeStream.GetStringLength<string>(str, 497, 454))
						{
							// With nothing after "&#x", no ';' after it, or no digits before the
							// ';', the '&' is not copied and scanning resumes at the next
							// character, so the rest of the text appears literally.
							continue;
						}
						int end = SearchHelper.FindIndex<string>(str, ';', i + 3, 95, 7);
						if (end == -1)
						{
							continue;
						}
						string hex = TextCodec.Substring(str, i + 3, end);
						if (EncodeStream.GetStringLength<string>(hex, 178, 133) == 0)
						{
							continue;
						}
						// The hex value goes through ParseHexLong and is cast to char, which keeps
						// its low 16 bits. i then moves to the ';', so the loop continues after
						// it.
						sb.Append((char)ParseHexLong(hex));
						i = end;
					}
					else if (EncodeStream.GetStringLength<string>(str, 876, 859) >= i + 2 && DotStuffedReader.CharAt<string>(str, i + 1, 'Ι', 905) == '#')
					{
						if (i + 2 >= EncodeStream.GetStringLength<string>(str, 382, 329))
						{
							continue;
						}
						int end = SearchHelper.FindIndex<string>(str, ';', i + 2, 357, 317);
						if (end == -1)
						{
							continue;
						}
						try
						{
							string number = TextCodec.Substring(str, i + 2, end);
							if (number.Length == 0)
							{
								continue;
							}
							// A decimal number that int.Parse rejects is skipped silently along
							// with the whole reference, since i still moves to the ';' below.
							sb.Append((char)int.Parse(number));
						}
						catch (Exception)
						{
						}
						i = end;
					}
					else
					{
						sb.Append('&');
					}
				}
				else
				{
					sb.Append(str[i]);
				}
			}
			return sb.ToString();
		}

		public static string JsonQuote(string str)
		{
			return JsonQuote(str, true);
		}

		/// <summary>
		/// Escapes str as a JSON string, wrapped in quotes unless quote is false. Null or empty
		/// input gives "" even when quotes are requested.
		/// </summary>
		public static string JsonQuote(string str, bool quote)
		{
			if (IsNullOrEmpty(str))
			{
				return "";
			}

			char prev;
			char ch = '\0';
			TextBuilder sb = new TextBuilder();
			if (quote)
			{
				sb.Append('"');
			}

			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 724, 739); i++)
			{
				prev = ch;
				ch = DotStuffedReader.CharAt<string>(str, i, '\u009D', 141);
				switch (ch)
				{
					case '"':
					case '\\':
						sb.Append('\\').Append(ch);
						break;
					// Only a '/' right after '<' gets a backslash, turning "</" into "<\/"; a '/'
					// after anything else is left as is.
					case '/':
						if (prev == '<')
						{
							sb.Append('\\');
						}
						sb.Append(ch);
						break;
					case '\b':
						sb.Append("\\b");
						break;
					case '\t':
						sb.Append("\\t");
						break;
					case '\n':
						sb.Append("\\n");
						break;
					case '\f':
						sb.Append("\\f");
						break;
					case '\r':
						sb.Append("\\r");
						break;
					default:
						bool plain = ch >= ' ' && (ch < 128 || ch >= 160) && (ch < 8192 || ch >= 8448);
						if (!plain)
						{
							string code = PathAndCryptoSupport.JoinPaths<string, string>("000", FormatHex(ch, 4, false), 882, 853);
							sb.Append(PathAndCryptoSupport.JoinPaths<string, string>("\\u", TextCodec.TailOfString(code, EncodeStream.GetStringLength<string>(code, 857, 878) - 4), 150, 177));
						}
						else
						{
							sb.Append(ch);
						}
						break;
				}
			}
			if (quote)
			{
				sb.Append('"');
			}
			return sb.ToString();
		}

		public static string JsonUnescape(string str)
		{
			if (str == null)
			{
				return "";
			}

			char[] output = new char[EncodeStream.GetStringLength<string>(str, 507, 460)];
			int count = 0;
			for (int i = 0; i < str.Length; i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'ɲ', 610);
				if (c == '\\' && i < EncodeStream.GetStringLength<string>(str, 154, 173) - 1)
				{
					char next = DotStuffedReader.CharAt<string>(str, i + 1, '̙', 777);
					switch (next)
					{
						case '"':
							output[count++] = '"';
							i++;
							continue;
						case '\\':
							output[count++] = '\\';
							i++;
							continue;
						case '/':
							output[count++] = '/';
							i++;
							continue;
						case 'b':
							output[count++] = '\b';
							i++;
							continue;
						case 'f':
							output[count++] = '\f';
							i++;
							continue;
						case 'n':
							output[count++] = '\n';
							i++;
							continue;
						case 'r':
							output[count++] = '\r';
							i++;
							continue;
						case 't':
							output[count++] = '\t';
							i++;
							continue;
					}

					if (next == 'u' && i < EncodeStream.GetStringLength<string>(str, 447, 392) - 5)
					{
						char c1 = DotStuffedReader.CharAt<string>(str, i + 2, 'Ɖ', 409);
						char c2 = DotStuffedReader.CharAt<string>(str, i + 3, 'ȿ', 559);
						char c3 = DotStuffedReader.CharAt<string>(str, i + 4, 'ŷ', 359);
						char c4 = DotStuffedReader.CharAt<string>(str, i + 5, '̮', 830);
						if (IsHexChar(c1) && IsHexChar(c2) && IsHexChar(c3) && IsHexChar(c4))
						{
							output[count++] = (char)((HexCharValue(c1) << 12) + (HexCharValue(c2) << 8) + (HexCharValue(c3) << 4) + HexCharValue(c4));
							i += 5;
							continue;
						}
					}
				}
				output[count++] = c;
			}
			return new string(output, 0, count);
		}

		private static bool IsHexChar(char c)
		{
			return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'F') || (c >= 'a' && c <= 'f');
		}

		/// <summary>
		/// Value of a hex digit. Subtracting 48 covers '0' to '9', and a lower-case letter drops
		/// another 32 to line up with upper case. Letters then drop 7, so 'a' gives 97 - 48 - 32 -
		/// 7 = 10 and 'F' gives 70 - 48 - 7 = 15. Only meaningful for characters IsHexChar accepts.
		/// </summary>
		private static int HexCharValue(char c)
		{
			int num = c - 48;

			if (c >= 'a' && c <= 'f')
			{
				num -= 32;
			}
			if (num > 9)
			{
				num -= 7;
			}

			return num;
		}

		/// <summary>
		///   Replaces the first occurrence of a substring within a string with
		///   another string.
		/// </summary>
		public static string ReplaceFirst(string str, string what, string with)
		{
			// Null or empty str or what leaves str unchanged; a null replacement is treated as "".
			if (IsNullOrEmpty(str) || IsNullOrEmpty(what))
			{
				return str;
			}
			if (with == null)
			{
				with = "";
			}

			string lcStr = TransferEventsBase.EncodeValue<string>(str, '̙', 770);
			// The position is found in transformed copies but applied to the original str, which
			// holds only as long as TransferEventsBase.EncodeValue keeps character positions.
			int index = ConnectionHandlerBase2.FindTextIndex<string, string>(lcStr, ToLowerCase(what), 328, 288);

			if (index != -1)
			{
				string prevStr = TextCodec.Substring(str, 0, index);
				string postStr = TextCodec.TailOfString(str, index + EncodeStream.GetStringLength<string>(what, 186, 141));

				str = prevStr + with + postStr;
			}
			return str;
		}

		public static string ReplaceIfNotEmpty(string str, string what, string with)
		{
			return (str != null && EncodeStream.GetStringLength<string>(str, 896, 951) > 0 ? TransferPump.ReplaceText<string, string, string>(str, what, with, '́', '͌') : str);
		}

		public static string[] SplitByString(string str, string delimiter)
		{
			return SplitByString(str, false, delimiter);
		}

		public static string[] SplitByString(string str, bool removeEmpty, string delimiter)
		{
			return SplitByStringOptions(str, removeEmpty, delimiter, true);
		}

		/// <summary>
		/// Splits on a string delimiter, and null input gives null. With trim on, the whole text
		/// and each part are trimmed, but empty parts are removed before trimming. So "a; ;b" with
		/// removeEmpty gives "a", "", "b".
		/// </summary>
		public static string[] SplitByStringOptions(string str, bool removeEmpty, string delimiter, bool trim)
		{
			if (str == null)
			{
				return null;
			}
			if (trim)
			{
				str = TrimOrEmpty(str);
			}
			string[] parts = str.Split(new string[] { delimiter }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			if (trim)
			{
				parts = TrimAll(parts);
			}
			return parts;
		}

		public static string[] SplitByChar(string str, char delimiter)
		{
			return SplitByChar(str, false, delimiter, false);
		}

		public static string[] SplitByComma(string str, bool removeEmpty)
		{
			return SplitByChar(str, removeEmpty, ',', false);
		}

		public static string[] SplitByChar(string str, bool removeEmpty, char delimiter)
		{
			return SplitByChar(str, removeEmpty, delimiter, false);
		}

		public static string[] SplitByChar(string str, bool removeEmpty, char delimiter, bool unescape)
		{
			return SplitByCharOptions(str, removeEmpty, delimiter, unescape, true);
		}

		/// <summary>
		/// Splits on a character. Without unescape it is a plain split. With unescape, a backslash
		/// hides the delimiter after it and is itself dropped, and two backslashes give one, so
		/// "a\,b,c" splits into "a,b" and "c". Empty parts are dropped only when removeEmpty is
		/// set, and that check also runs before trimming.
		/// </summary>
		public static string[] SplitByCharOptions(string str, bool removeEmpty, char delimiter, bool unescape, bool trim)
		{
			if (str == null)
			{
				return null;
			}
			if (!unescape)
			{
				if (trim)
				{
					str = TrimOrEmpty(str);
				}
				string[] parts = SearchRange.SplitText<string>(str, new char[] { delimiter }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None, 893, 875);
				if (trim)
				{
					parts = TrimAll(parts);
				}
				return parts;
			}

			ListWrapper<string> target = new ListWrapper<string>();
			TextBuilder buf = new TextBuilder();
			if (trim)
			{
				str = TrimOrEmpty(str);
			}

			bool escaped = false;
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 553, 542); i++)
			{
				char ch = DotStuffedReader.CharAt<string>(str, i, 'ȟ', 527);
				// Each backslash flips the escape state, so an even run cancels out and an odd run
				// escapes the next character.
				if (unescape && ch == '\\')
				{
					escaped = !escaped;
				}
				if (ch == delimiter && !escaped)
				{
					string token = EdiHelpers.FormatAsString<object>(buf, 'ͨ', 814);
					if (!(removeEmpty && IsNullOrEmpty(token)))
					{
						target.Add(trim ? TrimOrEmpty(token) : token);
					}
					buf = new TextBuilder();
				}
				else if (!(ch == '\\' && escaped))
				{
					// The backslash that turns escaping on is never copied; any character that is
					// copied ends the escape.
					buf.Append(ch);
					escaped = false;
				}
			}
			// The text after the last delimiter always forms the final part, so "a," gives "a" and
			// "" unless removeEmpty is set.
			if (!(removeEmpty && IsNullOrEmpty(EdiHelpers.FormatAsString<object>(buf, 'Ʌ', 515))))
			{
				target.Add(trim ? TrimOrEmpty(buf.ToString()) : EdiHelpers.FormatAsString<object>(buf, 'ø', 190));
			}
			return target.ToArrayOfType(typeof(string)) as string[];
		}

		/// <summary>
		/// Puts a backslash before every backslash and every occurrence of the separator's first
		/// character. SplitByChar with unescape on then restores the pieces that JoinRange joined
		/// with escape on.
		/// </summary>
		private static string EscapeSeparator(string str, string separator)
		{
			if (str == null)
			{
				return null;
			}
			TextBuilder escaped = new TextBuilder();
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 376, 335); i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'ͯ', 895);
				if (c == '\\' || c == DotStuffedReader.CharAt<string>(separator, 0, 'à', 240))
				{
					escaped.Append('\\');
				}
				escaped.Append(c);
			}

			return escaped.ToString();
		}

		public static string JoinWithSeparator(string sep, string[] ary)
		{
			return JoinRange(sep, ary, 0, ary != null ? ary.Length : 0, false);
		}

		public static string JoinWithSeparator(string sep, string[] ary, bool escape)
		{
			return JoinRange(sep, ary, 0, ary != null ? ary.Length : 0, escape);
		}

		/// <summary>
		/// Joins ary[start] through ary[end - 1] with sep between them and not after the last, and
		/// a null array gives "". end is first clamped against ary.Length through
		/// MathHelper.ComputeMinimum.
		/// </summary>
		public static string JoinRange(string sep, string[] ary, int start, int end, bool escape)
		{
			if (ary == null)
			{
				return "";
			}
			end = MathHelper.ComputeMinimum(end, ary.Length, 256, 262);
			TextBuilder sb = new TextBuilder();
			while (start < end)
			{
				string str = ary[start];
				if (escape)
				{
					str = EscapeSeparator(str, sep);
				}
				sb.Append(str);
				if (start < end - 1)
				{
					sb.Append(sep);
				}
				start++;
			}
			return EdiHelpers.FormatAsString<object>(sb, '˺', 700);
		}

		public static string JoinRange(string sep, string[] ary, int start, int end)
		{
			return JoinRange(sep, ary, start, end, false);
		}

		public static string BytesToUtf8String(byte[] data)
		{
			return BytesToEncodedString(data, 0, data.Length);
		}

		/// <summary>
		/// Decodes with the encoding that ZipEntryWriter.GetEncoding returns.
		/// </summary>
		public static string BytesToEncodedString(byte[] data, int offset, int length)
		{
			return MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(ZipEntryWriter.GetEncoding('·', 'ϻ'), data, offset, length, 123, 100);
		}

		public static string BytesToAsciiString(byte[] data)
		{
			return BytesToAsciiString(data, 0, data.Length);
		}

		/// <summary>
		/// Uses ASCII on Windows CE and ISO-8859-1 elsewhere; ISO-8859-1 maps each byte to the
		/// character with the same code, so no byte is lost.
		/// </summary>
		public static string BytesToAsciiString(byte[] data, int offset, int length)
		{
			if (RowMatcher.GetPlatform<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(864, 861), 'ƛ', 502) == PlatformID.WinCE)
			{
				return DecodeBytesChecked(data, offset, length, AsciiEncodingName);
			}
			return DecodeBytesChecked(data, offset, length, Latin1EncodingName);
		}

		/// <summary>
		/// Clears names and values, then fills them in parallel from text such as "a=1;b=2". A pair
		/// is kept only when splitting it on "=" gives exactly two non-empty parts, so
		/// "a=1;b=;c=x=y" gives names [a] and values [1]. Parts are not trimmed.
		/// </summary>
		public static void ParseKeyValueLists(string str, UntypedList names, UntypedList values)
		{
			if (names == null || values == null)
			{
				throw new BusException("The names or values cannot be null.");
			}
			ListClearer.ClearList<ArrayList>(names, '϶', 'Υ');
			ListClearer.ClearList<ArrayList>(values, '˒', 'ʁ');
			if (str != null && EncodeStream.GetStringLength<string>(str, 837, 882) > 0)
			{
				string[] pairs = TextCodec.SplitSimple(str, ";");
				for (int i = 0; i < pairs.Length; i++)
				{
					string[] parts = TextCodec.SplitSimple(pairs[i], "=");
					if (parts.Length == 2 && !IsNullOrEmpty(parts[0]) && !IsNullOrEmpty(parts[1]))
					{
						SessionHandler.CollectState<ArrayList, object>(names, parts[0], 318, 347);
						SessionHandler.CollectState<ArrayList, object>(values, parts[1], 688, 725);
					}
				}
			}
		}

		/// <summary>
		/// Splits with backslash unescaping and turns each token that NumberParser.ParseIntValue
		/// accepts into an int, keeping the rest as strings: "1,a,2" gives 1, "a", 2.
		/// </summary>
		public static object[] SplitToValues(string str, char delimiter)
		{
			string[] strs = SplitByChar(str, false, delimiter, true);
			ListWrapper<object> arrayList = new ListWrapper<object>();

			foreach (string token in strs)
			{
				try
				{
					arrayList.Add(NumberParser.ParseIntValue<string>(token, 549, 628));
				}
				catch (Exception)
				{
					arrayList.Add(token);
				}
			}

			return arrayList.ToArrayOfType(typeof(object)) as object[];
		}

		/// <summary>
		/// Splits text such as "items[2].name" on '.' into the segments "items", 2 and "name": text
		/// outside brackets becomes a string and bracket contents become ints. The initial split
		/// already consumes one level of backslash escaping. Inside a part, a backslash keeps the
		/// next '[' from opening an index and is written back before the next text character.
		/// </summary>
		public static object[] ParsePathSegments(string str, char delimiter)
		{
			string[] parts = SplitByChar(str, false, delimiter, true);
			ListWrapper<object> segments = new ListWrapper<object>();

			foreach (string part in parts)
			{
				bool escaped = false;
				bool inIndex = false;
				TextBuilder text = new TextBuilder();
				TextBuilder index = new TextBuilder();
				for (int i = 0; i < EncodeStream.GetStringLength<string>(part, 654, 697); i++)
				{
					char ch = DotStuffedReader.CharAt<string>(part, i, '˺', 746);
					if (ch == '\\')
					{
						escaped = true;
					}
					else if (!escaped && ch == '[')
					{
						if (text.Length > 0)
						{
							segments.Add(EdiHelpers.FormatAsString<object>(text, 'ϥ', 931));
							text.SetLength(0);
						}
						inIndex = true;
					}
					else if (inIndex && ch == ']')
					{
						// Empty brackets give 0 through ParseIntOrDefault, but non-numeric
						// contents throw BusException there. An index left unclosed at the end of
						// a part is dropped.
						segments.Add(ParseIntOrDefault(EdiHelpers.FormatAsString<object>(index, 'ɘ', 542), 0));
						index.SetLength(0);
						inIndex = false;
					}
					else if (inIndex)
					{
						index.Append(ch);
					}
					else
					{
						if (escaped)
						{
							escaped = false;
							text.Append('\\');
						}
						text.Append(ch);
					}
				}
				if (text.Length > 0)
				{
					segments.Add(EdiHelpers.FormatAsString<object>(text, 'Ɍ', 522));
				}
			}
			return segments.ToArrayOfType(typeof(object)) as object[];
		}

		/// <summary>
		/// The low num bytes of value, most significant first, so 0x1234 with num 4 gives 00 00 12
		/// 34. With num above 8, the extra leading bytes repeat the sign as 0 or 255, because
		/// &gt;&gt;= is an arithmetic shift.
		/// </summary>
		public static byte[] LongToBigEndianBytes(long value, int num)
		{
			byte[] temp = new byte[num];
			WriteBigEndian(value, temp, 0, num);
			return temp;
		}

		/// <summary>
		/// Fills buffer[offset] through buffer[offset + num - 1], starting from the last index and
		/// taking the lowest byte of value each time.
		/// </summary>
		public static void WriteBigEndian(long value, byte[] buffer, int offset, int num)
		{
			for (int i = offset + num - 1; i >= offset; i--)
			{
				buffer[i] = (byte)(value & 255L);
				value >>= 8;
			}
		}

		public static string FormatHex(long value, int num, bool upperCase)
		{
			return BytesToUtf8String(BytesToHex(LongToBigEndianBytes(value, num), upperCase));
		}

		public static byte[] BytesToHex(byte[] buf, bool upperCase)
		{
			return BytesToHex(buf, 0, buf.Length, upperCase);
		}

		/// <summary>
		/// length is cut back to what remains after offset, and the result holds two hex digit
		/// bytes per input byte.
		/// </summary>
		public static byte[] BytesToHex(byte[] buf, int offset, int length, bool upperCase)
		{
			if (offset + length > buf.Length)
			{
				length = buf.Length - offset;
			}
			byte[] output = new byte[length * 2];
			WriteHex(buf, offset, output, 0, length, upperCase);
			return output;
		}

		/// <summary>
		/// Writes two ASCII hex digits per source byte, high nibble first, and returns how many
		/// bytes it wrote. length is clamped both to the source data left and to half the
		/// destination room, so with 5 bytes free in dst only 2 source bytes are converted.
		/// </summary>
		public static int WriteHex(byte[] src, int srcOffset, byte[] dst, int dstOffset, int length, bool upperCase)
		{
			if (srcOffset + length > src.Length)
			{
				length = src.Length - srcOffset;
			}
			if (dstOffset + length * 2 > dst.Length)
			{
				length = (dst.Length - dstOffset) / 2;
			}
			char[] digits = upperCase ? UpperHexDigits : LowerHexDigits;
			int end = srcOffset + length;
			for (; srcOffset < end; srcOffset++)
			{
				byte b = src[srcOffset];
				dst[dstOffset++] = (byte)digits[b >> 4 & 15];
				dst[dstOffset++] = (byte)digits[b & 15];
			}
			return length * 2;
		}

		public static byte[] HexDecode(byte[] data)
		{
			return HexDecode(data, 0, data.Length);
		}

		/// <summary>
		/// Decodes the given region of hex text into bytes. The output buffer is closed in finally,
		/// and an IOException from closing is ignored.
		/// </summary>
		public static byte[] HexDecode(byte[] data, int offset, int length)
		{
			StreamBuffer dst = new StreamBuffer();
			ByteArrayInput src = new ByteArrayInput(data, offset, length);
			byte[] result;

			try
			{
				DecodeHexStream(src, dst);
				result = dst.ToArray();
			}
			finally
			{
				try
				{
					dst.Close();
				}
				catch (IOException)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// Works through 4096-byte chunks, each decoding into half as many bytes. A chunk with an
		/// odd byte count is rejected, and every error is rethrown as BusException.
		/// </summary>
		private static void DecodeHexStream(InputStream src, InputStream dst)
		{
			try
			{
				int numRead;
				byte[] inBuff = new byte[4096];
				byte[] outBuff = new byte[inBuff.Length / 2];

				while ((numRead = src.Read(inBuff)) > 0)
				{
					if (numRead % 2 != 0)
					{
						throw new BusException("Invalid HEX-encoded data.");
					}

					int cnt = DecodeHexBytes(inBuff, 0, outBuff, 0, numRead);
					dst.Write(outBuff, 0, cnt);
				}
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
		}

		/// <summary>
		/// Turns each pair of hex digits into one byte. A code above 96 is taken as a lower-case
		/// letter and loses 87, one above 64 as an upper-case letter and loses 55, and anything
		/// else as a digit and loses 48, so "3f" gives 0x3F. Returns the number of bytes written,
		/// half of len.
		/// </summary>
		private static int DecodeHexBytes(byte[] src, int srcOff, byte[] dst, int dstOff, int len)
		{
			int dstCount = 0;
			int curByte;

			for (int i = 0; i < len; i += 2)
			{
				curByte = src[srcOff + i];
				dst[dstOff + dstCount] = (byte)(curByte - (curByte > 96 ? 87 : curByte > 64 ? 55 : 48) << 4 & 0xF0);

				curByte = src[srcOff + i + 1];
				dst[dstOff + dstCount] |= (byte)(curByte - (curByte > 96 ? 87 : curByte > 64 ? 55 : 48) & 0x0f);
				dstCount++;
			}

			return dstCount;
		}

		/// <summary>
		/// Decodes the two hex digit bytes at offset into one byte.
		/// </summary>
		public static byte ParseHexByte(byte[] buf, int offset)
		{
			byte[] res = new byte[1];
			DecodeHexBytes(buf, offset, res, 0, 2);
			return res[0];
		}

		/// <summary>
		/// Parses hex digits without a prefix through CultureUtil.ParseLong with
		/// NumberStyles.HexNumber; XmlUnescape uses it for &amp;#x references.
		/// </summary>
		internal static long ParseHexLong(string hex)
		{
			return CultureUtil.ParseLong<string>(hex, NumberStyles.HexNumber, 569, 625);
		}

		public static string EscapeHtmlText(string str)
		{
			return EscapeHtmlText(str, false);
		}

		/// <summary>
		/// Escapes ", &amp;, &lt; and &gt; for HTML. With gen_space_pad, spaces in a run alternate
		/// between ' ' and "&amp;nbsp;", so "a   b" becomes "a &amp;nbsp; b" and keeps its width
		/// when rendered.
		/// </summary>
		public static string EscapeHtmlText(string str, bool gen_space_pad)
		{
			TextBuilder sb = new TextBuilder(EncodeStream.GetStringLength<string>(str, 750, 729));
			bool space_state = false;
			int len = EncodeStream.GetStringLength<string>(str, 790, 801);

			for (int i = 0; i < len; i++)
			{
				char c = DotStuffedReader.CharAt<string>(str, i, 'Ϸ', 999);

				if (c == ' ' && gen_space_pad)
				{
					if (space_state)
					{
						space_state = false;
						sb.Append("&nbsp;");
					}
					else
					{
						space_state = true;
						sb.Append(' ');
					}
				}
				else
				{
					space_state = false;
					if (c == '"')
					{
						sb.Append("&quot;");
					}
					else if (c == '&')
					{
						sb.Append("&amp;");
					}
					else if (c == '<')
					{
						sb.Append("&lt;");
					}
					else if (c == '>')
					{
						sb.Append("&gt;");
					}
					else
					{
						int code = 65535 & c;
						// Codes 160 and above are written as decimal references, so é (233)
						// becomes "&#233;".
						if (code < 160)
						{
							sb.Append(c);
						}
						else
						{
							sb.Append("&#");
							sb.Append(IntToString(code));
							sb.Append(';');
						}
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads each "&amp;...;" reference. "#" forms are decimal codes, and lt, gt, apos, quot
		/// and amp are matched regardless of case. A reference with any other name is dropped. An
		/// '&amp;' never closed by ';' loses the '&amp;', and the text after it is appended at the
		/// end. Input without '&amp;' is returned as the same instance.
		/// </summary>
		public static string UnescapeHtml(string str)
		{
			if (SocketSupport.IndexOfChar<string>(str, '&', 1003, 941) == -1)
			{
				return str;
			}
			TextBuilder sb = new TextBuilder();
			TextBuilder ent = new TextBuilder();
			bool inent = false;
			for (int t = 0; t < EncodeStream.GetStringLength<string>(str, 339, 356); t++)
			{
				char c = DotStuffedReader.CharAt<string>(str, t, 'ħ', 311);
				if (inent)
				{
					if (c == ';')
					{
						string value = EdiHelpers.FormatAsString<object>(ent, 'ȼ', 634);
						// When TextHelper2.Matches accepts the value against "#", the characters
						// after its first one are parsed as a decimal code, so "#65" gives 'A'.
						if (TextHelper2.Matches<string, string>(value, "#", 864, 856))
						{
							sb.Append((char)NumberParser.ParseIntValue<string>(TextCodec.TailOfString(value, 1), 288, 369));
						}
						else if (TextCodec.EqualsIgnoreCase(value, "lt"))
						{
							sb.Append('<');
						}
						else if (TextCodec.EqualsIgnoreCase(value, "gt"))
						{
							sb.Append('>');
						}
						else if (TextCodec.EqualsIgnoreCase(value, "apos"))
						{
							sb.Append('\'');
						}
						else if (TextCodec.EqualsIgnoreCase(value, "quot"))
						{
							sb.Append('"');
						}
						else if (TextCodec.EqualsIgnoreCase(value, "amp"))
						{
							sb.Append('&');
						}
						inent = false;
						ent.SetLength(0);
					}
					else
					{
						ent.Append(c);
					}
				}
				else if (c == '&')
				{
					inent = true;
				}
				else
				{
					sb.Append(c);
				}
			}
			if (ent.Length > 0)
			{
				sb.Append(ent.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Base64-encodes the UTF-8 bytes of content with the URL-safe alphabet and no '=' padding,
		/// through Base64UrlEncode.
		/// </summary>
		public static string Base64DecodeUtf8(string content)
		{
			return Base64UrlEncode(GetEncodedBytes(content, Utf8EncodingName));
		}

		/// <summary>
		/// Null or empty data gives ""; otherwise the result is URL-safe, unpadded Base64 text.
		/// </summary>
		public static string Base64UrlEncode(byte[] data)
		{
			if (data == null || data.Length <= 0)
			{
				return "";
			}
			return BytesToUtf8(Base64EncodeBytes(data, true));
		}

		/// <summary>
		/// Base64-encodes the UTF-8 bytes of content with the standard alphabet and '=' padding,
		/// through Base64EncodeToString.
		/// </summary>
		public static string Base64DecodeUtf8Text(string content)
		{
			return Base64EncodeToString(GetEncodedBytes(content, Utf8EncodingName));
		}

		/// <summary>
		/// Null or empty data gives ""; otherwise the result is standard padded Base64 text, since
		/// Base64DecodeBytes calls Base64EncodeBytes with urlSafe false.
		/// </summary>
		public static string Base64EncodeToString(byte[] data)
		{
			if (data == null || data.Length <= 0)
			{
				return "";
			}
			return BytesToUtf8(Base64DecodeBytes(data));
		}

		public static byte[] Base64DecodeBytes(byte[] data)
		{
			return Base64EncodeBytes(data, false);
		}

		/// <summary>
		/// Encodes each group of three bytes as four characters. urlSafe switches the last two
		/// symbols from "+/" to "-_" and leaves out the '=' padding. A final single byte gives two
		/// characters and a final pair gives three: "M" gives "TQ==" and "Ma" gives "TWE=", or "TQ"
		/// and "TWE" when urlSafe.
		/// </summary>
		public static byte[] Base64EncodeBytes(byte[] data, bool urlSafe)
		{
			// A capacity of (n / 3 + 1) × 4 covers the output, the padded last group included.
			ByteBuffer2 output = new ByteBuffer2((data.Length / 3 + 1) * 4);
			char[] alphabet = ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789" + (urlSafe ? "-_" : "+/")).ToCharArray();

			for (int i = 0; i < data.Length; i += 3)
			{
				if (data.Length - i == 1)
				{
					output.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
					// The second symbol of a lone final byte carries that byte's two low bits
					// followed by four zero bits.
					output.AppendByte((byte)alphabet[data[i] << 4 & 48]);
					if (!urlSafe)
					{
						output.AppendByte(61);
						output.AppendByte(61);
					}
					break;
				}
				if (data.Length - i == 2)
				{
					output.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
					output.AppendByte((byte)alphabet[(data[i] << 4 & 48) + (data[i + 1] >> 4 & 15)]);
					output.AppendByte((byte)alphabet[data[i + 1] << 2 & 60]);
					if (!urlSafe)
					{
						output.AppendByte(61);
					}
					break;
				}
				output.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
				output.AppendByte((byte)alphabet[(data[i] << 4 & 48) + (data[i + 1] >> 4 & 15)]);
				output.AppendByte((byte)alphabet[(data[i + 1] << 2 & 60) + (data[i + 2] >> 6 & 3)]);
				output.AppendByte((byte)alphabet[data[i + 2] & 63]);
			}
			return output.ToArray();
		}

		/// <summary>
		/// Decodes URL-safe Base64 bytes and reads the result as UTF-8.
		/// </summary>
		public static string Base64EncodeUtf8(byte[] data)
		{
			return DecodeBytes(Base64Decode(data, true), Utf8EncodingName);
		}

		/// <summary>
		/// Null or empty str gives ""; otherwise it is decoded as URL-safe Base64 and read as
		/// UTF-8.
		/// </summary>
		public static string Base64UrlDecodeText(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return "";
			}
			return DecodeBytes(Base64DecodeToBytes(str), Utf8EncodingName);
		}

		/// <summary>
		/// Decodes URL-safe Base64 text. Null or empty gives null, and decoding errors become
		/// BusException.
		/// </summary>
		public static byte[] Base64DecodeToBytes(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return null;
			}
			try
			{
				return Base64Decode(GetUtf8Bytes(str), true);
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
		}

		/// <summary>
		/// Decodes standard-alphabet Base64 bytes and reads the result as UTF-8.
		/// </summary>
		public static string Base64DecodeToText(byte[] data)
		{
			return DecodeBytes(Base64DecodeUrlBytes(data), Utf8EncodingName);
		}

		public static string Base64DecodeText(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return "";
			}
			byte[] data = Base64DecodeStandard(str);
			return DecodeBytes(data, Utf8EncodingName);
		}

		/// <summary>
		/// Decodes standard-alphabet Base64 text. Null or empty gives null, and errors become
		/// BusException.
		/// </summary>
		public static byte[] Base64DecodeStandard(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return null;
			}
			try
			{
				return Base64DecodeUrlBytes(GetUtf8Bytes(str));
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
		}

		public static byte[] Base64DecodeUrlBytes(byte[] data)
		{
			return Base64Decode(data, false);
		}

		/// <summary>
		/// Decodes Base64 in groups of four symbols. CR, LF, space and tab are skipped, and '='
		/// marks padding. Other characters outside the active alphabet throw BusException, so "+"
		/// and "/" are rejected in URL-safe mode and "-" and "_" in standard mode. Missing padding
		/// at the end is filled in, so "TWE" and "TWE=" both give "Ma".
		/// </summary>
		public static byte[] Base64Decode(byte[] data, bool urlSafe)
		{
			sbyte[] quad = new sbyte[4];
			ByteBuffer2 output = new ByteBuffer2((int)(data.Length * 0.75));

			sbyte[] decodeTable = new sbyte[128];
			for (int k = 0; k < 123; k++)
			{
				decodeTable[k] = -1;
			}
			for (int k = 0; k < 26; k++)
			{
				decodeTable['A' + k] = (sbyte)k;
				decodeTable['a' + k] = (sbyte)(26 + k);
			}
			for (int k = 0; k < 10; k++)
			{
				decodeTable['0' + k] = (sbyte)(52 + k);
			}
			decodeTable['+'] = 62;
			decodeTable['/'] = 63;
			// 99 is a marker outside the symbol range 0 to 63 and stands for padding.
			decodeTable['='] = 99;

			if (urlSafe)
			{
				decodeTable['+'] = -1;
				decodeTable['/'] = -1;
				decodeTable['-'] = 62;
				decodeTable['_'] = 63;
			}

			int pos = 0;
			bool more = true;
			while (more && pos < data.Length)
			{
				int count = 0;
				while (count < 4)
				{
					if (pos >= data.Length)
					{
						// At the end of data, the open group is padded with markers, and the outer
						// loop stops after this group.
						while (count < 4)
						{
							quad[count++] = 99;
						}
						more = false;
						break;
					}
					int c = data[pos++];
					if (c < decodeTable.Length && decodeTable[c] >= 0)
					{
						quad[count++] = decodeTable[c];
					}
					else if (c != 13 && c != 10 && c != 32 && c != 9)
					{
						throw new BusException("Invalid character in base64 data.");
					}
				}

				// A group that starts with padding holds no data and ends decoding.
				if (quad[0] == 99)
				{
					break;
				}

				// Padding in the last slot means 2 bytes, and in the last two slots 1 byte. "TWE="
				// gives 19, 22, 4 and a marker, so 2 bytes: (19 << 2 | 22 >> 4) = 77, 'M', and (22
				// << 4 | 4 >> 2) & 255 = 97, 'a'.
				int bytes = quad[3] == 99 ? (quad[2] == 99 ? 1 : 2) : 3;
				switch (bytes)
				{
					case 1:
						output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
						break;
					case 2:
						output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
						output.AppendByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
						break;
					case 3:
						output.AppendByte((byte)((quad[0] << 2 | quad[1] >> 4) & 255));
						output.AppendByte((byte)((quad[1] << 4 | quad[2] >> 2) & 255));
						output.AppendByte((byte)((quad[2] << 6 | quad[3]) & 255));
						break;
				}
			}
			return output.ToArray();
		}

		/// <summary>
		/// Null or empty str is returned unchanged; otherwise ReplaceText replaces what with with.
		/// </summary>
		public static string FirstNonEmpty(string str, string what, string with)
		{
			if (IsNullOrEmpty(str))
			{
				return str;
			}
			return TransferPump.ReplaceText<string, string, string>(str, what, with, 'ϱ', 'Ͻ');
		}

		/// <summary>
		/// An empty trim-character array makes TrimEnd remove whitespace; null and empty strings
		/// come back unchanged.
		/// </summary>
		public static string TrimEmpty(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return str;
			}
			return str.TrimEnd(new char[0]);
		}

		/// <summary>
		/// Same rule, for leading whitespace.
		/// </summary>
		public static string TrimLeading(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return str;
			}
			return str.TrimStart(new char[0]);
		}

		/// <summary>
		/// Passes path through RfcConnection2.BuildPath unless it is null or empty.
		/// </summary>
		public static string NormalizePathIfSet(string path)
		{
			if (IsNullOrEmpty(path))
			{
				return path;
			}
			return RfcConnection2.BuildPath<string>(path, '̭', 770);
		}

		/// <summary>
		/// Sorts in place with the default string comparer, which is culture-sensitive, and returns
		/// the same array. Null or empty arrays are returned as they are.
		/// </summary>
		public static string[] SortStrings(string[] values)
		{
			if (values != null && values.Length > 0)
			{
				Array.Sort<string>(values);
			}
			return values;
		}

		/// <summary>
		/// Sorts in place; a null comparer makes Array.Sort fall back to the elements' own
		/// IComparable order.
		/// </summary>
		public static object[] SortObjects(object[] values, IComparer comparer)
		{
			if (values != null && values.Length > 0)
			{
				Array.Sort(values, comparer);
			}
			return values;
		}

		/// <summary>
		/// An empty format gives ""; otherwise FormatEncoder.FormatString fills in args.
		/// </summary>
		public static string TrimJoin(string format, string[] args)
		{
			if (IsNullOrEmpty(format))
			{
				return "";
			}
			return FormatEncoder.FormatString<string>(format, args, 164, 145);
		}

		public static byte[] GetUtf8Bytes(string str)
		{
			return GetEncodedBytes(str, Utf8EncodingName);
		}

		/// <summary>
		/// Null text gives null. An unknown encoding name or a failure while encoding becomes
		/// BusException.
		/// </summary>
		public static byte[] GetEncodedBytes(string str, string encoding)
		{
			if (str == null)
			{
				return null;
			}
			object bytes;
			try
			{
				bytes = PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'Θ', 991), str, 130, 'Ç');
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
			return bytes as byte[];
		}

		/// <summary>
		/// Chooses ASCII on Windows CE and ISO-8859-1 elsewhere, matching BytesToAsciiString.
		/// </summary>
		public static byte[] GetLatin1Bytes(string str)
		{
			if (RowMatcher.GetPlatform<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(519, 570), 'Đ', 381) == PlatformID.WinCE)
			{
				return GetEncodedBytes(str, AsciiEncodingName);
			}
			return GetEncodedBytes(str, Latin1EncodingName);
		}

		public static string BytesToUtf8(byte[] data)
		{
			if (data == null)
			{
				return null;
			}
			return BytesToUtf8Safe(data, 0, data.Length);
		}

		/// <summary>
		/// A BusException from decoding is swallowed, and "" is returned instead.
		/// </summary>
		public static string BytesToUtf8Safe(byte[] data, int offset, int length)
		{
			string result = "";
			try
			{
				result = DecodeBytesChecked(data, offset, length, Utf8EncodingName);
			}
			catch (BusException)
			{
			}
			return result;
		}

		public static string DecodeBytes(byte[] data, string encoding)
		{
			if (data == null)
			{
				return null;
			}
			return DecodeBytesChecked(data, 0, data.Length, encoding);
		}

		/// <summary>
		/// Null data gives null; otherwise length bytes from offset are decoded, and any failure
		/// becomes BusException.
		/// </summary>
		public static string DecodeBytesChecked(byte[] data, int offset, int length, string encoding)
		{
			if (data == null)
			{
				return null;
			}
			try
			{
				return MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'Ϝ', 923), data, offset, length, 1017, 998);
			}
			catch (Exception ex)
			{
				throw new BusException(ex);
			}
		}

		/// <summary>
		///   Rebuilds a name=value;name=value list with secret values masked.
		/// </summary>
		public static string BuildQueryString(string str)
		{
			// The ";" goes in before the entry is examined, so an entry with no '=' or with a
			// leading '=' leaves an extra ";": "a=1;x;b=2" becomes "a=1;;b=2".
			TextBuilder buf = new TextBuilder();
			string[] list = SplitByString(str, ";");
			for (int i = 0; i < list.Length; i++)
			{
				if (buf.Length > 0)
				{
					buf.Append(";");
				}
				// j > 0 requires a non-empty key.
				int j = SocketSupport.IndexOfChar<string>(list[i], '=', 647, 705);
				if (j > 0)
				{
					string key = TextCodec.Substring(list[i], 0, j);
					buf.Append(key).Append("=").Append(MaskSecret(key, TextCodec.TailOfString(list[i], j + 1)));
				}
			}
			return EdiHelpers.FormatAsString<object>(buf, '\u0080', 198);
		}

		/// <summary>
		/// Hides the value when the key, after TransferEventsBase.EncodeValue, matches "password"
		/// or "secret" through Extensions.MatchesValue. An empty value is masked too. A value that
		/// starts with '"' comes back as "\"*****\"", so the quotes are kept.
		/// </summary>
		public static string MaskSecret(string key, string value)
		{
			if (Extensions.MatchesValue<string, string>(TransferEventsBase.EncodeValue<string>(key, 'ǒ', 457), "password", 407, 384) ||
				Extensions.MatchesValue<string, string>(TransferEventsBase.EncodeValue<string>(key, 'Ā', 283), "secret", 452, 467))
			{
				if (!IsNullOrEmpty(value) && DotStuffedReader.CharAt<string>(value, 0, 'Ŋ', 346) == '"')
				{
					return "\"*****\"";
				}
				return "*****";
			}

			return value;
		}

		public static string ExceptionMessage(Exception ex)
		{
			return ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 328, 283);
		}

		/// <summary>
		/// Returns only the stack trace, which is null for an exception that was never thrown.
		/// </summary>
		public static string ExceptionText(Exception ex)
		{
			return ex.StackTrace;
		}

		/// <summary>
		/// Returns null when the context has no such service or the service is of another type,
		/// whereas GetFileService throws.
		/// </summary>
		public static RSBHttpService GetHttpService(RSBContext ctx)
		{
			return ctx.GetService(SrvHttp) as RSBHttpService;
		}

		public static RSBFileService GetFileService(RSBContext ctx)
		{
			RSBFileService fileService = ctx.GetService(SrvFile) as RSBFileService;
			if (fileService == null)
			{
				throw new BusException("The Service 'file.service' can not be found.");
			}

			return fileService;
		}

		public static DateTime GetCurrentTime()
		{
			// Local time, unlike GetUtcNow, which goes through OpmlReader.GetTimestamp.
			return DateTime.Now;
		}

		public static DateTime GetUtcNow()
		{
			return OpmlReader.GetTimestamp(975, 969);
		}

		public static DateTime GetToday()
		{
			return OpmlReader.GetTimestamp(978, 981);
		}

		public static DateTime ParseDateValue(string dateString)
		{
			return ParseDateLoose(dateString, false);
		}

		public static DateTime ParseDateLoose(string dateString, bool isISODate)
		{
			// Loose parsing with no format list and the culture that GetInvariantCulture supplies.
			return TryParseDateWithFormat(dateString, isISODate, null, MelmeTro.ExcelOps.Open.GetInvariantCulture('Ũ', 'Ő'));
		}

		/// <summary>
		/// Tries these steps in order. First each ';'-separated format with TryParseExact, with
		/// empty format entries dropped. Then TryParse with provider. Then, for an all-digit value
		/// above 0, SignerInfoParser.FromFileTime converted to local time. Last, DateTime.Parse,
		/// which throws FormatException when nothing matched.
		/// </summary>
		public static DateTime TryParseDateWithFormat(string dateString, bool isISODate, string formatStr, IFormatProvider provider)
		{
			DateTime dateObj = default(DateTime);

			if (!IsNullOrEmpty(formatStr))
			{
				// A formatStr such as "dd/MM/yyyy;yyyy-MM-dd" is tried as two alternative formats.
				if (DateTime.TryParseExact(dateString, SplitByString(formatStr, true, ";"), provider, DateTimeStyles.None, out dateObj))
				{
					return dateObj;
				}
			}

			if (DateTime.TryParse(dateString, provider, DateTimeStyles.None, out dateObj))
			{
				return dateObj;
			}

			// Errors in the file-time step are swallowed, so the final DateTime.Parse is the call
			// that reports the failure.
			try
			{
				if (IsDigitsOnly(dateString))
				{
					long timestamp = ParseLongOrDefault(dateString, -1L);
					if (timestamp > 0)
					{
						DateTime fileTime = SignerInfoParser.FromFileTime(timestamp, '¼', 149);
						return fileTime.ToLocalTime();
					}
				}
			}
			catch (Exception)
			{
			}

			return DateTime.Parse(dateString, provider);
		}

		/// <summary>
		/// Null or empty text does not count as all digits; each character is checked with
		/// WebStart.IsDigitCheck.
		/// </summary>
		public static bool IsDigitsOnly(string str)
		{
			if (IsNullOrEmpty(str))
			{
				return false;
			}
			for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 33, 22); i++)
			{
				if (!MelmeTro.ScpportOps.WebStart.IsDigitCheck(DotStuffedReader.CharAt<string>(str, i, 'ʂ', 658), 421, 496))
				{
					return false;
				}
			}
			return true;
		}

		public static DateTime ParseDateExact(string dateString, string formatStr)
		{
			return ParseDateWithFormat(dateString, formatStr, false);
		}

		public static DateTime ParseDateWithFormat(string dateString, string formatStr, bool isISODate)
		{
			return ParseDateCore(dateString, formatStr, isISODate, MelmeTro.ExcelOps.Open.GetInvariantCulture('Υ', 'Ν'));
		}

		/// <summary>
		/// The ISO path goes through CloseHttpConnection.ParseDate with
		/// DateTimeStyles.AssumeUniversal. Otherwise DateTime.ParseExact needs the text to match
		/// formatStr exactly and throws FormatException when it does not. Unlike the loose parser,
		/// formatStr is not split on ';' here.
		/// </summary>
		public static DateTime ParseDateCore(string dateString, string formatStr, bool isISODate, IFormatProvider provider)
		{
			if (isISODate)
			{
				return MelmeTro.core.CloseHttpConnection.ParseDate<string, string, IFormatProvider>(dateString, formatStr, provider, DateTimeStyles.AssumeUniversal, '»', 'À');
			}
			return DateTime.ParseExact(dateString, formatStr, provider);
		}

		public static string DateToString(DateTime date)
		{
			return FormatDate(date, "");
		}

		public static string DateToFormattedString(DateTime date, string format)
		{
			return FormatDate(date, format);
		}

		/// <summary>
		/// Converts date to UTC through ConvertToUtc, then formats it with the "r" pattern through
		/// FormatDateValue.
		/// </summary>
		public static string DateToExcelString(DateTime date)
		{
			DateTime utc = MelmeTro.help.mft.pg_exevents_rst.ConvertToUtc(ref date, 992, 906);
			return MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref utc, "r", 403, 506);
		}

		/// <summary>
		/// Uses the current culture's short date pattern, so the layout changes with the culture.
		/// </summary>
		public static string DateToIsoString(DateTime date)
		{
			return date.ToShortDateString();
		}

		public static string DateToLongString(DateTime date)
		{
			return date.ToLongDateString();
		}

		/// <summary>
		/// Whole days, truncated, so 36 hours give 1.
		/// </summary>
		public static int DaysBetween(DateTime start, DateTime end)
		{
			return (int)DiffInUnit(start, end, "day");
		}

		/// <summary>
		/// Converts the span that GetElapsed returns into whole days, hours, minutes, seconds or
		/// milliseconds, truncating toward zero, so 90 seconds in minutes give 1. The unit passes
		/// through TransferEventsBase.EncodeValue first, and any other unit throws BusException.
		/// </summary>
		public static long DiffInUnit(DateTime start, DateTime end, string unit)
		{
			unit = TransferEventsBase.EncodeValue<string>(unit, 'Ϟ', 965);
			TimeSpan elapsed = ContinueStatement.GetElapsed(ref start, end, 680, 'ʆ');
			if (TextHelper2.Matches<string, string>(unit, "day", 998, 977))
			{
				return (long)elapsed.TotalDays;
			}
			if (TextHelper2.Matches<string, string>(unit, "hour", 86, 97))
			{
				return (long)elapsed.TotalHours;
			}
			if (TextHelper2.Matches<string, string>(unit, "minute", 363, 348))
			{
				return (long)elapsed.TotalMinutes;
			}
			if (TextHelper2.Matches<string, string>(unit, "second", 926, 937))
			{
				return (long)elapsed.TotalSeconds;
			}
			if (unit.Equals("millisecond"))
			{
				return (long)elapsed.TotalMilliseconds;
			}
			throw new BusException("Unspport between type specified.");
		}

		public static DateTime AddDays(DateTime date, int days)
		{
			return date.AddDays(days);
		}

		public static DateTime AddHours(DateTime date, int hours)
		{
			return date.AddHours(hours);
		}

		public static DateTime AddMinutes(DateTime date, int minutes)
		{
			return date.AddMinutes(minutes);
		}

		public static DateTime AddSeconds(DateTime date, int seconds)
		{
			return date.AddSeconds(seconds);
		}

		public static int MonthsBetween(DateTime start, DateTime end)
		{
			return BrisaRoConnectException.CompareDates(start, end, 324, 'ę');
		}

		/// <summary>
		/// Throws outside 1 to 9999; otherwise reports whether the year is a leap year, so 400
		/// gives true and 100 gives false.
		/// </summary>
		public static bool IsValidYear(int year)
		{
			if (!(year >= 1 && year <= 9999))
			{
				throw new BusException("The year is out of range. (0 < year < 9999)");
			}
			return DateTime.IsLeapYear(year);
		}

		/// <summary>
		/// Chooses the output by format. When ReadOnlyItemException.ParseBool accepts the format,
		/// the result is the default ToString. "file", after EncodeValue, gives the UTC file time
		/// as decimal text. "r" or "R" goes to DateToExcelString. Anything else is used as a
		/// DateTime format string.
		/// </summary>
		public static string FormatDate(DateTime date, string format)
		{
			if (ReadOnlyItemException.ParseBool<string>(format, 488, 446))
			{
				return date.ToString();
			}
			if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>(format, 'İ', 299), "file", 122, 77))
			{
				DateTime utc = MelmeTro.help.mft.pg_exevents_rst.ConvertToUtc(ref date, 311, 349);
				return LongToString(utc.ToFileTimeUtc());
			}
			if (TextHelper2.Matches<string, string>(format, "r", 781, 826) || TextHelper2.Matches<string, string>(format, "R", 615, 592))
			{
				return DateToExcelString(date);
			}
			return date.ToString(format);
		}

		/// <summary>
		/// An empty input format makes ParseDateTime use the loose parser.
		/// </summary>
		public static string FormatDateText(string dateString, string format)
		{
			return FormatDateSafe(dateString, "", format);
		}

		/// <summary>
		/// Reformats dateString, returning it unchanged when it is null or empty, or when parsing
		/// or formatting fails for any reason.
		/// </summary>
		public static string FormatDateSafe(string dateString, string inputFormat, string outputFormat, bool isISODate)
		{
			if (IsNullOrEmpty(dateString))
			{
				return dateString;
			}
			try
			{
				return FormatDate(ParseDateTime(dateString, GetUtcNow(), inputFormat, isISODate), outputFormat);
			}
			catch (Exception)
			{
				return dateString;
			}
		}

		public static string FormatDateSafe(string dateString, string inputFormat, string outputFormat)
		{
			return FormatDateSafe(dateString, inputFormat, outputFormat, false);
		}

		/// <summary>
		/// Reads "[-|+][d.]h:m:s[.fffffff]" into milliseconds. Empty text gives 0, and anything
		/// without exactly three ':'-separated parts throws. The fraction is taken as
		/// ten-millionths of a second and divided by 10000, so "1.02:03:04.5000000" gives ((26 × 60
		/// + 3) × 60 + 4) × 1000 + 500 = 93784500. A short fraction such as ".5" adds 0.
		/// </summary>
		public static long ParseTimeSpan(string value)
		{
			if (IsNullOrEmpty(value))
			{
				return 0L;
			}

			string[] parts = TextCodec.SplitSimple(value, ":");
			if (parts.Length != 3)
			{
				throw new BusException("Invalid time span string.");
			}

			int sign = 1;
			if (TextHelper2.Matches<string, string>(parts[0], "-", 368, 328))
			{
				sign = -1;
				parts[0] = OpmlReader.SliceFrom<string>(parts[0], 1, 258, 268);
			}
			if (TextHelper2.Matches<string, string>(parts[0], "+", 103, 95))
			{
				parts[0] = OpmlReader.SliceFrom<string>(parts[0], 1, 909, 899);
			}

			int days = 0;
			int hours = 0;
			if (ConnectionHandlerBase2.FindTextIndex<string, string>(parts[0], ".", 922, 1010) >= 0)
			{
				days = ParseIntOrDefault(MonthNameProvider.SubstringOf<string>(parts[0], 0, ConnectionHandlerBase2.FindTextIndex<string, string>(parts[0], ".", 554, 578), 760, 686), 0);
				hours = ParseIntOrDefault(OpmlReader.SliceFrom<string>(parts[0], ConnectionHandlerBase2.FindTextIndex<string, string>(parts[0], ".", 200, 160) + 1, 515, 525), 0);
			}
			else
			{
				// Empty fields count as 0 through ParseIntOrDefault, and non-numeric ones throw
				// BusException there.
				hours = ParseIntOrDefault(parts[0], 0);
			}

			int minutes = ParseIntOrDefault(parts[1], 0);

			int seconds = 0;
			int milliseconds = 0;
			if (ConnectionHandlerBase2.FindTextIndex<string, string>(parts[2], ".", 371, 283) >= 0)
			{
				seconds = ParseIntOrDefault(MonthNameProvider.SubstringOf<string>(parts[2], 0, ConnectionHandlerBase2.FindTextIndex<string, string>(parts[2], ".", 11, 99), 409, 463), 0);
				milliseconds = ParseIntOrDefault(OpmlReader.SliceFrom<string>(parts[2], ConnectionHandlerBase2.FindTextIndex<string, string>(parts[2], ".", 779, 867) + 1, 482, 492), 0) / 10000;
			}
			else
			{
				seconds = ParseIntOrDefault(parts[2], 0);
			}

			// The sign applies to the whole span, so "-00:00:01" gives -1000.
			return ((((days * 24L + hours) * 60L + minutes) * 60L + seconds) * 1000L + milliseconds) * sign;
		}

		/// <summary>
		/// Writes rows of values as delimited text. Fields are joined by separator, and each row,
		/// the last included, ends with the row separator from HmacSha256.GetErrorText. A null item
		/// becomes an empty field. A field is quoted when quoteAll is set or when it contains a
		/// quote, the separator or the row separator. Quotes inside a field are first passed to
		/// ReplaceText with a doubled quote. Each element of rows must be an UntypedList.
		/// </summary>
		public static string JoinFieldNames(UntypedList rows, string separator, bool quoteAll)
		{
			string quote = "\"";
			string rowSeparator = HmacSha256.GetErrorText(661, 660);
			TextBuilder sb = new TextBuilder();
			for (int r = 0; r < rows.CountItems(); r++)
			{
				UntypedList row = (UntypedList)rows.PeekAt(r);
				bool first = true;
				for (int c = 0; c < row.CountItems(); c++)
				{
					object item = row.PeekAt(c);
					if (!first)
					{
						sb.Append(separator);
					}
					first = false;

					string text = "";
					if (item != null)
					{
						text = EdiHelpers.FormatAsString<object>(item, 'Έ', 974);
						text = TransferPump.ReplaceText<string, string, string>(text, quote, PathAndCryptoSupport.JoinPaths<string, string>(quote, quote, 410, 445), '_', 'S');
					}

					if (quoteAll || ConnectionHandlerBase2.FindTextIndex<string, string>(text, quote, 562, 602) != -1 || ConnectionHandlerBase2.FindTextIndex<string, string>(text, separator, 731, 691) != -1 || ConnectionHandlerBase2.FindTextIndex<string, string>(text, rowSeparator, 463, 423) != -1)
					{
						sb.Append(TransferPump.ReplaceText<string, string, string>(quote, text, quote, 'Ɇ', 'ɍ'));
					}
					else
					{
						sb.Append(text);
					}
				}
				sb.Append(rowSeparator);
			}
			return sb.ToString();
		}

		/// <summary>
		/// Formats milliseconds as "[-][d.]h:m:s[.fffffff]", the layout ParseTimeSpan reads,
		/// building from the right by inserting each unit after any sign. Units are not
		/// zero-padded, and the day part appears only when it is above 0, so 93784500 gives
		/// "1.2:3:4.5000000".
		/// </summary>
		public static string FormatTimeSpan(long milliseconds)
		{
			TextBuilder sb = new TextBuilder();
			int signLength = 0;
			if (milliseconds < 0L)
			{
				sb.Append("-");
				milliseconds = -milliseconds;
				signLength = 1;
			}
			if (milliseconds % 1000L > 0L)
			{
				// The millisecond remainder plus "0000" becomes seven fraction digits once zeros
				// are inserted after the '.'. 5 ms gives ".50000", padded to ".0050000", which
				// ParseTimeSpan reads back as 50000 / 10000 = 5.
				sb.Append(".").Append(LongToString(milliseconds % 1000L)).Append("0000");
				while (sb.Length < 8 + signLength)
				{
					sb.InsertAt(signLength + 1, "0");
				}
			}
			milliseconds /= 1000L;
			sb.InsertAt(signLength, PathAndCryptoSupport.JoinPaths<string, string>(":", LongToString(milliseconds % 60L), 1012, 979));
			milliseconds /= 60L;
			sb.InsertAt(signLength, PathAndCryptoSupport.JoinPaths<string, string>(":", LongToString(milliseconds % 60L), 1009, 982));
			milliseconds /= 60L;
			sb.InsertAt(signLength, LongToString(milliseconds % 24L));
			milliseconds /= 24L;
			if (milliseconds > 0L)
			{
				sb.InsertAt(signLength, PathAndCryptoSupport.JoinPaths<string, string>(LongToString(milliseconds), ".", 284, 315));
			}
			return sb.ToString();
		}

		public static bool IsFalse()
		{
			return false;
		}

		/// <summary>
		/// Throws BusException for the first input that is set to a value TextHelper2.Matches does
		/// not equate with "". The listed firewall, proxy and transfer-mode inputs are checked
		/// first, then extraSettings, and the message names the offending input. Null inputs pass.
		/// </summary>
		public static void CheckUnsupportedSettings(RSBContext ctx, string[] extraSettings)
		{
			string[] settings = new string[] {
				"firewall_server",
				"firewall_port",
				"firewall_user",
				"firewall_password",
				"proxy_server",
				"proxy_port",
				"proxy_user",
				"proxy_password",
				"proxy_authtoken",
				"transfermode"
			};
			for (int i = 0; i < settings.Length; i++)
			{
				string value = ctx.GetInput(settings[i]);
				if (value != null && !TextHelper2.Matches<string, string>(value, "", 223, 232))
				{
					throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>(settings[i], " doesn't support in GAE platform.", 868, 835));
				}
			}
			if (extraSettings != null)
			{
				for (int i = 0; i < extraSettings.Length; i++)
				{
					string value = ctx.GetInput(extraSettings[i]);
					if (value != null && !TextHelper2.Matches<string, string>(value, "", 826, 781))
					{
						throw new BusException(PathAndCryptoSupport.JoinPaths<string, string>(extraSettings[i], " doesn't support in GAE platform.", 951, 912));
					}
				}
			}
		}

		/// <summary>
		/// Null gives ""; otherwise the value that ReadOperation.ResolveType returns is turned into
		/// text.
		/// </summary>
		public static string ToStringOrBlank(object value)
		{
			if (value == null)
			{
				return "";
			}
			return EdiHelpers.FormatAsString<object>(ReadOperation.ResolveType<object>(value, 221, 249), 'ǳ', 437);
		}

		/// <summary>
		/// Maps the item's attributes whose names ListAttrs matches with prefix to their values.
		/// Each key is the attribute name sliced at prefix length minus one. Returns null, not an
		/// empty map, for a null item or when nothing matches.
		/// </summary>
		public static ObjectTable GetAttributeMap(RSBItem item, string prefix)
		{
			if (item == null)
			{
				return null;
			}
			object names = item.ListAttrs(prefix);
			if (!(names is string[] && ((string[])names).Length > 0))
			{
				return null;
			}
			ObjectTable map = new ObjectTable();
			string[] attrNames = (string[])names;
			for (int i = 0; i < attrNames.Length; i++)
			{
				map.Set(OpmlReader.SliceFrom<string>(attrNames[i], EncodeStream.GetStringLength<string>(prefix, 894, 841) - 1, 566, 568), item.GetAttr(attrNames[i]));
			}
			return map;
		}

		public static string GetRequestHeader()
		{
			return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(GetUtcNow(), "\t2\t[Request]\r\n", 339, 350);
		}

		public static string GetResponseHeader()
		{
			return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(GetUtcNow(), "\t2\t[Response]\r\n", 309, 312);
		}

		/// <summary>
		/// Copies connection settings from source's attribute names to target's setting names. Each
		/// is copied only when non-empty, so a blank source value never clears one already on
		/// target. A set SSLServerCert is written after SSLCert to the same "SSLCert" target and so
		/// replaces it.
		/// </summary>
		public static void CopyConnectionSettings(RSBItem target, RSBItem source)
		{
			if (!IsNullOrEmpty(source.GetAttr("SSLCert")))
			{
				target.SetAttr("SSLCert", source.GetAttr("SSLCert"));
			}
			if (!IsNullOrEmpty(source.GetAttr("SSLServerCert")))
			{
				target.SetAttr("SSLCert", source.GetAttr("SSLServerCert"));
			}
			if (!IsNullOrEmpty(source.GetAttr("Logfile")))
			{
				target.SetAttr("logfile", source.GetAttr("Logfile"));
			}
			if (!IsNullOrEmpty(source.GetAttr("Verbosity")))
			{
				target.SetAttr("verbosity", source.GetAttr("Verbosity"));
			}
			if (!IsNullOrEmpty(source.GetAttr("FirewallServer")))
			{
				target.SetAttr("firewall_server", source.GetAttr("FirewallServer"));
			}
			string firewallType = source.GetAttr("FirewallType");
			// A firewall type of "NONE" after trimming is treated like an empty one and not
			// copied.
			if (!(IsNullOrEmpty(firewallType) || TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(firewallType, 720, 729), "NONE", 658, 677)))
			{
				target.SetAttr("firewall_type", EnumParser.TrimText<string>(firewallType, 218, 211));
			}
			if (!IsNullOrEmpty(source.GetAttr("FirewallUser")))
			{
				target.SetAttr("firewall_user", source.GetAttr("FirewallUser"));
			}
			if (!IsNullOrEmpty(source.GetAttr("FirewallPassword")))
			{
				target.SetAttr("firewall_password", source.GetAttr("FirewallPassword"));
			}
			if (!IsNullOrEmpty(source.GetAttr("FirewallPort")))
			{
				target.SetAttr("firewall_port", source.GetAttr("FirewallPort"));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyAutoDetect")))
			{
				target.SetAttr("proxy_auto", EnumParser.TrimText<string>(source.GetAttr("ProxyAutoDetect"), 46, 39));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyAuthScheme")))
			{
				target.SetAttr("proxy_authscheme", EnumParser.TrimText<string>(source.GetAttr("ProxyAuthScheme"), 840, 833));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxySSLType")))
			{
				target.SetAttr("proxy_ssltype", source.GetAttr("ProxySSLType"));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyServer")))
			{
				target.SetAttr("proxy_server", source.GetAttr("ProxyServer"));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyUser")))
			{
				target.SetAttr("proxy_user", source.GetAttr("ProxyUser"));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyPassword")))
			{
				target.SetAttr("proxy_password", source.GetAttr("ProxyPassword"));
			}
			if (!IsNullOrEmpty(source.GetAttr("ProxyPort")))
			{
				target.SetAttr("proxy_port", source.GetAttr("ProxyPort"));
			}
			if (!IsNullOrEmpty(source.GetAttr("Timeout")))
			{
				target.SetAttr("timeout", source.GetAttr("Timeout"));
			}
			if (!IsNullOrEmpty(source.GetAttr("HTTPTestFile")))
			{
				target.SetAttr("__httptestfile", source.GetAttr("HTTPTestFile"));
			}
			if (!IsNullOrEmpty(source.GetAttr("UseHTTPLight")))
			{
				target.SetAttr("UsePlatformHTTP", source.GetAttr("UseHTTPLight"));
			}
			if (!IsNullOrEmpty(source.GetAttr("Localhost")))
			{
				target.SetAttr("localhost", source.GetAttr("Localhost"));
			}
			if (!IsNullOrEmpty(source.GetAttr("UseManagedSecurityAPI")))
			{
				target.SetAttr("usemanagedsecurityapi", source.GetAttr("UseManagedSecurityAPI"));
			}
			if (!IsNullOrEmpty(source.GetAttr("UseHTTPKeepAlive")))
			{
				target.SetAttr("usehttpkeepalive", source.GetAttr("UseHTTPKeepAlive"));
			}
			if (!IsNullOrEmpty(source.GetAttr("RecordToFile")))
			{
				target.SetAttr("recordtofile", source.GetAttr("RecordToFile"));
			}
			if (!IsNullOrEmpty(source.GetAttr("OAuthTokenLeaseTime")))
			{
				target.SetAttr("OAuthTokenLeaseTime", source.GetAttr("OAuthTokenLeaseTime"));
			}
			if (!IsNullOrEmpty(source.GetAttr("SSLClientCertType")))
			{
				target.SetAttr("SSLClientCertType", source.GetAttr("SSLClientCertType"));
			}
			if (!IsNullOrEmpty(source.GetAttr("SSLClientCert")))
			{
				target.SetAttr("SSLClientCert", source.GetAttr("SSLClientCert"));
			}
			if (!IsNullOrEmpty(source.GetAttr("SSLClientCertPassword")))
			{
				target.SetAttr("SSLClientCertPassword", source.GetAttr("SSLClientCertPassword"));
			}
			if (!IsNullOrEmpty(source.GetAttr("SSLClientCertSubject")))
			{
				target.SetAttr("SSLClientCertSubject", source.GetAttr("SSLClientCertSubject"));
			}

			// Each "IntConfig*" attribute becomes an "internalconfig#" entry, built by ReplaceText
			// from the text after "IntConfig", "=" and the value. An empty name or value throws
			// RSBException and stops the copy partway.
			string[] internalConfigs = (string[])(object)source.ListAttrs("IntConfig*");
			for (int i = 0; i < internalConfigs.Length; i++)
			{
				string attrName = internalConfigs[i];
				string name = TextCodec.TailOfString(attrName, EncodeStream.GetStringLength<string>("IntConfig", 743, 720));
				string value = source.GetAttr(attrName);
				if (IsNullOrEmpty(name) || IsNullOrEmpty(value))
				{
					throw new RSBException("Connection Exception", "Internal config name and value cannot be empty.");
				}
				target.SetAttr("internalconfig#", TransferPump.ReplaceText<string, string, string>(name, "=", value, '˕', '˞'));
			}
		}

		/// <summary>
		/// Maps a store type name, compared regardless of case, to a fixed code from 0 to 17; null
		/// or an unknown name gives -1.
		/// </summary>
		public static int GetCertificateStoreType(string storeType)
		{
			if (storeType == null)
			{
				return -1;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "USER"))
			{
				return 0;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "MACHINE"))
			{
				return 1;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PFXFILE"))
			{
				return 2;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PFXBLOB"))
			{
				return 3;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "JKSFILE"))
			{
				return 4;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "JKSBLOB"))
			{
				return 5;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PEMKEY_FILE"))
			{
				return 6;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PEMKEY_BLOB"))
			{
				return 7;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PUBLIC_KEY_FILE"))
			{
				return 8;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PUBLIC_KEY_BLOB"))
			{
				return 9;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "SSHPUBLIC_KEY_BLOB"))
			{
				return 10;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "P7BFILE"))
			{
				return 11;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "P7BBLOB"))
			{
				return 12;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "SSHPUBLIC_KEY_FILE"))
			{
				return 13;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PPKFILE"))
			{
				return 14;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "PPKBLOB"))
			{
				return 15;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "XMLFILE"))
			{
				return 16;
			}
			if (TextCodec.EqualsIgnoreCase(storeType, "XMLBLOB"))
			{
				return 17;
			}
			return -1;
		}

		/// <summary>
		/// Copies every attribute of source, with all its values at the same indexes, to target.
		/// With stripPrefix, the name is cut after the first ':' that FindTextIndex reports, so
		/// "ns:name" becomes "name". Two source names that strip to the same name write into the
		/// same target slots, and the later one wins.
		/// </summary>
		public static void CopyAttributes(RSBItem source, RSBItem target, bool stripPrefix)
		{
			string[] names = (string[])(object)source.ListAttrs("*");
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				int count = source.GetAttrCount(name);
				string targetName = name;
				if (stripPrefix)
				{
					int pos = ConnectionHandlerBase2.FindTextIndex<string, string>(name, ":", 908, 996);
					if (pos != -1)
					{
						targetName = TextCodec.TailOfString(name, pos + 1);
					}
				}
				for (int j = 0; j < count; j++)
				{
					target.SetAttr(targetName, source.GetAttr(name, j), j);
				}
			}
		}

		/// <summary>
		/// Sets the attribute only when the item does not yet have a non-empty value for it.
		/// </summary>
		public static void SetAttributeIfEmpty(RSBItem item, string name, string value)
		{
			if (IsNullOrEmpty(item.GetAttr(name)))
			{
				item.SetAttr(name, value);
			}
		}

		/// <summary>
		/// Skips null or empty values, so an existing attribute is not overwritten with nothing.
		/// </summary>
		public static void SetAttributeIfNotEmpty(RSBItem item, string name, string value)
		{
			if (!IsNullOrEmpty(value))
			{
				item.SetAttr(name, value);
			}
		}

		/// <summary>
		/// Splits a comma list whose bracketed groups may contain commas, so "[a,b],[c]" gives
		/// "a,b" and "c". Without any '[' it is a plain trimmed split on ','. Otherwise the outer
		/// brackets are removed and only commas outside them separate parts. Text outside brackets,
		/// other than those commas, is not collected.
		/// </summary>
		public static string[] ParseBracketedList(string str)
		{
			string[] result;
			if (SocketSupport.IndexOfChar<string>(str, '[', 44, 106) == -1)
			{
				result = SplitByChar(str, ',');
			}
			else
			{
				TypedList<string> list = new TypedList<string>();
				int depth = 0;
				TextBuilder buf = new TextBuilder();
				for (int i = 0; i < EncodeStream.GetStringLength<string>(str, 52, 3); i++)
				{
					char c = DotStuffedReader.CharAt<string>(str, i, 'Ģ', 306);
					// Only a '[' at depth 0 raises the depth; a nested '[' is copied as text, but
					// every ']' lowers the depth.
					if (c == '[' && depth == 0)
					{
						depth++;
						if (depth > 1)
						{
							buf.Append(c);
						}
					}
					else if (c == ']')
					{
						depth--;
						if (depth > 1)
						{
							buf.Append(c);
						}
					}
					else if (depth > 0)
					{
						buf.Append(c);
					}

					if (depth == 0 && c == ',' && buf.Length > 0)
					{
						SessionHandler.CollectState<ArrayList, object>(list, EdiHelpers.FormatAsString<object>(buf, '̹', 895), 569, 604);
						buf.SetLength(0);
					}
				}
				if (depth == 0 && buf.Length > 0)
				{
					SessionHandler.CollectState<ArrayList, object>(list, EdiHelpers.FormatAsString<object>(buf, '̩', 879), 418, 455);
					buf.SetLength(0);
				}
				result = new string[list.CountItems()];
				for (int i = 0; i < result.Length; i++)
				{
					result[i] = list.GetAt(i);
				}
			}
			return result;
		}

		/// <summary>
		/// Returns null if the table's KeyList result is not a ListCursor.
		/// </summary>
		public static ListCursor GetHashtableEnumerator(ObjectTable table)
		{
			return table.KeyList() as ListCursor;
		}

		public static ListCursor CopyMap<TKey, TValue>(TypedTable<TKey, TValue> table)
		{
			return (ListCursor)table.KeyList();
		}

		/// <summary>
		/// Wraps each comma-separated part of str in an OrderByClause, keeping their order.
		/// </summary>
		public static UntypedList SplitToList(string str)
		{
			UntypedList list = new UntypedList();
			string[] parts = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(str, new char[] { ',' }, '˼', 735);
			foreach (string part in parts)
			{
				SessionHandler.CollectState<ArrayList, object>(list, new OrderByClause(part), 215, 178);
			}
			return list;
		}

		public static string GetFileNameWithoutExtension(RSBContext ctx, string fileName)
		{
			return GetFileNameWithoutExtension(fileName);
		}
		/// <summary>
		/// Path.GetFileNameWithoutExtension removes the folders and only the last extension, so
		/// "a/b.tar.gz" gives "b.tar".
		/// </summary>
		public static string GetFileNameWithoutExtension(string fileName)
		{
			return Path.GetFileNameWithoutExtension(fileName);
		}

		/// <summary>Decodes the %XX escapes of a URL path segment.</summary>
		public static string Dq(string str)
		{
			// '+' is not turned into a space, and null or empty text is returned as is.
			return IsNullOrEmpty(str) ? str : Uri.UnescapeDataString(str);
		}

		/// <summary>
		/// The IDoc type (IDOCTYP) of an IDoc file waiting in the send folder of the port named by
		/// the portid input: the IDOCTYP element of an XML IDoc, or characters 40 to 69 of the
		/// EDI_DC40 control record of a flat one. Null when the file shows none.
		/// </summary>
		public static string ReadIDocType(RSBContext context, string fileName)
		{
			// Port settings come from the data path that DbHelper.ReadDataPath reads and from the
			// portid input; the file is looked up in that port's send folder.
			Port2 port = Port2.GetPort(DbHelper.ReadDataPath(context), context.GetInput("portid"));
			string path = CombineRelativePath(port.GetSendFolder(), fileName);
			if (!FileExists(path))
			{
				return null;
			}
			string text = ReadAllText(path);
			int start = text.IndexOf("<IDOCTYP>");
			if (start >= 0)
			{
				int end = text.IndexOf("</IDOCTYP>", start);
				// Adding 9 skips the nine characters of "<IDOCTYP>"; an opening tag without a
				// closing one gives null.
				return end < 0 ? null : text.Substring(start + 9, end - start - 9).Trim();
			}
			// Substring(39, 30) covers zero-based indexes 39 to 68, which are characters 40 to 69,
			// so at least 69 characters are required.
			return text.StartsWith("EDI_DC40") && text.Length >= 69 ? text.Substring(39, 30).Trim() : null;
		}
	}
}
