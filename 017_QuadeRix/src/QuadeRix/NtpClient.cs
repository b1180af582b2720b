using System;
using System.Globalization;
using MelmeTro.Formatters;
using MelmeTro.help.mft;
using MelmeTro.includes;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	/// <summary>
	/// A clock control that queries a Network Time Protocol Service.
	/// </summary>
	internal sealed class NtpClient : RssSession
	{
		/// <summary>
		/// Busy return code if already executing a query.
		/// </summary>
		public const int BusyErrorCode = 1000;

		/// <summary>
		/// TCP Socket protocol.
		/// </summary>
		private const int TcpProtocol = 0;

		/// <summary>
		/// UDP Datagram protocol.
		/// </summary>
		private const int UdpProtocol = 1;

		/// <summary>
		/// DayTime protocol over TCP or UDP
		/// </summary>
		private const int DaytimeProtocol = 2;

		/// <summary>
		/// Default time query.
		/// </summary>
		private const int QueryDefault = 0;

		/// <summary>
		/// Set time query.
		/// </summary>
		private const int QuerySet = 2;

		/// <summary>
		/// Packet mode with server is server reply.
		/// </summary>
		private const int ModeServerReply = 5;

		private const int StratumOne = 1;

		private const int StratumTwo = 2;

		private const int StratumThree = 3;

		private const int StratumFour = 4;

		/// <summary>
		/// Root dispersion start byte.
		/// </summary>
		private const int RootDispersionStart = 8;

		/// <summary>
		/// Reference identifier start byte.
		/// </summary>
		private const int ReferenceIdStart = 12;

		/// <summary>
		/// Reference timestamp start byte.
		/// </summary>
		private const int ReferenceTimestampStart = 16;

		/// <summary>
		/// Originate timestamp start byte.
		/// </summary>
		private const int OriginateTimestampStart = 24;

		/// <summary>
		/// Receive timestamp start byte.
		/// </summary>
		private const int ReceiveTimestampStart = 32;

		/// <summary>
		/// Transmit timestamp seconds start byte.
		/// </summary>
		private const int TransmitTimestampStart = 40;

		/// <summary>
		/// Transmit timestamp fraction of a second start byte.
		/// </summary>
		private const int TransmitFractionStart = 44;

		/// <summary>
		/// NTP packet size.
		/// </summary>
		private const int PacketSize = 48;

		/// <summary>
		/// Error event.
		/// </summary>
		protected internal const int ModeClient2 = 0;

		/// <summary>
		/// Log event.
		/// </summary>
		protected internal const int ModeServer2 = 1;

		protected internal int protocol;

		/// <summary>
		/// The object reference for sending back events.
		/// </summary>
		private IRangeNotifier listener;

		/// <summary>
		/// This class stores the variable return data.
		/// </summary>
		private MacData.MacState actionState = new MacData.MacState();
		private new string g;
		private string Y;
		private int C;
		private string Q;
		private new bool l;

		/// <summary>
		/// Base time for NTP: 1/1/1900 00:00:00 and 18000 adjust for GMT EST
		/// </summary>
		private static long NtpBaseTime = 2208970800000L;
		private static long EstAdjustment = 18000000L;
		/// <summary>
		/// The constant is the 1900 base in milliseconds plus the EST offset; it is not used by the
		/// code shown.
		/// </summary>
		private static long NtpEpoch = NtpBaseTime + EstAdjustment;

		/// <summary>
		/// Initializes the control. An object reference is optionally
		/// passed to receive events.
		/// </summary>
		/// <param name="eventSink">Receives server status events.</param>
		/// <param name="tunnelSink">Receives tunnel events.</param>
		public NtpClient(object eventSink, object tunnelSink) : base(eventSink, tunnelSink)
		{
			actionState.Count = 0;
			g = "";
			Y = "";
			C = 37;
			Q = "clock.nist.gov";
			this.l = false;
			listener = null;
			bool notListener = !(eventSink is IRangeNotifier);
			if (!notListener)
			{
				listener = (IRangeNotifier)eventSink;
			}
		}

		/// <summary>
		/// Queries the time server and sets the system time.
		/// </summary>
		public void CanBind()
		{
			SetQosFlags(2);
		}

		/// <summary>
		/// Queries the time server for the time.
		/// </summary>
		public void GetSigningCertificate()
		{
			SetQosFlags(1);
		}

		/// <summary>
		/// See RssSession.ApplyConfigProperty.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet config)
		{
			string result;
			bool other = !config.Is("ReturnSecondsFraction");
			if (!other)
			{
				// Call overloaded methods for other special/alias nodes.
				bool setting = !config.IsValueRequest();
				if (!setting)
				{
					// With no value to read, the current seconds-fraction setting is returned as
					// text.
					result = (object)Profile.ToStringOf<object, object>("", (object)this.l, 818, 831) as string;
				}
				else
				{
					this.l = config.AsBool();
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfigProperty(config);
			}
			return result;
		}

		/// <summary>
		/// Gets the action currently being performed, 0 if idle.
		/// </summary>
		public int GetStatus()
		{
			int status = actionState.Count;
			return status;
		}

		/// <summary>
		/// Internal method to reset the object that returns the requested data.
		/// </summary>
		internal void ResetSyncFields()
		{
			Y = "";
			g = "";
			this.CloseSession();
		}

		/// <summary>
		/// See RssSession.AbortInternal.
		/// </summary>
		internal override void AbortInternal()
		{
			object syncLock;
			// The lock keeps the reset from interleaving with a query that is starting or waiting.
			mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock = ((SessionBase)this).syncObject, 'ϴ', 989);
			try
			{
				base.AbortInternal();
				// Resets the object that returns the requested data.
				Y = "";
				g = "";
				// Reset socket subcomponents.
				NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(syncLock, 'č', 266);
			}
		}

		/// <summary>
		/// Returns whether the control is available for action.
		/// </summary>
		public bool IsIdle()
		{
			bool idle = (actionState.Count == 0);
			return idle;
		}

		/// <summary>
		/// Gets the current time from the time server.
		/// </summary>
		/// <param name="action">Whether to return the time as is or to automatically set the system time.</param>
		public void SetQosFlags(int action)
		{
			RunQuery(action);
		}

		/// <summary>
		/// Gets the time from the time server.
		/// </summary>
		/// <param name="action">0 resets, 1 queries, 2 queries and sets the system time.</param>
		private void RunQuery(int action)
		{
			object packet;
			int index;
			// Action 0 resets rather than queries; any other value runs a query.
			bool run = !(action == 0);
			if (!run)
			{
				// Perform a reset.
				AbortInternal();
			}
			else
			{
				object syncLock;
				mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock = ((SessionBase)this).syncObject, 'ʤ', 653);
				try
				{
					// Check if another action is being performed.
					bool idle = actionState.Count == 0;
					// Only one query at a time; a second call while busy throws code 1000.
					if (!idle)
					{
						throw new ConnectionException(BusyErrorCode, "Control is busy performing current action.");
					}
					this.ResetSyncFields();
					// Set current action status.
					actionState.Count = action;
				}
				finally
				{
					ResponseWrapper.ReleaseLock<object>(syncLock, 'ͅ', 834);
				}
				// Open conduits
				SetRemotePort(C);
				SetRemoteHost(Q);
				packet = new ByteBuffer5();
				try
				{
					// Set the NTP packet
					bool notUdp = !(protocol == 1);
					if (!notUdp)
					{
						((ByteBuffer5)packet).AppendByte(27);
						for (index = 1; index < PacketSize; index++)
						{
							((ByteBuffer5)packet).AppendByte(0);
						}
					}
					else
					{
						((ByteBuffer5)packet).Append(EncodingHelper.EncodePlatformText("time?"));
					}
					// Send request
					BoolToString(true);
					SendPayload(((ByteBuffer5)packet).ToArray());
					// Wait for a response
					mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock = ((SessionBase)this).syncObject, 'ă', 298);
					try
					{
						// The wait ends only when a reply sets the time string, so that field must
						// be cleared before each send.
						while (EncodeStream.GetStringLength<string>(g, 36, 19) == 0)
						{
							WaitRemaining();
						}
					}
					finally
					{
						ResponseWrapper.ReleaseLock<object>(syncLock, '(', 47);
					}
				}
				finally
				{
					// Done executing action.
					actionState.Count = 0;
					BoolToString(false);
				}
			}
		}

		/// <summary>
		/// Gets the local time returned from the query in "MM/dd/yyyy HH:mm:ss".
		/// </summary>
		public string ThrowPendingErrors()
		{
			string localTime = Y;
			return localTime;
		}

		/// <summary>
		/// Returns the time returned from the query in "MM/dd/yyyy HH:mm:ss" or "MM/dd/yyyy HH:mm:ss.SSSS" if secondsFraction = true.
		/// </summary>
		public string GetAttachments()
		{
			string time = g;
			return time;
		}

		/// <summary>
		/// Gets the port number.
		/// </summary>
		public int GetAddressFamily()
		{
			int port = C;
			return port;
		}

		/// <summary>
		/// Sets the port number.
		/// </summary>
		/// <param name="port">The port number for the time server.</param>
		public void SetPort(int port)
		{
			C = port;
		}

		/// <summary>
		/// Gets the time server address.
		/// </summary>
		public string GetDontRoute()
		{
			string server = Q;
			return server;
		}

		/// <summary>
		/// Sets the time server host.
		/// </summary>
		/// <param name="host">The time server's domain name or ip address.</param>
		public void SetServer(string host)
		{
			Q = host;
		}

		/// <summary>
		/// Returns the protocol used by the time host.
		/// </summary>
		public int GetSigningCertificate2()
		{
			int value = protocol;
			return value;
		}

		/// <summary>
		/// Sets the protocol used by the time host.
		/// </summary>
		public void SetProtocol(int value)
		{
			// Only 0 and 1 are accepted, so a protocol value of 2 is rejected.
			bool valid = value >= 0 && !(value > 1);
			if (!valid)
			{
				throw new ConnectionException(202, "Invalid Protocol.");
			}
			protocol = value;
			bool notUdp = !(value == 1);
			if (!notUdp)
			{
				// UDP Datagram defaults
				this.SetPort(123);
			}
			else
			{
				this.SetPort(37);
			}
		}

		/// <summary>
		/// See RssSession.OnResult.
		/// </summary>
		public override void OnResult(int code, string message)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.NotifyRange(code, message);
			}
		}

		/// <summary>
		/// See RssSession.OnDataReceived.
		/// </summary>
		public override void OnDataReceived(byte[] data, string host, int port)
		{
			try
			{
				// Stop action, close conduits
				BoolToString(false);
			}
			catch (ConnectionException)
			{
			}
			// For TCP the seconds are read from the start of the reply and no fraction is read.
			int secondsStart = 0;
			int fractionStart = -1;
			// Check if packet is a NTP or DayTime packet
			long seconds, fraction;
			double part;
			IFormatProvider culture;
			DateTime universal, local;
			object error, message;
			bool notUdp = !(protocol == 1);
			if (!notUdp)
			{
				// For UDP the seconds are read from offset 40 and the fraction from 44.
				secondsStart = 40;
				fractionStart = TransmitFractionStart;
			}
			// Read result
			seconds = EncodingHelper.ReadBigEndianLong(data, secondsStart, 4) & 4294967295L;
			// Read mili seconds.
			fraction = 0L;
			// The fraction is read only when the reply is long enough to hold all four of its
			// bytes.
			bool noFraction = fractionStart <= 0 || data.Length < fractionStart + 4;
			if (!noFraction)
			{
				fraction = EncodingHelper.ReadBigEndianLong(data, fractionStart, 4) & 4294967295L;
				// Get the fraction of a second portion, assume that 1/4294967296 sec = .0001 sec
				part = fraction / 4.294967296e+09;
				// Scaled to ten-thousandths and rounded, e.g. 2147483648 gives 0.5, shown as 5000.
				fraction = (long)((part + 0.00005) * 10000.0);
			}
			// Adjust the epoc for the number of seconds read.
			culture = new CultureInfo("en-US", false);
			universal = new DateTime(1900, 1, 1, 0, 0, 0, 0, ReferenceNode.GetCalendar<CultureInfo>((object)culture as CultureInfo, 389, 'Ǝ'));
			// Seconds count from 1900-01-01 in UTC and are added as milliseconds.
			universal = torelativepath.AddTimeOffset(ref universal, seconds * 1000L, 646, 641);
			local = TransferPump.ToLocalDate(ref universal, 599, 'ȴ');
			try
			{
				// Set the time if option is set.
				bool notSet = !(actionState.Count == 2);
				if (!notSet)
				{
					// The system clock is set only on a query with action 2, and any failure is
					// reported through SetError instead of thrown.
					TextBuilder.SetSystemClock(local, 'ŗ', 374);
				}
			}
			catch (Exception e)
			{
				error = e;
				message = PathAndCryptoSupport.JoinPaths<string, string>("Could not set system time: ", ConnectionException.GetExceptionText(error as Exception), 1009, 982);
				SetError(new ConnectionException(SessionBase.CodeProtocol, (string)message));
			}
			// Format the returned date string
			g = pg_op_excelget_rst.FormatDateValue<string>(ref universal, "MM/dd/yyyy HH:mm:ss", 863, 822);
			// Check if we need to return the seconds fraction
			bool noSecondsFraction = !this.l;
			if (!noSecondsFraction)
			{
				// With the fraction option on, four digits are appended, e.g. "12/31/2020
				// 23:59:59.0500".
				g = g + "." + fraction.ToString("d4");
			}
			// The local time is set last, after the UTC string.
			Y = local.ToString("MM/dd/yyyy HH:mm:ss");
		}
	}
}
