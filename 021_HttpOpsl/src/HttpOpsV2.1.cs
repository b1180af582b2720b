/*
 * Loads input text into a JsonTextReader and exposes the reader's results and settings through a
 * session object. ExceptionHelper holds an ItemRecord whose Key carries literal text and whose
 * Value carries a file path. LoadFile feeds the reader either from that file, from a stream
 * already held in logger, or from the literal text. ApplyConfigProperty reads and writes named
 * options, some kept locally and most forwarded to the reader, and the Notify methods pass events
 * to an optional listener. CertificateHelpers and ParseState are small holders and pass-through
 * helpers used alongside it.
 */
using System;
using System.Collections;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace HttpOpsl
{
	/// <summary>
	/// Session wrapper around a JsonTextReader that is constructed with this instance; per-run
	/// state lives in item, currentKey and enabled, and AttachCurrentThread resets all three.
	/// </summary>
	internal sealed class ExceptionHelper : TimedSession, ContextInfo
	{
		/// <summary>The exception's message.</summary>
		internal static string L<T0>(T0 error, int key1, int key2) where T0 : Exception
		{
			return error.Message;
		}

		/// <summary>The exception's message.</summary>
		internal static string GetMessage<T0>(T0 error, int key1, int key2) where T0 : Exception
		{
			return error.Message;
		}

		/// <summary>A copy of the list's items, taken while the caller holds its lock.</summary>
		internal static object b<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
		{
			return new ObjectList(list);
		}

		/// <summary>
		/// Key holds literal input text, Value a file path, and IsEmpty records whether LoadFile
		/// must close logger once reading ends.
		/// </summary>
		private SequenceCodec.ItemRecord item;

		private JsonTextReader reader;

		private StreamAdapter inputStream;

		/// <summary>
		/// Whether a stream already held in logger is closed after LoadFile reads it; files opened
		/// from a path are always closed.
		/// </summary>
		private bool closeInputStream;

		private bool closeOutputStream;

		/// <summary>
		/// Path that LoadFile looks up after loading; when it is present, LoadFile throws with the
		/// reader's current text.
		/// </summary>
		private string currentKey;

		private bool enabled;

		private EventListener eventListener;

		public ExceptionHelper(object listener, object context)
			: base(context)
		{
			item = new SequenceCodec.ItemRecord();
			item.Key = "";
			outputBuilder = new StringBuilder();
			item.Value = "";
			item.Label = "";
			item.IsEmpty = false;
			isTimedOut = false;
			logger = null;
			inputStream = null;
			closeInputStream = true;
			closeOutputStream = true;
			currentKey = "";
			enabled = true;
			connectionOptions = new ParseState();
			// Any listener that is not an EventListener is dropped, and the Notify methods then do
			// nothing.
			if (listener is EventListener)
			{
				eventListener = (EventListener)listener;
			}
			reader = new JsonTextReader(this, wn);
			Encodings.R("UTF-8");
			// AttachCurrentThread repeats the defaults above and resets the reader; an
			// HttpOpsException from that call is swallowed so construction still completes.
			try
			{
				AttachCurrentThread();
			}
			catch (HttpOpsException)
			{
			}
		}

		public void SetMasterThread(bool value)
		{
			reader.SetBuildDom(value);
		}

		public void SetFallback(string value)
		{
			item.Key = value;
		}

		public void SetThreadCulture(string value)
		{
			// Each call creates a new builder instead of reusing the old one.
			outputBuilder = new StringBuilder();
			ResetFrame.u<StringBuilder, string>(outputBuilder, value, ')', '*');
		}

		public void SetSourcePath(string value)
		{
			item.Value = value;
		}

		public void SetSourceText(string value)
		{
			item.Label = value;
		}

		public void SetRetainFlag(bool value)
		{
			item.IsRequired = value;
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public BracketList GetDocument()
		{
			object result = reader.GetCurrentObject();
			// Returns null when the current object is not a BracketList.
			return result as BracketList;
		}

		public string GetText()
		{
			IConvertible result = reader.GetCurrentName();
			// A hard cast, so a current name that is not a string throws InvalidCastException
			// instead of yielding null.
			return (string)result;
		}

		public void EnsureImplemented(string value)
		{
			// Null or empty input is accepted; any other value raises error 702.
			if (!CertificateCodec.IsNullOrEmpty(value))
			{
				throw new HttpOpsException(702, "Not yet implemented.");
			}
		}

		public void SetCurrentKey(string value)
		{
			currentKey = value;
		}

		public string IsCustomAwtQueue()
		{
			object result = reader.GetLastValue();
			return result as string;
		}

		public void SetKey(string value)
		{
			reader.ValidatePath(value);
		}

		public string GetThreadUICulture()
		{
			object result = reader.GetCurrentText();
			return (string)result;
		}

		public void EnsureSupported(string value)
		{
			if (!CertificateCodec.IsNullOrEmpty(value))
			{
				throw new HttpOpsException(702, "Not yet implemented.");
			}
		}

		public int Finish()
		{
			int result = reader.ShouldUseManagedFallback();
			return result;
		}

		public void SetIndex(int value)
		{
			reader.SetParseState(value);
		}

		/// <summary>
		/// closeInputStream and closeOutputStream are not reset here and keep their values across
		/// runs.
		/// </summary>
		public void AttachCurrentThread()
		{
			currentKey = "";
			item.Key = "";
			outputBuilder = new StringBuilder();
			item.Value = "";
			item.Label = "";
			item.IsRequired = false;
			enabled = true;
			item.IsEmpty = false;
			isTimedOut = false;
			reader.Finish();
			connectionOptions.Reset();
		}

		public void LoadFile()
		{
			IDisposable disposable;
			char[] array;
			int count;
			// flag is false only when no stream is held and item.Value has no length, and in that
			// case the literal text in item.Key is appended instead.
			bool flag = logger == null && !(base.S(item.Value) > 0);
			if (!flag)
			{
				try
				{
					reader.Finish();
					flag = base.S(item.Value) > 0;
					// A path wins over a held stream: the file is opened and always marked for
					// closing, while a held stream is closed only if closeInputStream is set.
					if (flag)
					{
						logger = new FileBackedStream(item.Value);
						item.IsEmpty = true;
					}
					else
					{
						item.IsEmpty = closeInputStream;
					}
					disposable = NetworkHelpers.CreateReader(logger, Encodings.X());
					// Input is passed to the reader in pieces of at most 131072 chars until
					// ReadBlock returns zero or less.
					array = new char[131072];
					while ((count = XteaCore.ReadBlock<TextReader>(disposable as TextReader, array, 0, array.Length, 206, 'Ï')) > 0)
					{
						string text = new string(array, 0, count);
						reader.AppendValue(text);
					}
				}
				catch (IOException ex)
				{
					// The IOException message is appended to the file path in the error text,
					// under code 305.
					throw new HttpOpsException(305, DesEncryptor2.ConcatToString<string, string, string, string>("Can't read file \"", item.Value, "\": ", HttpOpsException.GetMessage(ex), 58, 46));
				}
				finally
				{
					// logger is cleared after closing, so the next LoadFile call without a path
					// falls back to item.Key.
					flag = item.IsEmpty && logger != null;
					if (flag)
					{
						try
						{
							logger.CloseStream();
						}
						catch (IOException)
						{
						}
						logger = null;
					}
				}
			}
			else
			{
				reader.AppendValue(item.Key);
			}
			// A currentKey of length zero skips the lookup.
			flag = FileReadStream.GetStringLength<string>(currentKey, 712, '˙') > 0;
			if (flag)
			{
				flag = reader.ContainsPath(currentKey);
				if (flag)
				{
					reader.ValidatePath(currentKey);
					// Code 0 together with the text found at currentKey ends the load early.
					throw new HttpOpsException(0, reader.GetCurrentText());
				}
			}
		}

		public bool ContainsKey(string path)
		{
			bool result = reader.ContainsPath(path);
			return result;
		}

		protected internal override string ApplyConfigProperty(ParameterSet config)
		{
			// In every branch below, config.R() selects between returning the current value as a
			// string and storing the value from config.k(), or from config.X() for the two integer
			// options; a store returns "".
			if (config.l("CacheContent"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.StartTimer(), 189, 'ø');
				}
				reader.SetUseAbsoluteTimeout(config.k());
			}
			else if (config.l("ReturnRawString"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", !reader.IsCustomAwtQueue(), 86, '\u0013');
				}
				// Stored inverted, just as the read branch above reports the inverted reader
				// value.
				reader.SetArrayState(!config.k());
			}
			else if (config.l("IgnoreExtraChars"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.GetEncodingName(), 417, 'Ǥ');
				}
				reader.SetEscapePending(config.k());
			}
			else if (config.l("FireEventsOnBrackets"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.IsKeepingWhitespace(), 957, 'ϸ');
				}
				reader.SetPlatformSecurityApi(config.k());
			}
			else if (config.l("XPathZeroBased"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.IsClosed(), 970, 'Ώ');
				}
				reader.SetClosed(config.k());
			}
			else if (config.l("TrackNameStackIndexes"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.GetLastError(), 752, 'ʵ');
				}
				reader.SetMasterThread(config.k());
			}
			else if (config.l("FireEndElementBeforeStackUpdate"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.IsSynchronizeEvents(), 753, 'ʴ');
				}
				reader.SetFinished(config.k());
			}
			else if (config.l("StringProcessingOptions"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", Finish(), 940, 'ϩ');
				}
				SetIndex(config.X());
			}
			else if (config.l("XpathNotation"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", reader.GetDepth(), 867, '\u0326');
				}
				reader.UpdateTimeout(config.X());
			}
			else if (config.l("CloseInputStreamAfterProcess"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", closeInputStream, 133, 'À');
				}
				closeInputStream = config.k();
			}
			else if (config.l("CloseOutputStreamAfterProcess"))
			{
				if (config.R())
				{
					return (string)Mgf1Generator.E<object, object>("", closeOutputStream, 628, 'ȱ');
				}
				closeOutputStream = config.k();
			}
			else if (config.l("ShowXTextForComplexElement"))
			{
				if (config.R())
				{
					// Reports the reader's timeout value while the write stores a different flag,
					// so a read does not reflect the value just set.
					return string.Concat("", reader.GetTimeoutMilliseconds());
				}
				reader.SetAwaitingValue(config.k());
			}
			else
			{
				// Names matched by no branch go to TimedSession.
				return base.ApplyConfigProperty(config);
			}
			return "";
		}

		public override void ReleaseResources(bool disposing)
		{
			bool flag = reader != null;
			if (flag)
			{
				// The reader is disposed before the base class releases its own resources.
				reader.Dispose();
			}
			base.ReleaseResources(disposing);
		}

		public override void ReportError(int code, string message)
		{
			bool flag = eventListener != null;
			if (flag)
			{
				eventListener.HH(code, message);
			}
		}

		public void NotifyIo(string value)
		{
			bool flag = eventListener != null;
			if (flag)
			{
				eventListener.IO(value);
			}
		}

		public void NotifyIu(string value)
		{
			bool flag = eventListener != null;
			if (flag)
			{
				eventListener.IU(value);
			}
		}

		public void NotifyIn(string value)
		{
			bool flag = eventListener != null;
			if (flag)
			{
				eventListener.In(value);
			}
		}

		public void NotifyIq(string value)
		{
			bool flag = eventListener != null;
			if (flag)
			{
				eventListener.IQ(value);
			}
		}

		/// <summary>
		/// Both key arguments are ignored.
		/// </summary>
		internal static string GetExceptionMessage<TException>(TException exception, int key1, char key2) where TException : Exception
		{
			return exception.Message;
		}

		internal static object CloneList<TList>(TList list, short key1, char key2) where TList : ArrayList
		{
			// ArrayList.Clone makes a shallow copy that shares the item references.
			return list.Clone();
		}

		internal static void SeekStream<TStream>(TStream stream, long position, short key1, char key2) where TStream : Stream
		{
			stream.Position = position;
		}
	}
	internal sealed class CertificateHelpers
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct ObjectHolder
		{
			internal object Value;
		}

		/// <summary>
		/// Closes the socket directly; the two char arguments are ignored.
		/// </summary>
		internal static void CloseSocket<TSocket>(TSocket socket, char key1, char key2) where TSocket : Socket
		{
			socket.Close();
		}

		internal static bool DecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] output, ref int outputLength, char key1, short key2)
		{
			// Every argument except the two trailing keys goes to WinSSL.CryptDecodeObject, and
			// outputLength is passed by ref so the call can update it.
			return nsoftware.Sys.Internal.Public.WinSSL.CryptDecodeObject(encodingType, structType, encoded, encodedLength, flags, output, ref outputLength);
		}
	}
	internal sealed class ParseState
	{
		[StructLayout(LayoutKind.Auto)]
		internal struct HandleHolder
		{
			internal IntPtr Handle;
		}

		private StringBuilder textBuilder;

		private CertificateHelpers helpers;

		private AesCipher3.GcmEncryptor.PendingState pendingState;

		/// <summary>
		/// Clears the buffered items and the pending length and drops helpers; textBuilder keeps
		/// its contents.
		/// </summary>
		public void Reset()
		{
			Sha224Hash.ClearCollection<ArrayList>(pendingState.Buffer, 'Ϟ', 'ό');
			helpers = null;
			pendingState.Length = 0;
		}

		public ParseState()
		{
			// The buffer is created once here, and Reset only clears it.
			pendingState.Buffer = new BracketList();
			textBuilder = new StringBuilder();
			helpers = null;
			pendingState.Length = 0;
		}

		internal static void AddToTable<TValue, TTable, TKey>(TTable table, TKey key, TValue value, int key1, int key2) where TTable : Hashtable
		{
			// Hashtable.Add throws on a duplicate key rather than overwriting the entry; the two
			// int arguments are ignored.
			table.Add(key, value);
		}

		internal static void SetSignatureAlgorithm(byte[] data, ref nsoftware.Sys.Internal.Public.CERT_INFO info, char key1, short key2)
		{
			// Hands data and info straight to CertMgrLib.SetCertInfoSignatureAlg, and info is
			// passed by ref so the call can change it.
			nsoftware.Sys.Internal.Public.CertMgrLib.SetCertInfoSignatureAlg(data, ref info);
		}
	}
}
