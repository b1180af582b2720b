/*
 * Runs a TCP client connection on a System.Net socket for ConnectionBase. Setters store the host,
 * port and socket options, and each option is pushed to the socket at once if it is connected, or
 * later by ApplySocketOptions. A host name that is not an IP literal is resolved on a thread-pool
 * worker while the setter waits through tx.ApplyRemainingTimeout. OpenSocket queues ConnectWorker,
 * which binds, connects and hands the result to OnConnectComplete; sending then goes either
 * through SendNextChunk with BeginSend and OnSendComplete, or through the synchronous SendBytes
 * loop. Shared state is handled under lock(la), and pool callbacks compare their socket or token
 * with the current one so stale work is dropped; ConnectionWrapper routes the event hooks to an
 * INegotiationSink.
 */
using System;
using System.Net;
using System.Globalization;
using System.Threading;
using System.Net.Sockets;
using System.Collections;

namespace XmlOpsu

{
	#region TCPConnection
	internal class SocketConnection:ConnectionBase, IPropertyBag
	{
		#region Private Fields
		/// <summary>
		/// Marks the pending remote lookup; ResolveRemoteHost writes only when handed this same
		/// object, and SetRemoteHost clears it on exit so a late worker does nothing.
		/// </summary>
		object remoteDnsToken=null;
		IPAddress remoteAddress=null;
		object localDnsToken=null;
		IPAddress localAddress=null;
		string remoteHost="";
		int remotePort=0;
		bool useIPv6=false;
		string localHost="";
		int localPort=0;
		/// <summary>
		/// Set to 65536 only when ProviderInfo.GetMajorVersion() is below 6, otherwise 0; because
		/// sizes of 2048 or less are never applied, 0 leaves the socket's own default in place.
		/// </summary>
		int receiveBufferSize=ProviderInfo.GetMajorVersion()<6 ? 65536 : 0;
		int sendBufferSize=ProviderInfo.GetMajorVersion()<6 ? 65536 : 0;
		/// <summary>
		/// With lingerTime this picks the LingerOption: enabled with time 0 turns lingering off,
		/// enabled with time n lingers n seconds, and disabled lingers 0 seconds, which makes Close
		/// reset the connection and drop unsent data.
		/// </summary>
		bool lingerEnabled=true;
		int lingerTime=0;
		bool debug=false;
		bool keepAlive=false;
		int keepAliveTime=0;
		int keepAliveInterval=0;
		/// <summary>
		/// True while ConnectWorker is binding or connecting; CloseSocket then skips Shutdown on a
		/// socket that is not yet connected.
		/// </summary>
		bool connecting=false;
		/// <summary>
		/// These delegates are built once in the constructor and reused for every BeginSend and
		/// pool work item.
		/// </summary>
		AsyncCallback sendCallback=null;
		WaitCallback remoteDnsCallback=null;
		WaitCallback localDnsCallback=null;
		WaitCallback writableCallback=null;
		WaitCallback connectCallback=null;
		#endregion

		internal SocketConnection(TimedSession session, System.Net.Sockets.Socket socket, object state):base(session, socket, state)
		{
			sendCallback=new AsyncCallback(OnSendComplete);
			localDnsCallback=new WaitCallback(ResolveLocalHost);
			remoteDnsCallback=new WaitCallback(ResolveRemoteHost);
			writableCallback=new WaitCallback(WaitForWritable);
			connectCallback=new WaitCallback(ConnectWorker);
		}

		#region Connection Settings
		public string GetRemoteHost()
		{
			lock(la)
			{
				// With a live socket the real endpoint wins over the stored setting; a failed cast
				// is rethrown as Command.
				if(ty!=null && ty.RemoteEndPoint!=null)
				{
					try
					{
						return ((IPEndPoint)ty.RemoteEndPoint).Address.ToString();
					}
					catch(Exception ex)
					{
						throw new Command(ex);
					}
				}
				else
				{
					return remoteHost;
				}
			}
		}

