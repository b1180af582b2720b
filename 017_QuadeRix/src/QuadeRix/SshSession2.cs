using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;

namespace QuadeRix
{
	/// <summary>
	/// The SFTP client behind SftpConnection and SftpConnection2: SFTP protocol version 3 spoken on
	/// the "sftp" subsystem of a "session" channel of this SSH session. Each request waits for its
	/// reply. Events go to the owner's IParameterSink: DirList (OnTransferProgress), StartTransfer
	/// (OnCodeReceived), Transfer (OnPacketReceived), EndTransfer (OnDataReceived) and Error
	/// (OnAuthPrompt).
	/// </summary>
	internal class SshSession2 : SshClientSession
	{
		private const int Open = 3, Close = 4, Read = 5, Write = 6, Fstat = 8, Setstat = 9, Opendir = 11, Readdir = 12, Remove = 13, Mkdir = 14, Rmdir = 15, Realpath = 16, Stat = 17, Rename = 18;
		private const int Status = 101, Handle = 102, Data = 103, Name = 104, Attrs = 105;
		private const int BlockSize = 32768;

		private IParameterSink sink;
		private SshChannel sftp;
		private ByteBuffer5 input = new ByteBuffer5();
		private int requestId;
		private bool busy;
		private string localFile = "", remoteFile = "", remotePath = "";
		private bool overwrite;
		private long startByte;
		private Stream downloadStream, uploadStream;
		private ArrayList queue = new ArrayList();
		private ArrayList dirList = new ArrayList();
		private Attributes attributes = new Attributes();

		public SshSession2(object owner, object context) : base(owner, context)
		{
			sink = owner as IParameterSink;
		}

		public bool IsIdle() { return !busy; }
		public new string GetChannels() { return localFile; }
		public void SetLocalFile(string value) { localFile = value ?? ""; }
		public new bool GetOverwrite() { return overwrite; }
		public void SetOverwrite(bool value) { overwrite = value; }
		public string GetRemoteFile() { return remoteFile; }
		public new void StringToString(string value) { remoteFile = value ?? ""; attributes = new Attributes(); }
		public void SetRemoteFile(string value) { StringToString(value); }
		public string GetRemotePath() { return remotePath; }
		public long GetStartByte() { return startByte; }
		public void SetStartByte(long value) { startByte = value; }
		public new ArrayList GetAttachments() { return dirList; }
		public void SetUploadStream(Stream value) { uploadStream = value; }
		public void SetDownloadStream(Stream value) { downloadStream = value; }
		public void AddToQueue(string local, string remote) { queue.Add(new string[] { local, remote }); }
		public void ClearQueue() { queue.Clear(); }

		// The names SftpConnection2 calls the SSH settings by; b(string) sets SSHHost for both wrappers.
		public new int D() { return GetHostKey(); }
		public void G(bool value) { OpenConnection(value); }
		public new void w(CertificateRecord value) { SetHostKey2(value); }
		public CertificateRecord q() { return GetSigningCertificate(); }
		public void b(int value) { SetAuthMode(value); }
		public new void b(string host) { GetConfigValue(host); }
		public string k() { return GenerateKeyParameters(); }
		public void y(string value) { SetCulture(value); }
		public void y(string host, int port) { Connect(host, port); }

		/// <summary>RemotePath: a new path is taken relative to the current one; once the SFTP session runs the server resolves it.</summary>
		public void SetRemotePath(string value)
		{
			value = value ?? "";
			remotePath = value.Length == 0 ? "" : sftp != null && IsSessionConnected() ? RealPath(Full(value)) : Full(value);
		}

		/// <summary>FileAttributes of RemoteFile, read from the server (STAT) the first time they are asked for.</summary>
		public Attributes GetFileAttributes()
		{
			if (!attributes.loaded && remoteFile.Length > 0 && IsSessionConnected())
			{
				PacketBuffer2 request = Packet(Stat);
				request.WriteEncodedString(Full(remoteFile), "UTF-8");
				attributes.Read(Expect(Call(request), Attrs));
				attributes.loaded = true;
			}
			return attributes;
		}

