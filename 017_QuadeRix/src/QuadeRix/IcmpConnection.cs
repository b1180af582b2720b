/*
 * Sends and receives ICMP messages, either over a raw socket or through native echo calls on an
 * ICMP handle, and passes received messages to an IPacketBuffer listener. On the socket path,
 * SendMessage wraps the payload in a type/code/checksum header and hands it to the UdpConnection
 * base. When useIPv6 is set, the checksum also covers an IPv6 pseudo-header. OnDataReceived strips
 * the headers, rechecks the checksum and forwards the message through RaiseDataReceived. On the
 * handle path, Bind opens the handle and SendWithIcmpDll runs SendEchoRequest inline or on the
 * thread pool, turning each echo reply into a RaiseDataReceived call. Most settings live in the
 * shared options object, which ApplyConfigProperty edits and ApplySocketOptions replays onto a new
 * socket.
 */
using System;
using System.Data;
using System.Text;
using System.Data.Common;
using System.Threading;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Runtime.InteropServices;
using System.Net;
using System.Net.Sockets;
using System.Management;

using nsoftware.Sys.Internal.Public;

namespace QuadeRix{
	/// <summary>
	/// Uses the base raw socket unless useIcmpDll or options.IsQueued is set; either flag switches
	/// Bind, CloseSocket and SendMessage over to the native handle.
	/// </summary>
	internal class IcmpConnection : UdpConnection{
		/// <summary>Sets the value of a cookie; the last two arguments are not used.</summary>
		internal static void N<T0, T1>(T1 cookie, T0 value, int key1, int key2) where T0 : class where T1 : class
		{
			((System.Web.HttpCookie)(object)cookie).Value = (string)(object)value;
		}

		/// <summary>
		/// Error codes raised here: 118 when a payload exceeds the maximum message size, 119 when a
		/// received IPv4 message has fewer than 8 bytes after the IP header.
		/// </summary>
		public const int MessageTooLongCode = 118;
		public const int MessageTooShortCode = 119;
		private const int IpStatusBase = 11000;



		/// <summary>
		/// Status values returned by the native echo calls; SendEchoRequest and SendWithIcmpDll
		/// compare reply statuses against these numbers.
		/// </summary>
		private const int IpSuccess = 0;
		private const int IpBufTooSmall = 11001;
		private const int IpDestNetUnreachable = 11002;
		private const int IpDestHostUnreachable = 11003;
		private const int IpDestProtUnreachable = 11004;
		private const int IpDestPortUnreachable = 11005;
		private const int IpNoResources = 11006;
		private const int IpBadOption = 11007;
		private const int IpHwError = 11008;
		private const int IpPacketTooBig = 11009;
		private const int IpReqTimedOut = 11010;

		private const int IpBadReq = 11011;
		private const int IpBadRoute = 11012;
		private const int IpTtlExpiredTransit = 11013;
		private const int IpTtlExpiredReassem = 11014;
		private const int IpParamProblem = 11015;
		private const int IpSourceQuench = 11016;
		private const int IpOptionTooBig = 11017;
		private const int IpBadDestination = 11018;


