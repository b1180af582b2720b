/*
 * Reads BZip2 streams one at a time, either from a caller-set InputStream or from the file at
 * ArchivePath. Each stream is written to an output file named by BuildEntryName. holder.stream is
 * the reader that all methods share. OpenReader creates it lazily, and Process, which
 * SetArchivePath and SetSource call, closes it and sets it to null. OpenArchive runs EnsureOpen
 * and then ExtractNext, and then sets State from whether another stream follows. WildcardMatcher
 * provides '*', '?' and '<...>' set matching for ZipOperationBase.PathMatches.
 */
using FenreNix;
using System;
using System.IO;

namespace ZipOpsc
{
	internal sealed class ZipSaveOperation : ArchiveCompressor, IBlockWriter
	{
		/// <summary>
		/// key1 and key2 are ignored. A T0 that is not a string makes the cast throw
		/// InvalidCastException, and a null path reaches Directory.CreateDirectory, which throws
		/// ArgumentNullException.
		/// </summary>
		internal static DirectoryInfo CreateDirectory<T0>(T0 path, int key1, int key2) where T0 : class
		{
			return Directory.CreateDirectory((string)(object)path);
		}

		/// <summary>
		/// Counts the streams written since the reader was opened; OpenReader resets it to 0.
		/// BuildEntryName uses it as a "&lt;n&gt;_" prefix.
		/// </summary>
		private int entryIndex;
		private int blockSize;
		private String outputName;
		private String outputFolder;
		private ReadStream inputStream;
		private byte[] buffer;
		/// <summary>
		/// Null means no reader is open; each method that needs one calls OpenReader first.
		/// </summary>
		private FileStreamOpener.StreamHolder holder;

		/// <summary>
		/// Callback is assigned only when sink implements IChunkWriter.
		/// </summary>
		public ZipSaveOperation(Object sink, Object owner) : base(owner)
		{
			holder = new FileStreamOpener.StreamHolder();
			entryIndex = 0;
			blockSize = 9;
			Pending = false;
			outputName = "";
			outputFolder = "";
			inputStream = null;
			holder.stream = null;
			buffer = ConfigurableBase.EmptyBytes;
			if ((sink is IChunkWriter))
			{
				base.Callback = ((IChunkWriter) sink);
			}
		}

		protected internal override string GetConfigValue(ConfigEntry property)
		{
			if (property.Matches("writetoprogressevent"))
			{
				if (property.GetFlag())
				{
					return TripleTeaEncryptor.ConcatPair("", (System.Object) IsStreaming(), 545, 639);
				}
				BoolToString(property.ParseBool());
				return "";
			}
			if (property.Matches("BlockSize"))
			{
				if (property.GetFlag())
				{
					return TripleTeaEncryptor.ConcatPair("", (System.Object) blockSize, 741, 699);
				}
				blockSize = property.ParseInt();
				return "";
			}
			return base.GetConfigValue(property);
		}

		/// <summary>
		/// Refused with 125 only when State is 2.
		/// </summary>
		public void SetArchiveName(String name)
		{
			if (State == 2)
			{
				ThrowError(125, "Component is busy.");
			}
			outputName = NormalizePath(name);
		}

		public override void SetArchivePath(string archive)
		{
			base.SetArchivePath(archive);
			Process();
		}

		public void SetSource(ReadStream source)
		{
			InputStream = source;
			Process();
		}

