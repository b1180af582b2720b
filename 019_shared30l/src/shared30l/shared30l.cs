using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.SessionState;
using nsoftware.Sys.Internal.Public;

namespace shared30l
{
	/// <summary>
	/// Writes one logical byte stream across a series of files. When the path holds a run of '?'
	/// characters and a size limit is set, each new file replaces that run with a zero-padded
	/// counter, e.g. "log???.dat" gives "log000.dat", "log001.dat" and so on.
	/// </summary>
	sealed class RollingFileWriter : ByteStream
	{
		internal tK Writer = null;
		bool overwriteExisting = false;
		string basePath = "";
		/// <summary>
		/// Zero or less means no limit, so a single file is written and never rolled over.
		/// </summary>
		long maxFileSize = 0L;
		long currentSize = 0L;
		/// <summary>
		/// Counts the files opened so far. It is only advanced when the path holds a '?' run.
		/// </summary>
		int fileCounter = 0;

		public RollingFileWriter(string path, long fsize, bool overwrite)
		{
			maxFileSize = IndexFinder.M(path, "?", 100, 53) > 0 ? fsize : 0L;
			basePath = path;
			overwriteExisting = overwrite;
			// The first file is opened at once, so a name clash or a create failure is raised by
			// the constructor.
			OpenNextFile(path);
		}

		void OpenNextFile(string path)
		{
			// Close the current file and open a new one.

			try
			{
				if (Writer != null)
				{
					Writer.H();
				}
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException(304, RandomSource.JoinParts("Error closing file \"", path, "\".", 412, 489));
			}
			// Reset before the new file is opened, so the size limit applies to each file
			// separately.
			currentSize = 0L;


			// Append counter to new filename.

			if (maxFileSize > 0L && IndexFinder.M(path, "?", 100, 53) > 0)
			{
				// Split filename at first occurrence of '?'.

				int start = IndexFinder.M(path, "?", 294, 375);

				// Count subsequent '?' characters.

				int markCount = 0;
				// Only the run that starts at the first '?' is replaced. Later '?' characters
				// after other text stay in the name.
				int index = start;

				while (index < StringChecks.e(path, 278, 373) && Asn1Object.GetCharAt(path, index, 788, 792) == '?')
				{
					markCount++;
					index++;
				}

				// Get the counter converted to a string.

				string counterText = ODataQueryWriter.ConcatValues("", (object)fileCounter, 515, 539);

				// The counter is padded to the width of the run but never cut. With "??" the
				// eleventh file, counter 10, is "10", and counter 100 still gives "100".
				while (markCount > StringChecks.e(counterText, 0, 99))
				{
					counterText = CryptoParameters.ConcatStrings("0", counterText, 800, 831);
				}

				// Combine left side, counter and right side of the filename.

				path = RandomSource.JoinParts(AttributeNameMatcher.o(path, 0, start), counterText, AttributeNameMatcher.rm(path, start + markCount), 3, 118);

				// Increment counter.

				fileCounter++;
			}


			// Refuse to replace an existing file unless overwriting is allowed.

			if (!overwriteExisting && new IndexFinder(path).y())
			{
				// Overwrite is false and the file exists, so raise an error.

				throw new ServiceException(8, "File \"" + path + "\" exists and Overwrite is set to false.");
			}

			// If this fails, Writer still refers to the file that was just closed, so later writes
			// go to a closed file.
			try
			{
				Writer = new tK(path);
			}
			catch (System.IO.IOException e)
			{
				// Error creating the file.

				throw new ServiceException(3, "Cannot create file \"" + path + "\".");
			}
		}


		public override void WriteString(string m)
		{
			WriteBytes(MelmeTro.FeedOps.Union.TextComparer.Y(ArraySlicer.r(), m, 557, 554));
		}

		/// <summary>
		/// Only the low byte is written, because WriteInt keeps the low byte and the size count
		/// grows by one.
		/// </summary>
		public override void WriteLong(long m)
		{
			WriteInt((int)m);
		}

		public override void WriteChar(char m)
		{
			WriteInt((int)m);
		}

		public override void WriteBytes(byte[] m)
		{
			WriteBytesRange(m, 0, m.Length);
		}

		public override void WriteBytesRange(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new System.NullReferenceException();
			}

			// The sum check also catches int overflow, where offset + count wraps to a negative
			// value.
			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new System.Exception();
			}

			if (count == 0)
			{
				return;
			}