		/// <summary>
		/// Written as byte 1 of every ICMP header built by SendMessage.
		/// </summary>
		private byte icmpCode;
		/// <summary>
		/// Selects the NT native echo functions when set.
		/// </summary>
		private bool useIcmpDll;
		/// <summary>
		/// Opened by Bind and released by CloseSocket on the handle path; IntPtr.Zero means no
		/// handle is open.
		/// </summary>
		private IntPtr icmpHandle;
		private IPacketBuffer listener;
		/// <summary>
		/// Holds settings under reused names: Priority is the ICMP type byte and IP TOS, IsQueued
		/// selects the CE native functions, RetryCount is the multicast TTL, IsRunning enables
		/// thread-pool sends, and IsCancelled records receive-all.
		/// </summary>
		private RemoteEndpoint.WorkItemState options;
		internal int SentCount;
		internal long StartTicks;
		internal int Mode;
		internal bool IsReceiving2;
		internal ElementList IpOptions;
		/// <summary>
		/// aa becomes the listener only if it is an IPacketBuffer; otherwise received messages and
		/// status are dropped. Thread-pool sends start enabled, with SendEchoRequest as the work
		/// item.
		/// </summary>
		public IcmpConnection(object aa, object ac):base(ac){
			this.options = new RemoteEndpoint.WorkItemState();
			this.options.Priority = 0;
			icmpCode = 0;
			useIcmpDll = false;
			this.options.IsQueued = false;
			icmpHandle = System.IntPtr.Zero;
			closing = false;
			this.options.RetryCount = 0;
			this.options.Callback = null;
			this.options.IsRunning = true;
			this.options.IsCancelled = false;
			listener = null;
			bool ad = !(aa is IPacketBuffer);
			if(!ad){
				listener = (IPacketBuffer)aa;
			}
			this.options.Callback = new WaitCallback(SendEchoRequest);
		}
		protected bool GetAttachments(){
			bool aa = useIcmpDll;
			return aa;
		}
		/// <summary>
		/// Enabling the NT handle path also calls SetTimeout(60); disabling it leaves the timeout
		/// unchanged.
		/// </summary>
		protected void SetShareLocalPort(bool aa){
			useIcmpDll = aa;
			if(useIcmpDll){
				SetTimeout(60);
			}
		}
		protected bool GetSigningCertificate2(){
			bool aa = this.options.IsQueued;
			return aa;
		}
		/// <summary>
		/// Enabling the CE handle path also calls SetTimeout(60); when set, Bind, CloseSocket and
		/// SendEchoRequest use the CE variants.
		/// </summary>
		protected void SetAsync(bool aa){
			this.options.IsQueued = aa;
			if(this.options.IsQueued){
				SetTimeout(60);
			}
		}
		internal bool GetSigningCertificate(){
			bool aa = this.options.IsCancelled;
			return aa;
		}
		/// <summary>
		/// With no socket yet, only the flag is stored; ApplySocketOptions applies it once a socket
		/// exists. The 4-byte input buffer is {1,0,0,0} to enable and all zeros to disable.
		/// </summary>
		internal void SetReceiveAll(bool aa){
			try{
				if(socket != null){
					object ac = null;
					if(!aa){
						ac = new byte[4];
					}else{
						ac = new byte[4]{1,0,0,0};
					}
					int ad = socket.IOControl(IOControlCode.ReceiveAll,(byte[])ac,SessionBase.emptyBytes);
				}
				// Recorded only after IOControl succeeds, so a failure leaves the previous value.
				this.options.IsCancelled = aa;
			}catch(Exception ae){
				object af = "Could not set ReceiveAll: " + ConnectionException.GetExceptionText(ae);
				throw new ConnectionException(202, (string)af);
			}
		}
		protected virtual int GetMaxBufferSize(){
			int aa = GetTimeoutSeconds()*base.timeoutMilliseconds;
			return aa;
		}
		/// <summary>
		/// Each recognised option returns its current value as a string for a value request, or
		/// applies the supplied value otherwise. Unmatched names fall through to the base class.
		/// IcmpDllTimeout and IphlpDllTimeout are handled identically.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet aa){
			object ac = "";
			bool ad = !aa.Is("");
			if(!ad){
				ad = !aa.IsValueRequest();
				if(!ad){
					ac = "" + GetAttachments();
				}else{
					SetShareLocalPort(aa.AsBool());
				}
			}else{
				ad = !aa.Is("");
				if(!ad){
					ad = !aa.IsValueRequest();
					if(!ad){
						ac = "" + GetSigningCertificate2();
					}else{
						SetAsync(aa.AsBool());
					}
				}else{
					ad = !aa.Is("IcmpDllTimeout") && !aa.Is("IphlpDllTimeout");
					if(!ad){
						ad = !aa.IsValueRequest();
						if(!ad){
							ac = "" + GetTimeoutSeconds();
						}else{
							SetTimeout(aa.AsInt());
						}
					}else{
						ad = !aa.Is("MaxMessageSize");
						if(!ad){
							ad = !aa.IsValueRequest();
							if(!ad){
								ac = "" + IsDeliveryMode();
							}else{
								SetMaxMessageSize(aa.AsInt());
							}
						}else{
							ad = !aa.Is("MulticastTTL");
							if(!ad){
								ad = !aa.IsValueRequest();
								if(!ad){
									ac = "" + GetMulticastTtl();
								}else{
									SetMulticastTtl(aa.AsInt());
								}
							}else{
								ad = !aa.Is("UseThreads");
								if(!ad){
									ad = !aa.IsValueRequest();
									if(!ad){
										ac = "" + this.options.IsRunning;
									}else{
										this.options.IsRunning = aa.AsBool();
									}
								}else{
									ad = !aa.Is("ReceiveAll");
									if(!ad){
										ad = !aa.IsValueRequest();
										if(!ad){
											ac = "" + GetSigningCertificate();
										}else{
											SetReceiveAll(aa.AsBool());
										}
									}else{
										ac = base.ApplyConfigProperty(aa);
									}
								}
							}
						}
					}
				}
			}
			return (string)ac;
		}
		/// <summary>
		/// Computes the Internet one's-complement checksum over ad bytes of aa starting at ac. When
		/// ae is non-null, its 16-bit words (the IPv6 pseudo-header) are summed first. Words are
		/// read with BitConverter in host byte order.
		/// </summary>
		private ushort ComputeChecksum(byte[] aa, int ac, int ad, byte[] ae){
			// Word count, rounded up: ad = 5 gives 2 + 1 = 3 words.
			int af = ad/2+ad%2;
			object ag = new ushort[af];
			int ah = 0;
			int ai = 0;
			if(ae != null){
				ai = ae.Length;
				ag = new ushort[af + (ae.Length/2)];
				// Pseudo-header words fill the front of the array; a 40-byte header gives 20
				// words.
				for(int aj = 0; ah < ai/2; aj += 2){
					((ushort[])ag)[ah] = BitConverter.ToUInt16(ae, aj);
					ah++;
				}
			}
			int al = 0;
			for(; ah < ai/2 + ad/2; ){
				((ushort[])ag)[ah] = BitConverter.ToUInt16(aa, al + ac);
				ah++;
				al += 2;
			}
			// An odd trailing byte is paired with a zero byte; with ad = 5, bytes 0–3 form two
			// words and byte 4 becomes the third word.
			if(al < ad){
				byte[] am = new byte[2];
				am[0] = aa[al + ac];
				((ushort[])ag)[ah] = BitConverter.ToUInt16(am, 0);
			}
			int an = 0;
			for(int ao = 0; ao < ((ushort[])ag).Length; ao++){
				an += ((ushort[])ag)[ao];
			}
			// Folds carries back into the low 16 bits: a sum of 0x1FFFE becomes 0x1 + 0xFFFE =
			// 0xFFFF, and its complement is 0.
			an = (an >> 16) + (an & 65535);
			an += an >> 16;
			ushort ap = (ushort)~an;
			return ap;
		}
		/// <summary>
		/// Stored in options.Priority, which SendMessage writes as ICMP byte 0 and SendWithIcmpDll
		/// uses as the IP TOS.
		/// </summary>
		internal void SetTypeOfService(int aa){
			this.options.Priority = (byte)aa;
		}
		internal int HasValidHeader(){
			int aa = this.options.Priority;
			return aa;
		}
		internal void SetIcmpCode(int aa){
			icmpCode = ((byte)(aa));
		}
		internal int GetIcmpCode(){
			int aa = icmpCode;
			return aa;
		}
		protected override SocketType GetSocketType(){
			SocketType aa = SocketType.Raw;
			return aa;
		}
		protected override ProtocolType GetProtocolType(){
			ProtocolType aa;
			if(useIPv6){
				aa = ProtocolType.IcmpV6;
			}else{
				aa = ProtocolType.Icmp;
			}
			return aa;
		}
		/// <summary>
		/// Built once from remoteAddress and GetRemotePort(), then reused while remoteEndPoint
		/// stays non-null.
		/// </summary>
		protected override void EnsureRemoteEndPoint(){
			if(remoteEndPoint == null){
				if(remoteAddress == null){
					throw new ConnectionException(102, "The RemoteHost address is invalid.");
				}
				remoteEndPoint = new IPEndPoint(remoteAddress, GetRemotePort());
			}
		}