		/// <summary>FileExists: whether RemoteFile is on the server.</summary>
		public bool FileExists()
		{
			PacketBuffer2 request = Packet(Stat);
			request.WriteEncodedString(Full(remoteFile), "UTF-8");
			PacketBuffer2 reply = Call(request);
			// A status reply of 2 (no such file) is the only answer that means no.
			if (reply.GetByte(0) == Status && reply.GetLength() >= 9 && reply.ReadIntAt(5) == 2)
			{
				return false;
			}
			Expect(reply, Attrs);
			return true;
		}

		public void fj() { Download(); }
		public void Download() { Run(true, false); }
		public void fy() { Run(false, false); }
		public void fK() { Run(false, true); }
		public void fh() { ListDirectory(); }
		public void xY(string name) { MakeDirectory(name); }
		public void MakeDirectory(string name) { PathRequest(Mkdir, name, true); }
		public void RemoveDirectory(string name) { PathRequest(Rmdir, name, false); }
		public void DeleteFile(string name) { PathRequest(Remove, name, false); }

		/// <summary>RenameFile: renames RemoteFile to the new name.</summary>
		public void RenameFile(string newName)
		{
			PacketBuffer2 request = Packet(Rename);
			request.WriteEncodedString(Full(remoteFile), "UTF-8");
			request.WriteEncodedString(Full(newName), "UTF-8");
			Expect(Call(request), Status);
			attributes = new Attributes();
		}

		/// <summary>UpdateFileAttributes: sends the attributes changed through FileAttributes (SETSTAT on RemoteFile).</summary>
		public void UpdateFileAttributes()
		{
			PacketBuffer2 request = Packet(Setstat);
			request.WriteEncodedString(Full(remoteFile), "UTF-8");
			attributes.Write(request);
			Expect(Call(request), Status);
			attributes = new Attributes();
		}

		/// <summary>
		/// Lists RemotePath (or the folder part of RemoteFile), keeping the entries whose name
		/// matches the mask in RemoteFile (* and ?; empty lists all).
		/// </summary>
		public void ListDirectory()
		{
			string folder = Full(""), mask = remoteFile;
			int slash = mask.LastIndexOf('/');
			if (slash >= 0)
			{
				folder = Full(slash == 0 ? "/" : mask.Substring(0, slash));
				mask = mask.Substring(slash + 1);
			}
			Regex match = new Regex("^" + Regex.Escape(mask.Length == 0 ? "*" : mask).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.Singleline);
			dirList.Clear();
			PacketBuffer2 request = Packet(Opendir);
			request.WriteEncodedString(folder, "UTF-8");
			byte[] handle = Expect(Call(request), Handle).ReadFrame();
			try
			{
				while (true)
				{
					request = Packet(Readdir);
					request.WriteFrame(handle);
					PacketBuffer2 reply = Expect(Call(request), Name);
					if (reply == null)
					{
						break;
					}
					for (int count = reply.ReadInt32(); count > 0; count--)
					{
						string fileName = reply.ReadDecodedString("UTF-8"), entry = reply.ReadDecodedString("UTF-8");
						Attributes found = new Attributes();
						found.Read(reply);
						if (!match.IsMatch(fileName))
						{
							continue;
						}
						bool isDir = found.IsDirectory() || (found.flags & 4) == 0 && entry.StartsWith("d");
						string time = new DateTimeHelper(found.modified).FormatTimestamp("MM/dd/yyyy HH:mm:ss");
						dirList.Add(new TransferRecord(entry, fileName, isDir, found.size, time));
						if (sink != null)
						{
							sink.OnTransferProgress(entry, fileName, isDir, found.size, time);
						}
					}
				}
			}
			finally
			{
				CloseHandle(handle);
			}
		}

		/// <summary>Downloads or uploads (appends) LocalFile/RemoteFile, or each queued pair; a queued pair that fails fires Error and the rest go on.</summary>
		private void Run(bool download, bool append)
		{
			if (busy)
			{
				throw new ConnectionException(143, "Busy performing current action.");
			}
			busy = true;
			try
			{
				if (queue.Count == 0)
				{
					Transfer(download, append, localFile, remoteFile);
					return;
				}
				foreach (string[] pair in queue.ToArray())
				{
					try
					{
						Transfer(download, append, pair[0], pair[1]);
					}
					catch (ConnectionException ex)
					{
						if (sink != null)
						{
							sink.OnAuthPrompt(ex.ReadErrorCode(), ex.Describe(), pair[0], pair[1]);
						}
					}
				}
				queue.Clear();
			}
			finally
			{
				busy = false;
				attributes = new Attributes();
			}
		}

