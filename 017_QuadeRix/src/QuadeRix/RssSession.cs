/*
 * Provides a UDP session and, on top of it, a DNS client that looks up MX records. RssSession
 * passes received datagrams, result codes and ready notices to an optional IStreamWriter, and
 * applies native QoS settings around socket bind and close. DnsClientBase picks a name server from
 * an override or the Windows registry and sends one MX query to port 53 at a time. It then waits
 * under syncObject until a reply with the pending id arrives or the timeout expires. m_Busy is the
 * shared state that holds the id being waited for, and ParseAnswer or OnResult clear it.
 */
using System;
using System.Data;
using System.Threading;
using Microsoft.Win32;
using System.Net.NetworkInformation;
using System.Windows.Forms;
#pragma warning disable 219, 414
namespace QuadeRix
{
	internal class RssSession : UdpConnection
	{
		/// <summary>
		/// Set only when the constructor argument implements IStreamWriter; while null, the three
		/// callbacks below do nothing.
		/// </summary>
		private IStreamWriter ConnRef;
		internal IStatementSink Caller;
		internal string HostName;
		internal string MachineHost;
		internal int MachinePort;
		internal string LocalQueryHost;
		internal bool UsingSocks;
		internal int UsingSocksVersion;
		internal StreamWrapper SocksAddr;
		internal StreamWrapper SocksGate;
		internal bool SocksNegitiating;
		internal byte[] GetResponse;
		internal int ViaTimeout;
		internal int ViaRetryCount;
		internal int ViaIntervalMS;
		internal string ViaHost;
		internal string ViaUsername;
		internal int ViaAuthMethod;
		internal bool SocksUseProxyToken;
		internal int ViaFlags;
		internal int OldVia5AuthStage;
		internal int OldVia5DestAtyp;
		internal bool OldVia5Ident;
		internal int blockSize;
		internal StreamWrapper uploadStream;
		internal StreamWrapper downloadStream;
		internal string localFile;
		internal bool responseReceived;
		internal RssSession(object ConnectionRef, object ModDescr):base(ModDescr)
		{
			if(ConnectionRef is IStreamWriter)
			{
				ConnRef = (IStreamWriter)ConnectionRef;
			}
		}
		protected override string GetLocalHostName()
		{
			return "";
		}
		/// <summary>
		/// The base bind runs first so the socket exists before QoS is applied; when both
		/// qosTrafficType and extraFlags are zero, no native call is made.
		/// </summary>
		protected override void Bind()
		{
			base.Bind();
			if(qosTrafficType != 0 || extraFlags != 0)
			{
				FormulaEngine.QosNativeInterop.ApplySocketQosWithDscp(null, socket, null, ref nativeHandle, qosTrafficType, ref pendingBytes, extraFlags);
			}
		}
		/// <summary>
		/// The QoS call comes before base.CloseSocket so it still has the socket, passed here as
		/// the first argument rather than the second as in Bind.
		/// </summary>
		protected override void CloseSocket()
		{
			if(qosTrafficType != 0 || extraFlags != 0)
			{
				FormulaEngine.QosNativeInterop.ApplySocketQosWithDscp(socket, null, null, ref nativeHandle, qosTrafficType, ref pendingBytes, extraFlags);
			}
			base.CloseSocket();
		}
		/// <summary>
		/// Handles only "UseConnection" itself. A set request stores Settings.AsBool() through
		/// SetAllowReconnect and returns an empty string, a value request returns the current
		/// setting formatted by ToStringOf, and any other name goes to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet Settings)
		{
			string RetVal;
			if(Settings.Is("UseConnection") == true)
			{
				if(Settings.IsValueRequest() == false)
				{
					SetAllowReconnect(Settings.AsBool());
					RetVal = "";
				}
				else
				{
					RetVal = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetAllowReconnect(), 952, 949);
				}
			}
			else
			{
				RetVal = base.ApplyConfigProperty(Settings);
			}
			return RetVal;
		}
		/// <summary>
		/// Data is forwarded only while no lastError is recorded, and OnReady applies the same
		/// rule.
		/// </summary>
		public override void OnDataReceived(byte[] ABuffer, string RemoteAddr, int RemotePort)
		{
			if(ConnRef != null && lastError == null)
			{
				ConnRef.WriteStreamBlock(ABuffer, RemoteAddr, RemotePort);
			}
		}
		/// <summary>
		/// Unlike data and ready notices, results are forwarded even after an error, so the writer
		/// still learns the event code.
		/// </summary>
		public override void OnResult(int EventCode, string AddInfo)
		{
			if(ConnRef != null)
			{
				ConnRef.SetStreamText(EventCode, AddInfo);
			}
		}
		public override void OnReady()
		{
			if(ConnRef != null && lastError == null)
			{
				ConnRef.Flush();
			}
		}
	}

	internal class DnsClientBase : RssSession
	{
		/// <summary>
		/// Error code for the exception Query throws when another request is still pending.
		/// </summary>
		public const int SOCKET_POSSIBLE = 530; // Error code
		private const int DNS_PORT = 53;
		private string queryValue;
		private string queryDomain;
		protected internal int RequestId;
		/// <summary>
		/// Zero when idle; otherwise the RequestId whose reply Query is waiting for, read and
		/// written under syncObject in Query.
		/// </summary>
		private int m_Busy;
		/// <summary>
		/// Its Value holds the status text: "" after a reset, "OK" after a parsed answer, or a
		/// description of the server's error code.
		/// </summary>
		private CDataMySqlProvider.ProviderInfo m_Response;
		internal bool UsedDHCP;
		internal ByteBuffer5 responseBuffer;
		internal bool UsedOverride;
		internal IRangeHandler m_CallingModule;
		internal int ResultCode;
		/// <summary>
		/// Sets port 53. Under Mono the host lookup is skipped. Otherwise the override is tried
		/// first, then the Tcpip Parameters key, then the MSTCP key. A ConnectionException is
		/// caught and ignored, so construction succeeds with whatever host was set.
		/// </summary>
		public DnsClientBase(object ConnectionRef, object ModDescr):base(ConnectionRef, ModDescr)
		{
			m_Response = new CDataMySqlProvider.ProviderInfo();
			queryValue = "";
			queryDomain = "";
			RequestId = 1;
			m_Busy = 0;
			object ocaster;
			m_Response.Value = "";
			Caller = null;
			if(ConnectionRef is IStatementSink)
			{
				Caller = (IStatementSink)ConnectionRef;
			}
			try
			{
				ServerPort(DNS_PORT);
				if(Type.GetType("Mono.Runtime") == null && ReadDnsOverride() == false)
				{
					if(ReadNameServer(@"SYSTEM\CurrentControlSet\Services\Tcpip\Parameters") == false)
					{
						// older versions of Windows
						ReadNameServer(@"System\CurrentControlSet\Services\VxD\MSTCP");
					}
				}
			}
			catch(ConnectionException ExceptionObj)
			{
				ocaster = ExceptionObj;
			}
		}
		// Reads the first name server configured in the given registry key.
		private bool ReadNameServer(string KeyPath)
		{
			bool ResultCode = default(bool);
			string NameServers;
			using (RegistryKey RK970 = Registry.LocalMachine.OpenSubKey(KeyPath))
			{
				NameServers = RK970 == null ? "" : (string)RK970.GetValue("NameServer", "");
				if (NameServers.Length == 0 && RK970 != null)
				{
					NameServers = (string)RK970.GetValue("DhcpNameServer", "");
				}
			}
			if (NameServers.Length > 0)
			{
				// Could be a whitespace or comma delimited list
				string[] A;
				A = NameServers.Split(new char[] { ' ', ',' });
				ServerHost(A[0]);
				ResultCode = true;
			}
			else
			{
				ResultCode = false;
			}
			return ResultCode;
		}
		/// <summary>
		/// Returns true only when GetDnsServer yields a non-null value, which then becomes the
		/// server host.
		/// </summary>
		private bool ReadDnsOverride()
		{
			bool ResultCode = default(bool);
			object OverrideServer = MelmeTro.includes.uploadCertModal_rst.GetDnsServer(812, '\u0311');
			if ((string)OverrideServer != null)
			{
				ServerHost((string)OverrideServer);
				ResultCode = true;
			}
			else
			{
				ResultCode = false;
			}
			return ResultCode;
		}
		/// <summary>
		/// A null or empty address cancels: it clears the state and calls BoolToString(false),
		/// ignoring any ConnectionException. m_Busy is set only when timeoutSeconds &gt; 0; with a
		/// zero timeout the wait loop never runs, and Query returns right after sending.
		/// </summary>
		public void Query(string Address)
		{
			object ws = null;
			int Index, NextIndex, LabelLength;
			byte[] temporary_Data;
			long StartTime;
			int Remaining;
			lock (syncObject)
			{
				if (Address == null || Address.Length == 0) // resets the query state
				{
					queryValue = "";
					m_Response.Value = "";
					m_Busy = 0;
					try
					{
						BoolToString(false);
					}
					catch (ConnectionException ExceptionObj)
					{
						ws = ExceptionObj;
					}
					return;
				}
				if (m_Busy != 0)
				{
					throw new ConnectionException(SOCKET_POSSIBLE, "Busy performing current action.");
				}
				if (timeoutSeconds > 0)
				{
					m_Busy = RequestId;
				}
			}
			queryValue = "";
			m_Response.Value = "";
			queryDomain = Address;
			temporary_Data = EncodingHelper.EncodeDefault(Address) as byte[];
			NextIndex = Address.LastIndexOf('@') + 1;
			byte[] Buffer = new byte[13 + Address.Length - NextIndex + 5];
			int Pos = 0;
			// The id is written big-endian; it is incremented below only after being written, so
			// m_Busy still matches the id the reply will carry.
			Buffer[Pos++] = (byte)(RequestId >> 8);
			Buffer[Pos++] = (byte)(RequestId & 0xff);
			//
			// Beginning of DNS header
			//
			Buffer[Pos++] = 0x01;
			Buffer[Pos++] = 0x00;
			// The 0x01,0x00 flag bytes set only recursion desired; these two bytes make QDCOUNT
			// one, and the answer, authority and additional counts that follow are zero.
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x01;
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x00;
			//
			// End of DNS header
			//
			do // writes each label of the domain prefixed with its length
			{
				// For "example.com", the first pass finds the dot at 7 and writes length 7; the
				// second finds no dot and writes the remaining 3, then the loop ends.
				Index = Address.IndexOf('.', NextIndex);
				if (Index == -1)
				{
					LabelLength = Address.Length - NextIndex;
				}
				else
				{
					LabelLength = Index - NextIndex;
				}
				Buffer[Pos++] = (byte)LabelLength;
				UtilityHelpers.CopyArray(temporary_Data, NextIndex, Buffer, Pos, LabelLength);
				Pos += LabelLength;
				NextIndex = Index + 1;
			} while (Index != -1);
			Buffer[Pos++] = 0x00;// end of the name
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x0f; // MX
			Buffer[Pos++] = 0x00;
			Buffer[Pos++] = 0x01; // IN
			// Keeps ids in 1..0x7fff: 0x7fff becomes 0x8000, masks to 0, and is bumped to 1.
			RequestId++;
			RequestId &= 0x7fff;
			if (RequestId == 0)
			{
				RequestId++;
			}
			try
			{
				StartTime = UtilityHelpers.CurrentUnixMillis();
				if (GetSigningCertificate2() == false)
				{
					BoolToString(true);
				}
				SendPayload(Buffer);
				lock (syncObject)
				{
					while (GetSigningCertificate2() && m_Busy != 0)
					{
						// The deadline is fixed from StartTime, so each wake-up shortens Remaining
						// instead of restarting the timeout. When it reaches zero, the loop throws
						// error 201.
						Remaining = (int)(StartTime + timeoutSeconds * timeoutMilliseconds - UtilityHelpers.CurrentUnixMillis());
						if (Remaining <= 0)
						{
							throw new ConnectionException(201, "Timeout.");
						}
						WaitForMilliseconds(Remaining);
					}
				}
			}
			finally
			{
				// Runs on success, timeout and send failure alike, so a failed query never leaves
				// the client stuck rejecting new queries as busy.
				lock (syncObject)
				{
					m_Busy = 0;
				}
			}
		}
		/// <summary>
		/// Cancels any pending query by using the reset path of Query.
		/// </summary>
		internal override void AbortInternal()
		{
			Query(null);
		}
		/// <summary>
		/// Returns the remote port set by ServerPort.
		/// </summary>
		public int HasValidHeader()
		{
			int RetVal = GetRemotePort();
			return RetVal;
		}
		public void ServerPort(int ANewVal)
		{
			SetRemotePort(ANewVal);
		}
		public string FindLinkLocalAddress()
		{
			return GetRemoteHostName() as string;
		}
		public void ServerHost(string ANewVal)
		{
			SetRemoteHost(ANewVal);
		}
		public string DomainName()
		{
			return queryDomain;
		}
		/// <summary>
		/// True exactly when no query is pending.
		/// </summary>
		public bool GetAddressFamily()
		{
			bool RetVal = false;
			if (m_Busy == 0)
			{
				RetVal = true;
			}
			return RetVal;
		}
		/// <summary>
		/// Returns the lowest-preference MX host from the last reply with answers, or "" after a
		/// reset or an answer-less reply.
		/// </summary>
		public string GetCurrentRecords()
		{
			return queryValue;
		}
		public int Request()
		{
			int RetVal = 0;
			lock (syncObject)
			{
				RetVal = RequestId;
			}
			return RetVal;
		}
		public void Request(int pRequestId)
		{
			lock (syncObject)
			{
				// Uses the same 1..0x7fff range that the wrap in Query keeps.
				if (pRequestId < 1 || pRequestId > 0x7fff)
				{
					throw new ConnectionException(202, "RequestId out of range.");
				}
				RequestId = pRequestId;
			}
		}
		public string ErrorState()
		{
			return m_Response.Value;
		}
		// Reads a possibly compressed domain name into OutputBuilder and returns the index after it.
		private int SkipInvalidDNSIndex(byte[] MessageBuffer, int MessageIndex, TextBuffer3 OutputBuilder)
		{
			int ResultCode = default(int);
			if (MessageIndex < MessageBuffer.Length)
			{
				int c = 0;
				int Jumps = 0;
				while (MessageIndex < MessageBuffer.Length && MessageBuffer[MessageIndex] != 0)
				{
					if ((MessageBuffer[MessageIndex] & 0xc0) > 0)
					{
						if (MessageIndex + 1 >= MessageBuffer.Length || ++Jumps > MessageBuffer.Length)
						{
							MessageIndex = MessageBuffer.Length;
							break;
						}
						if (c == 0)
						{
							c = MessageIndex + 2;
						}
						MessageIndex = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 2) & 0x3fff;
					}
					else
					{
						int LabelLength = MessageBuffer[MessageIndex];
						if (MessageIndex + 1 + LabelLength > MessageBuffer.Length)
						{
							MessageIndex = MessageBuffer.Length;
							break;
						}
						if (OutputBuilder.Capacity > 0)
						{
							OutputBuilder.AppendChar('.');
						}
						OutputBuilder.AppendString(EncodingHelper.DecodePlatformRange(MessageBuffer, MessageIndex + 1, LabelLength));
						MessageIndex += LabelLength + 1;
					}
				}
				if (c > 0)
				{
					ResultCode = c;
				}
				else
				{
					ResultCode = Math.Min(MessageIndex + 1, MessageBuffer.Length);
				}
			}
			else
			{
				ResultCode = MessageBuffer.Length;
			}
			return ResultCode;
		}
		/// <summary>
		/// Replies shorter than the 12-byte header are dropped. The response code is the low 4 bits
		/// of byte 3. On any nonzero code, only the question name is read and reported with empty
		/// data.
		/// </summary>
		public override void OnDataReceived(byte[] MessageBuffer, string remoteAddr, int remotePort)
		{
			TextBuffer3 tq = new TextBuffer3();
			if (MessageBuffer.Length < 12)
			{
				return;
			}
			int RId = EncodingHelper.ReadBigEndianInt(MessageBuffer, 0, 2);
			// RC (response code)
			int ResponseCode = MessageBuffer[3] & 0xf;
			int MessageIndex = 12;
			bool Error = false;
			if (ResponseCode != 0)
			{
				switch (ResponseCode)
				{
				case 0X01:
					m_Response.Value = "Format error";
					break;
				case 0X02:
					m_Response.Value = "Server failure";
					break;
				case 0X03:
					m_Response.Value = "Name error";
					break;
				case 0X04:
					m_Response.Value = "Not implemented";
					break;
				case 0X05:
					m_Response.Value = "Refused";
					break;
				default:
					m_Response.Value = "Unknown Error";
					break;
				}
				SkipInvalidDNSIndex(MessageBuffer, MessageIndex, tq);
				ParseAnswer(RId, tq.ToText(), "", 0, 0, ResponseCode, m_Response.Value, Error);
				return;
			}
			int QDCount = EncodingHelper.ReadBigEndianInt(MessageBuffer, 4, 2);
			int ANCount = EncodingHelper.ReadBigEndianInt(MessageBuffer, 6, 2);
			int NSCount = EncodingHelper.ReadBigEndianInt(MessageBuffer, 8, 2);
			int ARCount = EncodingHelper.ReadBigEndianInt(MessageBuffer, 10, 2);
			if (ANCount == 0)
			{
				m_Response.Value = "No mail servers were found.";
				// Code 100 reports an empty answer section, not a server error code.
				ParseAnswer(RId, tq.ToText(), "", 0, 0, 100, m_Response.Value, Error);
			}
			else
			{
				for (int rrCount = 0; rrCount < QDCount; rrCount++)
				{
					// skip the question name, type and class
					MessageIndex = SkipInvalidDNSIndex(MessageBuffer, MessageIndex, tq) + 4;
				}
				string BestHost = "";
				// 65535 is the largest 16-bit preference. Only strictly lower values replace
				// BestHost, so among equal preferences the first listed wins.
				int ansPriority = 65535;
				for (int rrCount = 0; rrCount < ANCount; rrCount++)
				{
					TextBuffer3 rq = new TextBuffer3();
					MessageIndex = SkipInvalidDNSIndex(MessageBuffer, MessageIndex, rq);
					// Each answer needs 10 fixed bytes after its name: type, class, TTL and data
					// length; a shorter remainder stops parsing.
					if (MessageIndex + 10 > MessageBuffer.Length)
					{
						break;
					}
					int RType = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 2);
					MessageIndex += 2;
					int rClass = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 2);
					MessageIndex += 2;
					int TTL = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 4);
					MessageIndex += 4;
					int DataLen = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 2);
					MessageIndex += 2;
					// Only IN-class MX records are parsed; their data is a 2-byte preference
					// followed by the exchange name.
					if ((RType == 0xf) && (rClass == 1) && MessageIndex + 2 <= MessageBuffer.Length)
					{
						int lenTemp = EncodingHelper.ReadBigEndianInt(MessageBuffer, MessageIndex, 2);
						TextBuffer3 rqAns = new TextBuffer3();
						SkipInvalidDNSIndex(MessageBuffer, MessageIndex + 2, rqAns);
						if (lenTemp < ansPriority)
						{
							ansPriority = lenTemp;
							BestHost = rqAns.ToText();
						}
						ParseAnswer(RId, tq.ToText(), rqAns.ToText(), lenTemp,
							TTL, ResponseCode, "OK", Error);
					}
					// The index always advances by DataLen, so records of other types are skipped
					// whole.
					MessageIndex += DataLen;
				}
				queryValue = BestHost;
				m_Response.Value = "OK";
			}
		}
		public int GetHashAlgorithm()
		{
			return 0;
		}
		public virtual void ParseAnswer(int RId, string RName, string RData, int ansPriority, int TTL, int RCode, string RDescr, bool Error)
		{
			// Only a reply carrying the pending id clears m_Busy and releases syncObject; replies
			// with other ids are just forwarded.
			if (RId == m_Busy)
			{
				m_Busy = 0;
				NetworkHelper.ReleaseObject(syncObject);
			}
			if (Caller != null)
			{
				Caller.ForwardRecordEvent(RId, RName, RData, ansPriority,
					TTL, RCode, RDescr, Error);
			}
		}
		public override void OnResult(int EventCode, string AddInfo)
		{
			// m_Busy is cleared without checking any id, so a waiting Query loop stops on its next
			// check.
			m_Busy = 0;
			if (Caller != null)
			{
				Caller.ForwardTextEvent(EventCode, AddInfo);
			}
		}
	}
}