		/// <summary>
		/// On the handle path, the handle is created only if none is open, and a zero handle after
		/// creation throws. Otherwise the base binds the raw socket.
		/// </summary>
		protected override void Bind(){
			if(GetAttachments() || GetSigningCertificate2()){
				if(icmpHandle == IntPtr.Zero){
					if(!GetSigningCertificate2()){
						icmpHandle = nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCreateFileNT();
					}else{
						icmpHandle = nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCreateFileCE();
					}
				}
				if(icmpHandle == IntPtr.Zero){
					object aa = "Can't create ICMP handle: " + HmacSha256.GetErrorText(1012, 1014);
					throw new ConnectionException(0, (string)aa);
				}
			}else{
				base.Bind();
			}
		}
		/// <summary>
		/// The handle field is reset to zero even when it was already zero, so a second call does
		/// nothing.
		/// </summary>
		protected override void CloseSocket(){
			if(GetAttachments() || GetSigningCertificate2()){
				if(icmpHandle != IntPtr.Zero){
					if(!GetSigningCertificate2()){
						nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCloseHandleNT(icmpHandle);
					}else{
						nsoftware.Sys.Internal.Public.CICMPDLL.IcmpCloseHandleCE(icmpHandle);
					}
				}
				icmpHandle = IntPtr.Zero;
			}else{
				base.CloseSocket();
			}
		}
		/// <summary>
		/// When a timeout is set and the raw socket is in use, the call waits after sending until
		/// OnDataReceived sets closing or the base check fails. The handle path returns as soon as
		/// SendMessage finishes.
		/// </summary>
		internal override void SendData(byte[] aa, int ac, int ad){
			if(aa == null || ad == 0){
				return;
			}
			lock(syncObject){
				// Cleared before sending so that only a reply arriving after this send ends the
				// wait.
				closing = false;
				bool ae = false;
				if(GetTimeoutSeconds() > 0 && (!GetAttachments() && !GetSigningCertificate2())){
					ae = true;
					UpdateTimestamp();
				}
				SendMessage(aa, ac, ad);
				while(ae && ((UdpConnection)this).GetSigningCertificate2() && (!closing)){
					this.WaitRemaining();
				}
			}
		}
		/// <summary>
		/// Builds and sends one ICMP message: payload size is checked against the maximum packet
		/// size, a 4-byte header is prepended and the checksum is filled in. The handle path skips
		/// all of this, and IPv6 is rejected there.
		/// </summary>
		internal void SendMessage(byte[] aa, int ac, int ad){
			if(aa == null || ad == 0){
				return;
			}
			lock(syncObject){
				if(GetAttachments() || GetSigningCertificate2()){
					if(useIPv6){
						throw new ConnectionException(SessionBase.CodeAborted, "IPv6 is not supported when the UseICMPDLL configuration is set to true.");
					}
					SendWithIcmpDll(aa, ac, ad);
					return;
				}
				if(!((UdpConnection)this).GetSigningCertificate2()){
					throw new ConnectionException(109, "Control must be Active for this operation.");
				}
				if(ad > GetMaxPacketSize()){
					throw new ConnectionException(IcmpConnection.MessageTooLongCode, "Message can't be longer than MaxMessageSize.");
				}
				byte[] ae = null;
				// Header plus payload, padded to an even length: ad = 5 gives 9, then 10.
				int af = ad+4;
				if(af%2 == 1){
					af++;
				}
				byte[] ag = new byte[af];
				// IPv6 pseudo-header: source address at 0, destination at 16, packet length at 32,
				// and 58 (the ICMPv6 next-header value) at 36. The local endpoint address is
				// preferred over localAddress.
				if(useIPv6){
					ae = new byte[40];
					byte[] ah = null;
					if(socket.LocalEndPoint != null){
						IPEndPoint ai = (IPEndPoint)socket.LocalEndPoint;
						ah = ai.Address.GetAddressBytes();
					}else{
						ah = localAddress.GetAddressBytes();
					}
					Array.Copy((byte[])ah, 0, (byte[])ae, 0, ((byte[])ah).Length);
					ah = remoteAddress.GetAddressBytes();
					Array.Copy((byte[])ah, 0, (byte[])ae, 16, ((byte[])ah).Length);
					EncodingHelper.WriteInt32(ag.Length, (byte[])ae, 32);
					EncodingHelper.WriteInt32(58, (byte[])ae, 36);
				}
				ag[0] = this.options.Priority;
				ag[1] = icmpCode;
				// The checksum field must be zero while the checksum is computed, then it is
				// overwritten with the result.
				Array.Copy((byte[])BitConverter.GetBytes((ushort)0), 0, (byte[])ag, 2, 2);
				Array.Copy((byte[])aa, ac, (byte[])ag, 4, ad);
				ushort aj = ComputeChecksum(ag, 0, ag.Length, ae);
				byte[] al = BitConverter.GetBytes(aj);
				Array.Copy((byte[])al, 0, (byte[])ag, 2, 2);
				base.SendData(ag, 0, ag.Length);
			}
		}
		/// <summary>
		/// Requires an open handle and a remote address. The payload is copied into a request
		/// state, and a native reply buffer sized to the maximum message size is allocated. The
		/// buffer is freed on every exit that follows its allocation.
		/// </summary>
		private void SendWithIcmpDll(byte[] aa, int ac, int ad){
			if(remoteAddress == null){
				throw new ConnectionException(102, "The RemoteHost address is invalid.");
			}
			if(icmpHandle == IntPtr.Zero){
				throw new ConnectionException(109, "Control must be Active for this operation.");
			}
			if(ad > this.IsDeliveryMode()){
				throw new ConnectionException(IcmpConnection.MessageTooLongCode, "Message can't be longer than MaxMessageSize.");
			}
			IcmpRequestState ae = new IcmpRequestState();
			ae.Payload = EncodingHelper.SliceBytes(aa, ac, ad);
			ae.IpOptions = default(nsoftware.Sys.Internal.Public.ip_option_information);
			// A non-positive TTL is sent as 255.
			ae.IpOptions.Ttl = ((byte)((GetTimeToLive() > 0 ? GetTimeToLive() : 255)));
			ae.IpOptions.Tos = this.options.Priority;
			ae.IpOptions.Flags = 0;
			ae.IpOptions.OptionsSize = 0;
			ae.IpOptions.OptionsData = IntPtr.Zero;
			if(!absoluteTimeout){
				UpdateTimestamp();
			}
			ae.PayloadSize = this.IsDeliveryMode();
			ae.ReplyBuffer = HopRecord.AllocateNativeBlock(ae.PayloadSize, 320, 291);
			ae.IsComplete = false;
			// With UseThreads on, the echo call runs on the thread pool while this thread
			// repeatedly calls WaitRemaining until IsComplete is set; otherwise it runs inline.
			if(this.options.IsRunning){
				lock(syncObject){
					ThreadPool.QueueUserWorkItem(this.options.Callback, ae);
					while(!ae.IsComplete){
						this.WaitRemaining();
					}
					((SessionBase)this).ThrowPendingErrors();
				}
			}else{
				SendEchoRequest(ae);
			}
			if(ae.Error != null){
				nsoftware.Sys.Internal.Public.NSSystem.FreeHLocal(ref ae.ReplyBuffer);
				throw ae.Error;
			}
			// Replies are consecutive icmp_echo_reply structures; af advances by the structure
			// size for each one.
			long af = ae.ReplyBuffer.ToInt64();
			long ag = Marshal.SizeOf(typeof(nsoftware.Sys.Internal.Public.icmp_echo_reply));
			for(int ah = 0; ah < ae.ReplyCount; ah++){
				nsoftware.Sys.Internal.Public.icmp_echo_reply ai = (icmp_echo_reply)Marshal.PtrToStructure(new IntPtr(af), typeof(icmp_echo_reply));
				int aj = 0;
				// Reply status sets the reported type: unreachable statuses give 3 and TTL-expired
				// statuses give 11, which are the ICMP Destination Unreachable and Time Exceeded
				// types. Any other status reports 0.
				switch(ai.Status){
					case 11002:
					case 11003:
					case 11004:
					case 11005:
					aj = 3;
					break;
					// A timed-out reply frees the buffer and stops without reporting it or any
					// later replies.
					case 11010:
					nsoftware.Sys.Internal.Public.NSSystem.FreeHLocal(ref ae.ReplyBuffer);
					return;
					case 11013:
					case 11014:
					aj = 11;
					break;
				}
				byte[] al = nsoftware.Sys.Internal.Public.NSSystem.PtrToByteArray(ai.Data, ai.DataSize);
				CheckTimeout(((byte[])al).Length);
				// Reported with code 0 and the checksum flag false; the reply address is widened
				// through uint so it is not sign-extended.
				RaiseDataReceived(aj, 0, (byte[])al, false, new IPAddress((long)((uint)ai.Address)).ToString());
				af += ag;
			}
			nsoftware.Sys.Internal.Public.NSSystem.FreeHLocal(ref ae.ReplyBuffer);
		}
		/// <summary>
		/// Runs on the caller's thread or a pool thread and reports back only through the state
		/// object. IsComplete is set in finally, so a waiting caller is always released.
		/// </summary>
		private void SendEchoRequest(object aa){
			IcmpRequestState ac = (IcmpRequestState)aa;
			if(ac == null){
				return;
			}
			ac.IsComplete = false;
			ac.ReplyCount = 0;
			ac.Error = null;
			OperationContext.ResetErrorState(775, 862);
			try{
				lock(syncObject){
					if(GetSigningCertificate2()){
						ac.ReplyCount = nsoftware.Sys.Internal.Public.CICMPDLL.IcmpSendEchoCE(icmpHandle, (int)remoteAddress.Address, ac.Payload, ((short)(ac.Payload).Length), ref ac.IpOptions, ac.ReplyBuffer, ac.PayloadSize, GetMaxBufferSize());
					}else{
						ac.ReplyCount = nsoftware.Sys.Internal.Public.CICMPDLL.IcmpSendEchoNT(icmpHandle, (int)remoteAddress.Address, ac.Payload, ((short)(ac.Payload).Length), ref ac.IpOptions, ac.ReplyBuffer, ac.PayloadSize, GetMaxBufferSize());
					}
				}
			}catch(Exception ai){
				object ab = ai;
				ac.Error = (Exception)ab;
			}finally{
				// ReplyCount was reset to 0 above, so a failed or throwing call lands here. Its
				// error becomes "Timeout." (code 201) when the read error code equals
				// IpReqTimedOut, or a protocol error built from the last system error otherwise.
				if(ac.ReplyCount == 0){
					int ae = StringLiteral.ReadErrorCode(583, 533);
					if(ae == IcmpConnection.IpReqTimedOut){
						ac.Error = new ConnectionException(201, "Timeout.");
					}else{
						ac.Error = new ConnectionException(SessionBase.CodeProtocol, NSSystem.FormatLastError());
					}
				}
				ac.IsComplete = true;
			}
		}
		/// <summary>
		/// The limit is stored as a packet size 20 bytes larger, with messages capped at 65516:
		/// passing 70000 stores 65536.
		/// </summary>
		internal void SetMaxMessageSize(int aa){
			if(aa > 65516){
				aa = 65516;
			}
			SetMaxPacketSize(aa+20);
		}
		/// <summary>
		/// Returns the maximum message size, i.e. the stored packet size minus 20.
		/// </summary>
		internal int IsDeliveryMode(){
			int aa = GetMaxPacketSize()-20;
			return aa;
		}
		/// <summary>
		/// Refreshes the cached TTL from the socket when possible; read errors are ignored and the
		/// cached value is returned.
		/// </summary>
		internal override int GetTimeToLive(){
			int aa = 0;
			if(socket != null){
				try{
					timeToLive = ((int)socket.GetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive));
				}catch{
				}
			}
			aa = timeToLive;
			return aa;
		}
		/// <summary>
		/// A non-positive argument is cached as 255, but the socket option is written with the raw
		/// argument whenever it is non-zero.
		/// </summary>
		internal override void SetTimeToLive(int aa){
			timeToLive = aa > 0 ? aa : 255;
			if(socket != null && aa != 0){
				try{
					socket.SetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.IpTimeToLive, aa);
				}catch(Exception ac){
					object ad = ac;
					object ai = "Could not set TimeToLive [" + EdiHelpers.FormatAsString<object>((Exception)ad, '\u01DD', 411) + "].";
					throw new ConnectionException(SessionBase.CodeProtocol, (string)ai);
				}
			}
		}
		/// <summary>
		/// Same pattern as GetTimeToLive, cached in options.RetryCount.
		/// </summary>
		private int GetMulticastTtl(){
			int aa = 0;
			if(socket != null){
				try{
					this.options.RetryCount = ((int)socket.GetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive));
				}catch{
				}
			}
			aa = this.options.RetryCount;
			return aa;
		}
		/// <summary>
		/// A non-positive argument is cached as 1; the socket is updated only for a non-zero
		/// argument.
		/// </summary>
		private void SetMulticastTtl(int aa){
			this.options.RetryCount = aa > 0 ? aa : 1;
			if(socket != null && aa != 0){
				try{
					socket.SetSocketOption(useIPv6 ? SocketOptionLevel.IPv6 : SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, aa);
				}catch(Exception ad){
					object ac = ad;
					object ae = "Could not set Multicast TimeToLive [" + EdiHelpers.FormatAsString<object>((Exception)ac, '\u0231', 631) + "].";
					throw new ConnectionException(SessionBase.CodeProtocol, (string)ae);
				}
			}
		}
		/// <summary>
		/// Receive-all is applied first; if it throws, the multicast TTL is not set, and the cache
		/// is re-read from the socket.
		/// </summary>
		protected override void ApplySocketOptions(){
			try{
				SetReceiveAll(this.options.IsCancelled);
				SetMulticastTtl(this.options.RetryCount);
			}catch{
				this.options.RetryCount = GetMulticastTtl();
			}
			base.ApplySocketOptions();
		}
		/// <summary>
		/// Setting closing ends the wait in SendData. On IPv6 the data starts at the ICMP header.
		/// On IPv4 a 20-byte IP header is assumed. Type, code, the payload after the 4-byte ICMP
		/// header, and whether the received checksum matches are passed on.
		/// </summary>
		public override void OnDataReceived(byte[] aa, string ac, int ad){
			closing = true;
			if(useIPv6){
				int ae = aa[0];
				int af = aa[1];
				int ag = 4;
				byte[] ah = new byte[aa.Length-ag];
				Array.Copy((byte[])aa, ag, (byte[])ah, 0, ((byte[])ah).Length);
				ushort ai = BitConverter.ToUInt16(aa, 2);
				// Zeroes the received checksum in place so the recomputed value can be compared
				// with the saved one.
				Array.Copy((byte[])BitConverter.GetBytes((ushort)0), 0, (byte[])aa, 2, 2);
				byte[] aj = new byte[40];
				// Sender address fills the source slot and the local address the destination slot,
				// matching the pseudo-header layout used when sending.
				byte[] al = IPAddress.Parse(ac).GetAddressBytes();
				Array.Copy((byte[])al, 0, (byte[])aj, 0, ((byte[])al).Length);
				if(socket.LocalEndPoint != null){
					IPEndPoint an = (IPEndPoint)socket.LocalEndPoint;
					al = an.Address.GetAddressBytes();
				}else{
					al = localAddress.GetAddressBytes();
				}
				Array.Copy((byte[])al, 0, (byte[])aj, 16, ((byte[])al).Length);
				EncodingHelper.WriteInt32(aa.Length, (byte[])aj, 32);
				EncodingHelper.WriteInt32(58, (byte[])aj, 36);
				ushort ao = ComputeChecksum(aa, 0, aa.Length, aj);
				RaiseDataReceived(ae, af, (byte[])ah, ai == ao, ac);
			}else{
				// Messages with no bytes after the IP header are ignored silently; 1 to 7 bytes
				// report error 119 through OnResult.
				int ap = aa.Length-20;
				if(ap > 0){
					if(ap >= 8){
						// The IPv4 ICMP checksum sits at bytes 22–23, right after the 20-byte IP
						// header, type byte and code byte.
						ushort ai = BitConverter.ToUInt16(aa, 22);
						Array.Copy((byte[])BitConverter.GetBytes((ushort)0), 0, (byte[])aa, 22, 2);
						ushort ao = ComputeChecksum(aa, 20, ap, null);
						int ae = aa[20];
						int af = aa[21];
						int ag = 4;
						byte[] ah = new byte[ap-ag];
						Array.Copy((byte[])aa, 20+ag, (byte[])ah, 0, ((byte[])ah).Length);
						RaiseDataReceived(ae, af, (byte[])ah, ai == ao, ac);
					}else{
						ConnectionException aq = new ConnectionException(IcmpConnection.MessageTooShortCode, "Message too short.");
						OnResult(((ConnectionException)aq).ReadErrorCode(), ((ConnectionException)aq).Describe());
					}
				}
			}
		}
		/// <summary>
		/// Packets are dropped when there is no listener or the session already has an error; the
		/// checksum result is passed as 1 or 0.
		/// </summary>
		public virtual void RaiseDataReceived(int aa, int ac, byte[] ad, bool ae, string af){
			if(listener != null && ((SessionBase)this).lastError == null){
				listener.AddPacket(aa, ac, ad, ae ? 1 : 0, af);
			}
		}
		public override void OnResult(int aa, string ac){
			if(listener != null){
				listener.SetStatus(aa, ac);
			}
		}
	}
	/// <summary>
	/// Passed between SendWithIcmpDll and SendEchoRequest; IsComplete is the only completion
	/// signal, and ReplyBuffer is native memory freed by SendWithIcmpDll.
	/// </summary>
	internal sealed class IcmpRequestState{
		public nsoftware.Sys.Internal.Public.ip_option_information IpOptions;
		public bool IsComplete = false;
		public int ReplyCount = 0;
		public byte[] Payload = new byte[0];
		public IntPtr ReplyBuffer = IntPtr.Zero;
		public int PayloadSize = 0;
		public Exception Error = null;
	}
}
