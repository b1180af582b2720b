/*
 * Parses semicolon-separated name=value attribute lists, including values split into numbered
 * parts and percent-encoded values. It also builds and parses HTTP/2 frames for a session that
 * sends headers and data over a connection. HtmlAttribute.ParseAttributeList splits the text into
 * pairs, merges continuation parts into the first part, and then decodes flagged values through
 * DecodePercentEncoded. Http2Session holds the stream-ID and flow-control settings, creates one
 * Http2Stream per SendHeaders call and hands raw frame bytes to its connection. Http2Frame and
 * Http2DataFrame turn frame fields into bytes and back. The small key-checked static helpers call
 * a stream, socket, file or certificate API only when their two key arguments pass an XOR test.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace HttpOpsl
{
	/// <summary>
	/// Keeps a fixed text, set only by the constructor, next to a mutable value held in an
	/// AlgorithmHolder. SetText and Append change that held value, never the text.
	/// </summary>
	internal sealed class TextHolder : EncodedValueBase
	{
		private string text;
		private AlgorithmIdentifierEncoder.AlgorithmHolder holder;

		public TextHolder()
			: this("", "")
		{
		}

		public TextHolder(string text, string value)
		{
			holder = new AlgorithmIdentifierEncoder.AlgorithmHolder();
			this.text = "";
			holder.Value = "";
			this.text = text;
			holder.Value = value;
		}

		public string GetText()
		{
			return text;
		}

		public void SetText(string value)
		{
			holder.Value = value;
		}

		public string GetStored()
		{
			return holder.Value;
		}

		/// <summary>
		/// A single space goes in only when the held value is already non-empty, so appending "a"
		/// and then "b" to an empty holder gives "a b" rather than " a b".
		/// </summary>
		public void Append(string value)
		{
			if (FileReadStream.GetStringLength<string>(holder.Value, 709, '˔') > 0)
			{
				holder.Value = FeedbackTransformBase.JoinParts<string, string>(holder.Value, " ", 'ɖ', 585);
			}
			holder.Value = FeedbackTransformBase.JoinParts<string, string>(holder.Value, value, '\u000C', 19);
		}

		/// <summary>
		/// Compares the argument with the fixed text as a whole, ignoring case. It does not search
		/// inside the held value.
		/// </summary>
		public bool Contains(string value)
		{
			bool result = CertificateCodec.EqualsIgnoreCase(value, text);
			return result;
		}

		internal sealed class MatchState
		{
			internal System.Text.RegularExpressions.MatchCollection Matches;
			internal System.Text.RegularExpressions.Match CurrentMatch;
			internal int Position;
			internal string Input;

			internal MatchState()
			{
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ParseState
		{
			internal bool IsFinished;
			internal object ResultObject;
			internal object PendingObject;
			internal TlsContext FirstLink;
			internal TlsContext SecondLink;
			internal bool HasCallback;
			internal StoreCertificate Reader;
			internal ExpiringEntry Writer;
			internal bool IsDirty;
			internal EntryTable Cache;
			internal string Label;
			internal bool IsEscaped;
			internal string Marker;
			internal string Alias;
			internal string Group;
			internal int Depth;
			internal string Encoding;
			internal bool IsClosed;
			internal BracketList Tokens;
			internal string Prefix;
			internal string Suffix;
			internal BracketList Items;
			internal long StartOffset;
			internal long EndOffset;
			internal string Body;
			internal IConnectionListener Descriptor;
		}
	}

	/// <summary>
	/// Pairs a name and value, held in an AttributeData, with a charset and language that are
	/// filled only when an encoded value carries them. data.A marks a value that still needs
	/// percent-decoding.
	/// </summary>
	internal sealed class HtmlAttribute
	{
		private string charset;
		private string language;
		private ProxyModels.AttributeData data;

		/// <summary>
		/// Narrows the range [start, end) and copies it out. With both options set, the characters
		/// "x"  yield x. Each quote is removed on its own, so a lone leading quote is dropped as
		/// well. An empty range gives an empty string.
		/// </summary>
		private static string ExtractToken(char[] target, int start, int end, bool trim, bool removeQuote)
		{
			if (trim)
			{
				while ((start < target.Length) && Char.IsWhiteSpace(target[start]))
				{
					start++;
				}

				while ((end > start) && Char.IsWhiteSpace(target[end - 1]))
				{
					end--;
				}
			}

			if (removeQuote)
			{
				if ((start < end) && (target[start] == '\"'))
				{
					start++;
				}
				if ((start < end) && (target[end - 1] == '\"'))
				{
					end--;
				}
			}

			return new string(target, start, end - start);
		}

		/// <summary>
		/// Uses ';' to separate pairs, which is also the character that state 0 of
		/// ParseAttributeList always treats as a name reset.
		/// </summary>
		public static BracketList ParseAttributes(string target)
		{
			return ParseAttributeList(target, ';');
		}

		/// <summary>
		/// Works on bytes. The text becomes bytes through EncodeAsciiOrLatin1, each '%' and the two
		/// hex digits after it become one byte, and all other bytes are copied as they are. The
		/// whole buffer is then read back as text in the given charset, so "a%20b" gives the bytes
		/// 61 20 62, which read as "a b".
		/// </summary>
		private static string DecodePercentEncoded(string text, string encoding, string language)
		{
			byte[] bytes = CertificateCodec.EncodeAsciiOrLatin1(text);
			HttpOpsl.ByteBuffer buffer = new HttpOpsl.ByteBuffer();
			buffer.SetCharset(encoding);
			int i = 0;
			while (i < bytes.Length)
			{
				byte b = bytes[i++];
				if (b == '%')
				{
					/* Decode an escape char */
					b = TransferCodec.GetHexByte(bytes, i);
					i += 2;
				}
				buffer.AppendInt(b);
			}
			return buffer.ToEncodedText();
		}

		/// <summary>
		/// Runs in three passes: split the text into name/value pairs, merge continuation parts and
		/// pull out charset and language, then percent-decode the flagged values. State 0 reads a
		/// name and state 1 reads a value.
		/// </summary>
		public static BracketList ParseAttributeList(string target, char pairSeparator)
		{
			BracketList result = new BracketList();

			int state = 0;
			int begin = 0;
			int end = 0;
			string name = "";
			string value = "";
			bool acceptQuote = false;

			char[] chars = new char[0];
			if (target != null && FileReadStream.GetStringLength<string>(target, 766, '˯') > 0)
			{
				chars = BufferedStage.ConvertToChars<string>(target, 792, 859);
			}
			begin = end = 0;
			while (end < chars.Length)
			{
				char c = chars[end];
				switch (state)
				{
				case 0:
					// A ';' in state 0 restarts the name, so a token without '=' is dropped.
					// "text/html; charset=utf-8" yields only charset.
					if (c == ';')
					{
						begin = end + 1;
					}
					else if (c == '=')
					{
						name = ExtractToken(chars, begin, end, true, false);

						begin = end + 1;
						state = 1;
					}
					break;
				case 1:
					// A quote toggles acceptQuote, so a separator inside quotes stays part of the
					// value: with ';' as the separator, b="x;y" keeps x;y.
					if (c == '\"')
					{
						acceptQuote = !acceptQuote;
					}
					else if (c == pairSeparator && !acceptQuote)
					{
						value = ExtractToken(chars, begin, end, true, true);
						result.AddItem(new HtmlAttribute(name, value));
						begin = end + 1;
						state = 0;
					}
					break;
				}
				end++;
			}
			// A value that runs to the end of the input has no closing separator, so it is stored
			// here.
			if (state == 1)
			{
				value = ExtractToken(chars, begin, end, true, true);
				result.AddItem(new HtmlAttribute(name, value));
			}

			/* Find variable with '*' and '*0' for encoding */
			string prefix = "";
			string encoding = "";
			string encodingLanguage = "";
			HtmlAttribute firstPart = null;

			int i = 0;
			while (i < result.GetCount())
			{
				HtmlAttribute attribute = (HtmlAttribute)result.ElementAt(i);
				name = attribute.GetName();
				value = attribute.GetValue();
				// For "title*0*", prefix becomes "title*" and the attribute is renamed "title".
				// Later parts are then recognised by that prefix and joined onto this first part.
				int partIndex = GcmAes.GcmEncryptor.FindSubstringIndex<string, string>(name, "*0", 411, 504);
				if (partIndex > 0)
				{
					prefix = CertificateCodec.Substring(name, 0, partIndex + 1);
					firstPart = attribute;
					attribute.SetName(CertificateCodec.Substring(name, 0, partIndex));
				}
				if (SubjectAltName.MatchesName<string, string>(name, "*", 887, '̗'))
				{
					// When there is no "*0" part, the name loses its final character, which strips
					// the trailing '*'.
					if (partIndex < 0)
					{
						attribute.SetName(CertificateCodec.Substring(name, 0, FileReadStream.GetStringLength<string>(name, 36, '5') - 1));
					}

					int encodeBeginIndex = ProxyAuthInfo.IndexOfChar<string>(value, '\'', 0, 814, 815);
					int encodeEndIndex = ProxyAuthInfo.IndexOfChar<string>(value, '\'', encodeBeginIndex + 1, 19, 18);
					// The value is split only when a non-empty charset comes before the first
					// apostrophe and a second apostrophe follows it. The charset is the text
					// before the first apostrophe, the language is the text between the two, and
					// the rest becomes the value. Otherwise the value stays whole but is still
					// flagged for decoding.
					if (encodeBeginIndex > 0 && (encodeEndIndex > encodeBeginIndex))
					{
						encoding = CertificateCodec.Substring(value, 0, encodeBeginIndex);
						encodingLanguage = CertificateCodec.Substring(value, encodeBeginIndex + 1, encodeEndIndex);
						value = CertificateCodec.SubstringFrom(value, encodeEndIndex + 1);
						attribute.charset = encoding;
						attribute.language = encodingLanguage;
					}
					attribute.data.A = true;
					attribute.SetValue(value);
				}

				// While a first part is open, each later attribute is checked. If its original
				// name, still held in name, starts with the prefix, its value is appended to the
				// first part and the attribute is removed. Otherwise the run ends.
				if (firstPart != null && partIndex < 0)
				{
					if (KeyFileReader.MatchesPrefix<string, string>(name, prefix, '¤', 176))
					{
						firstPart.SetValue(FeedbackTransformBase.JoinParts<string, string>(firstPart.GetValue(), value, 'Ǜ', 452));
						result.RemoveAt(i);
					}
					else
					{
						firstPart = null;
						prefix = "";
					}
					// This cancels the i++ below, so index i is looked at again. After RemoveAt it
					// holds the next attribute; after a mismatch the same attribute is checked
					// again with no open first part.
					i--;
				}
				i++;
			}

			/* Decode the value of variable if the value of variable has been encoded */
			i = 0;
			// Because this pass runs after merging, each joined value is decoded once as a whole,
			// including an escape that was split across two parts.
			while (i < result.GetCount())
			{
				HtmlAttribute attribute = (HtmlAttribute)result.ElementAt(i);
				if (attribute.data.A)
				{
					attribute.DecodeValue();
				}
				i++;
			}

			return result;
		}

		public static bool ContainsAttribute(BracketList target, string varname)
		{
			for (int i = 0; i < target.GetCount(); i++)
			{
				HtmlAttribute attribute = (HtmlAttribute)target.ElementAt(i);
				if (attribute.MatchesName(varname))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the value of the first name that matches, ignoring case, or "" when there is
		/// none. An absent name and an empty value therefore look the same to the caller.
		/// </summary>
		public static string GetAttributeValue(BracketList target, string varname)
		{
			/* Find the value of variable */
			for (int i = 0; i < target.GetCount(); i++)
			{
				HtmlAttribute attribute = (HtmlAttribute)target.ElementAt(i);
				if (attribute.MatchesName(varname))
				{
					return attribute.GetValue();
				}
			}
			return "";
		}

		public HtmlAttribute(string name, string value)
		{
			data = new ProxyModels.AttributeData();
			data.w = "";
			data.F = "";
			data.A = false;

			data.w = name;
			data.F = value;
		}

		public void SetName(string name)
		{
			data.w = name;
		}

		public string GetName()
		{
			return data.w;
		}

		public void SetValue(string value)
		{
			data.F = value;
		}

		public string GetValue()
		{
			return data.F;
		}

		public bool MatchesName(string name)
		{
			bool result = CertificateCodec.EqualsIgnoreCase(name, data.w);
			return result;
		}

		/// <summary>
		/// Produces name="value" with the stored value exactly as it is.
		/// </summary>
		public override string ToString()
		{
			return DesEncryptor2.ConcatToString<string, string, string, string>(data.w, "=\"", data.F, "\"", 28, 8);
		}

		/// <summary>
		/// Decodes only values flagged during parsing, using the charset captured from their
		/// prefix.
		/// </summary>
		private void DecodeValue()
		{
			if (!data.A)
			{
				return;
			}

			data.F = DecodePercentEncoded(data.F, charset, language);
		}

		/// <summary>
		/// Reads one byte from the stream only when key and fallback pass the XOR test. Otherwise
		/// it returns fallback and leaves the stream untouched.
		/// </summary>
		internal static int ReadNextByte<T>(T target, int fallback, char key) where T : Stream
		{
			if ((key ^ fallback) - 57 == 0)
			{
				return target.ReadByte();
			}
			return fallback;
		}

		internal sealed class ByteBuffer
		{
			internal byte[] Data;

			internal ByteBuffer()
			{
			}
		}

		internal sealed class ConnectionState
		{
			internal RsaProvider Source;
			internal RsaKeyParams Target;
			internal RsaKeyParams Output;
			internal OperationHandler Input;
			internal int Status;
			internal StoreCertificate Token;
			internal KeySizeGuard Buffer;
			internal long Total;
			internal bool IsFinal;
			internal int Count;
			internal bool IsActive;
			internal OperationHandler Owner;
			internal bool IsPending;
			internal bool Limit;

			internal ConnectionState()
			{
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct FrameState
		{
			internal int Length;
			internal int Offset;
			internal int Mark;
			internal bool Complete;
			internal byte[] Bytes;
			internal byte[] Extra;
			internal bool Done;
			internal bool Failed;
			internal BracketList Queue;
			internal MimeEntity Handler;
			internal StreamAdapter Parent;
			internal MimeEventHandler Index;
			internal bool Ready;
			internal bool Timeout;
			internal bool Closed;
		}
	}

	/// <summary>
	/// Holds a stream-ID counter in state.Mode, the window and frame-size settings, and the current
	/// stream. Every outgoing byte goes through state.Primary, the Connection given to the
	/// constructor.
	/// </summary>
	internal sealed class Http2Session
	{
		private Http2Stream currentStream;
		private bool prefaceSent;
		private int lastStreamId;
		private int maxConcurrentStreams;
		private int windowSize;
		private int headerTableSize;
		public int WindowLimit;
		public int ConnectionWindow;
		private string requestTarget;
		private FeedbackEncryptor.ChainInfo state;

		public StaticTable GetInboundHeaders()
		{
			return state.Secondary;
		}

		public StaticTable GetOutboundHeaders()
		{
			return state.Fallback;
		}

		public int GetFlowWindow()
		{
			return state.Primary.CZ();
		}

		public int GetLocalWindow()
		{
			return state.Size;
		}

		public int GetWindowSize()
		{
			return windowSize;
		}

		public int GetPeerWindow()
		{
			return state.Offset2;
		}

		public int GetMaxFrameSize()
		{
			return state.Length;
		}

		public string GetRequestTarget()
		{
			return requestTarget;
		}

		public void SetLastStreamId(int value)
		{
			lastStreamId = value;
		}

		public void SetLocalWindow(int value)
		{
			state.Size = value;
		}

		public void SetInitialWindow(int value)
		{
			windowSize = value;
		}

		public void SetConnectionWindow(int value)
		{
			state.Offset2 = value;
		}

		public void SetMaxFrameSize(int value)
		{
			state.Length = value;
		}

		public void SetHeaderTableSize(int value)
		{
			headerTableSize = value;
		}

		public void SetRequestTarget(string value)
		{
			requestTarget = value;
		}

		public bool IsPrefaceSent()
		{
			return prefaceSent;
		}

		/// <summary>
		/// Reset at the end overwrites every -1 placeholder, so a new session starts with the same
		/// values it has after ResetSession. Reset does not change requestTarget or the connection.
		/// </summary>
		internal Http2Session(Connection connection)
		{
			state = new FeedbackEncryptor.ChainInfo();
			state.Primary = null;
			state.Secondary = new StaticTable();
			state.Fallback = new StaticTable();
			currentStream = null;
			prefaceSent = false;
			state.Mode = 1;
			lastStreamId = -1;
			state.Size = -1;
			maxConcurrentStreams = -1;
			windowSize = -1;
			state.Offset2 = -1;
			state.Length = -1;
			headerTableSize = -1;
			WindowLimit = 65535;
			ConnectionWindow = 65535;
			requestTarget = "";
			state.Primary = connection;
			Reset();
		}

		public void Reset()
		{
			currentStream = null;
			state.Secondary.Initialize();
			state.Fallback.Initialize();
			lastStreamId = 4096;
			state.Size = 0;
			maxConcurrentStreams = 100;
			windowSize = 65535;
			state.Offset2 = 65535;
			state.Length = 16384;
			headerTableSize = 32768;
			prefaceSent = false;
			state.Mode = 1;
			WindowLimit = 65535;
			ConnectionWindow = 65535;
		}

		/// <summary>
		/// Sends the preface text, then a settings frame carrying the maximum concurrent streams
		/// and the window size, then a window-update frame. Only after that does WindowLimit grow
		/// by windowSize, so the 65535 left by Reset becomes 131070. The connection must be an
		/// HttpSession for the cast to succeed.
		/// </summary>
		public void SendConnectionPreface()
		{
			((HttpSession)state.Primary).SendText("PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n");

			SettingsFrame settings = new SettingsFrame();
			settings.SetMaxConcurrentStreams(maxConcurrentStreams);
			settings.SetInitialWindowSize(windowSize);
			SendBytes(settings.ToBytes());

			WindowUpdateFrame windowUpdate = new WindowUpdateFrame();
			windowUpdate.SetFlags(windowSize);
			SendBytes(windowUpdate.ToBytes());

			WindowLimit += windowSize;
			prefaceSent = true;
		}

		/// <summary>
		/// Each call replaces currentStream with a new Http2Stream and then adds 2 to the ID
		/// counter, so successive header blocks use stream IDs 1, 3, 5 and so on.
		/// </summary>
		public void SendHeaders(BracketList lines, bool isEndStream)
		{
			currentStream = new Http2Stream(this);
			currentStream.SetStreamId(state.Mode);
			currentStream.SendHeaders(lines, isEndStream);
			state.Mode = state.Mode + 2;
		}

		/// <summary>
		/// This method, FlushStream and the other SendData overload all dereference currentStream,
		/// so SendHeaders must run first. The call is skipped when the stream has no connection.
		/// </summary>
		public void SendData(byte[] data, int offset, int length, bool isEndStream)
		{
			if (currentStream.GetConnection() != null)
			{
				currentStream.SendData(data, offset, length, isEndStream);
			}
		}

		public void FlushStream()
		{
			if (currentStream.GetConnection() != null)
			{
				currentStream.Abort();
			}
		}

		public void ResetSession()
		{
			Reset();
		}

		public void FlushConnection()
		{
			state.Primary.BN();
		}

		public void SendData(byte[] data, bool isEndStream)
		{
			if (currentStream.GetConnection() != null)
			{
				currentStream.ReadFrames(data, isEndStream);
			}
		}

		/// <summary>
		/// This method and the ones below pass their arguments to the connection unchanged.
		/// </summary>
		public void SendBytes(byte[] frame)
		{
			state.Primary.w(frame);
		}

		public void SendBuffer(byte[] data, int offset, int count, int status)
		{
			state.Primary.l(data, offset, count, status);
		}

		public void SendOption(int code, object value)
		{
			state.Primary.C(code, value);
		}

		public void SendHeader(string name, string value)
		{
			state.Primary.T(name, value);
		}

		public void SendHeaderPair(string name, string value)
		{
			state.Primary.N(name, value);
		}
	}

	/// <summary>
	/// Each helper calls the real API only when its keys pass the XOR test. Otherwise it returns
	/// true without polling or verifying.
	/// </summary>
	internal sealed class NetworkChecks
	{
		public bool Enabled = false;

		public NetworkChecks()
		{
		}

		internal static bool PollSocket<T>(T socket, int microseconds, SelectMode mode, char key1, char key2) where T : Socket
		{
			if ((key2 ^ key1) - 116 != 0)
			{
				return true;
			}
			return socket.Poll(microseconds, mode);
		}

		internal static bool VerifyCertificateChain<T>(T policy, nint chainContext, uint flags, int extraPolicy, ref nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS policyStatus, int key1, short key2) where T : class
		{
			if ((key1 ^ key2) - 69 != 0)
			{
				return true;
			}
			// The policy argument is cast to string before it is passed on.
			return nsoftware.Sys.Internal.Public.SSLSockFilter.VerifyCertificateChainPolicy((string)(object)policy, chainContext, flags, extraPolicy, ref policyStatus);
		}
	}

	/// <summary>
	/// Lays a frame out as a 24-bit length, two single bytes, a 32-bit stream ID and then the
	/// payload. flags fills the first single byte and header.Length, read by GetFrameType, fills
	/// the second. After Parse, header.Offset holds the length that was read.
	/// </summary>
	internal class Http2Frame
	{
		private int flags;
		private int streamId;
		private CertificateUtils.DataBlock header;
		internal int Priority;
		internal int Dependency;
		internal int Attempts;
		internal BracketList Headers;
		internal Http2Stream Writer;
		internal int Retries;
		internal int Offset;
		internal int Count;
		internal int Limit;
		internal BracketList Trailers;
		internal byte[] Payload;
		internal BracketList Children;

		public int GetLength()
		{
			return header.Offset;
		}

		public int GetFrameType()
		{
			return header.Length;
		}

		public int GetStreamId()
		{
			return streamId;
		}

		public byte[] GetPayload()
		{
			return header.Data;
		}

		public void SetFlags(int value)
		{
			flags = value;
		}

		public void SetFrameType(int value)
		{
			header.Length = value;
		}

		public void SetStreamId(int value)
		{
			streamId = value;
		}

		public void SetPayload(byte[] value)
		{
			header.Data = value;
		}

		/// <summary>
		/// Writes the length as 0 and patches it once the payload is written, using the payload
		/// size rather than header.Offset. A 5-byte payload gives 00 00 05, the two single bytes
		/// and the stream ID, for 14 bytes in all.
		/// </summary>
		public virtual byte[] ToBytes()
		{
			PacketBuffer outStream = new PacketBuffer();
			outStream.WriteInt24(0);
			outStream.WriteByte((byte)flags);
			outStream.WriteByte((byte)header.Length);
			outStream.WriteInt32(streamId);
			if (header.Data != null)
			{
				outStream.WriteBytes(header.Data);
			}

			outStream.WriteInt24At(0, header.Data == null ? 0 : header.Data.Length);
			return outStream.ToArray();
		}

		/// <summary>
		/// Reads the fields in the same order ToBytes writes them, then reads exactly the declared
		/// length of payload through ReadBytesChecked.
		/// </summary>
		public virtual void Parse(byte[] frame)
		{
			PacketBuffer inStream = new PacketBuffer(frame);
			header.Offset = inStream.ReadInt24();
			flags = inStream.ReadByte();
			header.Length = inStream.ReadByte();
			streamId = inStream.ReadInt32();
			header.Data = inStream.ReadBytesChecked(header.Offset);
		}

		public Http2Frame()
		{
			header = new CertificateUtils.DataBlock();
			header.Offset = 0;
			flags = 0;
			header.Length = 0;
			streamId = 0;
			header.Data = null;
		}

		internal static nint GetCertificateChain(nint chainContext, char key1, char key2)
		{
			if ((key2 ^ key1) - 22 != 0)
			{
				// Returns a zero handle without querying when the keys fail.
				return default(nint);
			}
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetChain(chainContext);
		}
	}

	/// <summary>
	/// Carries data and an optional pad length in padding.index. The value from GetFrameType serves
	/// as the flag byte: bit 1 marks the end of the stream and bit 8 marks padding.
	/// </summary>
	internal sealed class Http2DataFrame : Http2Frame
	{
		private byte[] data;
		private ListCursor.CursorState padding;

		public void CopyPayload(byte[] source, int offset, int length)
		{
			// Copying gives the frame its own array, so later changes to source do not reach it.
			data = new byte[length];
			Array.Copy(source, offset, data, 0, length);
		}

		public int GetPadLength()
		{
			return padding.index;
		}

		public byte[] GetData()
		{
			return data;
		}

		public bool IsEndStream()
		{
			bool isEndStream = (GetFrameType() & 1) == 1;
			return isEndStream;
		}

		/// <summary>
		/// Sets bit 1, the bit IsEndStream tests. As a new method it hides the base GetPayload only
		/// when called through an Http2DataFrame reference.
		/// </summary>
		public new void GetPayload()
		{
			SetFrameType(GetFrameType() | 1);
		}

		/// <summary>
		/// When padding is set, the payload is the pad-length byte, the data, and then that many
		/// zero bytes, and bit 8 is set. Four data bytes with a pad of 3 give an 8-byte payload.
		/// SetFlags(0) writes 0 into the first single header byte.
		/// </summary>
		public override byte[] ToBytes()
		{
			PacketBuffer outStream = new PacketBuffer();

			if (padding.index > 0)
			{
				outStream.WriteByte((byte)padding.index);
				SetFrameType(GetFrameType() | 8);
			}

			outStream.WriteBytes(data);

			if (padding.index > 0)
			{
				outStream.WriteBytes(new byte[padding.index]);
			}

			SetFlags(0);

			SetPayload(outStream.ToArray());

			return base.ToBytes();
		}

		/// <summary>
		/// The data length is the frame length minus the pad byte and the padding. A length of 10
		/// with bit 8 set and a pad of 3 leaves 6 data bytes.
		/// </summary>
		public override void Parse(byte[] frame)
		{
			base.Parse(frame);
			PacketBuffer inStream = new PacketBuffer(base.GetPayload());
			int payloadLength = GetLength();
			bool isPadding = ((GetFrameType() & 8) == 8);
			if (isPadding)
			{
				padding.index = inStream.ReadByte();
				payloadLength = payloadLength - 1 - padding.index;
				// Rejects padding not smaller than the frame payload length as a protocol error,
				// before any data is read.
				if (GetPadLength() >= GetLength())
				{
					object[] parts = new object[5];
					parts[0] = "PROTOCOL_ERROR: Receive Data Frame with PadLength ";
					parts[1] = GetPadLength();
					parts[2] = " more than dataLen ";
					parts[3] = payloadLength;
					parts[4] = ".";

					throw new HttpOpsException(1, ErrorText.L(parts, 236, 196));
				}
			}

			data = inStream.ReadBytesChecked(payloadLength);
		}

		public Http2DataFrame()
		{
			padding.index = 0;

			data = null;
		}

		/// <summary>
		/// Returns the stream's current Position when the keys pass, and 7 otherwise.
		/// </summary>
		internal static long ReadFrameLength<T>(T target, int key1, char key2) where T : Stream
		{
			if ((key2 ^ key1) - 112 != 0)
			{
				return 7L;
			}
			return target.Position;
		}

		/// <summary>
		/// Path.GetTempFileName creates an empty file and returns its path. When the keys fail,
		/// null is returned and no file is created.
		/// </summary>
		internal static string CreateTempFilePath(int key1, int key2)
		{
			if ((key1 ^ key2) - 13 != 0)
			{
				return null;
			}
			return Path.GetTempFileName();
		}
	}
}