		/// <summary>
		/// EnsureOpen must run first so that ExtractNext finds an open reader. When IsFinished
		/// reports another stream, State becomes 0. Otherwise State becomes 1 and the reader is
		/// closed.
		/// </summary>
		public void OpenArchive()
		{
			if (base.EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			Aborted = false;
			EnsureOpen();
			ExtractNext();
			if (IsFinished())
			{
				State = 0;
			}
			else
			{
				State = 1;
				if (holder.stream != null)
				{
					holder.stream.CloseReader();
				}
			}
		}

		/// <summary>
		/// The finally block sets holder.stream to null even when CloseReader throws, so the next
		/// OpenReader always starts a fresh reader.
		/// </summary>
		protected internal override void Process()
		{
			if (holder.stream != null)
			{
				try
				{
					holder.stream.CloseReader();
				}
				catch (System.Exception ex)
				{
					throw new ZipException(ex);
				}
				finally
				{
					holder.stream = null;
				}
			}
		}

		/// <summary>
		/// A ZipException from OpenReader is swallowed here, and a missing reader yields false. The
		/// result is the reader's HasNextStream.
		/// </summary>
		public bool IsFinished()
		{
			try
			{
				OpenReader();
			}
			catch (ZipException)
			{
			}
			return holder.stream != null ? holder.stream.HasNextStream() : false;
		}

		/// <summary>
		/// Pending makes repeat calls return without work until ExtractNext clears it. On failure,
		/// the reader is closed only when it was opened from ArchivePath; a caller's InputStream is
		/// left open. The reader is then set to null and the error rethrown.
		/// </summary>
		public void EnsureOpen()
		{
			if (base.EnsureMasterThread())
			{
				ThrowError(125, "Component is busy.");
			}
			if (InputStream == null && EncodingGuard.CompareStrings(base.ArchivePath, "", 329, '\u0140'))
			{
				ThrowError(119, "A valid archive filename must be specified.");
			}
			if (Pending)
			{
				return ;
			}
			try
			{
				OpenReader();
				if (IsFinished())
				{
					holder.stream.StartStream();
				}
				Pending = true;
			}
			catch (ZipException ex)
			{
				if (holder.stream != null)
				{
					if (InputStream == null)
					{
						holder.stream.CloseReader();
					}
					holder.stream = null;
				}
				throw ex;
			}
		}

		public void WriteBlock(byte[] data, int offset, int count)
		{
			ReportProgress(data, count, base.ArchivePath, BytesProcessed);
		}

		/// <summary>
		/// outputName holds the built entry name only for this call, and the finally block restores
		/// it. If outputName changes while ReportFailure runs, the name is rebuilt. A stream that
		/// is skipped or that WriteEntry declines is drained, so the reader moves past it.
		/// entryIndex advances only when no exception occurs.
		/// </summary>
		private void ExtractNext()
		{
			if (InputStream == null && EncodingGuard.CompareStrings(base.ArchivePath, "", 168, '\u00A1'))
			{
				ThrowError(119, "A valid archive stream or filename must be specified.");
			}
			String savedName = outputName;
			String entryName = BuildEntryName();
			outputName = entryName;
			try
			{
				BytesProcessed = 0;
				OpenReader();
				base.TotalBytes = holder.stream.GetInputLength();
				if (IsFinished())
				{
					holder.stream.SetConcatenated(false);
				}
				State = 3;
				bool[] skip = new bool[1];
				String previousName = outputName;
				ReportFailure(entryIndex, skip);
				if (!PemEncoding.IsEqualIgnoreCase(outputName, previousName))
				{
					entryName = BuildEntryName();
				}
				bool skipped = skip[0];
				if (skipped)
				{
					DrainStream();
				}
				else
				{
					System.DateTime now = DateTimeFactory.l('\u0362', 792);
					long modified = DateTimeConverter.ToUnixMilliseconds(CipherOutputStreamBase.GetTicks(ref now, '\0', 'I'));
					if (!this.WriteEntry(entryName, entryName, holder.stream, modified, 0))
					{
						DrainStream();
					}
				}
				if (!Aborted && !skipped)
				{
					NotifyStage(entryIndex);
					WaitForTick(0);
				}
				entryIndex++;
			}
			catch (System.Exception ex)
			{
				try
				{
					if (holder.stream != null)
					{
						holder.stream.CloseReader();
					}
					holder.stream = null;
				}
				catch (System.Exception)
				{
				}
				RethrowError(ex);
			}
			finally
			{
				outputName = savedName;
				State = 1;
				Pending = false;
			}
		}

		/// <summary>
		/// Calls holder.stream.O() until it returns -1, and does nothing when no reader is open.
		/// </summary>
		private void DrainStream()
		{
			if (holder.stream != null)
			{
				while (holder.stream.O() != - 1)
				{
				}
			}
		}

		/// <summary>
		/// InputStream takes priority over ArchivePath. If neither gives a reader, holder.stream
		/// stays null but entryIndex and Pending are still reset. An IOException closes any partly
		/// built reader and is rethrown wrapped in a ZipException.
		/// </summary>
		private void OpenReader()
		{
			if (holder.stream == null)
			{
				try
				{
					if (InputStream != null)
					{
						holder.stream = new BZip2EntryReader(InputStream);
						holder.stream.SetCloseInput(CloseStreamAfterExtract);
					}
					else
					{
						if (Bzip2Decoder.l(base.ArchivePath, 905, 986) > 0)
						{
							FileEntry file = new FileEntry(base.ArchivePath);
							holder.stream = new BZip2EntryReader(new FileStreamOpener(base.ArchivePath), file.GetSize());
						}
					}
				}
				catch (System.IO.IOException ex)
				{
					try
					{
						if (holder.stream != null)
						{
							holder.stream.CloseReader();
						}
					}
					catch (System.Exception)
					{
					}
					throw new ZipException(ex);
				}
				entryIndex = 0;
				Pending = false;
			}
		}

		/// <summary>
		/// When Bzip2Decoder.l reports zero for both outputFolder and outputName, the result is "".
		/// A folder is created and used as the start. A file name alone, with no folder, goes
		/// through PathHelper.F. In any other case the name comes from outputName, or from
		/// ArchivePath when outputName has a directory part. For example, folder "out/", entryIndex
		/// 2 and file name "x" give "out/2_x". An empty result becomes "noname".
		/// </summary>
		private String BuildEntryName()
		{
			if (Bzip2Decoder.l(outputFolder, 465, 386) == 0 && Bzip2Decoder.l(outputName, 412, 463) == 0)
			{
				return "";
			}
			String result = "";
			if (Bzip2Decoder.l(outputFolder, 2, 81) > 0)
			{
				EnsureDirectory(outputFolder);
				result = outputFolder;
			}
			String directory = GetDirectory(outputName);
			if (Bzip2Decoder.l(outputFolder, 385, 466) == 0 && Bzip2Decoder.l(outputName, 282, 329) > 0)
			{
				result = PathHelper.F(result, outputName, 551, 576);
			}
			else
			{
				bool plainName = Bzip2Decoder.l(directory, 998, 949) == 0 && Bzip2Decoder.l(outputName, 248, 171) > 0;
				String fileName = GetFileNameOnly(plainName ? outputName : base.ArchivePath);
				if (EncodingGuard.CompareStrings(HmacSha256.ToLowerText(fileName, '\u020E', 634), ".bz2", 262, '\u010C'))
				{
					fileName = PemEncoding.SubstringRange(fileName, 0, Bzip2Decoder.l(fileName, 935, 1012) - 4);
				}
				if ((entryIndex > 0) && !plainName)
				{
					result = string.Concat(new System.Object[]
					{
						result,
						"",
						entryIndex,
						"_"
					});
				}
				result = result + fileName;
			}
			if (result.Length == 0)
			{
				result = "noname";
			}
			return result;
		}
	}

