/*
 * Tracks one HTTP/2 stream for an Http2Session: its state, its send and receive flow-control
 * windows, and the request headers sent on it. Incoming bytes pass through ReadFrames, which cuts
 * them into whole frames, parses each by type and hands it to a Handle method. That method checks
 * the state, forwards headers, data and end markers to the session through SendOption, and moves
 * the state. The Send methods check the state, write frames through the session and move the state
 * on the local side. Flow control is shared with the session: SendData and HandleWindowUpdate
 * change link.Index (this stream's send window) and the session's ConnectionWindow, while
 * HandleData lowers receiveWindow and the session's WindowLimit and sends WINDOW_UPDATE when
 * either falls to half the session's window size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Contracts;

namespace HttpOpsl
{
	#region CLIENT STREAM
	/// <summary>
	/// Represents a single stream of the client session.
	/// </summary>
	internal sealed class Http2Stream
	{
		/// <summary>
		/// Stream states stored in `state`; every send and receive method checks it before acting,
		/// and GetStateName turns it into text for error messages.
		/// </summary>
		private const int StateIdle = 0;
		private const int StateOpen = 1;
		private const int StateReservedLocal = 2;
		private const int StateReservedRemote = 3;
		private const int StateHalfClosedRemote = 4;
		private const int StateHalfClosedLocal = 5;
		private const int StateClosed = 6;

		/// <summary>
		/// Values of the frame type byte (header offset 3) that ReadFrames dispatches on.
		/// </summary>
		private const int FrameData = 0;
		private const int FrameHeaders = 1;
		private const int FramePriority = 2;
		private const int FrameRstStream = 3;
		private const int FrameSettings = 4;
		private const int FramePushPromise = 5;
		private const int FramePing = 6;
		private const int FrameGoAway = 7;
		private const int FrameWindowUpdate = 8;
		private const int FrameContinuation = 9;

		/// <summary>
		/// HTTP/2 error codes, used as HttpOpsException codes and decoded for messages by
		/// GetErrorCodeText and GetErrorDescription.
		/// </summary>
		private const int ProtocolError = 0x1;
		private const int InternalError = 0x2;
		private const int FlowControlError = 0x3;
		private const int SettingsTimeout = 0x4;
		private const int StreamClosed = 0x5;
		private const int FrameSizeError = 0x6;
		private const int RefusedStream = 0x7;
		private const int Cancel = 0x8;
		private const int CompressionError = 0x9;
		private const int ConnectError = 0xa;
		private const int EnhanceYourCalm = 0xb;
		private const int InadequateSecurity = 0xc;
		private const int Http11Required = 0xd;

		/// <summary>
		/// Set when an end of stream or a reset arrives while the stream is already Closed; once
		/// true, most receive handlers reject further frames on a Closed stream.
		/// </summary>
		private bool closedAfterEndStream;
		private int state;
		private int streamId;
		/// <summary>
		/// Bytes the peer may still send on this stream before a stream-level WINDOW_UPDATE goes
		/// out; starts at the session's GetWindowSize() and is refilled by HandleData.
		/// </summary>
		private int receiveWindow;
		/// <summary>
		/// Request headers stored by SendHeaders as HeaderField items; kept across SendHeaders
		/// calls until ResetState clears them.
		/// </summary>
		public BracketList Headers;
		/// <summary>
		/// Received bytes waiting until a whole frame is available.
		/// </summary>
		private ByteBuffer frameBuffer;
		/// <summary>
		/// Item is the owning session; Index is this stream's send window, taken from
		/// GetPeerWindow() at construction, lowered by SendData and raised by HandleWindowUpdate.
		/// </summary>
		private RdnSequence.IndexedItem link;

		public void SetStreamId(int id)
		{
			streamId = id;
		}

		public int StreamId()
		{
			int id = streamId;
			return id;
		}

		/// <summary>
		/// ContinuationFrame.Parse uses this to reach the session's outbound header table.
		/// </summary>
		public Http2Session GetConnection()
		{
			object connection = link.Item;
			return (connection as Http2Session);
		}

		/// <summary>
		/// streamId is 1 until SetStreamId is called. Both windows are read from the session, so a
		/// null connection throws when GetWindowSize is called on it.
		/// </summary>
		internal Http2Stream(Http2Session connection)
		{
			this.link = new RdnSequence.IndexedItem();
			object empty = null;
			(this.link) . Item = (empty as Http2Session);
			closedAfterEndStream = false;
			state = StateIdle;
			streamId = 1;
			int window = 0;
			(this.link) . Index = window;
			receiveWindow = 0;
			Headers = new BracketList();
			frameBuffer = new ByteBuffer();
			object owner = connection;
			(this.link) . Item = (owner as Http2Session);
			receiveWindow = (this.link) . Item . GetWindowSize();
			int peerWindow = (this.link) . Item . GetPeerWindow();
			(this.link) . Index = peerWindow;
		}

		/// <summary>
		/// Maps a status code to its reason phrase. Codes up to 307 go to the first switch and
		/// larger ones to the second, and any unlisted code gives "Unknown": 404 gives "Not Found",
		/// while 308 gives "Unknown". The strings are held in IComparable&lt;string&gt; variables
		/// and returned through a cast.
		/// </summary>
		public static string StatusText(int code)
		{
			IComparable<string> text;
			var value = code;
			if (value <= 307)
			{
				switch (value)
				{
				case 100:
					text = "Continue";
					break;
				case 101:
					text = "Switching Protocols";
					break;
				case 102:
					text = "Processing";
					break;
				case 200:
					text = "OK";
					break;
				case 201:
					text = "Created";
					break;
				case 202:
					text = "Accepted";
					break;
				case 203:
					text = "Non-Authoritative Information";
					break;
				case 204:
					text = "No Content";
					break;
				case 205:
					text = "Reset Content";
					break;
				case 206:
					text = "Partial Content";
					break;
				case 207:
					text = "Multi-Status";
					break;
				case 300:
					text = "Multiple Choices";
					break;
				case 301:
					text = "Moved Permanently";
					break;
				case 302:
					text = "Found";
					break;
				case 303:
					text = "See Other";
					break;
				case 304:
					text = "Not Modified";
					break;
				case 305:
					text = "Use Proxy";
					break;
				case 306:
					text = "Switch Proxy";
					break;
				case 307:
					text = "Temporary Redirect";
					break;
				default:
					text = "Unknown";
					break;
				}
			}
			else
			{
				switch (value)
				{
				case 400:
					text = "Bad Request";
					break;
				case 401:
					text = "Unauthorized";
					break;
				case 402:
					text = "Payment Required";
					break;
				case 403:
					text = "Forbidden";
					break;
				case 404:
					text = "Not Found";
					break;
				case 405:
					text = "Method Not Allowed";
					break;
				case 406:
					text = "Not Acceptable";
					break;
				case 407:
					text = "Proxy Authentication Required";
					break;
				case 408:
					text = "Request Timeout";
					break;
				case 409:
					text = "Conflict";
					break;
				case 410:
					text = "Gone";
					break;
				case 411:
					text = "Length Required";
					break;
				case 412:
					text = "Precondition Failed";
					break;
				case 413:
					text = "Request Entity Too Large";
					break;
				case 414:
					text = "Request-URI Too Long";
					break;
				case 415:
					text = "Unsupported Media Type";
					break;
				case 416:
					text = "Requested Range Not Satisfiable";
					break;
				case 417:
					text = "Expectation Failed";
					break;
				case 421:
					text = "There are too many connections from your internet address";
					break;
				case 422:
					text = "Unprocessable Entity";
					break;
				case 423:
					text = "Locked";
					break;
				case 424:
					text = "Failed Dependency";
					break;
				case 425:
					text = "Unordered Collection";
					break;
				case 426:
					text = "Upgrade Required";
					break;
				case 449:
					text = "Retry With";
					break;
				case 451:
					text = "Unavailable For Legal Reasons";
					break;
				case 500:
					text = "Internal Server Error";
					break;
				case 501:
					text = "Not Implemented";
					break;
				case 502:
					text = "Bad Gateway";
					break;
				case 503:
					text = "Service Unavailable";
					break;
				case 504:
					text = "Gateway Timeout";
					break;
				case 505:
					text = "HTTP Version Not Supported";
					break;
				case 506:
					text = "Variant Also Negotiates";
					break;
				case 507:
					text = "Insufficient Storage";
					break;
				case 509:
					text = "Bandwidth Limit Exceeded";
					break;
				case 510:
					text = "Not Extended";
					break;
				case 418:
				case 419:
				case 420:
				case 450:
				case 508:
				default:
					text = "Unknown";
					break;
				}
			}
			return (text as string);
		}

		/// <summary>
		/// Used only in exception messages; a value outside 0..6 gives "UNKNOWN".
		/// </summary>
		private string GetStateName(int value)
		{
			IComparable<string> name;
			var current = value;
			switch (current)
			{
			case StateIdle:
				name = "IDLE";
				break;
			case StateOpen:
				name = "OPENED";
				break;
			case StateReservedLocal:
				name = "RESERVED_LOCAL";
				break;
			case StateReservedRemote:
				name = "RESERVED_REMOTE";
				break;
			case StateHalfClosedRemote:
				name = "HALFCLOSED_REMOTE";
				break;
			case StateHalfClosedLocal:
				name = "HALFCLOSED_LOCAL";
				break;
			case StateClosed:
				name = "CLOSED";
				break;
			default:
				name = "UNKNOWN";
				break;
			}
			return (name as string);
		}

		/// <summary>
		/// Formats an error code as hex followed by its name; an unlisted code is converted with
		/// CertificateCodec.IntToHexString and labelled INTERNAL_ERROR.
		/// </summary>
		private string GetErrorCodeText(int code)
		{
			object text;
			var value = code;
			switch (value)
			{
			case ProtocolError:
				text = "0x1 (PROTOCOL_ERROR)";
				break;
			case InternalError:
				text = "0x2 (INTERNAL_ERROR)";
				break;
			case FlowControlError:
				text = "0x3 (FLOW_CONTROL_ERROR)";
				break;
			case SettingsTimeout:
				text = "0x4 (SETTINGS_TIMEOUT)";
				break;
			case StreamClosed:
				text = "0x5 (STREAM_CLOSED)";
				break;
			case FrameSizeError:
				text = "0x6 (FRAME_SIZE_ERROR)";
				break;
			case RefusedStream:
				text = "0x7 (REFUSED_STREAM)";
				break;
			case Cancel:
				text = "0x8 (CANCEL)";
				break;
			case CompressionError:
				text = "0x9 (COMPRESSION_ERROR)";
				break;
			case ConnectError:
				text = "0xa (CONNECT_ERROR)";
				break;
			case EnhanceYourCalm:
				text = "0xb (ENHANCE_YOUR_CALM)";
				break;
			case InadequateSecurity:
				text = "0xc (INADEQUATE_SECURITY)";
				break;
			case Http11Required:
				text = "0xd (HTTP_1_1_REQUIRED)";
				break;
			default:
				text = CertificateCodec.IntToHexString(code) + " (INTERNAL_ERROR)";
				break;
			}
			return (text as string);
		}

		/// <summary>
		/// Gives the sentence that HandleReset puts in its exception message; an unlisted code gets
		/// the internal-error sentence.
		/// </summary>
		private string GetErrorDescription(int code)
		{
			IEnumerable<char> text;
			var value = code;
			switch (value)
			{
			case ProtocolError:
				text = "Unspecified protocol error.";
				break;
			case InternalError:
				text = "The endpoint encountered an unexpected internal error.";
				break;
			case FlowControlError:
				text = "The endpoint detected a flow-control protocol violation.";
				break;
			case SettingsTimeout:
				text = "The endpoint did not receive a timely response to a SETTINGS frame.";
				break;
			case StreamClosed:
				text = "The endpoint received a frame after it was closed.";
				break;
			case FrameSizeError:
				text = "The endpoint received a frame with an invalid size.";
				break;
			case RefusedStream:
				text = "The endpoint refused the stream.";
				break;
			case Cancel:
				text = "The stream was no longer needed.";
				break;
			case CompressionError:
				text = "The header compression context could not be maintained.";
				break;
			case ConnectError:
				text = "The connection in response to a CONNECT request was reset.";
				break;
			case EnhanceYourCalm:
				text = "The endpoint detected excessive load.";
				break;
			case InadequateSecurity:
				text = "The underlying transport does not meet minimum security requirements.";
				break;
			case Http11Required:
				text = "The endpoint requires that HTTP/1.1 be used.";
				break;
			default:
				text = "The endpoint encountered an unexpected internal error.";
				break;
			}
			return (text as string);
		}

		/// <summary>
		/// Appends a received chunk and then handles as many complete frames as the buffer holds,
		/// leaving any partial frame for the next call.
		/// </summary>
		public void ReadFrames(byte[] data, bool last)
		{
			// An empty chunk returns at once, so bytes already buffered are not looked at again
			// until a non-empty chunk arrives.
			if (data.Length > 0)
			{
				frameBuffer.AppendSegment(data, 0, data.Length);
				// Each pass needs the whole 9-byte frame header; bytes 0-2 are read as the payload
				// length and byte 3 as the type.
				while (frameBuffer.Count() >= 9)
				{
					System.Array header = frameBuffer.Slice(0, 9);
					int length = CertificateCodec.ReadIntLittleEndian((byte[])header, 0, 3);
					// If the payload is incomplete, the loop stops and keeps the bytes. For
					// example, a length of 100 with only 60 payload bytes buffered waits for 40
					// more.
					if (length > frameBuffer.Count() - 9)
					{
						break;
					}
					int type = ((byte[])header)[3];
					// The whole frame (header plus payload) is copied out and removed before
					// parsing, so a handler that throws still leaves the buffer at the start of
					// the next frame.
					object frameBytes = frameBuffer.Slice(0, 9 + length);
					frameBuffer.RemoveRange(0, 9 + length);
					int frameType = type;
					// A type with no case here has already been removed from the buffer, so it is
					// dropped.
					switch (frameType)
					{
					case FrameData :
						var dataFrame = new Http2DataFrame();
						(dataFrame as Http2DataFrame).Parse((byte[])frameBytes);
						this.HandleData((Http2DataFrame)dataFrame);
						break;
					case FrameHeaders :
						var headersFrame = new HeadersFrame(this);
						(headersFrame as HeadersFrame).Parse((byte[])frameBytes);
						this.HandleHeaders((HeadersFrame)headersFrame);
						break;
					case FramePriority :
						var priorityFrame = new PriorityFrame();
						(priorityFrame as PriorityFrame).Parse((byte[])frameBytes);
						this.HandlePriority((PriorityFrame)priorityFrame);
						break;
					case FrameRstStream :
						var resetFrame = new ResetFrame();
						(resetFrame as ResetFrame).Parse((byte[])frameBytes);
						this.HandleReset((ResetFrame)resetFrame);
						break;
					case FrameSettings :
						var settingsFrame = new SettingsFrame();
						(settingsFrame as SettingsFrame).Parse((byte[])frameBytes);
						this.HandleSettings((SettingsFrame)settingsFrame);
						break;
					case FramePushPromise :
						var pushPromiseFrame = new PushPromiseFrame(this);
						(pushPromiseFrame as PushPromiseFrame).Parse((byte[])frameBytes);
						this.HandlePushPromise((PushPromiseFrame)pushPromiseFrame);
						break;
					case FramePing :
						var pingFrame = new PingFrame();
						(pingFrame as PingFrame).Parse((byte[])frameBytes);
						this.HandlePing((PingFrame)pingFrame);
						break;
					case FrameGoAway :
						var goAwayFrame = new GoAwayFrame();
						(goAwayFrame as GoAwayFrame).Parse((byte[])frameBytes);
						this.HandleGoAway((GoAwayFrame)goAwayFrame);
						break;
					case FrameWindowUpdate :
						var windowUpdateFrame = new WindowUpdateFrame();
						(windowUpdateFrame as WindowUpdateFrame).Parse((byte[])frameBytes);
						this.HandleWindowUpdate((WindowUpdateFrame)windowUpdateFrame);
						break;
					case FrameContinuation :
						var continuationFrame = new ContinuationFrame(this);
						(continuationFrame as ContinuationFrame).Parse((byte[])frameBytes);
						this.HandleContinuation(continuationFrame as ContinuationFrame);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Sends RST_STREAM and then returns the stream to Idle. SendReset builds its own reset
		/// frame with the CANCEL code, and it throws on a Closed stream, so ResetState is not
		/// reached in that case.
		/// </summary>
		public void Abort()
		{
			object frame = new Http2Frame();
			this.SendReset(frame as Http2Frame);
			this.ResetState();
		}

		/// <summary>
		/// Stores the given headers, sends a HEADERS frame carrying END_HEADERS (plus END_STREAM
		/// when asked), logs the headers, and then moves the state.
		/// </summary>
		public void SendHeaders(BracketList headers, bool endStream)
		{
			// headers is a flat list of name, value, name, value, so an odd count such as 3 cannot
			// be paired.
			if (headers.GetCount() % 2 != 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Send Headers Frame headersSize is " + headers.GetCount() + " .");
			}
			// Sending HEADERS is refused once the local side can no longer send on the stream.
			if (state == StateReservedRemote || state == StateHalfClosedLocal || state == StateClosed)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Send Headers Frame with error state " + GetStateName(state) + " .");
			}
			var i = 0;
			while (i < headers.GetCount())
			{
				// Connection-specific header names are skipped; all other names are added to
				// Headers with their values.
				if (!HeadersFrame.IsConnectionHeader((headers.GetItem(i) as string)))
				{
					SequencePipeline.AddUnique<object, ArrayList>(Headers, new HeaderField((headers.GetItem(i) as string), (headers.GetItem(i + 1) as string)), 48, '\u0013');
				}
				i = i + 2;
			}
			object frame = new HeadersFrame(this);
			(frame as HeadersFrame).SetOptionFlag(true);
			(frame as HeadersFrame).SetEndHeaders();
			if (endStream)
			{
				(frame as HeadersFrame).SetEndStream();
			}
			(frame as HeadersFrame).SetStreamId(this.StreamId());
			this.link.Item.SendBytes((frame as HeadersFrame).ToBytes());
			this.link.Item.SendHeaderPair("Sending Headers:", "Info");
			// The per-header log lines go out only when the session's GetFlowWindow() is at least
			// 1, each formatted as "name:value".
			if (this.link.Item.GetFlowWindow() >= 1)
			{
				i = 0;
				while (i < Headers.GetCount())
				{
					IEquatable<string> name = NodeContext.NormalizeCase<string>(((HeaderField)Headers.GetItem(i)).GetName(), 'Ų', 'Ĝ');
					IEnumerable<char> value = ((((HeaderField)Headers.GetItem(i)).GetValue() as string));
					this.link.Item.SendHeader((name as string) + ":" + (value as string), "RequestHeaders");
					i = i + 1;
				}
			}
			// Opening transitions: Idle becomes Open and ReservedLocal becomes HalfClosedRemote;
			// other states stay as they are.
			if (state == StateIdle)
			{
				state = StateOpen;
			}
			else
			{
				if (state == StateReservedLocal)
				{
					state = StateHalfClosedRemote;
				}
			}
			// END_STREAM then closes the local side. An idle stream sent with endStream goes Idle,
			// then Open, then HalfClosedLocal; a HalfClosedRemote stream goes to Closed.
			if ((frame as HeadersFrame).IsEndStream())
			{
				if (state == StateOpen)
				{
					state = StateHalfClosedLocal;
				}
				else
				{
					if (state == StateHalfClosedRemote)
					{
						state = StateClosed;
					}
				}
			}
		}

		/// <summary>
		/// Sends one DATA frame, waiting for send window first, then charges its length to the
		/// stream and connection windows and moves the state.
		/// </summary>
		public void SendData(byte[] data, int offset, int count, bool endStream)
		{
			if (state == StateReservedLocal || state == StateReservedRemote || state == StateHalfClosedLocal || state == StateClosed)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Send Data Frame with error state " + GetStateName(state) + ".");
			}
			object frame = new Http2DataFrame();
			// endStream only triggers a GetPayload() call; whether the frame ends the stream is
			// decided further down by frame.IsEndStream().
			if (endStream)
			{
				(frame as Http2DataFrame).GetPayload();
			}
			(frame as Http2DataFrame).SetFlags(0);
			(frame as Http2DataFrame).SetStreamId(this.StreamId());
			(frame as Http2DataFrame).CopyPayload(data, offset, count);
			System.Array bytes = (frame as Http2DataFrame).ToBytes();
			// Loops on FlushConnection until link.Index is at least the payload length; after
			// construction, only HandleWindowUpdate raises link.Index.
			while (this.link.Index < (frame as Http2DataFrame).GetLength())
			{
				this.link.Item.FlushConnection();
			}
			Boolean endOfStream = (frame as Http2DataFrame).IsEndStream();
			// The last SendBuffer argument is 1 for a frame that ends the stream and 2 otherwise.
			if (endOfStream)
			{
				this.link.Item.SendBuffer((byte[])bytes, 0, ((byte[])bytes).Length, 1);
			}
			else
			{
				this.link.Item.SendBuffer((byte[])bytes, 0, ((byte[])bytes).Length, 2);
			}
			// Both windows drop by the payload length; for example, 65535 less a 16384-byte frame
			// leaves 49151.
			this.link.Index = this.link.Index - (frame as Http2DataFrame).GetLength();
			this.link.Item.ConnectionWindow = this.link.Item.ConnectionWindow - (frame as Http2DataFrame).GetLength();
			// Same local-side closing as in SendHeaders: Open becomes HalfClosedLocal and
			// HalfClosedRemote becomes Closed.
			if (endOfStream)
			{
				if (state == StateOpen)
				{
					state = StateHalfClosedLocal;
				}
				else
				{
					if (state == StateHalfClosedRemote)
					{
						state = StateClosed;
					}
				}
			}
		}

		/// <summary>
		/// Returns to Idle and drops buffered bytes and stored headers; closedAfterEndStream, the
		/// windows and the stream id are kept.
		/// </summary>
		public void ResetState()
		{
			state = StateIdle;
			frameBuffer.Reset();
			Sha224Hash.ClearCollection<ArrayList>(Headers, 'ͦ', 'ʹ');
		}

		/// <summary>
		/// Delivers received data to the session, replenishes receive windows through
		/// WINDOW_UPDATE, and closes the remote side on END_STREAM.
		/// </summary>
		private void HandleData(Http2DataFrame frame)
		{
			if (frame.GetStreamId() == 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Data Frame with StreamIdentifier is 0.");
			}
			// Data is accepted only while the stream is Open or HalfClosedLocal.
			if (! ((state == StateOpen || state == StateHalfClosedLocal) && (state != StateClosed || !closedAfterEndStream)))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR");
			}
			// SendOption code 2 carries data and code 3 marks end of stream; HandleHeaders uses 0
			// for a header pair and 1 for end of headers.
			this.link.Item.SendOption(2, frame.GetData());
			if (frame.IsEndStream())
			{
				this.link.Item.SendOption(3, "");
			}
			// A zero-length frame leaves both windows alone.
			if (frame.GetLength() > 0)
			{
				receiveWindow = receiveWindow - frame.GetLength();
				this.link.Item.WindowLimit = this.link.Item.WindowLimit - frame.GetLength();
				// With a window size of 65535 the threshold is 32767. If frames totalling 35000
				// bytes bring receiveWindow to 30535, an update of 65535 - 30535 = 35000 is sent
				// and the window is reset to 65535. WindowUpdateFrame.SetFlags stores the
				// increment.
				if (receiveWindow <= this.link.Item.GetWindowSize() / 2)
				{
					object update = new WindowUpdateFrame();
					(update as WindowUpdateFrame).SetFlags(this.link.Item.GetWindowSize() - receiveWindow);
					(update as WindowUpdateFrame).SetStreamId(frame.GetStreamId());
					this.SendWindowUpdate((update as WindowUpdateFrame));
					receiveWindow = this.link.Item.GetWindowSize();
				}
				// The connection-level counterpart uses the same half-size threshold; this frame
				// is sent without SetStreamId, unlike the stream-level one.
				if (this.link.Item.WindowLimit <= this.link.Item.GetWindowSize() / 2)
				{
					object update = new WindowUpdateFrame();
					(update as WindowUpdateFrame).SetFlags(this.link.Item.GetWindowSize() - this.link.Item.WindowLimit);
					this.SendWindowUpdate((update as WindowUpdateFrame));
					this.link.Item.WindowLimit = this.link.Item.GetWindowSize();
				}
			}
			// END_STREAM from the peer moves Open to HalfClosedRemote; a stream in HalfClosedLocal
			// keeps its state.
			if (frame.IsEndStream())
			{
				if (state == StateOpen)
				{
					state = StateHalfClosedRemote;
				}
				else
				{
					if (state == StateClosed)
					{
						closedAfterEndStream = true;
					}
				}
			}
		}

		/// <summary>
		/// Forwards each decoded header to the session as a two-item [name, value] list with code
		/// 0, then signals end of headers (1) and end of stream (3) when flagged.
		/// </summary>
		private void HandleHeaders(HeadersFrame frame)
		{
		  if (frame.GetStreamId() == 0)
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR");
		  // HEADERS is rejected when the peer can no longer send on this stream.
		  if ((state == StateReservedLocal || state == StateHalfClosedRemote || (state == StateClosed && closedAfterEndStream)))
		  {
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Headers Frame with error state " + GetStateName(state) + " .");
		  }
		  var headerList = frame.GetHeaderList();
		  var i = 0;
		  while (i < (headerList as BracketList).GetCount())
		  {
		    var name = (((headerList as BracketList).GetItem(i) as HeaderField).GetName());
		    var value = (((headerList as BracketList).GetItem(i) as HeaderField).GetValue());
		    var pair = new BracketList();
		    SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (name as string), 987, 'ϸ');
		    SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (value as string), 854, '͵');
		    this.link.Item.SendOption(0, (pair as BracketList));
		    i = i + 1;
		  }
		  if (frame.IsEndHeaders())
		  {
		    this.link.Item.SendOption(1, "");
		  }
		  if (frame.IsEndStream())
		  {
		    this.link.Item.SendOption(3, "");
		  }
		  // Idle becomes Open and ReservedRemote becomes HalfClosedLocal. END_STREAM then moves
		  // Open to HalfClosedRemote, so an idle stream receiving HEADERS with END_STREAM ends in
		  // HalfClosedRemote.
		  if (state == StateIdle)
		  {
		    state = StateOpen;
		  }
		  else
		  {
		    if (state == StateReservedRemote)
		    {
		      state = StateHalfClosedLocal;
		    }
		  }
		  if (frame.IsEndStream())
		  {
		    if (state == StateOpen)
		    {
		      state = StateHalfClosedRemote;
		    }
		    else
		    {
		      if (state == StateClosed)
		      {
		        closedAfterEndStream = true;
		      }
		    }
		  }
		}

		/// <summary>
		/// Only checks that the frame targets a stream; priority values are not used.
		/// </summary>
		private void HandlePriority(PriorityFrame frame)
		{
			if (frame.GetStreamId() == 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR");
			}
		}

		/// <summary>
		/// Sends RST_STREAM carrying the CANCEL code for this stream.
		/// </summary>
		private void SendReset(Http2Frame frame)
		{
			if (state == StateClosed)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Send RstStream Frame with error state " + GetStateName(state) + " .");
			}
			// Every live state becomes Closed; an Idle stream stays Idle but the reset is still
			// sent.
			if (state == StateOpen || state == StateReservedLocal || state == StateReservedRemote || state == StateHalfClosedLocal || state == StateHalfClosedRemote)
			{
				state = StateClosed;
			}
			object reset = new ResetFrame();
			(reset as ResetFrame).SetStreamId(this.StreamId());
			(reset as ResetFrame).SetErrorCode(Cancel);
			this.link.Item.SendBytes((reset as ResetFrame).ToBytes());
		}

		/// <summary>
		/// Closes the stream on a peer reset and turns a non-zero error code into an exception with
		/// a readable message.
		/// </summary>
		private void HandleReset(ResetFrame frame)
		{
			if (frame.GetStreamId() == 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive RstStream Frame with StreamIdentifier is 0.");
			}
			// Rejects a reset on an Idle stream or on a Closed stream that already saw an end of
			// stream or reset.
			if (! (state != StateIdle && (state != StateClosed || !closedAfterEndStream)))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive RstStream Frame with error state " + GetStateName(state) + " .");
			}
			// A second reset on a stream that is already Closed sets closedAfterEndStream, so a
			// third reset fails the check above.
			if (state == StateReservedLocal || state == StateReservedRemote || state == StateHalfClosedLocal || state == StateHalfClosedRemote || state == StateOpen)
			{
				state = StateClosed;
			}
			else
			{
				if (state == StateClosed)
				{
					closedAfterEndStream = true;
				}
			}
			// Error code 0 closes the stream quietly; any other code throws with code 162 and the
			// code's description and hex text.
			if (frame.GetErrorCode() != 0)
			{
				int code = 162;
				object parts = new string[] {"HTTP/2 Protocol Error: Stream reset. ", this.GetErrorDescription(frame.GetErrorCode()), " Error code ", this.GetErrorCodeText(frame.GetErrorCode()), "."};
				throw new HttpOpsException(code, InfoBuilder.S((string[])parts, '\u0008', 40));
			}
		}

		/// <summary>
		/// Applies the peer's settings to the session and acknowledges them.
		/// </summary>
		private void HandleSettings(SettingsFrame frame)
		{
			// Allowed in Open, HalfClosedLocal, or Closed before closedAfterEndStream is set.
			if (! (state != StateIdle && state != StateReservedLocal && state != StateReservedRemote && state != StateHalfClosedRemote && (state != StateClosed || !closedAfterEndStream)))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Settings Frame with error state " + GetStateName(state) + " .");
			}
			// When GetFrameType() returns true, the payload must be empty and nothing is applied
			// or acknowledged.
			if (frame.GetFrameType())
			{
				if (frame.GetLength() != 0)
				{
					throw new HttpOpsException(FrameSizeError, "FRAME_SIZE_ERROR: Receive Settings Frame with Ack Flags but payloadLen is " + frame.GetLength() + " not 0.");
				}
			}
			else
			{
				// -1 marks a setting that was absent; each present value is passed to the session
				// setter paired with it below.
				if (frame.GetHeaderTableSize() != -1)
				{
					this.link.Item.SetLastStreamId(frame.GetHeaderTableSize());
				}
				if (frame.GetEnablePush() != -1)
				{
					this.link.Item.SetLocalWindow(frame.GetEnablePush());
				}
				if (frame.GetMaxConcurrentStreams() != -1)
				{
					this.link.Item.SetInitialWindow(frame.GetMaxConcurrentStreams());
				}
				if (frame.GetInitialWindowSize() != -1)
				{
					this.link.Item.SetConnectionWindow(frame.GetInitialWindowSize());
				}
				if (frame.GetMaxFrameSize() != -1)
				{
					this.link.Item.SetMaxFrameSize(frame.GetMaxFrameSize());
				}
				if (frame.GetMaxHeaderListSize() != -1)
				{
					this.link.Item.SetHeaderTableSize(frame.GetMaxHeaderListSize());
				}
				// The acknowledgement is sent after all values are applied; a throw above prevents
				// it.
				object ack = new SettingsFrame();
				(ack as SettingsFrame).SetAck();
				this.link.Item.SendBytes((ack as SettingsFrame).ToBytes());
			}
		}

		/// <summary>
		/// Accepts a PUSH_PROMISE, reserving an idle stream for the peer and forwarding the
		/// promised headers to the session.
		/// </summary>
		private void HandlePushPromise(PushPromiseFrame frame)
		{
			// Rejected when the session's GetLocalWindow() is 0.
			if ((this.link.Item.GetLocalWindow() == 0))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive PushPromise Frame, but enable accept PushPromise ia false.");
			}
			if (frame.GetStreamId() == 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive PushPromise Frame with StreamIdentifier is 0.");
			}
			if (! (state == StateOpen || state == StateHalfClosedLocal || state == StateIdle))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive PushPromise Frame with error state " + GetStateName(state) + " .");
			}
			// Idle becomes ReservedRemote; Open and HalfClosedLocal keep their state.
			if (state == StateIdle)
			{
				state = StateReservedRemote;
			}
			// Header forwarding is the same as in HandleHeaders: one [name, value] list per header
			// with code 0, then code 1 on END_HEADERS.
			var headerList = frame.GetHeaders();
			var i = 0;
			while (i < (headerList as BracketList).GetCount())
			{
				var name = (((headerList as BracketList).GetItem(i) as HeaderField).GetName());
				var value = (((headerList as BracketList).GetItem(i) as HeaderField).GetValue());
				var pair = new BracketList();
				SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (name as string), 431, 'ƌ');
				SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (value as string), 300, 'ď');
				this.link.Item.SendOption(0, (pair as BracketList));
				i = i + 1;
			}
			if (frame.IsEndHeaders())
			{
				this.link.Item.SendOption(1, "");
			}
		}

		/// <summary>
		/// Validates a PING and answers one that lacks the ACK flag.
		/// </summary>
		private void HandlePing(PingFrame frame)
		{
			if (frame.GetStreamId() != 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Ping Frame with StreamIdentifier is not 0.");
			}
			if (! (state != StateIdle && state != StateReservedLocal && state != StateReservedRemote && state != StateHalfClosedRemote && (state != StateClosed || !closedAfterEndStream)))
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Ping Frame with error state " + GetStateName(state) + " .");
			}
			// A PING payload must be exactly 8 bytes.
			if (frame.GetLength() != 8)
			{
				int code = FrameSizeError;
				object parts = new object[] {"FRAME_SIZE_ERROR: Receive Ping Frame with PadLen ", frame.GetLength(), " different from Ping Frame PadLen (should be ", 8, ")"};
				throw new HttpOpsException(code, ErrorText.L((object[])parts, 8, 32));
			}
			// Only a PING without ACK gets a reply; the bytes sent come from the received frame's
			// ToBytes().
			if (!frame.IsAck())
			{
				object reply = new PingFrame();
				(reply as PingFrame).GetFrameType();
				(reply as PingFrame).SetData(frame.GetData());
				this.link.Item.SendBytes(frame.ToBytes());
			}
		}

		/// <summary>
		/// GOAWAY must be on stream 0. Because of that, the state check below runs only when this
		/// stream's own id is 0.
		/// </summary>
		private void HandleGoAway(GoAwayFrame frame)
		{
			if (frame.GetStreamId() != 0)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive GoAway Frame with StreamIdentifier is not 0.");
			}
			if (frame.GetStreamId() == streamId)
			{
				if (! (state != StateIdle && state != StateReservedLocal && state != StateReservedRemote && state != StateHalfClosedRemote && (state != StateClosed || !closedAfterEndStream)))
				{
					throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive GoAway Frame with error state " + GetStateName(state) + " .");
				}
			}
		}

		/// <summary>
		/// Refused in ReservedLocal and Closed; HandleData calls this only while Open or
		/// HalfClosedLocal, so its updates pass.
		/// </summary>
		public void SendWindowUpdate(WindowUpdateFrame frame)
		{
			if (state == StateReservedLocal || state == StateClosed)
			{
				throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Send WindowUpdate Frame with error state " + GetStateName(state) + " .");
			}
			this.link.Item.SendBytes(frame.ToBytes());
		}

		/// <summary>
		/// Adds a peer's window increment to this stream's send window or to the session's
		/// connection window.
		/// </summary>
		private void HandleWindowUpdate(WindowUpdateFrame frame)
		{
		  if (! (state != StateIdle && (state != StateClosed || !closedAfterEndStream)))
		  {
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Received WindowUpdate Frame with error state " + GetStateName(state) + " .");
		  }
		  // The payload must be exactly 4 bytes.
		  if (frame.GetLength() != 4)
		  {
		    int code = FrameSizeError;
		    object parts = new object[] {"FRAME_SIZE_ERROR: Received WindowUpdate Frame with padLen ", frame.GetLength(), " different from PadLen (should be ", 4, " ).", };
		    throw new HttpOpsException(code, ErrorText.L((object[])parts, 778, 802));
		  }
		  // The top bit is masked off, leaving a 31-bit increment, and an increment of 0 is
		  // rejected.
		  var increment = frame.WindowIncrement() & 0x7FFFFFFF;
		  if (increment == 0)
		  {
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Received WindowUpdate Frame with WindowIncrement is 0.");
		  }
		  // A frame for this stream's id raises link.Index, a frame for stream 0 raises
		  // ConnectionWindow, and frames for other ids are ignored.
		  if ((frame.GetStreamId() == StreamId()))
		  {
		    // The sum is computed as long so an overflow is caught rather than wrapped; for
		    // example, 2147483000 + 1000 exceeds int.MaxValue and throws FLOW_CONTROL_ERROR.
		    if ((long)this.link.Index + increment > int.MaxValue)
		    {
		      throw new HttpOpsException(FlowControlError, "FLOW_CONTROL_ERROR: Received WindowUpdate Frame exceeds the maximum flow-control window.");
		    }
		    this.link.Index = this.link.Index + increment;
		  }
		  else
		  {
		    if (frame.GetStreamId() == 0)
		    {
		      if ((long)this.link.Item.ConnectionWindow + increment > int.MaxValue)
		      {
		        throw new HttpOpsException(FlowControlError, "FLOW_CONTROL_ERROR: Received WindowUpdate Frame exceeds the maximum flow-control window.");
		      }
		      this.link.Item.ConnectionWindow = this.link.Item.ConnectionWindow + increment;
		    }
		  }
		}

		/// <summary>
		/// Forwards the headers decoded by ContinuationFrame to the session as HandleHeaders does.
		/// </summary>
		private void HandleContinuation(ContinuationFrame frame)
		{
		  if (frame.GetStreamId() == 0)
		  {
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Continuation Frame with StreamIdentifier is 0.");
		  }
		  // Allowed in Open, HalfClosedLocal, or Closed before closedAfterEndStream is set.
		  if (! (state != StateIdle && state != StateReservedLocal && state != StateReservedRemote && state != StateHalfClosedRemote && (state != StateClosed || !closedAfterEndStream)))
		  {
		    throw new HttpOpsException(ProtocolError, "PROTOCOL_ERROR: Receive Continuation Frame with error state " + GetStateName(state) + " .");
		  }
		  var headerList = frame.GetHeaders();
		  var i = 0;
		  while (i < (headerList as BracketList).GetCount())
		  {
		    var name = (((headerList as BracketList).GetItem(i) as HeaderField).GetName());
		    var value = (((headerList as BracketList).GetItem(i) as HeaderField).GetValue());
		    var pair = new BracketList();
		    SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (name as string), 356, 'Ň');
		    SequencePipeline.AddUnique<object, ArrayList>((pair as BracketList), (value as string), 756, '˗');
		    this.link.Item.SendOption(0, (pair as BracketList));
		    i = i + 1;
		  }
		  // HasEndHeaders tests bit 0x04 of the frame's GetFrameType() value; when set, code 1
		  // tells the session the header block is complete.
		  if (frame.HasEndHeaders())
		  {
		    this.link.Item.SendOption(1, "");
		  }
		}

		internal sealed class StreamContext
		{
			internal StreamAdapter handle;
			internal int index;
			internal long position;
			internal long length;
		}

	}
	#endregion
}