			do
			{
				// With no limit, the whole range is written in one pass.
				int i = count;

				// Limit the chunk to the space left in the current file.

				if (maxFileSize > 0L)
				{
					// The chunk is never larger than the space left in the current file. Since
					// currentSize is always below the limit here, the chunk is at least one byte
					// and the loop always moves forward.
					i = (int)CryptoSection.MinValue(count, maxFileSize - currentSize, 105, 0);
				}

				// Write bytes buffer to the file.

				Writer.Y(buffer, offset, i);
				offset += i;
				count -= i;
				currentSize += i;


				// Generate next file if filesize has been exceeded.

				if (maxFileSize > 0L && currentSize >= maxFileSize)
				{
					// The next file is opened as soon as the limit is reached, even when no bytes
					// are left, so an exact fill leaves an empty file open.
					OpenNextFile(basePath);
				}
			} while (count > 0);
		}


		public override void Flush()
		{
			Writer.p();
		}


		public override void Close()
		{
			Writer.H();
		}


		/// <summary>
		/// Single-byte writes check the limit before writing, unlike range writes, which check
		/// after. So a file filled by a range write is rolled over only when the next byte arrives.
		/// </summary>
		public override void WriteInt(int m)
		{
			// Generate next file if filesize has been exceeded.

			if (maxFileSize > 0L && currentSize >= maxFileSize)
			{
				OpenNextFile(basePath);
			}

			try
			{
				Writer.W(m);
			}
			catch (System.IO.IOException e)
			{
				// Error creating the file.

				throw new ServiceException(3, RandomSource.JoinParts("Cannot create file \"", basePath, "\".", 863, 810));
			}

			currentSize++;
		}


		/// <summary>
		/// Hides the base ToArray and returns the number of numbered files opened, not any data.
		/// </summary>
		public new int ToArray()
		{
			return fileCounter;
		}


		internal static int GetSecurityContext(byte[] token, SecBuffer[] buffers, uint flags, SecHandle credentials, bool isServer, int first, int second, ref SecBuffer outputBuffer, ref SecHandle context, ref uint contextAttributes, ref ulong expiry, int seed1, int seed2)
		{
			return SSLSockFilter.GetSecurityContext(token, buffers, flags, credentials, isServer, first, second, ref outputBuffer, ref context, ref contextAttributes, ref expiry);
		}


		internal static HttpSessionState GetSession(HttpApplication application, int seed1, int seed2)
		{
			return application.Session;
		}
	}
	/// <summary>
	/// Reads a numbered file series back as one stream, using the same '?' counter scheme as
	/// RollingFileWriter. Reading stops at the first number that cannot be opened.
	/// </summary>
	sealed class RollingFileReader : ByteStream
	{
		FileDataSource source;
		string basePath = "";
		/// <summary>
		/// True only while there may be more numbered files to move on to.
		/// </summary>
		bool isSequence = false;
		int fileCounter = 0;

		public RollingFileReader(string path)
		{
			basePath = path;
			OpenNextFile(path);
		}

		void OpenNextFile(string path)
		{
			// Close the current file and open a new one.

			try
			{
				if (source != null)
				{
					source.H();
				}
			}
			catch (System.IO.IOException e)
			{
				throw new ServiceException(304, RandomSource.JoinParts("Error closing file \"", path, "\".", 412, 489));
			}


			// Append counter to new filename.

			if (IndexFinder.M(path, "?", 100, 53) > 0)
			{
				isSequence = true;

				// Split filename at first occurrence of '?'.

				int start = IndexFinder.M(path, "?", 294, 375);

				// Count subsequent '?' characters.

				int markCount = 0;
				int index = start;

				while (index < StringChecks.e(path, 278, 373) && Asn1Object.GetCharAt(path, index, 788, 792) == '?')
				{
					markCount++;
					index++;
				}

				// Get the counter converted to a string.

				string counterText = ODataQueryWriter.ConcatValues("", (object)fileCounter, 515, 539);

				while (markCount > StringChecks.e(counterText, 0, 99))
				{
					counterText = CryptoParameters.ConcatStrings("0", counterText, 800, 831);
				}

				// Combine left side, counter and right side of the filename.

				path = RandomSource.JoinParts(AttributeNameMatcher.o(path, 0, start), counterText, AttributeNameMatcher.rm(path, start + markCount), 3, 118);

				// Increment counter.

				fileCounter++;
			}


			// The first (or only) file must exist before it is opened.

			if (fileCounter <= 1 && !new IndexFinder(path).y())
			{
				// This is the first (or only) file and it does not exist.

				throw new ServiceException(4, RandomSource.JoinParts("File \"", path, "\" does not exist.", 557, 600));
			}

			try
			{
				source = new FileDataSource(path);
			}
			catch (System.IO.IOException e)
			{
				// Error opening the file.

				if (fileCounter <= 1)
				{
					// This is the first file, so raise an error.

					throw new ServiceException(4, "Cannot open file \"" + path + "\" for reading.");
				}

				// Taking the counter back keeps ToArray equal to the number of files actually
				// opened, and clearing the flag stops any further rollover.
				source = null;
				isSequence = false;
				fileCounter--;
			}
		}


		public override int ReadByte()
		{
			// Moves on to the next numbered file as soon as the current one has no more bytes, so
			// the caller sees one unbroken stream.
			if (isSequence && Available() == 0)
			{
				OpenNextFile(basePath);
			}

			return source == null ? -1 : source.e();
		}


		public override int Read(byte[] m)
		{
			return ReadRange(m, 0, m.Length);
		}

		public override int ReadRange(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new System.NullReferenceException();
			}

			if (offset < 0 || offset > buffer.Length || count < 0 || offset + count > buffer.Length || offset + count < 0)
			{
				throw new System.Exception();
			}

			// A zero-length request returns 0, but reading at end returns -1, so callers can tell
			// the two apart.
			if (count == 0)
			{
				return 0;
			}


			// Read first character to check if feof is true

			int character = ReadByte();

			if (character == -1)
			{
				// We are at end of the file! Return immediately

				return -1;
			}


			// Get first character

			buffer[offset] = (byte)character;
			int bytesRead = 1; // One byte has been read so far

			// An I/O error partway through ends the read and keeps the bytes gathered so far. It
			// is not raised.
			try
			{
				do
				{
					character = ReadByte();

					if (character == -1)
					{
						// We reached end of file, Break the loop

						break;
					}

					if (buffer != null)
					{
						buffer[offset + bytesRead] = (byte)character;
					}

					bytesRead++;
				} while (bytesRead < count);
			}
			catch (System.IO.IOException e)
			{
			}

			return bytesRead;
		}


		public override long SeekRelative(long m)
		{
			return source.R(m);
		}


		public override int Available()
		{
			// This can itself open the next file. The result after that is the count from the new
			// file, or 0 once the series has ended.
			if (isSequence && source.f() == 0)
			{
				OpenNextFile(basePath);
			}

			return source == null ? 0 : source.f();
		}


		public override void Close()
		{
			if (source != null)
			{
				source.H();
			}
		}


		public override bool AtEnd()
		{
			// After the series ends, source is null here.
			return source != null && source.s();
		}


		public new int ToArray()
		{
			return fileCounter;
		}


		internal static string ReadLine(TextReader reader, int seed1, int seed2)
		{
			return reader.ReadLine();
		}


		internal static string GetAssemblyFullName(AssemblyName assemblyName, int seed1, int seed2)
		{
			return assemblyName.FullName;
		}


		internal static string GetCookieName(HttpCookie cookie, int seed1, int seed2)
		{
			return cookie.Name;
		}
	}
	/// <summary>
	/// Parses "key=value" or a bare "key". An index written as "key[n]" is taken out of the key, so
	/// "a[2].b=x" gives the key "a.b", index 2 and the value "x".
	/// </summary>
	sealed class KeyValueSetting
	{
		string key = "";
		string value = "";
		bool keyOnly = false;
		/// <summary>
		/// -1 means no index was given.
		/// </summary>
		int arrayIndex = -1;

		public KeyValueSetting(string arg)
		{
			// A null or empty argument leaves an empty key, an empty value and keyOnly false.
			if (null == arg || StringChecks.e(arg, 412, 511) == 0)
			{
				return;
			}

			int pos = IndexFinder.M(arg, "=", 100, 53);

			if (pos == -1)
			{
				keyOnly = true;
				key = HttpFileService.NormalizePath(arg, 515, 545);
			}
			else
			{
				key = HttpFileService.NormalizePath(AttributeNameMatcher.o(arg, 0, pos), 800, 770);
				// A trailing "=" leaves the value empty.
				if (pos < StringChecks.e(arg, 0, 99) - 1)
				{
					value = HttpFileService.NormalizePath(AttributeNameMatcher.rm(arg, pos + 1), 3, 33);
				}

				// One pair of double quotes around the value is removed. An opening quote with no
				// closing quote is still removed.
				if (HmacHelper.StartsWithPrefix(value, "\"", 557, 544))
				{
					int notQuote = StringChecks.e(value, 20, 119);

					if (Asn1Object.GetCharAt(value, notQuote - 1, 369, 381) == '"')
					{
						notQuote--;
					}
					value = AttributeNameMatcher.o(value, 1, notQuote);
				}
			}

			pos = IndexFinder.M(key, "[", 840, 793);
			if (pos != -1)
			{
				int close = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(key, "]", pos, 105, 9);

				if (close < 0)
				{
					// A '[' with no ']' takes the rest of the key as the index, so "a[3" gives
					// index 3.
					close = StringChecks.e(key, 863, 828);
				}

				// "[]" is left at -1. A non-numeric index makes int.Parse throw, and that error is
				// not wrapped in ServiceException.
				if (close > pos + 1)
				{
					arrayIndex = int.Parse(AttributeNameMatcher.o(key, pos + 1, close));
				}

				// Keep only the path part

				key = AttributeNameMatcher.o(key, 0, pos) + (close == key.Length ? "" : AttributeNameMatcher.rm(key, close + 1));
			}
		}

		public int GetArrayIndex()
		{
			return arrayIndex;
		}

		public bool IsKeyOnly()
		{
			return keyOnly;
		}

		public bool MatchesKey(string _name)
		{
			return ArraySlicer.rm(key, _name);
		}

		public string GetKey()
		{
			return key;
		}

		public string GetValue()
		{
			return value;
		}

		public string GetRawValue()
		{
			return value;
		}

		public bool ParseBool()
		{
			// Allow quotes around arguments

			string valStr = HttpFileService.NormalizePath(EncodedSettingsSequence.TransformText(value, 977, 933), 587, 617);

			// Any text other than these six forms is an error. There is no fallback value.
			if (StringChecks.p(valStr, "1", 602, 569) || StringChecks.p(valStr, "yes", 453, 422) || StringChecks.p(valStr, "true", 869, 774))
			{
				return true;
			}
			else if (StringChecks.p(valStr, "0", 218, 185) || StringChecks.p(valStr, "no", 325, 294) || StringChecks.p(valStr, "false", 9, 106))
			{
				return false;
			}

			throw new ServiceException(202, "Error parsing boolean value \"" + key + "\": [" + value + "]");
		}

		public int ParseInt()
		{
			// Allow quotes around arguments

			string valStr = HttpFileService.NormalizePath(EncodedSettingsSequence.TransformText(value, 886, 770), 49, 19);

			try
			{
				// Check if this is a hexadecimal number

				if (HmacHelper.StartsWithPrefix(valStr, "0x", 520, 517))
				{
					return (int)ArraySlicer.ro(AttributeNameMatcher.rm(valStr, 2));
				}
				else
				{
					// Return decimal value

					return ODataQueryWriter.ParseInt(valStr, 60, 102);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(202, "Error parsing integer value \"" + key + "\": [" + value + "]");
			}
		}

		public long ParseLong()
		{
			// Allow quotes around arguments

			string valStr = HttpFileService.NormalizePath(EncodedSettingsSequence.TransformText(value, 403, 487), 824, 794);

			try
			{
				// Check if this is a hexadecimal number

				if (HmacHelper.StartsWithPrefix(valStr, "0x", 555, 550))
				{
					return ArraySlicer.rx(AttributeNameMatcher.rm(valStr, 2));
				}
				else
				{
					// Return decimal value

					return DsaAlgorithm.ParseAsLong(valStr, 763, 673);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(202, "Error parsing long value \"" + key + "\": [" + value + "]");
			}
		}


		internal static StringBuilder AppendByte(StringBuilder sb, byte b, int seed1, int seed2)
		{
			return sb.Append(b);
		}
	}
	class RuntimeInfo
	{
		public const char CarriageReturn = '\r';
		public const char LineFeed = '\n';
		public const char Space = ' ';
		public const char Tab = '\t';
		public const char Colon = ':';
		public const byte CarriageReturnByte = (byte)13;
		public const byte LineFeedByte = (byte)10;
		public const byte SpaceByte = (byte)32;
		public const byte TabByte = (byte)9;
		public const byte ColonByte = (byte)58;
		public static byte[] HeaderBytes;
		public static char[] SeparatorChars;
		public static string HeaderNameText;
		public static string HeaderValueText;
		public static string LineBreakText;
		public static string ContentTypeText;
		public static string ChunkText;
		public static byte[] TrailerBytes;
		public static byte[] ChunkBytes;
		public static byte[] PatternBytes;
		public static byte[] TerminatorBytes;
		public static byte[] DataBytes;
		public static byte[] NumberBytes;
		public static string VersionText;
		public static string PrefixText;
		public static byte[] TokenBytes;
		public static string SuffixText;


		public static string GetOsName()
		{
			string rss = PrefixedEntry.NewLineText(788, 816);

			return rss;
		}

		public static string GetFrameworkName()
		{
			return "DN" + EventBridge.GetMajorVersion(DsaKeySpec.N(0, 100), 369, 371);
		}


		public static string GetTargetVersion()
		{
			return ".NET 2.0";
		}


		public static int GetMajorVersion()
		{
			return MelmeTro.FeedOps.Diff.GetOsVersion(EnvironmentInfo.GetOsVersion(840, 859), 587, 561).Major;
		}
	}
}
