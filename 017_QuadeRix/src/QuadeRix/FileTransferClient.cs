/*
 * Exposes an EdiWriter, created once in the constructor with this instance passed twice, through
 * int-code and string-name properties and one-call operations, and relays the writer's callbacks
 * to an optional IDataWriter sink. Each string property maps fixed names to codes in both
 * directions, so a name a getter returns is one the matching setter's checks are written for.
 * Setters, string getters and operations rethrow ConnectionException as MelmeTroErrorException,
 * while the raw code getters, GetData and GetText have no such wrapper. Dispose releases the
 * writer and nulls it, after which any member touching writer fails.
 */
using System;
using System.IO;

using MelmeTro.PortOps;

namespace QuadeRix
{
	internal class FileTransferClient : IAckWriter, IDisposable
	{
		public const int FormatX12 = 0;
		public const int FormatEdifact = 1;

		public const int OperationCreate = 0;
		public const int OperationOverwrite = 1;
		public const int OperationAppend = 2;

		public const int ModeAutomatic = 0;
		public const int ModeBinary = 1;
		public const int ModeBizTalk = 2;
		public const int ModeSef = 3;
		public const int ModeBots = 4;
		public const int ModeAltova = 5;
		public const int ModeJson = 6;

		public const int EndingNone = 0;
		public const int EndingCr = 1;
		public const int EndingLf = 2;
		public const int EndingCrlf = 3;

		/// <summary>
		/// Created in the constructor and set to null by Dispose; every member except SetSink and
		/// the three callbacks goes through it.
		/// </summary>
		private EdiWriter writer;
		/// <summary>
		/// Holds the sink for the three callbacks at the end; while it is null their notifications
		/// are dropped.
		/// </summary>
		private FtpClient2.SinkHolder sinkHolder;

		public FileTransferClient() : this(null)
		{
		}

