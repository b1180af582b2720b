/*
 * Provides a chaining text builder, a stream wrapper and an asynchronous file logger.
 * Logger.GetInstance caches one Logger per normalized name in a static table. LogInternal filters
 * each message by level, adds a timestamp and level prefix, and appends the line to a shared queue
 * list. The first enqueue creates a RollingFileWriter over that same list and starts a thread
 * running its Run loop. That loop takes a copy of the queue, clears it and writes the lines to the
 * file, and it ends once its idle deadline passes with nothing queued; a later enqueue starts a
 * new thread. File opens, writes and closes all share one static lock, and the file is rotated
 * when a size limit is set.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SmtpOpsu
{

	/// <summary>
	/// Wraps a StringBuilder; each mutating method returns this so calls can be chained.
	/// </summary>
	[DefaultMember("Item")]
	public class TextBuilder
	{
		internal struct FileHandle { internal Stream D; }

		private StringBuilder builder;

		public TextBuilder()
		{
			this.builder = new StringBuilder();
		}

		public TextBuilder(string value)
		{
			this.builder = new StringBuilder(value);
		}

		public TextBuilder(int capacity)
		{
			this.builder = new StringBuilder(capacity);
		}

		public virtual TextBuilder Append(byte value)
		{
			SystemUtil.AppendByte<StringBuilder>(this.builder, value, 193, 177);
			return this;
		}

		public virtual TextBuilder Append(object value)
		{
			return this.Append(BagEntry.FormatValue<object>(value, 118, 115));
		}

		public virtual TextBuilder Append(TextBuilder value)
		{
			return this.Append(BagEntry.FormatValue<object>(value, 576, 581));
		}

		public virtual TextBuilder Append(byte[] value)
		{
			return this.Append(value, 0, value.Length);
		}

		public virtual TextBuilder Append(byte[] value, int startIndex, int length)
		{
			// Bytes are decoded with Encodings.GetEncoding(), while ToByteArray always encodes
			// with UTF-8.
			TextBuilder.AppendText<StringBuilder>(this.builder, ListHelper.DecodeBytes<Encoding>(Encodings.GetEncoding(), value, startIndex, length, '\u000B', 'c'), '3', '\'');
			return this;
		}

		public virtual TextBuilder Append(string value)
		{
			RandomKeyDecryptor.AppendString<string, StringBuilder>(this.builder, value, 159, 200);
			return this;
		}

		public virtual TextBuilder Append(char value)
		{
			CbcDecryptor.AppendChar<StringBuilder>(this.builder, value, 882, 'ͅ');
			return this;
		}

		public virtual TextBuilder Insert(int index, string value)
		{
			HmacSha256.InsertText<StringBuilder, string>(this.builder, index, value, 1005, 961);
			return this;
		}

		public virtual TextBuilder Remove(int startIndex, int endIndex)
		{
			// The second argument is an end index, not a count: Remove(2, 5) removes the three
			// characters at 2, 3 and 4.
			Poly1305Mac.RemoveRange<StringBuilder>(this.builder, startIndex, endIndex - startIndex, 698, 'ʸ');
			return this;
		}

		public virtual TextBuilder Append(char[] chArray, int startIndex, int count)
		{
			RsaCrtKeySpec.AppendChars<StringBuilder>(this.builder, chArray, startIndex, count, 149, 137);
			return this;
		}

		public virtual int GetLength()
		{
			return this.builder.Length;
		}

		public virtual char CharAt(int index)
		{
			return this.builder[index];
		}

		public virtual string Substring(int startIndex, int length)
		{
			// Unlike string.Substring, this needs a length as well, so Substring(2, 3) returns
			// exactly three characters.
			return this.builder.ToString(startIndex, length);
		}

		internal static string Concat<T0, T1>(T0 a, T1 b, int c, int d)
		{
			return string.Concat(a, b);
		}

		internal static Thread P(int c, int d)
		{
			return Thread.CurrentThread;
		}

		internal static void AppendText<T0>(T0 a, string b, int c, int d)
		{
			((StringBuilder)(object)a).Append(b);
		}

		public virtual byte[] ToByteArray()
		{
			return Encodings.GetUtf8Bytes(BagEntry.FormatValue<object>(this, 592, 597));
		}

		/// <summary>
		/// Sets the length of the text (0 empties it); the callers call it before refilling a buffer.
		/// </summary>
		public virtual void ToString(int length)
		{
			this.builder.Length = length;
		}

		public override string ToString()
		{
			return BagEntry.FormatValue<object>(this.builder, 385, 388);
		}
	}


	/// <summary>
	/// Wraps a Stream with convenience read and write calls; the parameterless constructor backs it
	/// with an empty MemoryStream.
	/// </summary>
	public class StreamWrapper
	{
		protected internal Stream BaseStream;

		internal StreamWrapper(Stream stream)
		{
			this.BaseStream = stream;
		}

		internal StreamWrapper() : this((Stream)new MemoryStream())
		{
		}

		public static implicit operator Stream(StreamWrapper reader)
		{
			// A null wrapper converts to a null Stream instead of throwing.
			return (reader != null) ? reader.BaseStream : null;
		}

		public virtual bool IsOpen()
		{
			bool result = SignatureParameters.IsSeekable<Stream>(this.BaseStream, 907, 'ϱ');
			return result;
		}

		public virtual int GetSize()
		{
			// Gives the bytes left after the current position, masked to 28 bits: a length of 100
			// at position 40 gives 60.
			int result = (int)(StreamMath.GetLength<Stream>(this.BaseStream, 685, 694) - StreamMath.GetPosition<Stream>(this.BaseStream, 1001, 972) & 268435455L);
			return result;
		}

		public virtual long Seek(long offset)
		{
			// The seek is relative to the current position, so Seek(10) moves ten bytes forward.
			long result = PrimeField.SeekStream<Stream>(this.BaseStream, offset, SeekOrigin.Current, 918, 'Ζ');
			return result;
		}

		public virtual int ReadByte()
		{
			int result = SecurityHandleWrapper.ReadStreamValue<Stream>(this.BaseStream, 'Æ', 193);
			return result;
		}

		public virtual int Read(byte[] buffer)
		{
			int result = this.Read(buffer, 0, buffer.Length);
			return result;
		}

		public virtual int Read(byte[] buffer, int offset, int count)
		{
			int num = RegistryReader.ReadBytes<Stream>(this.BaseStream, buffer, offset, count, 'Ϝ', 1016);
			// A read of zero bytes is reported as -1, so callers test for -1, not 0, at end of
			// stream.
			int result = (num == 0) ? -1 : num;
			return result;
		}

		public virtual void Write(string text)
		{
			this.Write(Encodings.GetUtf8Bytes(text));
		}

		public virtual void Write(int value)
		{
			// Only the low byte is written: Write(0x141) writes 0x41. The long and char overloads
			// cast the same way.
			BufferedWriteStream.WriteByteTo<Stream>(this.BaseStream, (byte)value, 'õ', 157);
		}

		public virtual void Write(long value)
		{
			BufferedWriteStream.WriteByteTo<Stream>(this.BaseStream, (byte)value, 'ž', 278);
		}

		public virtual void Write(char value)
		{
			BufferedWriteStream.WriteByteTo<Stream>(this.BaseStream, (byte)value, 'ϡ', 905);
		}

		public virtual void Write(byte[] buffer, int offset, int count)
		{
			RsaPublicKey.WriteBytes<Stream>(this.BaseStream, buffer, offset, count, 472, 416);
		}

		public virtual void Write(byte[] buffer)
		{
			this.Write(buffer, 0, buffer.Length);
		}

		public virtual byte[] ToArray()
		{
			// Returns null unless the wrapped stream is a MemoryStream.
			return (byte[])((this.BaseStream is MemoryStream) ? RsaPublicKeySpec.ToByteArray<MemoryStream>((MemoryStream)this.BaseStream, 'ŗ', 381) : null);
		}

		public virtual void Close()
		{
			if (this.BaseStream != null)
			{
				EcCurve.CloseStream<Stream>(this.BaseStream, 'r', '~');
			}
		}

		public virtual void Flush()
		{
			RsaPublicKeySpec.FlushStream<Stream>(this.BaseStream, 540, 559);
		}

		internal static bool PathExists<T0>(T0 fileobj, char I4, char C5) where T0 : FileSystemInfo
		{
			return fileobj.Exists;
		}
	}

	internal sealed class DirectoryListing : StreamWrapper
	{
		/// <summary>
		/// Wraps the given array in a MemoryStream so it can be read through the StreamWrapper
		/// methods.
		/// </summary>
		internal DirectoryListing(byte[] data) : base((Stream)new MemoryStream(data))
		{
		}

		internal static string[] GetDirectoryEntries<T0>(T0 path, short key1, char key2) where T0 : class
		{
			return Directory.GetFileSystemEntries((string)(object)path);
		}

		internal sealed class BufferState
		{
			internal byte[] Buffer;

			internal int Count;

			internal bool IsComplete;

			internal BufferState()
			{
			}
		}
	}

	/// <summary>
	/// Instances come only from GetInstance, because the constructor is private. privates holds the
	/// queue (Handler), the writer thread (Worker), the dropped-message count (Timeout), an
	/// optional Context that receives every line, and IsRunning, which stops lines from being
	/// queued for the file when it is set.
	/// </summary>
	public class Logger
	{
		private string mFilePath;

		private int mLogLevel;

		private int mLogCallStackMaxSize;

		/// <summary>
		/// This size limit is passed to RollingFileWriter; the constructor sets it to 0, and 0
		/// turns rotation off.
		/// </summary>
		private long mLogMaxSize;

		private RollingFileWriter mLogger;

		private GcmCipher.GcmEncryptor.ThreadState privates;

		private Logger(string name, string folder)
		{
			this.privates = new GcmCipher.GcmEncryptor.ThreadState();
			this.privates.Timeout = 0L;
			this.privates.Handler = new ExtendedArrayList2();
			this.privates.Name = name;
			this.mFilePath = folder;
			this.mLogLevel = 0;
			this.mLogMaxSize = 0L;
			this.mLogCallStackMaxSize = 0;
			this.mLogger = null;
			this.privates.Worker = null;
			this.privates.IsRunning = folder != null && NoMoreElementsException.MatchesPrefix<string, string>(Rc5Cipher.NormalizeToUpper<string>(folder, 'Ȧ', 'ɪ'), "SINKEVENT://", 873, 828);
		}

		public static Logger GetInstance(string logName)
		{
			CloneableHashtable table = Logger.instances;
			LockGuard.EnterLock<object>(table, 82, 34);
			try
			{
				Logger result = null;
				string name = logName;
				if (name != null && !NoMoreElementsException.MatchesPrefix<string, string>(name, "SINKEVENT://", 498, 423))
				{
					name = new FileReference(logName).GetDirectoryName();
				}
				// A null or empty name yields null rather than a Logger, so callers must check the
				// result.
				if (name != null && LimitedStream.GetStringLength<string>(name, 16, 25) > 0)
				{
					// The normalized name is the table key; lookup and insert both happen while
					// the table is locked, so repeated calls with one key share a single Logger.
					string key = Rc5Cipher.NormalizeToUpper<string>(name, 'ǻ', 'Ʒ');
					if (SmtpOpsException2.HasKey<Hashtable, object>(Logger.instances, key, 193, 136))
					{
						result = (Logger)Logger.instances.GetValue(key);
					}
					else
					{
						// The new Logger's Name is the normalized key, but its folder is the name
						// as given.
						result = new Logger(key, name);
						Logger.instances[key] = result;
					}
				}
				return result;
			}
			finally
			{
				Monitor.Exit(table);
			}
		}

		public void Log(int cs, string strMessage)
		{
			this.LogInternal(cs, strMessage, null, true);
		}

		public void Log(int cs, string strMessage, string[] args)
		{
			this.LogInternal(cs, strMessage, args, true);
		}

		public void LogInternal(int cs, string strMessage, string[] args, bool addDate)
		{
			// With no path or no message, nothing is logged, not even to Context.
			if (PathHelper.IsNullOrEmpty(this.mFilePath) || strMessage == null)
			{
				return;
			}
			// Level filter: cs of -1 always passes, and otherwise any cs above mLogLevel is
			// dropped. With the constructor's mLogLevel of 0, every positive cs is dropped unless
			// a Context is attached, because a Context skips the filter.
			if (this.privates.Context == null && cs != -1 && cs > this.mLogLevel)
			{
				return;
			}
			string text = strMessage;
			if (args != null && args.Length > 0)
			{
				text = PathHelper.Format(strMessage, args);
			}
			TextBuilder builder = new TextBuilder();
			if (addDate && null == this.privates.Context)
			{
				DateTime dateTime = AsnWriter.GetNow('ʌ', '˟');
				string date = Pkcs12SafeBag.FormatDateTime<string>(ref dateTime, "yyyy-MM-dd'T'HH:mm:ss.fffzzzz", 250, '¸');
				int i = 0;
				// Leading CR, LF and tab characters are placed before the timestamp. A message
				// starting with a newline and a tab becomes newline, tab, date, tab, cs, tab, then
				// the rest.
				while (i < LimitedStream.GetStringLength<string>(text, 232, 225))
				{
					char c = BufferFrame.ReadCharAt<string>(text, i, 343, 369);
					if (c != '\r' && c != '\n' && c != '\t')
					{
						break;
					}
					builder.Append(c);
					i++;
				}
				builder.Append(date).Append("\t").Append((object)cs).Append("\t").Append(Encodings.SubstringFrom(text, i));
			}
			else
			{
				builder.Append(text);
			}
			if (null != this.privates.Context)
			{
				// Context receives every line that passes the filter, including lines from
				// SINKEVENT loggers, which are never queued.
				this.privates.Context.Write(BagEntry.FormatValue<object>(builder, 962, 967), cs);
			}
			if (!this.privates.IsRunning)
			{
				// Once the queue holds 25000 entries, each further message is only counted in
				// Timeout and is lost.
				if (this.privates.Handler.GetCount() >= 25000)
				{
					this.privates.Timeout = this.privates.Timeout + 1L;
				}
				else
				{
					if (this.privates.Timeout > 0L)
					{
						// Timeout is reset before the notice is logged, so the recursive Log call
						// does not report the same drops again.
						string dropped = (string)SignedFieldSet.ConcatValues<object, object, object>("Dropped ", (object)this.privates.Timeout, " messages due to exceeding the maximum log messages size.", 'ϓ', 'λ');
						this.privates.Timeout = 0L;
						this.Log(cs, dropped);
					}
					this.Enqueue(builder.ToString());
				}
			}
		}

		/// <summary>
		/// Adds the line while holding the queue lock and makes sure a writer and a live thread
		/// exist before the lock is released.
		/// </summary>
		private void Enqueue(string message)
		{
			ExtendedArrayList2 queue = this.privates.Handler;
			LockGuard.EnterLock<object>(queue, 591, 575);
			try
			{
				ListHelper.AddItem<ArrayList, object>(this.privates.Handler, message, '\u0010', 'x');
				this.StartWriter();
				Logger.ReleaseQueue(this.privates.Handler);
			}
			finally
			{
				Monitor.Exit(queue);
			}
		}

		private void StartWriter()
		{
			if (this.mLogger == null)
			{
				// Created once and then kept; it shares the Handler list, which is how queued
				// lines reach the file.
				this.mLogger = new RollingFileWriter(this.mFilePath, this.mLogMaxSize, this.privates.Handler);
			}
			// The writer thread ends after an idle spell, so a missing or finished thread is
			// replaced by a new one running the same RollingFileWriter.
			if (this.privates.Worker == null || !this.privates.Worker.IsAlive)
			{
				Thread logWriterThread = new Thread(new ThreadStart(this.mLogger.Run));
				this.privates.Worker = logWriterThread;
				VersionNumber.StartThread<Thread>(this.privates.Worker, 'ͯ', 849);
			}
		}

		private static void ReleaseQueue(object syncMetric)
		{
			Pkcs12CertificateStore.ReleaseResources<object>(syncMetric, 149, 200);
		}

		private static CloneableHashtable instances = new CloneableHashtable();
	}

	/// <summary>
	/// Drains a shared list of lines into one log file. args.SentBytes holds the size limit,
	/// args.ReceivedBytes the file size last read from disk, and bytesWrittenSinceLastFileCheck the
	/// bytes written since that read.
	/// </summary>
	internal sealed class RollingFileWriter
	{
		private ExtendedArrayList2 dataList2Write;

		private string logFilePath;

		private long bytesWrittenSinceLastFileCheck;

		private bool exitSignalled;

		private TextWriter writer = null;

		private SmtpTcpConnection.TransferCounters args = new SmtpTcpConnection.TransferCounters();

		public RollingFileWriter(string a, long b, ExtendedArrayList2 cataloged)
		{
			this.logFilePath = a;
			this.args.SentBytes = b;
			this.dataList2Write = cataloged;
			this.args.ReceivedBytes = 0L;
			this.bytesWrittenSinceLastFileCheck = 0L;
			this.exitSignalled = false;
		}

		public void Run()
		{
			this.exitSignalled = false;
			// An empty path ends the thread at once, with exitSignalled set.
			if (PathHelper.IsNullOrEmpty(this.logFilePath))
			{
				this.exitSignalled = true;
				return;
			}
			try
			{
				try
				{
					this.OpenLogFile();
					bool flag = false;
					// Idle deadline: the loop ends once this time passes with nothing queued, and
					// each non-empty batch moves it 2000 further ahead.
					long num = RollingFileWriter.CurrentTimeMilliSeconds() + 2000L;
					for (;;)
					{
						// flag records that exit was seen at the start of this pass, so the queue
						// is still drained once before Run returns.
						if (this.exitSignalled)
						{
							flag = true;
						}
						ExtendedArrayList2 queue = this.dataList2Write;
						ExtendedArrayList2 dataToWrite;
						LockGuard.EnterLock<object>(queue, 426, 474);
						try
						{
							// The list is copied and cleared under its lock, so the file writes
							// below happen without holding the queue lock.
							dataToWrite = (ExtendedArrayList2)XOAuth2Mechanism.CloneList<ArrayList>(this.dataList2Write, 1011, 922);
							Rc5Cipher.ClearList<ArrayList>(this.dataList2Write, 535, 'Ɏ');
						}
						finally
						{
							Pkcs12CertificateStore.ReleaseResources<object>(queue, 56, 100);
						}
						int count = dataToWrite.GetCount();
						if (RollingFileWriter.CurrentTimeMilliSeconds() > num && count == 0)
						{
							break;
						}
						for (int i = 0; i < count; i++)
						{
							// Only the last line of a batch forces a flush.
							this.WriteData2File((string)dataToWrite.GetItemAt(i), i == count - 1);
						}
						LockGuard.EnterLock<object>(queue, 301, 349);
						try
						{
							if (this.exitSignalled && flag)
							{
								return;
							}
							// When nothing was written, the loop waits on the list for up to 100
							// ms instead of spinning.
							if (count == 0)
							{
								RollingFileWriter.Wait(this.dataList2Write, 100);
							}
							else
							{
								num = RollingFileWriter.CurrentTimeMilliSeconds() + 2000L;
							}
						}
						finally
						{
							Pkcs12CertificateStore.ReleaseResources<object>(queue, 186, 230);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			finally
			{
				try
				{
					// Runs however the loop ends: the file is closed and the writer is marked as
					// exited.
					this.EndLogFile();
					this.exitSignalled = true;
				}
				catch (Exception)
				{
				}
			}
		}

		private void OpenLogFile()
		{
			object syncRoot;
			LockGuard.EnterLock<object>(syncRoot = RollingFileWriter.SyncRoot, 291, 339);
			try
			{
				// Opens in append mode and starts from the existing file size, so the limit also
				// counts what earlier runs wrote; a writer that is already open is kept.
				if (this.writer == null)
				{
					this.writer = new StreamWriter(this.logFilePath, true, DsaKeySpec.GetEncoding(575, 'ȭ'));
					this.args.ReceivedBytes = new FileReference(this.logFilePath).GetFileSize();
					this.bytesWrittenSinceLastFileCheck = 0L;
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		private void WriteData2File(string dataR2W, bool isLastW)
		{
			object syncRoot;
			LockGuard.EnterLock<object>(syncRoot = RollingFileWriter.SyncRoot, 681, 729);
			try
			{
				if (this.writer != null && dataR2W != null)
				{
					// The size is checked before the line is written, so rotation happens ahead of
					// the line that would reach the limit.
					this.CheckLogFileSize();
					Asn1Codec.WriteMessageLine<TextWriter, string>(this.writer, dataR2W, 'ό', 1021);
					this.bytesWrittenSinceLastFileCheck += (long)PathHelper.GetUtf8Bytes(dataR2W).Length;
					// Flushes on the batch's last line or once more than 512000 bytes have gone
					// out, then rereads the real file size and restarts the count.
					if (isLastW || this.bytesWrittenSinceLastFileCheck > 512000L)
					{
						this.writer.Flush();
						this.bytesWrittenSinceLastFileCheck = 0L;
						this.args.ReceivedBytes = new FileReference(this.logFilePath).GetFileSize();
					}
				}
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		private void EndLogFile()
		{
			object syncRoot;
			LockGuard.EnterLock<object>(syncRoot = RollingFileWriter.SyncRoot, 913, 993);
			try
			{
				if (this.writer != null)
				{
					Md5Algorithm.CloseWriter<TextWriter>(this.writer, 'ϟ', 984);
				}
				// The size is reread after closing, so it includes everything flushed.
				this.args.ReceivedBytes = new FileReference(this.logFilePath).GetFileSize();
				this.bytesWrittenSinceLastFileCheck = 0L;
				this.writer = null;
			}
			finally
			{
				Monitor.Exit(syncRoot);
			}
		}

		private void CheckLogFileSize()
		{
			// A limit of 0 or less turns rotation off.
			if (this.args.SentBytes <= 0L)
			{
				return;
			}
			// Example: a limit of 1000000, 990000 bytes on disk and 12000 bytes since the last
			// check give 1002000. The file is then closed, renamed by
			// PathHelper.RenameWithTimestamp, and reopened at the same path.
			if (this.bytesWrittenSinceLastFileCheck + this.args.ReceivedBytes >= this.args.SentBytes)
			{
				this.EndLogFile();
				PathHelper.RenameWithTimestamp(this.logFilePath);
				this.OpenLogFile();
			}
		}

		private static void Wait(object syncObject, int timeout)
		{
			CbcDecryptor.WaitForSignal<object>(syncObject, timeout, '±', 182);
		}

		private static long CurrentTimeMilliSeconds()
		{
			DateTime dateTime = AsnWriter.GetNow('Ɖ', 'ǚ');
			// The adjusted value is divided by 10000; only differences between two results are
			// used here, for the idle deadline.
			return (RandomKeyEncryptor.GetTicksSeed(ref dateTime, 6, 67) - 621355968000000000L) / 10000L;
		}

		/// <summary>
		/// One static lock for every RollingFileWriter, so opens, writes and closes never overlap,
		/// even across loggers.
		/// </summary>
		private static object SyncRoot = new object();
	}
}