		private void Transfer(bool download, bool append, string local, string remote)
		{
			int direction = download ? 1 : 0;
			Stream stream = download ? downloadStream : uploadStream;
			bool ownStream = stream == null;
			long offset = append ? 0L : startByte;
			try
			{
				if (ownStream && (local == null || local.Length == 0))
				{
					throw new ConnectionException(1101, "LocalFile is not set.");
				}
				if (ownStream && download)
				{
					if (offset == 0 && !overwrite && File.Exists(local))
					{
						throw new ConnectionException(1102, "Local file " + local + " exists and Overwrite is false.");
					}
					stream = new FileStream(local, offset > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
					stream.SetLength(offset);
					stream.Seek(offset, SeekOrigin.Begin);
				}
				else if (ownStream)
				{
					stream = new FileStream(local, FileMode.Open, FileAccess.Read);
				}
				if (!download && offset > 0)
				{
					stream.Seek(offset, SeekOrigin.Begin);
				}
				// READ 1, WRITE 2, APPEND 4, CREAT 8, TRUNC 16, EXCL 32.
				int flags = download ? 1 : append ? 2 | 8 | 4 : offset > 0 ? 2 | 8 : overwrite ? 2 | 8 | 16 : 2 | 8 | 32;
				PacketBuffer2 request = Packet(Open);
				request.WriteEncodedString(Full(remote), "UTF-8");
				request.WriteInt32(flags);
				request.WriteInt32(0);
				byte[] handle = Expect(Call(request), Handle).ReadFrame();
				try
				{
					long total = download ? FileSize(handle) : stream.CanSeek ? stream.Length : -1L;
					if (append)
					{
						offset = FileSize(handle);
						total = total < 0 ? -1L : total + offset;
					}
					if (sink != null)
					{
						sink.OnCodeReceived(direction, local, remote);
					}
					byte[] block = new byte[BlockSize];
					while (true)
					{
						int count;
						if (download)
						{
							request = Packet(Read);
							request.WriteFrame(handle);
							request.WriteInt64(offset);
							request.WriteInt32(BlockSize);
							PacketBuffer2 reply = Expect(Call(request), Data);
							if (reply == null)
							{
								break;
							}
							block = reply.ReadFrame();
							count = block.Length;
							stream.Write(block, 0, count);
						}
						else
						{
							count = stream.Read(block, 0, BlockSize);
							if (count <= 0)
							{
								break;
							}
							request = Packet(Write);
							request.WriteFrame(handle);
							request.WriteInt64(offset);
							request.WriteLengthPrefixed(block, 0, count);
							Expect(Call(request), Status);
						}
						offset += count;
						bool[] cancel = new bool[1];
						if (sink != null)
						{
							sink.OnPacketReceived(direction, local, remote, offset, total > 0 ? (int)(offset * 100 / total) : -1, EncodingHelper.SliceBytes(block, 0, count), cancel);
						}
						if (cancel[0])
						{
							throw new ConnectionException(301, "Transfer canceled.");
						}
					}
				}
				finally
				{
					CloseHandle(handle);
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, 304, "Cannot access LocalFile " + local + ": " + ex.Message);
			}
			finally
			{
				if (ownStream && stream != null)
				{
					stream.Close();
				}
				if (download) downloadStream = null; else uploadStream = null;
			}
			if (sink != null)
			{
				sink.OnDataReceived(direction, local, remote);
			}
		}

		private long FileSize(byte[] handle)
		{
			PacketBuffer2 request = Packet(Fstat);
			request.WriteFrame(handle);
			Attributes found = new Attributes();
			found.Read(Expect(Call(request), Attrs));
			return (found.flags & 1) != 0 ? found.size : -1L;
		}

		private void CloseHandle(byte[] handle)
		{
			PacketBuffer2 request = Packet(Close);
			request.WriteFrame(handle);
			Expect(Call(request), Status);
		}

		/// <summary>A request that names one path and gets a status back; MKDIR also sends empty attributes.</summary>
		private void PathRequest(int type, string name, bool withAttributes)
		{
			PacketBuffer2 request = Packet(type);
			request.WriteEncodedString(Full(name), "UTF-8");
			if (withAttributes)
			{
				request.WriteInt32(0);
			}
			Expect(Call(request), Status);
		}

		private string RealPath(string path)
		{
			PacketBuffer2 request = Packet(Realpath);
			request.WriteEncodedString(path, "UTF-8");
			PacketBuffer2 reply = Expect(Call(request), Name);
			reply.ReadInt32();
			return reply.ReadDecodedString("UTF-8");
		}

		/// <summary>A name relative to RemotePath; with no RemotePath the server takes it from the login folder.</summary>
		private string Full(string name)
		{
			if (name == null || name.Length == 0)
			{
				return remotePath.Length > 0 ? remotePath : ".";
			}
			if (name.StartsWith("/") || remotePath.Length == 0)
			{
				return name;
			}
			return remotePath.TrimEnd('/') + "/" + name;
		}

		private PacketBuffer2 Packet(int type)
		{
			PacketBuffer2 packet = new PacketBuffer2();
			packet.WriteByte(type);
			packet.WriteInt32(++requestId);
			return packet;
		}

		/// <summary>
		/// Reads the reply's type and id and returns it when it has the wanted type. A status
		/// reply is OK when a status was wanted, gives null for end of file or directory, and
		/// throws otherwise.
		/// </summary>
		private PacketBuffer2 Expect(PacketBuffer2 reply, int type)
		{
			int got = reply.ReadByte();
			if (reply.ReadInt32() != requestId)
			{
				throw new ConnectionException(1103, "SFTP reply does not answer the request sent.");
			}
			if (got == type && type != Status)
			{
				return reply;
			}
			if (got != Status)
			{
				throw new ConnectionException(1103, "Unexpected SFTP reply " + got + ".");
			}
			int code = reply.ReadInt32();
			if (code == 0 && type == Status || code == 1 && type != Status)
			{
				return code == 0 ? reply : null;
			}
			string message = reply.GetRemaining() >= 4 ? reply.ReadDecodedString("UTF-8") : "";
			throw new ConnectionException(1104, "SFTP server error " + code + (message.Length > 0 ? ": " + message : "."));
		}

		/// <summary>Sends one SFTP packet (starting the SFTP session first if needed) and waits for the reply.</summary>
		private PacketBuffer2 Call(PacketBuffer2 request)
		{
			Start();
			Send(request);
			return Receive();
		}

		private void Send(PacketBuffer2 body)
		{
			PacketBuffer2 frame = new PacketBuffer2();
			frame.WriteFrame(body.ToArray());
			byte[] data = frame.ToArray();
			SendChannelData(sftp, data, 0, data.Length);
		}

		private PacketBuffer2 Receive()
		{
			lock (syncObject)
			{
				while (true)
				{
					if (input.Length() >= 4)
					{
						int length = new PacketBuffer2(input.GetRange(0, 4)).ReadInt32();
						if (input.Length() >= 4 + length)
						{
							byte[] body = input.GetRange(4, 4 + length);
							input.RemoveRange(0, 4 + length);
							return new PacketBuffer2(body);
						}
					}
					if (sftp == null || !IsSessionConnected())
					{
						throw new ConnectionException(1001, "The server closed the SFTP session.");
					}
					WaitRemaining();
				}
			}
		}

		/// <summary>Connects if needed, then opens the "sftp" subsystem and agrees on version 3 (INIT, VERSION).</summary>
		private void Start()
		{
			if (!IsSessionConnected())
			{
				OpenConnection(true);
			}
			if (sftp != null && channels[sftp.GetIdString()] == sftp)
			{
				return;
			}
			input = new ByteBuffer5();
			sftp = CreateChannel("session");
			StartChannelService(sftp, "subsystem", "sftp");
			PacketBuffer2 init = new PacketBuffer2();
			init.WriteByte(1);
			init.WriteInt32(3);
			Send(init);
			PacketBuffer2 version = Receive();
			if (version.ReadByte() != 2)
			{
				throw new ConnectionException(1103, "The server did not answer SFTP INIT with VERSION.");
			}
			LogMessage("SFTP protocol version " + Math.Min(3, version.ReadInt32()) + ".");
		}

		protected internal override void OnChannelData(SshChannel channel, PacketBuffer2 packet)
		{
			if (channel == sftp)
			{
				lock (syncObject)
				{
					input.Append(packet.ReadFrame());
				}
				return;
			}
			base.OnChannelData(channel, packet);
		}

		protected internal override void OnChannelClosed(SshChannel channel)
		{
			if (channel == sftp)
			{
				sftp = null;
			}
			base.OnChannelClosed(channel);
		}

		/// <summary>
		/// SFTP version 3 file attributes (size, uid/gid, permissions, access and modified time)
		/// plus the fields later versions add, which a version 3 server leaves empty. Times are
		/// milliseconds since 1970. The setters mark what UpdateFileAttributes sends.
		/// </summary>
		internal sealed class Attributes
		{
			internal bool loaded;
			internal int flags, changed, permissions, accessNanos, createdNanos, modifiedNanos, attributeBits, attributeBitsValid, linkCount, textHint;
			internal long size, accessed, created, modified, allocationSize;
			internal string acl = "", group = "", mimeType = "", owner = "", untranslatedName = "";

			public long GetAccessed() { return accessed; }
			public void SetAccessed(long value) { accessed = value; changed |= 8; }
			public int GetAccessNanos() { return accessNanos; }
			public void SetAccessNanos(int value) { accessNanos = value; }
			public string GetAcl() { return acl; }
			public void SetAcl(string value) { acl = value; }
			public long GetAllocationSize() { return allocationSize; }
			public int GetAttributeBits() { return attributeBits; }
			public int GetAttributeBitsValid() { return attributeBitsValid; }
			public long GetCreated() { return created; }
			public void SetCreated(long value) { created = value; }
			public int GetCreatedNanos() { return createdNanos; }
			public void SetCreatedNanos(int value) { createdNanos = value; }

			/// <summary>1 regular, 2 directory, 3 symbolic link, 5 unknown, 6 socket, 7 character device, 8 block device, 9 FIFO.</summary>
			public int GetFileType()
			{
				switch ((flags & 4) == 0 ? -1 : permissions & 0xF000)
				{
					case 0x8000: return 1;
					case 0x4000: return 2;
					case 0xA000: return 3;
					case 0xC000: return 6;
					case 0x2000: return 7;
					case 0x6000: return 8;
					case 0x1000: return 9;
					default: return 5;
				}
			}

			public int GetFlags() { return flags; }
			public void SetFlags(int value) { flags = value; }
			public string GetGroup() { return group; }
			public void SetGroup(string value) { group = value; changed |= 2; }
			public bool IsDirectory() { return GetFileType() == 2; }
			public int GetLinkCount() { return linkCount; }
			public string GetMimeType() { return mimeType; }
			public void SetMimeType(string value) { mimeType = value; }
			public long GetModified() { return modified; }
			public void SetModified(long value) { modified = value; changed |= 8; }
			public int GetModifiedNanos() { return modifiedNanos; }
			public void SetModifiedNanos(int value) { modifiedNanos = value; }
			public string GetOwner() { return owner; }
			public void SetOwner(string value) { owner = value; changed |= 2; }
			public int GetPermissions() { return permissions; }
			public void SetPermissions(int value) { permissions = value; changed |= 4; }
			public long GetSize() { return size; }
			public int GetTextHint() { return textHint; }
			public string GetUntranslatedName() { return untranslatedName; }

			internal void Read(PacketBuffer2 packet)
			{
				flags = packet.ReadInt32();
				if ((flags & 1) != 0) size = packet.ReadInt64();
				if ((flags & 2) != 0) { owner = "" + (uint)packet.ReadInt32(); group = "" + (uint)packet.ReadInt32(); }
				if ((flags & 4) != 0) permissions = packet.ReadInt32();
				if ((flags & 8) != 0) { accessed = (uint)packet.ReadInt32() * 1000L; modified = (uint)packet.ReadInt32() * 1000L; }
				if ((flags & int.MinValue) != 0)
				{
					for (int count = packet.ReadInt32(); count > 0; count--) { packet.ReadFrame(); packet.ReadFrame(); }
				}
			}

			internal void Write(PacketBuffer2 packet)
			{
				packet.WriteInt32(changed);
				if ((changed & 2) != 0)
				{
					try { packet.WriteUInt32(long.Parse(owner)); packet.WriteUInt32(long.Parse(group)); }
					catch (FormatException) { throw new ConnectionException(1104, "SFTP version 3 sets the owner and group by number."); }
				}
				if ((changed & 4) != 0) packet.WriteInt32(permissions);
				if ((changed & 8) != 0) { packet.WriteUInt32(accessed / 1000L); packet.WriteUInt32(modified / 1000L); }
			}
		}
	}
}