	internal sealed class WildcardMatcher
	{
		/// <summary>
		/// '*' retries the rest of the pattern at every later text position through SkipChars and
		/// recursion. '?' consumes one character. A '&lt;...&gt;' set accepts a listed character or
		/// a range written with '-' in either order. Anything else must match exactly. For
		/// "&lt;a-c&gt;x" against "bx", 'a' fails, the range a-c holds 'b', the scan jumps past
		/// '&gt;', and 'x' then matches 'x'.
		/// </summary>
		internal static bool Matches(String text, String pattern)
		{
			char upper;
			int patternIndex = 0;
			int textIndex = 0;
			while (true)
			{
				if (Bzip2Decoder.l(pattern, 905, 986) == patternIndex)
				{
					return Bzip2Decoder.l(text, 465, 386) == textIndex;
				}
				if ((Bzip2Decoder.l(text, 412, 463) == textIndex) && (XteaEncryptor.GetCharAt(pattern, patternIndex, 2, 72) != '*'))
				{
					return false;
				}
				if (XteaEncryptor.GetCharAt(pattern, patternIndex, 385, 459) == '*')
				{
					patternIndex++;
					if (Bzip2Decoder.l(pattern, 282, 329) == patternIndex)
					{
						return true;
					}
					while (true)
					{
						if (Matches(PemEncoding.SkipChars(text, textIndex), PemEncoding.SkipChars(pattern, patternIndex)))
						{
							return true;
						}
						if (Bzip2Decoder.l(text, 576, 531) == textIndex)
						{
							return false;
						}
						textIndex++;
					}
				}
				if (XteaEncryptor.GetCharAt(pattern, patternIndex, 998, 940) == '?')
				{
					patternIndex++;
					textIndex++;
					continue;
				}
				if (XteaEncryptor.GetCharAt(pattern, patternIndex, 248, 178) == RangeStart)
				{
					patternIndex++;
					while (true)
					{
						if ((Bzip2Decoder.l(pattern, 262, 341) == patternIndex) || (XteaEncryptor.GetCharAt(pattern, patternIndex, 634, 560) == RangeEnd))
						{
							return false;
						}
						if (XteaEncryptor.GetCharAt(pattern, patternIndex, 935, 1005) == XteaEncryptor.GetCharAt(text, textIndex, 9, 67))
						{
							break;
						}
						if (patternIndex + 1 < pattern.Length && XteaEncryptor.GetCharAt(pattern, patternIndex + 1, 178, 248) == '-')
						{
							if (Bzip2Decoder.l(pattern, 365, 318) <= patternIndex + 2)
							{
								return false;
							}
							upper = XteaEncryptor.GetCharAt(pattern, patternIndex + 2, 98, 40);
							if ((XteaEncryptor.GetCharAt(pattern, patternIndex, 1009, 955) <= XteaEncryptor.GetCharAt(text, textIndex, 701, 759)) && (upper >= XteaEncryptor.GetCharAt(text, textIndex, 619, 545)))
							{
								break;
							}
							if ((XteaEncryptor.GetCharAt(pattern, patternIndex, 495, 421) >= XteaEncryptor.GetCharAt(text, textIndex, 662, 732)) && (upper <= XteaEncryptor.GetCharAt(text, textIndex, 836, 782)))
							{
								break;
							}
							patternIndex += 2;
						}
						patternIndex++;
					}
					// Moves to the closing RangeEnd. If the pattern ends first, patternIndex steps
					// back one, so the increment that follows leaves it at the pattern's end.
					while (pattern.Length == patternIndex || pattern[patternIndex] != RangeEnd)
					{
						if (pattern.Length == patternIndex)
						{
							patternIndex--;
							break;
						}
						patternIndex++;
					}
					patternIndex++;
					textIndex++;
					continue;
				}
				if (pattern[patternIndex] != text[textIndex])
				{
					return false;
				}
				patternIndex++;
				textIndex++;
			}
		}

		public WildcardMatcher()
		{
		}
		internal static char Escape = '^';
		/// <summary>
		/// '&lt;' opens and '&gt;' closes a character set; ZipOperationBase.IsValidFileName also
		/// counts '&lt;' as a wildcard.
		/// </summary>
		internal static char RangeStart = '<';
		internal static char RangeEnd = '>';
	}
}