		public void SetRemoteHost(string value)
		{
			lock(la)
			{
				// Settings are frozen while ty is set; CloseSocket clears ty so they can change
				// again.
				if(ty!=null)
				{
					throw new Command(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				remoteHost=(value!=null ? value : "");
				remoteAddress=null;
				if(remoteHost.Length==0)
				{
					return;
				}
				if(IPAddress.TryParse(remoteHost, out remoteAddress))
				{
					return;
				}
				remoteAddress=null;
				#region Async Remote DNS

					// A fresh token for each lookup lets ResolveRemoteHost ignore a worker left
					// over from an earlier call.
					remoteDnsToken=new object();
					try
					{
						tx.EndSession();
						ThreadPool.QueueUserWorkItem(remoteDnsCallback, remoteDnsToken);
						while(remoteAddress==null)
						{
							tx.ApplyRemainingTimeout();
						}
					}
					finally
					{
						// Clearing the token in finally turns any later resolver call into a
						// no-op, even when the wait throws.
						remoteDnsToken=null;
					}

				#endregion
			}
		}

		public int GetRemotePort()
		{
			lock(la)
			{
				if(ty!=null && ty.RemoteEndPoint!=null)
				{
					try
					{
						return ((IPEndPoint)ty.RemoteEndPoint).Port;
					}
					catch(Exception ex)
					{
						throw new Command(ex);
					}
				}
				else
				{
					return remotePort;
				}
			}
		}

		public string GetLocalHost()
		{
			lock(la)
			{
				if(ty!=null && ty.LocalEndPoint!=null)
				{
					try
					{
						return ((IPEndPoint)ty.LocalEndPoint).Address.ToString();
					}
					catch(Exception ex)
					{
						throw new Command(ex);
					}
				}
				else if(localHost.Length>0)
				{
					return localHost;
				}
				else
				{
					// With no socket and no configured name, the machine's host name is reported.
					return Dns.GetHostName();
				}
			}
		}

		public void SetLocalHost(string value)
		{
			lock(la)
			{
				if(ty!=null)
				{
					throw new Command(1119, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				if(value==null)
				{
					value="";
				}
				localHost=value;
				localAddress=null;
				if(localHost.Length==0)
				{
					return;
				}
				if(IPAddress.TryParse(localHost, out localAddress))
				{
					return;
				}
				#region Async Local DNS

					localDnsToken=new object();
					try
					{
						tx.EndSession();
						ThreadPool.QueueUserWorkItem(localDnsCallback, localDnsToken);
						// Stops once the worker sets localAddress or stores a failure in tx.kt.
						while(localAddress==null && tx.kt==null)
						{
							tx.ApplyRemainingTimeout();
						}
					}
					finally
					{
						localDnsToken=null;
					}

				#endregion
			}
		}

		public int GetLocalPort()
		{
			lock(la)
			{
				if(ty!=null && ty.LocalEndPoint!=null)
				{
					try
					{
						return ((IPEndPoint)ty.LocalEndPoint).Port;
					}
					catch(Exception ex)
					{
						throw new Command(ex);
					}
				}
				else
				{
					return localPort;
				}
			}
		}

		public void SetRemotePort(int value)
		{
			lock(la)
			{
				if(ty!=null)
				{
					throw new Command(100, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
				remotePort=value;
			}
		}

		public void SetLocalPort(int value)
		{
			lock(la)
			{
				if(ty!=null)
				{
					throw new Command(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				localPort=value;
			}
		}

		public void SetUseIPv6(bool value)
		{
			useIPv6=value;
		}

		public bool GetUseIPv6()
		{
			return useIPv6;
		}
		#endregion

		#region Connection Options
			/// <summary>
			/// The value is always stored, but it reaches a connected socket only above 2048 bytes,
			/// and socket errors are swallowed, so the stored value can differ from the one in
			/// effect.
			/// </summary>
			public void SetReceiveBufferSize(int value)
			{
				lock(la)
				{
					if(
						ty!=null && ty.Connected
					)
					{
						try
						{
							if(value>2048)
							{
								ty.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveBuffer, value);
							}
						}
						catch
						{
						}
					}
					receiveBufferSize=value;
				}
			}

			public int GetReceiveBufferSize()
			{
				lock(la)
				{
					return receiveBufferSize;
				}
			}

			public void SetSendBufferSize(int value)
			{
				lock(la)
				{
					if(
						ty!=null && ty.Connected
					)
					{
						try
						{
							if(value>2048)
							{
								ty.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.SendBuffer, value);
							}
						}
						catch
						{
						}
					}
					sendBufferSize=value;
				}
			}

			public int GetSendBufferSize()
			{
				lock(la)
				{
					return sendBufferSize;
				}
			}

			/// <summary>
			/// Has effect only while hy() is true; otherwise the call does nothing and
			/// GetOutOfBandInline reports false.
			/// </summary>
			public void SetOutOfBandInline(bool value)
			{
				lock(la)
				{
					if(hy())
					{
						try
						{
							ty.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.OutOfBandInline, value ? 1 : 0);
						}
						catch(Exception ex)
						{
							throw new Command(202, "Could not set OutOfBand: "+HttpConnection2.GetErrorMessage(ex, 517, 595));
						}
					}
				}
			}

			public bool GetOutOfBandInline()
			{
				lock(la)
				{
					if(hy())
					{
						return (int)ty.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.OutOfBandInline)!=0;
					}
					else
					{
						return false;
					}
				}
			}

			public void SetLingerEnabled(bool value)
			{
				lock(la)
				{
					if(
						ty!=null && ty.Connected
					)
					{
						try
						{
							LingerOption option=null;
							if(value)
							{
								if(lingerTime==0)
								{
									option=new LingerOption(false, 0);
								}
								else
								{
									option=new LingerOption(true, lingerTime);
								}
							}
							else
							{
								option=new LingerOption(true, 0);
							}
							ty.SetSocketOption(SocketOptionLevel.Socket,
								SocketOptionName.Linger, option);
						}
						catch
						{
						}
					}
					lingerEnabled=value;
				}
			}

			public bool GetLingerEnabled()
			{
				lock(la)
				{
					return lingerEnabled;
				}
			}

			/// <summary>
			/// Updates the time, then reapplies the current enabled flag so a connected socket gets
			/// the new LingerOption.
			/// </summary>
			public void SetLingerTime(int value)
			{
				lingerTime=value;
				SetLingerEnabled(lingerEnabled);
			}

			public int GetLingerTime()
			{
				lock(la)
				{
					return lingerTime;
				}
			}

			public void ApplyKeepAlive(bool value)
			{
				lock(la)
				{
					if(
						ty!=null && ty.Connected
					)
					{
						try
						{
							// The KeepAliveValues form is used only when a time or an interval is
							// set; plain on and off go through the KeepAlive option.
							if(value && (keepAliveTime>0 || keepAliveInterval>0))
							{
								// Builds the 12-byte KeepAliveValues block from three unsigned
								// values in order: the on flag, the idle time and the probe
								// interval. Zero settings take defaults, so time 0 with interval
								// 500 gives 7200000 and 500.
								byte[] values=new byte[12];
								KeyCheckedDecryptor.CopyArrayPart(MelmeTro.XmlOps.XPath.ToBytes((uint)(value ? 1 : 0), 83, 97), values, 0, 12, 59);
								KeyCheckedDecryptor.CopyArrayPart(MelmeTro.XmlOps.XPath.ToBytes((uint)(keepAliveTime>0 ? keepAliveTime : 7200000), 1007, 989), values, 4, 10, 61);
								KeyCheckedDecryptor.CopyArrayPart(MelmeTro.XmlOps.XPath.ToBytes((uint)(keepAliveInterval>0 ? keepAliveInterval : 1000), 802, 784), values, 8, 587, 636);
								ty.IOControl(IOControlCode.KeepAliveValues, values, null);
							}
							else
							{
								ty.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value ? 1 : 0);
							}
						}
						catch
						{
						}
					}
					keepAlive=value;
				}
			}

			public bool GetKeepAlive()
			{
				lock(la)
				{
					return keepAlive;
				}
			}

			public void SetKeepAliveTime(int value)
			{
				lock(la)
				{
					keepAliveTime=value;
					// Any positive time or interval turns keep-alive on. Setting both back to 0
					// keeps the earlier keepAlive flag and applies it through the plain option.
					// ApplyKeepAlive takes la again, which Monitor allows because its locks are
					// reentrant.
					ApplyKeepAlive(value>0 || keepAliveInterval>0 || keepAlive);
				}
			}

			public int GetKeepAliveTime()
			{
				lock(la)
				{
					return keepAliveTime;
				}
			}

			public void SetKeepAliveInterval(int value)
			{
				lock(la)
				{
					keepAliveInterval=value;
					ApplyKeepAlive(keepAliveTime>0 || value>0 || keepAlive);
				}
			}

			public int GetKeepAliveInterval()
			{
				lock(la)
				{
					return keepAliveInterval;
				}
			}

			public void SetDebug(bool value)
			{
				lock(la)
				{
					if(
						ty!=null && ty.Connected
					)
					{
						try
						{
							ty.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, value);
						}
						catch
						{
						}
					}
					debug=value;
				}
			}

			public bool GetDebug()
			{
				lock(la)
				{
					return debug;
				}
			}

			public void SetNoDelay(bool value)
			{
				lock(la)
				{
					if(hy())
					{
						ty.Blocking=value;
					}
					ub=value;
				}
			}

			public bool GetNoDelay()
			{
				lock(la)
				{
					if(ty!=null)
					{
						return ty.Blocking;
					}
					return ub;
				}
			}

			public bool HasPendingSend()
			{
				return hb();
			}
		#endregion

		#region Threaded receive/send
			/// <summary>
			/// Allows one send at a time: it returns while uj is false, and clears uj before
			/// starting a chunk of hU() bytes.
			/// </summary>
			public override void SendNextChunk()
			{
				if(uj==false)
				{
					return;
				}
				int length=hU();
				if(length>0)
				{
					uj=false;
					byte[] buffer=ue;
					int offset=uh;
					// When vg is present and vg.hS() is true, vg.f handles the bytes
					// synchronously, the offset moves on by the count written, and Pj() continues;
					// otherwise the whole vh buffer is sent in place of the raw chunk.
					if(vg!=null)
					{
						if(vg.hS())
						{
							int written=vg.f(buffer, offset, length);
							tx.Record(1, buffer, offset, written);
							uh=A(uh, written);
							uj=true;
							Pj();
							return;
						}
						else
						{
							buffer=vh;
							offset=0;
							length=vh.Length;
						}
					}
					try
					{
						// Passing ty as the state lets OnSendComplete discard completions from a
						// socket that has since been replaced.
						ty.BeginSend(buffer, offset, length, SocketFlags.None, sendCallback, ty);
					}
					catch(Exception ex)
					{
						ReportError(new Command(ex));
						try
						{
							// After a failed BeginSend, uo is flagged if un is set and data is
							// still pending; otherwise b(false, false) runs. Errors here are
							// dropped because the first one was already reported.
							if(un && HasPendingSend())
							{
								uo=true;
							}
							else
							{
								b(false, false);
							}
						}
						catch{}
					}
				}
			}

			/// <summary>
			/// Sends data synchronously as out-of-band bytes; null or empty data, or hy() false,
			/// make the call a no-op.
			/// </summary>
			public void SendUrgentData(byte[] data)
			{
				if(
					data!=null && 
						data.Length>0 &&
						hy()
				)
				{
					try
					{
						ty.Send(data, 0, data.Length, SocketFlags.OutOfBand);
					}
					catch(Exception ex)
					{
						throw new Command(0, "Error sending TCP urgent data: "+HttpConnection2.GetErrorMessage(ex, 1006, 952));
					}
				}
			}

			/// <summary>
			/// With blocking set, this loops until all length bytes are sent; without it, it
			/// returns after one Send, and uc holds the count sent. uk and ul mark the thread
			/// inside this call so CloseSocket can wait for it.
			/// </summary>
			public override void SendBytes(byte[] buffer, int offset, int length, int mode, bool blocking)
			{
				uc=0;
				try
				{
					uk=true;
					ul=NetworkHelpers.GetCurrentThread();
					// The captured socket lets each pass detect that ty was closed or replaced in
					// the meantime, which fails with error 1117.
					Socket socket=ty;
					while(length>0)
					{
						lock(la)
						{
							// Polls for writability in 1000-microsecond steps, calling
							// ApplyRemainingTimeout between polls; a stored um error or a changed
							// socket ends the wait.
							while(um==null && blocking && ty!=null && (object)socket==(object)ty)
							{
								if(!ty.Poll(1000, SelectMode.SelectWrite))
								{
									tx.ApplyRemainingTimeout();
									continue;
								}
								break;
							}
							// An error left by the connect or send workers is thrown here, on the
							// sending thread.
							if(um!=null)
							{
								throw um;
							}
							hc();
							if(!((object)socket==(object)ty && ty!=null))
							{
								throw new Command(1117, "Action impossible while not connected.");
							}
						}
						try
						{
							int sent=ty.Send(buffer, offset, length, SocketFlags.None);
							tx.RestartTimer(sent);
							if(mode!=1)
							{
								// Unless mode is 1, HandleSent gets only the bytes that went out.
								// That is a copy of sent bytes from offset when sent is below the
								// buffer length, and otherwise the buffer itself.
								byte[] data=(sent<buffer.Length ? CertificateEncoder.l(buffer, offset, sent) : buffer);
								HandleSent(sent, data);
							}
							uc+=sent;
							offset+=sent;
							length-=sent;
							lock(la)
							{
								va=SystemHelpers2.UnixTimeMillis();
								ux+=sent;
							}
							if(!blocking)
							{
								break;
							}
						}
						catch(Exception ex)
						{
							// WouldBlock is the only failure the loop recovers from. Any other
							// error closes a still-connected socket, is reported through
							// HandleFatalError and is rethrown.
							if(!(ex is SocketException) || ((SocketException)ex).SocketErrorCode!=SocketError.WouldBlock)
							{
								Command error=new Command(ex);
								lock(la)
								{
									uk=false;
									if(ty!=null && ty.Connected)
									{
										CloseSocket();
										HandleFatalError(error);
									}
								}
								throw error;
							}
							lock(la)
							{
								// WaitForWritable polls on a pool thread. A non-blocking caller
								// throws 135 at once, while a blocking caller waits for ua and
								// then resets it for the next pass.
								AsyncSendState state=new AsyncSendState(ty, blocking);
								ThreadPool.QueueUserWorkItem(writableCallback, state);
								if(!blocking)
								{
									throw new Command(135, "Operation would block.");
								}
								while(ua==false)
								{
									try
									{
										tx.ApplyRemainingTimeout();
									}
									catch(Exception timeout)
									{
										// On timeout the worker learns the caller has left, so it
										// calls HandleDisconnect once the socket becomes writable.
										state.isBlocking=false;
										throw timeout;
									}
								}
								ua=false;
							}
						}
					}
					ua=true;
				}
				finally
				{
					uk=false;
					ul=null;
				}
			}
		#endregion

		protected override void OpenSocket()
		{
			// Clears tx.kt and the uf, ug, uh and ui counters so nothing from a previous
			// connection carries over.
			tx.kt=null;
			uf=ug=uh=0;
			ui=0;
			if(remoteAddress==null)
			{
				throw new Command(102, "The RemoteHost address is invalid.");
			}
			if(localAddress==null)
			{
				// When no local host was given or the lookup failed, the socket binds to the
				// wildcard address of the remote address's family.
				localAddress=remoteAddress.AddressFamily==AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any;
			}
			// A socket already held in tz is used once and then cleared; if it is already
			// connected, it skips the worker and goes straight to OnConnectComplete.
			if(tz!=null)
			{
				ty=tz;
				tz=null;
			}
			else
			{
				ty=new Socket(remoteAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
			}
			if(!ty.Connected)
			{
				ThreadPool.QueueUserWorkItem(connectCallback, ty);
			}
			else
			{
				OnConnectComplete(ty);
			}
		}

		/// <summary>
		/// Runs on a pool thread and returns at once if ty was replaced after the item was queued.
		/// Bind and connect failures are stored in um instead of thrown, so that OnConnectComplete
		/// reports them.
		/// </summary>
		void ConnectWorker(object socket)
		{
			lock(la)
			{
				if(socket!=(object)ty)
				{
					return;
				}
				connecting=true;
			}
			try
			{
				if(!ty.Connected)
				{
					// With no LocalPort and we() true, ports from 512 + (now % 300) up to 999 are
					// tried in turn. For example, now % 300 = 250 starts at 762 and allows 238
					// tries; if none binds, um gets error 5001.
					if(localPort==0 && we())
					{
						bool bound=false;
						int port=512+(int)(SystemHelpers2.UnixTimeMillis()%300L);
						while(bound==false && port<1000)
						{
							try
							{
								ty.Bind(new IPEndPoint(localAddress, port));
								bound=true;
							}
							catch(SocketException)
							{
								tx.RestartTimer(0);
							}
							port++;
						}
						if(!bound)
						{
							um=new Command(5001, "All addresses are in use at this moment.");
						}
					}
					else
					{
						try
						{
							// A LocalPort of 0 here lets the operating system choose the port.
							ty.Bind(new IPEndPoint(localAddress, localPort));
						}
						catch(Exception ex)
						{
							um=new Command(ex, 5001, "Could not bind to LocalPort.");
						}
					}
					if(um==null)
					{
						try
						{
							ty.Connect(new IPEndPoint(remoteAddress, remotePort));
						}
						catch(Exception ex)
						{
							um=new Command(ex, 700, "Connection failed: "+HttpConnection2.GetErrorMessage(ex, 122, 44));
						}
					}
				}
				OnConnectComplete(ty);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Pushes the stored settings onto a newly connected socket. When the socket rejects a
		/// setting, the field is refreshed from the socket's current value so the getters report
		/// what is in effect; linger failures are ignored.
		/// </summary>
		void ApplySocketOptions()
		{
			ty.Blocking=ub;
			try
			{
				ty.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, debug ? 1 : 0);
			}
			catch
			{
				try
				{
					debug=(int)ty.GetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug)==1;
				}
				catch
				{
				}
			}
			try
			{
				ty.SetSocketOption(SocketOptionLevel.Socket,SocketOptionName.KeepAlive, keepAlive ? 1 : 0);
			}
			catch
			{
				try
				{
					keepAlive=(int)ty.GetSocketOption(SocketOptionLevel.Socket,SocketOptionName.KeepAlive)==1;
				}
				catch
				{
				}
			}
			try
			{
				if(receiveBufferSize>2048)
				{
					ty.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, receiveBufferSize);
				}
			}
			catch
			{
				try
				{
					receiveBufferSize=(int)ty.GetSocketOption(SocketOptionLevel.Socket,SocketOptionName.ReceiveBuffer);
				}
				catch
				{
				}
			}
			try
			{
				if(sendBufferSize>2048)
				{
					ty.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, sendBufferSize);
				}
			}
			catch
			{
				try
				{
					sendBufferSize=(int)ty.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer);
				}
				catch
				{
				}
			}
			LingerOption option=null;
			try
			{
				if(lingerEnabled)
				{
					if(lingerTime==0)
					{
						option=new LingerOption(false, 0);
					}
					else
					{
						option=new LingerOption(true, lingerTime);
					}
				}
				else
				{
					option=new LingerOption(true, 0);
				}
				ty.SetSocketOption(SocketOptionLevel.Socket,	
					SocketOptionName.Linger, option);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Shuts down receiving first. If another thread is inside SendBytes (uk set, ul not the
		/// current thread) and ui is neither 0 nor 2, it waits before shutting down sending.
		/// Failures go to ReportError and are not thrown, and ty is cleared so settings can change
		/// again.
		/// </summary>
		protected override void CloseSocket()
		{
			uj=ud=false;
			if(ty!=null)
			{
				// A socket that is still connecting is closed without Shutdown.
				if(!connecting || ty.Connected)
				{
					try
					{
						ty.Shutdown(SocketShutdown.Receive);
					}
					catch(Exception ex)
					{
						ReportError(new Command(ex));
					}
					while(NetworkHelpers.GetCurrentThread()!=ul && uk && ui!=0 && ui!=2)
					{
						tx.ApplyRemainingTimeout();
					}
					try
					{
						ty.Shutdown(SocketShutdown.Send);
					}
					catch(Exception ex)
					{
						ReportError(new Command(ex));
					}
				}
				try
				{
					ty.Close();
				}
				catch(Exception ex)
				{
					ReportError(new Command(ex));
				}
				ty=null;
			}
			uf=ug=uh=0;
			ui=0;
		}

		#region DNS
		/// <summary>
		/// Pool worker for SetLocalHost; it acts only while its token is still current.
		/// </summary>
		void ResolveLocalHost(object token)
		{
			lock(la)
			{
				if(token!=localDnsToken)
				{
					return;
				}
				try
				{
					IPHostEntry entry=StringTokenizer.ResolveHost(localHost, 779, 866);
					// Takes the first address, then prefers the first one whose family matches
					// useIPv6. For [IPv6 a, IPv4 b] with useIPv6 false it picks b, and with no
					// match it keeps a. An empty list throws here and the error goes to tx.kt.
					localAddress=entry.AddressList[0];
					for(int i=0;i<entry.AddressList.Length;i++)
					{
						if(entry.AddressList[i].AddressFamily==(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							localAddress=entry.AddressList[i];
							break;
						}
					}
				}
				catch(Exception ex)
				{
					tx.kt=new Command(ex);
				}
				localDnsToken=null;
				NetworkHelpers.ReleaseObject(la);
			}
		}

		void ResolveRemoteHost(object token)
		{
			lock(la)
			{
				if(token!=remoteDnsToken)
				{
					return;
				}
				try
				{
					IPHostEntry entry=StringTokenizer.ResolveHost(remoteHost, 255, 150);
					remoteAddress=entry.AddressList[0];
					for(int i=0;i<entry.AddressList.Length;i++)
					{
						if(entry.AddressList[i].AddressFamily==(useIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork))
						{
							remoteAddress=entry.AddressList[i];
							break;
						}
					}
				}
				catch(Exception ex)
				{
					// A failed lookup is stored in tx.kt and remoteAddress stays null.
					tx.kt=new Command(ex);
				}
				NetworkHelpers.ReleaseObject(la);
			}
		}
		#endregion

		/// <summary>
		/// BeginSend completion, run on a pool thread; it first sets culture values taken from tx
		/// and ignores any failure in doing so.
		/// </summary>
		void OnSendComplete(IAsyncResult result)
		{
			lock(la)
			{
				try
				{
					if(!CertificateEncoder.Mh(tx.GetThreadUiCulture()))
					{
						MessageResources.P(279, 372).CurrentUICulture=new CultureInfo(tx.GetThreadUiCulture());
					}
					if(!CertificateEncoder.Mh(tx.GetThreadCulture()))
					{
						MessageResources.P(567, 596).CurrentCulture=new CultureInfo(tx.GetThreadCulture());
					}
				}
				catch
				{
				}
				// A completion from a replaced socket is ignored.
				if(result.AsyncState!=(object)ty)
				{
					return;
				}
				int sent=0;
				try
				{
					sent=ExtendedCertificatesSet.EndSocketReceive(ty, result, 325, 370);
				}
				catch(Exception ex)
				{
					// When Pd() is true, a reset or aborted connection with no SendBytes call
					// running (uk false) is not treated as an error; other failures go to um.
					// base.PR then runs with the count, which is 0 after a failure.
					if(Pd())
					{
						if(ex is SocketException)
						{
							switch(((SocketException)ex).SocketErrorCode)
							{
								case SocketError.NetworkReset:
								case SocketError.ConnectionAborted:
								case SocketError.ConnectionReset:
									if(!uk)
									{
										ex=null;
									}
									break;
							}
						}
					}
					if(ex!=null)
					{
						um=new Command(ex);
					}
				}
				base.PR(sent);
			}
		}

		/// <summary>
		/// Pool worker queued by SendBytes on WouldBlock. It polls under la until the socket is
		/// writable and then sets ua, calling NetworkHelpers.WriteValue between polls and, for a
		/// caller no longer blocking, tx.WaitWithTimeout(1). It returns without signalling if ty is
		/// gone or replaced.
		/// </summary>
		void WaitForWritable(object state)
		{
			AsyncSendState sendState=(AsyncSendState)state;
			object socket=sendState.BoundSocket;
			lock(la)
			{
				while(ua==false)
				{
					if(
						ty!=null && socket==(object)ty
					)
					{
						try
						{
							ua=ty.Poll(1000, SelectMode.SelectWrite);
							NetworkHelpers.WriteValue(la, 10);
							if(!sendState.isBlocking)
							{
								tx.WaitWithTimeout(1);
							}
						}
						catch(Exception)
						{
						}
					}
					else
					{
						return;
					}
				}
				if(socket!=(object)ty)
				{
					return;
				}
				ua=true;
				if(!sendState.isBlocking)
				{
					HandleDisconnect();
				}
				NetworkHelpers.ReleaseObject(la);
			}
		}

		/// <summary>
		/// Clears connecting. On success it applies the stored options, sets ui to 1 and sets ua
		/// and uj so sending can start, then calls hV(); Pj() runs only if socket is still ty. On
		/// failure hQ() runs, and um, which may be null, goes to base.Pe and is cleared; exceptions
		/// are swallowed.
		/// </summary>
		void OnConnectComplete(object socket)
		{
			try
			{
				lock(la)
				{
					connecting=false;
					if(
						ty!=null && ty.Connected
					)
					{
						ApplySocketOptions();
						ui=1;
						ua=uj=true;
						hV();
						if(socket!=(object)ty)
						{
							return;
						}
						Pj();
					}
					else
					{
						hQ();
						base.Pe(um);
						um=null;
					}
					NetworkHelpers.ReleaseObject(la);
				}
			}
			catch{}
		}

		/// <summary>
		/// Joins the four strings in order.
		/// </summary>
		internal static string ConcatFour(string first, string second, string third, string fourth, 
			int keyA, int keyB)
		{
			return first + second + third + fourth;
		}

		#region Internal Classes
			/// <summary>
			/// Carries to WaitForWritable the socket to watch and whether a caller is still
			/// blocked; SendBytes clears isBlocking on timeout.
			/// </summary>
			private sealed class AsyncSendState
			{
				public object BoundSocket=null;
				public bool isBlocking=false;
				public AsyncSendState(object socket, bool blocking)
				{
					BoundSocket=socket;
					isBlocking=blocking;
				}
			}
		#endregion
	}
	#endregion

#region Server
	/// <summary>
	/// Routes each event hook to the INegotiationSink given at construction, which is also passed
	/// to the base constructor.
	/// </summary>
	internal sealed class ConnectionWrapper:SocketConnection
	{
		INegotiationSink sink;
		public ConnectionWrapper(INegotiationSink sink, System.Net.Sockets.Socket socket, object state):base(sink, socket, state)
		{
			this.sink=sink;
		}

		public override void HandleError(Command error)
		{
			sink.Pf(error);
		}

		public override void HandleFatalError(Command error)
		{
			sink.PI(error);
		}

		public override void HandleReceived(byte[] data, bool urgent)
		{
			sink.I(data, urgent);
		}

		public override void ReportError(Command error)
		{
			sink.PO(error);
		}

		public override void HandleDisconnect()
		{
			sink.hA();
		}

		public override void HandleSent(int count, byte[] data)
		{
			sink.d(count, data);
		}

		/// <summary>
		/// Replaces the entry at index; ArrayList throws ArgumentOutOfRangeException when index
		/// lies outside the list.
		/// </summary>
		internal static void StoreListItem(ArrayList list, int index, object item, int keyA, int keyB)
		{
			list[index]=item;
		}
	}
#endregion
}