		/// <summary>
		/// sink may be null and can be set or replaced later through SetSink.
		/// </summary>
		public FileTransferClient(IDataWriter sink)
		{
			writer = null;
			sinkHolder.h = sink;
			// A ConnectionException during setup is swallowed, which can leave writer null; any
			// later member that uses writer then throws NullReferenceException instead of
			// MelmeTroErrorException.
			try
			{
				// Starts the writer at code 0 for format, operation and mode, through the same
				// calls SetFormatCode, SetOperationCode and SetModeCode use, and gives it an empty
				// string through the call SetText uses.
				writer = new EdiWriter(this, this);
				writer.SetMode(0);
				writer.SetFileWriteMode(0);
				writer.SetFileName("");
				writer.SetCount(0);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// A second call finds writer null and does nothing; after the first, members that use
		/// writer throw NullReferenceException.
		/// </summary>
		public void Dispose()
		{
			if (writer != null)
			{
				writer.Dispose();
				writer = null;
			}
		}

		public void SetSink(IDataWriter sink)
		{
			sinkHolder.h = sink;
		}

		/// <summary>
		/// Returns the writer's raw code with no range check and no exception wrapping; GetFormat
		/// turns it into a name.
		/// </summary>
		public int GetFormatCode()
		{
			int code = writer.GetKind();
			return code;
		}

		/// <summary>
		/// Maps 0 to "X12" and 1 to "EDIFACT"; any other code, for example 2, raises
		/// ConnectionException, which leaves as MelmeTroErrorException.
		/// </summary>
		public string GetFormat()
		{
			int code;
			string name;
			try
			{
				code = GetFormatCode();
				switch (code)
				{
					case 0:
						name = "X12";
						break;
					case 1:
						name = "EDIFACT";
						break;
					default:
						throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				// Every public member converts ConnectionException into MelmeTroErrorException, so
				// callers only need to catch the latter.
				throw new MelmeTroErrorException(ex);
			}
			return name;
		}

		/// <summary>
		/// The code goes to writer.SetMode unchecked.
		/// </summary>
		public void SetFormatCode(int code)
		{
			try
			{
				writer.SetMode(code);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetFormat(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// If TrimText returns null, no check below can run and the value falls through to
				// the invalid-value exception.
				string name = EnumParser.TrimText<string>(value, 99, 106);
				if (name != null)
				{
					// Checks run in order and the first match sets the code and returns, so at
					// most one code is set per call.
					if (SendFileOpBase.AreEqual<string, string>(name, "X12", 'Œ', 'ů'))
					{
						SetFormatCode(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "EDIFACT", '\u0088', 'µ'))
					{
						SetFormatCode(1);
						return;
					}
				}
				// The message quotes the caller's original value, not the trimmed name.
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Read by GetOperation; same raw, unwrapped read as GetFormatCode.
		/// </summary>
		public int GetOperationCode()
		{
			int code = writer.GetTimeoutValue();
			return code;
		}

		/// <summary>
		/// Codes 0, 1 and 2 map to CREATE, OVERWRITE and APPEND, matching the Operation constants;
		/// any other code is rejected as invalid.
		/// </summary>
		public string GetOperation()
		{
			int code;
			string name;
			try
			{
				code = GetOperationCode();
				switch (code)
				{
					case 0:
						name = "CREATE";
						break;
					case 1:
						name = "OVERWRITE";
						break;
					case 2:
						name = "APPEND";
						break;
					default:
						throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return name;
		}

		public void SetOperationCode(int code)
		{
			try
			{
				writer.SetFileWriteMode(code);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Same pattern as SetFormat: a value whose trimmed name matches only the third check ends
		/// in SetOperationCode(2), that is writer.SetFileWriteMode(2).
		/// </summary>
		public void SetOperation(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 624, 633);
				if (name != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(name, "CREATE", 'ƃ', 'ƾ'))
					{
						SetOperationCode(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "OVERWRITE", 'Ȝ', 'ȡ'))
					{
						SetOperationCode(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "APPEND", '«', '\u0096'))
					{
						SetOperationCode(2);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Returns the writer's byte array directly, with no exception wrapping.
		/// </summary>
		public byte[] GetData()
		{
			return writer.GetEncryptionType();
		}

		public string GetText()
		{
			return writer.GetSigningCertificate2();
		}

		/// <summary>
		/// Goes to the same writer call the constructor uses to start with an empty string.
		/// </summary>
		public void SetText(string text)
		{
			try
			{
				writer.SetFileName(text);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Reads GetCount through the SchemaDefinition type, whereas GetLineEndingCode calls
		/// GetCount on the writer directly.
		/// </summary>
		public int GetModeCode()
		{
			int code = ((SchemaDefinition)writer).GetCount();
			return code;
		}

		/// <summary>
		/// Seven names for codes 0 to 6, matching the Mode constants; for example 2 gives
		/// "BIZ_TALK" and 7 is rejected.
		/// </summary>
		public string GetMode()
		{
			int code;
			string name;
			try
			{
				code = GetModeCode();
				switch (code)
				{
					case 0:
						name = "AUTOMATIC";
						break;
					case 1:
						name = "BINARY";
						break;
					case 2:
						name = "BIZ_TALK";
						break;
					case 3:
						name = "SEF";
						break;
					case 4:
						name = "BOTS";
						break;
					case 5:
						name = "ALTOVA";
						break;
					case 6:
						name = "JSON";
						break;
					default:
						throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return name;
		}

		public void SetModeCode(int code)
		{
			try
			{
				writer.SetCount(code);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Unlike the other string setters, this one uses a switch, which compares the trimmed name
		/// exactly and case-sensitively against the seven names.
		/// </summary>
		public void SetMode(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 261, 268);
				if (name != null)
				{
					switch (name)
					{
						case "AUTOMATIC":
							SetModeCode(0);
							return;
						case "BINARY":
							SetModeCode(1);
							return;
						case "BIZ_TALK":
							SetModeCode(2);
							return;
						case "SEF":
							SetModeCode(3);
							return;
						case "BOTS":
							SetModeCode(4);
							return;
						case "ALTOVA":
							SetModeCode(5);
							return;
						case "JSON":
							SetModeCode(6);
							return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetLineEndingCode()
		{
			int code = writer.GetCount();
			return code;
		}

		/// <summary>
		/// Codes 0 to 3 map to NONE, CR, LF and CRLF, as in the Ending constants.
		/// </summary>
		public string GetLineEnding()
		{
			int code;
			string name;
			try
			{
				code = this.GetLineEndingCode();
				switch (code)
				{
					case 0:
						name = "NONE";
						break;
					case 1:
						name = "CR";
						break;
					case 2:
						name = "LF";
						break;
					case 3:
						name = "CRLF";
						break;
					default:
						throw new ConnectionException("The Enum value '" + code + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return name;
		}

		/// <summary>
		/// The code goes to writer.SetSegmentSuffix unchecked.
		/// </summary>
		public void SetLineEndingCode(int code)
		{
			try
			{
				writer.SetSegmentSuffix(code);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Same pattern as SetFormat: a value whose trimmed name matches only the fourth check ends
		/// in SetLineEndingCode(3).
		/// </summary>
		public void SetLineEnding(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 339, 346);
				if (name != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(name, "NONE", 'ı', 'Č'))
					{
						SetLineEndingCode(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "CR", 'Ʌ', 'ɸ'))
					{
						SetLineEndingCode(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "LF", 'ƥ', 'Ƙ'))
					{
						SetLineEndingCode(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(name, "CRLF", 'Θ', 'Υ'))
					{
						SetLineEndingCode(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// name and value are handed to writer.SetAttribute as given; GetParameter reads through
		/// SessionBase.GetConfigValue.
		/// </summary>
		public void SetParameter(string name, string value)
		{
			try
			{
				writer.SetAttribute(name, value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetParameter(string name)
		{
			string value;
			try
			{
				value = ((SessionBase)writer).GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return value;
		}

		/// <summary>
		/// Each operation from here to SetPassword is a single writer call whose
		/// ConnectionException is rethrown as MelmeTroErrorException; this class keeps no state
		/// between them.
		/// </summary>
		public void Connect()
		{
			try
			{
				writer.EndGroup();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Disconnect()
		{
			try
			{
				writer.EndInterchange();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Flush()
		{
			try
			{
				writer.EndTransaction();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Reset()
		{
			try
			{
				writer.EndElement();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Close()
		{
			try
			{
				writer.FlushSegment();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Abort()
		{
			try
			{
				// The value returned by writer.GetFlag is discarded; only its ConnectionException
				// is handled.
				writer.GetFlag();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Upload(string fileName)
		{
			try
			{
				writer.SaveSchema(fileName);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Exceptions other than ConnectionException, including any from the StreamWrapper cast,
		/// reach the caller unwrapped.
		/// </summary>
		public void SendStream(Stream stream)
		{
			try
			{
				writer.SaveDocument((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Rewind()
		{
			try
			{
				writer.StartRepeatingElement();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ClearBuffer()
		{
			try
			{
				// The result of writer.GetCurrentValue is discarded.
				writer.GetCurrentValue();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Same cast and pass-through of other exceptions as SendStream.
		/// </summary>
		public void ReceiveStream(Stream stream)
		{
			try
			{
				writer.SetOutput((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Pause()
		{
			try
			{
				writer.NextComponent();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Resume()
		{
			try
			{
				writer.WriteEmptyElement();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Cancel()
		{
			try
			{
				writer.StartElement();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Finish()
		{
			try
			{
				writer.StartGroup();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetRemoteName(string name)
		{
			try
			{
				// The value returned by writer.GetConfigValue is discarded.
				writer.GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetLocalName(string name)
		{
			try
			{
				writer.StartLoop(name);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetDirectory(string directory)
		{
			try
			{
				writer.StartSegment(directory);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetFileMask(string mask)
		{
			try
			{
				writer.StartTransaction(mask);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetTarget(string target)
		{
			try
			{
				writer.FindLoop(target);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetPassword(string password)
		{
			try
			{
				writer.WriteTransactionText(password);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Relays the writer's status to the sink when one is set; a subclass can override it to
		/// intercept status.
		/// </summary>
		public virtual void OnMessage(int code, string text)
		{
			if (sinkHolder.h != null)
			{
				sinkHolder.h.NotifyStatus(code, text);
			}
		}

		/// <summary>
		/// Passes the byte array to the sink as received, or drops it when no sink is set.
		/// </summary>
		public virtual void OnDataReceived(byte[] data)
		{
			if (sinkHolder.h != null)
			{
				sinkHolder.h.NotifyData(data);
			}
		}

		/// <summary>
		/// Passes all seven arguments to the sink unchanged, or drops them when no sink is set.
		/// </summary>
		public virtual void OnFileInfo(int code, string message, int line, string segment, string element, string value, int column)
		{
			if (sinkHolder.h != null)
			{
				sinkHolder.h.NotifyRecord(code, message, line, segment, element, value, column);
			}
		}
	}
}
