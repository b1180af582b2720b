using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace QuadeRix
{
	/// <summary>
	/// Wrapper for a UDP socket.
	/// </summary>
	/// <remarks>
	/// Used to send and receive UDP datagrams.
	/// </remarks>
	internal class UdpConnection : ExpectSession
	{
		public const int ErrorAlreadyActive = 104;

		public const int ErrorLocalPortChange = 106;

		public const int ErrorLocalHostChange = 107;

		public const int ErrorNotActive = 109;

		public const int ErrorMaxPacketChange = 112;

		public const int ErrorPropertyChangeActive = 117;

		public const int ErrorNoLinkLocal = 118;

		public const int ErrorUnused307 = 307;

		public const int ErrorOther = 308;

		public const int ErrorRemotePortChange = 100;

		public const int ErrorRemoteHostChange = 101;

		public const int ErrorRemoteHostInvalid = 102;

		public const int ErrorRemotePortZero = 116;

		public const int ErrorWouldBlock = 135;

		private string remoteHost;

		private string localHostName;

		private int localPort;

		private bool active;

		private int inBufferSize;

		private int outBufferSize;

		protected bool useIPv6;

		private bool canSend;

		protected int timeToLive;

		private bool shareLocalPort;

		protected int typeOfService;

		protected short qosTrafficType;

		protected int extraFlags;

		protected IntPtr nativeHandle;

		protected int pendingBytes;

		private AsyncCallback remoteHostCallback;

		private AsyncCallback receiveCallback;

		private WaitCallback writeCallback;

		private int resolveToken;

		protected Socket socket;

		protected IPAddress localAddress;

		protected EndPoint localEndPoint;

		protected IPAddress remoteAddress;

		protected EndPoint remoteEndPoint;

		protected EndPoint receiveEndPoint;

		private bool captureIPPacketInfo;

		private int pendingState;

		private TransportOptions.SocketState state;

		internal bool closing;

		internal IBinaryEncoder connectionMonitor;

		internal string lastNote;

		/// <summary>
		/// Construct a new UdpConnection.
		/// </summary>
		internal UdpConnection(object source)
			: base(source)
		{
			state = new TransportOptions.SocketState();
			state.Offset = 4096;
			state.Buffer = new byte[4096];
			remoteHost = "";
			state.Count = 0;
			localHostName = "";
			localPort = 0;
			active = false;
			inBufferSize = ((EdiConstants2.GetOsMajorVersion() < 6) ? SessionBase.MaxBufferSize : 0);
			outBufferSize = ((EdiConstants2.GetOsMajorVersion() < 6) ? SessionBase.MaxBufferSize : 0);
			state.IsCompleted = true;
			state.IsCanceled = false;
			state.IsAccepted = false;
			useIPv6 = false;
			canSend = false;
			timeToLive = 0;
			shareLocalPort = false;
			typeOfService = 0;
			qosTrafficType = 0;
			extraFlags = 0;
			nativeHandle = IntPtr.Zero;
			pendingBytes = 0;
			state.Callback = null;
			remoteHostCallback = null;
			receiveCallback = null;
			writeCallback = null;
			resolveToken = 0;
			socket = null;
			localAddress = null;
			localEndPoint = null;
			remoteAddress = null;
			remoteEndPoint = null;
			receiveEndPoint = null;
			state.Address = null;
			state.Family = AddressFamily.Unknown;
			captureIPPacketInfo = false;
			state.Handle = IntPtr.Zero;
			pendingState = 0;
			state.Callback = new AsyncCallback(OnHostResolved);
			remoteHostCallback = new AsyncCallback(OnRemoteHostResolved);
			receiveCallback = new AsyncCallback(OnReceiveCompleted);
			writeCallback = new WaitCallback(WaitForWritable);
		}

		public override void DisposeManaged(bool disposing)
		{
			base.DisposeManaged(disposing);
			if (nativeHandle != IntPtr.Zero)
			{
				FormulaEngine.QosNativeInterop.CloseQosHandle(nativeHandle);
				nativeHandle = IntPtr.Zero;
			}
		}

		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			string result;
			if (option.Is("MaxPacketSize"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetMaxPacketSize();
				}
				else
				{
					SetMaxPacketSize(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("InBufferSize"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetHashAlgorithm();
				}
				else
				{
					SetInBufferSize(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("OutBufferSize"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetOutBufferSize();
				}
				else
				{
					SetOutBufferSize(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("AbsoluteTimeout"))
			{
				if (option.IsValueRequest())
				{
					result = "" + IsDeliveryMode();
				}
				else
				{
					SetColumnStrIncluded(option.AsBool());
					result = "";
				}
			}
			else if (option.Is("TimeToLive"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetTimeToLive();
				}
				else
				{
					SetTimeToLive(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("QOSFlags"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetAttachments();
				}
				else
				{
					SetQosFlags(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("ShareLocalPort"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetSignatureAlgorithm();
				}
				else
				{
					SetShareLocalPort(option.AsBool());
					result = "";
				}
			}
			else if (option.Is("SocketHandle"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetSigningCertificate();
				}
				else
				{
					SetSocket(option.AsString());
					result = "";
				}
			}
			else if (option.Is("UseIPv6"))
			{
				if (option.IsValueRequest())
				{
					result = "" + useIPv6;
				}
				else
				{
					useIPv6 = option.AsBool();
					result = "";
				}
			}
			else if (option.Is("QOSTrafficType"))
			{
				if (option.IsValueRequest())
				{
					result = "" + qosTrafficType;
				}
				else
				{
					if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "BestEffort"))
					{
						qosTrafficType = 0;
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "Background"))
					{
						qosTrafficType = 1;
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "ExcellentEffort"))
					{
						qosTrafficType = 2;
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "AudioVideo"))
					{
						qosTrafficType = 3;
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "Voice"))
					{
						qosTrafficType = 4;
					}
					else if (EncodingHelper.EqualsIgnoreCaseText(option.AsString(), "Control"))
					{
						qosTrafficType = 5;
					}
					else
					{
						qosTrafficType = (short)option.AsInt();
					}
					result = "";
				}
			}
			else if (option.Is("CaptureIPPacketInfo"))
			{
				if (option.IsValueRequest())
				{
					result = (captureIPPacketInfo ? "True" : "False");
				}
				else
				{
					captureIPPacketInfo = option.AsBool();
					result = "";
				}
			}
			else if (option.Is("DestinationAddress"))
			{
				if (option.IsValueRequest())
				{
					result = ((state.Address == null) ? "" : state.Address.ToString());
				}
				else
				{
					result = "";
				}
			}
			else if (option.Is("WebSocketHost"))
			{
				if (option.IsValueRequest())
				{
					result = "" + extraFlags;
				}
				else
				{
					extraFlags = option.AsInt();
					result = "";
				}
			}
			else if (option.Is("LocalHost"))
			{
				if (option.IsValueRequest())
				{
					result = GetLocalAddressString();
				}
				else
				{
					SetLocalHost(option.AsString());
					result = "";
				}
			}
			else if (option.Is("LocalPort"))
			{
				if (option.IsValueRequest())
				{
					result = "" + GetLocalPort();
				}
				else
				{
					SetLocalPort(option.AsInt());
					result = "";
				}
			}
			else if (option.Is("AddressFamily"))
			{
				if (option.IsValueRequest())
				{
					result = "" + (int)state.Family;
				}
				else
				{
					state.Family = (AddressFamily)option.AsInt();
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfigProperty(option);
			}
			return result;
		}

		/// <summary>
		/// Pass a customized Socket object into the control to use.
		/// </summary>
		internal void SetSocket(object newSocket)
		{
			lock (syncObject)
			{
				if (active)
				{
					CloseSocket();
				}
				socket = (Socket)newSocket;
			}
		}

		/// <summary>
		/// Returns the current underlying Socket object in use.
		/// </summary>
		internal object GetSigningCertificate()
		{
			object result = socket;
			return result;
		}

		internal void Send(byte[] data)
		{
			SendData(data, 0, data.Length);
		}

		/// <summary>
		/// When Active, reads the time-to-live option from the underlying socket.
		/// </summary>
		internal virtual int GetTimeToLive()
		{
			if (active)
			{
				try
				{
					timeToLive = (int)socket.GetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive);
				}
				catch
				{
				}
			}
			return timeToLive;
		}

		/// <summary>
		/// Sets the time-to-live for outgoing datagrams.
		/// </summary>
		internal virtual void SetTimeToLive(int value)
		{
			timeToLive = ((value >= 0 && value <= 255) ? value : 255);
			if (active && value != 0)
			{
				try
				{
					socket.SetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, value);
				}
				catch (Exception ex)
				{
					throw new ConnectionException(SessionBase.CodeProtocol, "Cold not set TimetoLive: " + ConnectionException.GetExceptionText(ex));
				}
			}
		}

		/// <summary>
		/// When Active, underlying socket handle option SocketOptionName.TypeOfService.
		/// </summary>
		internal int GetAttachments()
		{
			if (active)
			{
				try
				{
					typeOfService = (int)socket.GetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService);
				}
				catch
				{
				}
			}
			return typeOfService;
		}

		/// <summary>
		/// When Active, underlying socket handle option SocketOptionName.TypeOfService.
		/// </summary>
		/// <remarks>
		/// The requested QOS value is stored and, if the control is Active, applied to the socket.
		/// </remarks>
		internal void SetQosFlags(int value)
		{
			typeOfService = value;
			if (!active)
			{
				return;
			}
			try
			{
				socket.SetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, value);
			}
			catch (Exception ex)
			{
				throw new ConnectionException(SessionBase.CodeProtocol, "Could not set QOSFlags: " + ConnectionException.GetExceptionText(ex));
			}
		}

		internal override void AbortInternal()
		{
			lock (syncObject)
			{
				base.AbortInternal();
				CloseSocket();
			}
		}

		/// <summary>
		/// Activates or deactivates the control.
		/// </summary>
		/// <remarks>
		/// Activating binds the socket to the specified local address and port and starts receiving datagrams.
		/// </remarks>
		internal void BoolToString(bool value)
		{
			lock (syncObject)
			{
				if (value)
				{
					if (GetSigningCertificate2())
					{
						throw new ConnectionException(104, "Control is already Active.");
					}
					Bind();
				}
				else if (GetSigningCertificate2())
				{
					CloseSocket();
				}
				active = value;
			}
		}

		/// <summary>
		/// Indicates whether the control is Active.
		/// </summary>
		internal virtual bool GetSigningCertificate2()
		{
			bool result;
			lock (syncObject)
			{
				result = active;
			}
			return result;
		}

		/// <summary>
		/// Applies the stored buffer sizes and socket options to the underlying socket.
		/// </summary>
		/// <remarks>
		/// Where an option can't be set, the value actually in effect is read back.
		/// </remarks>
		protected virtual void ApplySocketOptions()
		{
			try
			{
				if (inBufferSize > 2048)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, inBufferSize);
				}
			}
			catch
			{
				try
				{
					inBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if (outBufferSize > 2048)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, outBufferSize);
				}
			}
			catch
			{
				try
				{
					outBufferSize = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if (state.IsAccepted)
				{
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, state.IsAccepted);
				}
			}
			catch
			{
				try
				{
					state.IsAccepted = (bool)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
				}
				catch
				{
				}
			}
			try
			{
				socket.SetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService, typeOfService);
			}
			catch
			{
				try
				{
					typeOfService = (int)socket.GetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.TypeOfService);
				}
				catch
				{
				}
			}
			try
			{
				SetTimeToLive(timeToLive);
			}
			catch
			{
				timeToLive = GetTimeToLive();
			}
			bool broadcast = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast) != 0;
			if (broadcast != GetTimeoutValue())
			{
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, GetTimeoutValue() ? 1 : 0);
			}
		}

		protected virtual bool ShouldUseAnyIPv6()
		{
			return false;
		}

		/// <summary>
		/// Finds a local IPv6 link local address, matching the scope of the remote address where it has one.
		/// </summary>
		protected IPAddress FindLinkLocalAddress()
		{
			long scopeId = ((remoteAddress == null) ? 0L : remoteAddress.ScopeId);
			IList addressList = AddressResolver2.ResolveAddresses(useIPv6);
			if (scopeId > 0)
			{
				for (int num = 0; num < addressList.Count; num++)
				{
					IPAddress address = (IPAddress)addressList[num];
					if (scopeId == address.ScopeId)
					{
						return address;
					}
				}
			}
			else
			{
				for (int num = 0; num < addressList.Count; num++)
				{
					IPAddress address = (IPAddress)addressList[num];
					string text = address.ToString();
					if (TextHelper2.Matches<string, string>(text, "f", 118, 78)
						&& !MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(text, "::1", 221, 'À')
						&& !(ConnectionHandlerBase2.FindTextIndex<string, string>(text, "::1%", 638, 534) > -1)
						&& !TextHelper2.Matches<string, string>(text, "fe80::5efe", 638, 582))
					{
						return address;
					}
				}
			}
			throw new ConnectionException(118, "Could not find a valid IPv6 link local address.");
		}

		protected virtual bool CanBind()
		{
			return true;
		}

		/// <summary>
		/// Indicates whether the remote address is the broadcast address.
		/// </summary>
		protected bool GetTimeoutValue()
		{
			bool result = (object)remoteAddress == (object)IPAddress.Broadcast;
			return result;
		}

		/// <summary>
		/// Ensures that the remote endpoint is set before a datagram is sent.
		/// </summary>
		protected virtual void EnsureRemoteEndPoint()
		{
			if (remoteEndPoint == null)
			{
				if (remoteAddress == null)
				{
					throw new ConnectionException(102, "The RemoteHost address is invalid.");
				}
				if (state.Count == 0)
				{
					throw new ConnectionException(116, "RemotePort can't be zero. Please specify a valid service port number.");
				}
				remoteEndPoint = new IPEndPoint(remoteAddress, state.Count);
			}
		}

		/// <summary>
		/// Returns the default local host to use when none was specified.
		/// </summary>
		protected virtual string GetLocalHostName()
		{
			string text = (useIPv6 ? "" : MelmeTro.status_rst.BuildHostToken(526, 617));
			return text;
		}

		/// <summary>
		/// What address family should be used when creating a new socket.
		/// </summary>
		protected virtual AddressFamily GetAddressFamily()
		{
			AddressFamily result;
			if ((int)state.Family >= 0)
			{
				result = state.Family;
			}
			else if (useIPv6)
			{
				result = AddressFamily.InterNetworkV6;
			}
			else
			{
				result = AddressFamily.InterNetwork;
			}
			return result;
		}

		/// <summary>
		/// What socket type should be used when creating a new socket.
		/// </summary>
		protected virtual SocketType GetSocketType()
		{
			SocketType result = SocketType.Dgram;
			return result;
		}

		/// <summary>
		/// What protocol type should be used when creating a new socket.
		/// </summary>
		protected virtual ProtocolType GetProtocolType()
		{
			ProtocolType result = ProtocolType.Udp;
			return result;
		}

		/// <summary>
		/// Creates and binds the underlying socket and starts receiving datagrams.
		/// </summary>
		protected virtual void Bind()
		{
			try
			{
				if (socket == null)
				{
					socket = new Socket(GetAddressFamily(), GetSocketType(), GetProtocolType());
					if (shareLocalPort)
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, 1);
					}
					if (localAddress == null && localHostName.Length == 0)
					{
						SetLocalHost(GetLocalHostName());
					}
					if (localAddress == null)
					{
						if (useIPv6)
						{
							if (ShouldUseAnyIPv6())
							{
								localAddress = FindLinkLocalAddress();
							}
							else
							{
								localAddress = IPAddress.IPv6Any;
							}
						}
						else
						{
							localAddress = IPAddress.Any;
						}
					}
					localEndPoint = new IPEndPoint(localAddress, localPort);
					socket.Bind(localEndPoint);
					ApplySocketOptions();
					if (state.IsCanceled)
					{
						EnsureRemoteEndPoint();
						socket.Connect(remoteEndPoint);
					}
				}
				else
				{
					localEndPoint = socket.LocalEndPoint;
					remoteEndPoint = socket.RemoteEndPoint;
				}
				socket.Blocking = false;
				receiveEndPoint = null;
				state.Buffer = new byte[state.Offset];
				StartReceive();
				canSend = true;
			}
			catch (Exception ex)
			{
				CloseSocket();
				throw new ConnectionException(ex);
			}
		}

		/// <summary>
		/// Shut down the underlying connection and close the underlying socket object.
		/// </summary>
		protected virtual void CloseSocket()
		{
			if (socket != null)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch
				{
				}
				try
				{
					socket.Close();
				}
				catch
				{
				}
			}
			socket = null;
			canSend = false;
		}

		internal void SetAllowReconnect(bool value)
		{
			lock (syncObject)
			{
				if (active)
				{
					throw new ConnectionException(117, "Cannot change the property while control is Active.");
				}
				state.IsCanceled = value;
			}
		}

		internal bool GetAllowReconnect()
		{
			bool result = state.IsCanceled;
			return result;
		}

		/// <summary>
		/// Sets the maximum packet size.
		/// </summary>
		/// <remarks>
		/// The size in bytes of the largest packet that this instance can handle.
		/// </remarks>
		internal void SetMaxPacketSize(int value)
		{
			lock (syncObject)
			{
				if (active)
				{
					throw new ConnectionException(ErrorMaxPacketChange, "Cannot change the MaxPacketSize while control is Active.");
				}
				state.Offset = value;
			}
		}

		/// <summary>
		/// Gets the maximum packet size.
		/// </summary>
		internal int GetMaxPacketSize()
		{
			int result = state.Offset;
			return result;
		}

		internal virtual void SendData(byte[] buffer, int offset, int count)
		{
			if (buffer == null || count == 0)
			{
				return;
			}
			lock (syncObject)
			{
				if (!canSend)
				{
					throw new ConnectionException(ErrorWouldBlock, "Operation would block.");
				}
				if (!active)
				{
					throw new ConnectionException(ErrorNotActive, "Control must be Active for this operation.");
				}
				try
				{
					canSend = false;
					EnsureRemoteEndPoint();
					socket.SendTo(buffer, offset, count, SocketFlags.None, remoteEndPoint);
					CheckTimeout(count);
					canSend = true;
				}
				catch (Exception ex)
				{
					if (ex is SocketException && ((SocketException)ex).ErrorCode == 10035)
					{
						ThreadPool.QueueUserWorkItem(writeCallback, socket);
						throw new ConnectionException(ErrorWouldBlock, "Operation would block.");
					}
					canSend = true;
					throw new ConnectionException(ex);
				}
			}
		}

		/// <summary>
		/// A WaitCallback method that waits until the socket is writable again after a send would have blocked.
		/// </summary>
		private void WaitForWritable(object target)
		{
			if (socket == null || target != (object)socket)
			{
				return;
			}
			while (!canSend)
			{
				try
				{
					canSend = socket.Poll(10000, SelectMode.SelectWrite);
					base.WaitForMilliseconds(1);
				}
				catch (Exception)
				{
				}
			}
			lock (syncObject)
			{
				if (target != (object)socket)
				{
					return;
				}
				canSend = true;
				try
				{
					OnReady();
				}
				catch
				{
				}
				NetworkHelper.ReleaseObject(syncObject);
			}
		}

		internal virtual void SendPayload(byte[] buffer)
		{
			if (buffer != null && buffer.Length != 0)
			{
				SendData(buffer, 0, buffer.Length);
			}
		}

		/// <summary>
		/// Sets the DontRoute option of the underlying socket.
		/// </summary>
		internal void SetDontRoute(bool value)
		{
			lock (syncObject)
			{
				if (active)
				{
					try
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, value);
					}
					catch (Exception ex)
					{
						throw new ConnectionException(SessionBase.CodeProtocol, "Could not set DontRoute: " + ConnectionException.GetExceptionText(ex));
					}
				}
				state.IsAccepted = value;
			}
		}

		/// <summary>
		/// Gets the DontRoute option of the underlying socket.
		/// </summary>
		internal bool GetDontRoute()
		{
			if (active)
			{
				try
				{
					state.IsAccepted = (bool)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute);
				}
				catch
				{
				}
			}
			return state.IsAccepted;
		}

		/// <summary>
		/// Get a value indicating whether this socket shares its local
		/// port with other Socket objects on the system.
		/// </summary>
		/// <remarks>
		/// Setting this to true assigns the option SocketOptionName.ReuseAddress when the socket is created.
		/// </remarks>
		public bool GetSignatureAlgorithm()
		{
			bool result = shareLocalPort;
			return result;
		}

		/// <summary>
		/// Set a value indicating whether this socket shares its local
		/// port with other Socket objects on the system.
		/// </summary>
		public void SetShareLocalPort(bool value)
		{
			shareLocalPort = value;
		}

		/// <summary>
		/// This property sets the size of the data buffer used to store incoming traffic.
		/// </summary>
		internal void SetInBufferSize(int value)
		{
			lock (syncObject)
			{
				if (active)
				{
					try
					{
						if (value > 2048)
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, value);
						}
					}
					catch (Exception ex)
					{
						throw new ConnectionException(SessionBase.CodeProtocol, "Could not set InBufferSize: " + ConnectionException.GetExceptionText(ex));
					}
				}
				inBufferSize = value;
			}
		}

		/// <summary>
		/// This property returns the size of the data buffer used to store incoming traffic.
		/// </summary>
		internal int GetHashAlgorithm()
		{
			int result = inBufferSize;
			return result;
		}

		/// <summary>
		/// This property sets the size of the data buffer used to store outgoing traffic.
		/// </summary>
		internal void SetOutBufferSize(int value)
		{
			lock (syncObject)
			{
				if (active)
				{
					try
					{
						if (value > 2048)
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, value);
						}
					}
					catch (Exception ex)
					{
						throw new ConnectionException(SessionBase.CodeProtocol, "Could not set OutBufferSize: " + ConnectionException.GetExceptionText(ex));
					}
				}
				outBufferSize = value;
			}
		}

		/// <summary>
		/// This property returns the size of the data buffer used to store outgoing traffic.
		/// </summary>
		internal int GetOutBufferSize()
		{
			int result = outBufferSize;
			return result;
		}

		/// <summary>
		/// Default local host (interface) for the control.
		/// </summary>
		/// <remarks>
		/// This can be an IP address or a host name, which is resolved before the method returns.
		/// </remarks>
		internal void SetLocalHost(string localHost)
		{
			lock (syncObject)
			{
				if (active)
				{
					throw new ConnectionException(ErrorLocalHostChange, "Cannot change the LocalHost while control is Active.");
				}
				resolveToken++;
				localAddress = null;
				localEndPoint = null;
				localHostName = ((localHost != null) ? localHost : "");
				if (localHostName.Length == 0)
				{
					return;
				}
				if (IPAddress.TryParse(localHost, out localAddress))
				{
					return;
				}
				CloseSession();
				lastError = null;
				Dns.BeginGetHostEntry(localHostName, state.Callback, resolveToken);
				while (localAddress == null && lastError == null)
				{
					WaitForMilliseconds(100);
				}
			}
		}

		/// <summary>
		/// Async callback for resolving LocalHost
		/// </summary>
		internal void OnHostResolved(IAsyncResult result)
		{
			lock (syncObject)
			{
				if (!resolveToken.Equals(result.AsyncState))
				{
					return;
				}
				try
				{
					IPHostEntry hostEntry = Dns.EndGetHostEntry(result);
					localAddress = hostEntry.AddressList[0];
					for (int num = 0; num < hostEntry.AddressList.Length; num++)
					{
						if (hostEntry.AddressList[num].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							localAddress = hostEntry.AddressList[num];
							break;
						}
					}
					localHostName = localAddress.ToString();
				}
				catch (Exception ex)
				{
					lastError = new ConnectionException(ex);
				}
				NetworkHelper.ReleaseObject(syncObject);
			}
		}

		/// <summary>
		/// Return the actual local address in use by the underlying socket if it's
		/// active, or else the default local host.
		/// </summary>
		internal string GetLocalAddressString()
		{
			lock (syncObject)
			{
				if (active)
				{
					return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
				}
				return GetLocalHostName();
			}
		}

		/// <summary>
		/// Default local port for the control.
		/// </summary>
		internal void SetLocalPort(int value)
		{
			lock (syncObject)
			{
				if (active)
				{
					throw new ConnectionException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				localEndPoint = null;
				localPort = value;
			}
		}

		/// <summary>
		/// A port number for the local port being used by this instance.
		/// </summary>
		/// <remarks>
		/// Query while the control is active in order to return the bound port number (i.e. usually used when the initial
		/// LocalPort property is set to zero).
		/// </remarks>
		internal int GetLocalPort()
		{
			lock (syncObject)
			{
				if (active)
				{
					return ((IPEndPoint)socket.LocalEndPoint).Port;
				}
				return localPort;
			}
		}

		/// <summary>
		/// Sets the default target host for the control.
		/// </summary>
		/// <remarks>
		/// This can be an IP address, the broadcast address or a host name, which is resolved before the method returns.
		/// </remarks>
		public virtual void SetRemoteHost(string hostName)
		{
			lock (syncObject)
			{
				if (active && state.IsCanceled)
				{
					throw new ConnectionException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				resolveToken++;
				remoteAddress = null;
				remoteEndPoint = null;
				remoteHost = ((hostName != null) ? hostName : "");
				if (remoteHost.Length == 0)
				{
					return;
				}
				int broadcast;
				if (socket != null)
				{
					broadcast = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast);
					if (broadcast != 0)
					{
						socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
					}
				}
				if (TextHelper2.Matches<string, string>(hostName, "255.255.255.255", 311, 256))
				{
					remoteAddress = IPAddress.Broadcast;
					if (socket != null)
					{
						broadcast = (int)socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast);
						if (broadcast != 1)
						{
							socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
						}
					}
					return;
				}
				if (IPAddress.TryParse(remoteHost, out remoteAddress))
				{
					return;
				}
				lastError = null;
				Dns.BeginGetHostEntry(remoteHost, remoteHostCallback, resolveToken);
				while (remoteAddress == null && lastError == null)
				{
					WaitForMilliseconds(100);
				}
			}
		}

		/// <summary>
		/// Async callback for resolving RemoteHost
		/// </summary>
		internal void OnRemoteHostResolved(IAsyncResult result)
		{
			lock (syncObject)
			{
				if (!resolveToken.Equals(result.AsyncState))
				{
					return;
				}
				try
				{
					IPHostEntry hostEntry = Dns.EndGetHostEntry(result);
					for (int num = 0; num < hostEntry.AddressList.Length; num++)
					{
						if (hostEntry.AddressList[num].AddressFamily == (useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							remoteAddress = hostEntry.AddressList[num];
							break;
						}
					}
					if (remoteAddress == null)
					{
						throw new ConnectionException(102, (useIPv6 ? "IPv6 address" : "Address") + " not found for specified host.");
					}
					remoteHost = remoteAddress.ToString();
				}
				catch (Exception ex)
				{
					lastError = new ConnectionException(ex);
				}
				NetworkHelper.ReleaseObject(syncObject);
			}
		}

		/// <summary>
		/// Returns the RemoteHost value.
		/// </summary>
		internal string GetRemoteHostName()
		{
			string result = remoteHost;
			return result;
		}

		/// <summary>
		/// Returns the address of the last datagram's sender, or the RemoteHost value if none was received.
		/// </summary>
		public string GetEndpointAddress()
		{
			string result = ((receiveEndPoint != null) ? ((IPEndPoint)receiveEndPoint).Address.ToString() : remoteHost);
			return result;
		}

		/// <summary>
		/// Default remote port for the control.
		/// </summary>
		internal void SetRemotePort(int value)
		{
			lock (syncObject)
			{
				if (active && state.IsCanceled)
				{
					throw new ConnectionException(ErrorRemotePortChange, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
				remoteEndPoint = null;
				state.Count = value;
			}
		}

		/// <summary>
		/// Default remote port for the control.
		/// </summary>
		internal int GetRemotePort()
		{
			int result = state.Count;
			return result;
		}

		/// <summary>
		/// Turns delivery of received datagrams on or off.
		/// </summary>
		public virtual void SetReceiving(bool value)
		{
			lock (syncObject)
			{
				state.IsCompleted = value;
				NetworkHelper.ReleaseObject(syncObject);
			}
		}

		/// <summary>
		/// Indicates whether received datagrams are delivered.
		/// </summary>
		public virtual bool IsReceiving()
		{
			bool result = state.IsCompleted;
			return result;
		}

		/// <summary>
		/// Starts an asynchronous receive request.
		/// </summary>
		internal void StartReceive()
		{
			bool started = false;
			while (socket != null && !started)
			{
				try
				{
					if (useIPv6)
					{
						receiveEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
					}
					else
					{
						receiveEndPoint = new IPEndPoint(IPAddress.Any, 0);
					}
					if (captureIPPacketInfo)
					{
						socket.BeginReceiveMessageFrom(state.Buffer, 0, state.Offset, SocketFlags.None, ref receiveEndPoint, receiveCallback, socket);
					}
					else
					{
						socket.BeginReceiveFrom(state.Buffer, 0, state.Offset, SocketFlags.None, ref receiveEndPoint, receiveCallback, socket);
					}
					started = true;
				}
				catch (Exception ex)
				{
					ConnectionException error = new ConnectionException(ex);
					OnResult(error.ReadErrorCode(), error.Describe());
				}
			}
		}

		/// <summary>
		/// Async callback for BeginReceiveFrom and BeginReceiveMessageFrom.
		/// </summary>
		private void OnReceiveCompleted(IAsyncResult result)
		{
			lock (syncObject)
			{
				if (result.AsyncState != (object)socket)
				{
					return;
				}
				try
				{
					int count = 0;
					if (captureIPPacketInfo)
					{
						SocketFlags flags = SocketFlags.None;
						IPPacketInformation packetInformation;
						count = socket.EndReceiveMessageFrom(result, ref flags, ref receiveEndPoint, out packetInformation);
						state.Address = packetInformation.Address;
					}
					else
					{
						count = socket.EndReceiveFrom(result, ref receiveEndPoint);
					}
					while (!state.IsCompleted)
					{
						NetworkHelper.ReleaseObjectTimed(syncObject, 100);
						if (result.AsyncState != (object)socket)
						{
							return;
						}
					}
					byte[] data = new byte[count];
					Array.Copy(state.Buffer, 0, data, 0, count);
					CheckTimeout(count);
					IPEndPoint endPoint = (IPEndPoint)receiveEndPoint;
					string address = endPoint.Address.ToString();
					int port = endPoint.Port;
					OnDataReceived(data, address, port);
					if (result.AsyncState != (object)socket)
					{
						return;
					}
				}
				catch (Exception ex)
				{
					if (ex is SocketException)
					{
						int errorCode = ((SocketException)ex).ErrorCode;
						switch (errorCode)
						{
						case 10035:
							break;
						case 10038:
							break;
						case 10054:
							ReportError(errorCode, "Destination unreachable (service unavailable?).");
							break;
						default:
							ReportError(errorCode, "Winsock error in recv()");
							break;
						}
					}
				}
				StartReceive();
			}
		}

		/// <summary>
		/// Method called when receiving a datagram fails.
		/// </summary>
		public virtual void ReportError(int error, string message)
		{
			OnResult(error, message);
		}

		/// <summary>
		/// Method called on reception of a new datagram.
		/// <br/><br/>
		/// The method is passed the sender's address and port.
		/// The array passed in is a copy of the received data, so it is safe to pass it to worker threads
		/// or delay processing in any way.
		/// </summary>
		public virtual void OnDataReceived(byte[] data, string address, int port)
		{
		}

		/// <summary>
		/// Method called when the socket can send again after a send would have blocked.
		/// </summary>
		public virtual void OnReady()
		{
		}

		public override void OnResult(int code, string message)
		{
		}

		internal sealed class ReceiveSlot
		{
			internal TextBuffer2 c;

			internal TextBuffer2 s;

			internal ReceiveSlot()
			{
			}
		}

		internal sealed class SocketHolder
		{
			internal Socket socket;

			internal SocketHolder()
			{
			}
		}

		internal static string[] GetFilesMatching(string path, string pattern, int key1, int key2)
		{
			return System.IO.Directory.GetFiles(path, pattern);
		}
	}
}
