/*
 * Holds the shared state and SSH channel callbacks for running a remote command: line ending,
 * terminal mode list, terminal size, exit status and signal, and optional stdin, stdout and stderr
 * streams. A subclass implements RunCommand, WriteStdOut and WriteStdErr and opens Channel, after
 * which GetKexList pushes any queued StdIn into it. Incoming channel data and extended data are
 * first copied raw to the attached streams, then optionally passed through Filter before reaching
 * the subclass. Channel requests record the exit status or signal, and closing the command channel
 * sets HasExited. Settings are read and written by name through ApplyConfigProperty.
 */
using System;
using System.IO;

using MelmeTro;
namespace QuadeRix
{
	internal abstract class SshChannelBase : SshClientSession
	{
		protected internal string LineEnd = "\n";
		protected internal string Command = "";
		protected internal SshChannel Channel = null;
		/// <summary>
		/// Encoded as an opcode byte plus 32-bit value pairs, ending in a zero opcode byte; the
		/// default single zero byte is an empty list, which GetMaxPacketSize renders as an empty
		/// string.
		/// </summary>
		protected internal byte[] TerminalModes = new byte[1];
		protected internal int ExitStatus = 0;
		protected internal string ExitSignal = "";
		protected internal bool HasExited = false;
		/// <summary>
		/// Read by GetKexList once the channel is open; Write stores data here when no channel
		/// exists yet.
		/// </summary>
		protected internal StreamWrapper StdIn = null;
		protected internal StreamWrapper StdOut = null;
		protected internal StreamWrapper StdErr = null;
		protected internal int TerminalWidth = 80;
		protected internal int TerminalHeight = 24;
		protected internal bool TerminalUsePixel = false;

		/// <summary>
		/// When set, the output passed to WriteStdOut and WriteStdErr is transformed, while the
		/// attached streams still get the raw bytes.
		/// </summary>
		protected internal StreamFilter Filter = null;

		internal byte[] InputBuffer = null;
        internal ByteBuffer5 Session;
        internal IOutputBuffer Host;

        protected internal static string NullString = "\0";
		protected internal static byte[] NullBytes = EncodingHelper.EncodeDefault(NullString);

		public SshChannelBase(object sink, object context) : base(sink, context)
		{
		}

		public virtual string GetCommand()
		{
			return Command;
		}

		public virtual void Run(string command)
		{
			RunCommand(command);
		}

		public virtual bool HasValidHeader()
		{
			return Filter != null;
		}

		/// <summary>
		/// Each enable creates a fresh StreamFilter, so any state the previous filter held is
		/// dropped.
		/// </summary>
		public virtual void SetFilterEnabled(bool enabled)
		{
			if (enabled)
			{
                Filter = new StreamFilter();
            }
			else
			{
				Filter = null;
			}
		}

		public virtual string ReadIntSetting()
		{
			return LineEnd;
		}

		public virtual void SetLineEnd(string value)
		{
			// Null is stored as an empty string, so ReadIntSetting never returns null to callers
			// that append it.
			LineEnd = (value != null ? value : "");
		}

		/// <summary>
		/// Walks TerminalModes as an opcode byte followed by a 32-bit value until a zero opcode,
		/// giving text such as "5=1,9=0" for two pairs; this is the reverse of
		/// EnsureParentDirectory.
		/// </summary>
		public virtual string GetMaxPacketSize()
		{
			object s = new PacketBuffer2(this.TerminalModes);
			byte tmp = 0;
			object sb = new TextBuffer3();
			while ((tmp = ((PacketBuffer2)s).ReadByte()) != 0)
			{
				if (((TextBuffer3)sb).Capacity > 0)
				{
					((TextBuffer3)sb).AppendString(",");
				}
				((TextBuffer3)sb).AppendString(tmp + "=" + ((PacketBuffer2)s).ReadInt32());
			}
			return (string)((TextBuffer3)sb).ToText();
		}

		public virtual void EnsureParentDirectory(string value)
		{
			// Parses text like "5=1,9=0" into opcode/value pairs; an opcode that parses as zero
			// stops the loop early, because zero is the terminator written below.
			object terminalModesCollection = EncodingHelper.SplitTextSimple(value, ",", true);
			object modes = new PacketBuffer2();
			for (int i = 0; i < ((string[])terminalModesCollection).Length; i++)
			{
				object terminalMode = EncodingHelper.SplitTextSimple(((string[])terminalModesCollection)[i], "=", true);
				byte opcode = MySqlProvider.ParseByteValue(((string[])terminalMode)[0], 513, 607);
				if (opcode == 0)
				{
					break;
				}
				((PacketBuffer2)modes).PutByte(opcode);
				((PacketBuffer2)modes).WriteInt32(NumberParser.ParseIntValue(((string[])terminalMode)[1], 655, 734));
			}
			((PacketBuffer2)modes).WriteByte(0);
			// The trailing zero byte written just before this is the terminator GetMaxPacketSize
			// stops on, and the old modes are replaced as a whole.
			this.TerminalModes = ((PacketBuffer2)modes).ToArray();
		}

		public virtual int GetChannels()
		{
			return this.ExitStatus;
		}

		public virtual string GetRemoteVersion()
		{
			return (string)ExitSignal;
		}

		/// <summary>
		/// Without an open channel the bytes are not sent now; they become StdIn, replacing any
		/// stream set earlier, and GetKexList pushes them once a channel exists.
		/// </summary>
		public virtual void Write(byte[] data)
		{
			if (Channel != null)
			{
				Channel.SendData(data, 0, data.Length);
			}
			else
			{
				StdIn = new ByteArrayStream(data);
			}
		}

		public virtual void WriteChannel(byte[] data, int offset, int length)
		{
			Channel.SendData(data, offset, length);
		}

		public virtual void SetStdIn(StreamWrapper stream)
		{
			this.StdIn = stream;
		}

		public virtual void SetStdOut(StreamWrapper stream)
		{
			this.StdOut = stream;
		}

		public virtual void SetStdErr(StreamWrapper stream)
		{
			this.StdErr = stream;
		}

		/// <summary>
		/// Copies StdIn to the channel in 16 KB blocks until ReadBlock returns zero or less, and
		/// rethrows an I/O error as a ConnectionException with the read-error code; with no StdIn
		/// it does nothing.
		/// </summary>
		protected internal virtual void GetKexList()
		{
			if (StdIn != null)
			{
				try
				{
					int count = 0;
					byte[] buffer = new byte[16384];
					while ((count = StdIn.ReadBlock(buffer, 0, buffer.Length)) > 0)
					{
						Channel.SendData(buffer, 0, count);
					}
				}
				catch (IOException ex)
				{
					string message = "Could not send std in to executing command: " + ConnectionException.GetExceptionText((IOException)ex);
					throw new ConnectionException((Exception)ex, SessionBase.CodeReadError, message);
				}
			}
		}

		public virtual void Send(byte[] data)
		{
			WriteRaw(data, 0, data.Length);
		}

		/// <summary>
		/// Unlike WriteChannel, this drops the data silently when no channel is open.
		/// </summary>
		public virtual void WriteRaw(byte[] data, int offset, int length)
		{
			if (Channel != null)
			{
				Channel.SendData(data, offset, length);
			}
		}

		public override void Abort()
		{
			AbortInternal();
		}

		/// <summary>
		/// Each option is read when IsValueRequest() is true and set otherwise. A set returns an empty string,
		/// and unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("CommandEOL"))
			{
				if (option.IsValueRequest())
				{
					return ReadIntSetting();
				}
				else
				{
					SetLineEnd(option.AsString());
				}
			}
			else if (option.Is("TerminalModes"))
			{
				if (option.IsValueRequest())
				{
					return this.GetMaxPacketSize();
				}
				else
				{
					this.EnsureParentDirectory(option.AsString());
				}
			}
			else if (option.Is("EncodedTerminalModes"))
			{
				if (option.IsValueRequest())
				{
					// Exposes the raw encoded modes as text; setting this option stores the bytes
					// directly, with none of the parsing that TerminalModes does.
					return EncodingHelper.DecodeBytesToText(this.TerminalModes);
				}
				else
				{
					this.TerminalModes = EncodingHelper.EncodeDefault(option.AsString());
				}
			}
			else if (option.Is("TerminalWidth"))
			{
				if (option.IsValueRequest())
				{
					return "" + TerminalWidth;
				}
				else
				{
					TerminalWidth = option.AsInt();
				}
			}
			else if (option.Is("TerminalHeight"))
			{
				if (option.IsValueRequest())
				{
					return "" + TerminalHeight;
				}
				else
				{
					TerminalHeight = option.AsInt();
				}
			}
			else if (option.Is("TerminalUsePixel"))
			{
				if (option.IsValueRequest())
				{
					return "" + TerminalUsePixel;
				}
				else
				{
					TerminalUsePixel = option.AsBool();
				}
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
			return "";
		}

		/// <summary>
		/// Resets the per-run state, so a HasExited left over from a previous command does not end
		/// the next wait at once.
		/// </summary>
		public virtual void GetClientEncryption()
		{
			Command = "";
			HasExited = false;
			BeginOperation();
		}

		/// <summary>
		/// Closes of other channels are ignored; only the command channel marks the process as
		/// exited, and that flag is what WaitForExit's loop watches.
		/// </summary>
		protected internal override void OnChannelClosed(SshChannel channel)
		{
			if (channel == Channel)
			{
				HasExited = true;
				NetworkHelper.ReleaseObject(syncObject);
			}
		}

		protected internal override void OnChannelData(SshChannel channel, PacketBuffer2 packet)
		{
			if (channel == Channel)
			{
				// The frame goes to StdOut before filtering; if that write fails, the error is
				// reported through OnResult and StdOut is detached, so later packets skip it.
				object data = packet.ReadFrame();
				if (StdOut != null)
				{
					try
					{
						StdOut.WriteBlock((byte[])data, 0, ((byte[])data).Length);
					}
					catch (IOException ex)
					{
						OnResult(304, "Could not write to StdOutStream: " + ConnectionException.GetExceptionText((IOException)ex));
						StdOut = null;
					}
				}
				if (Filter != null)
				{
					data = Filter.Filter((byte[])data);
				}
				WriteStdOut((byte[])data);
			}
		}

		protected internal override void OnChannelExtended(SshChannel channel, PacketBuffer2 packet)
		{
			if (channel == Channel)
			{
				int dataType = packet.ReadInt32();
				// Extended data type 1 is stderr in the SSH connection protocol; any other type is
				// reported as a warning and its payload is left unread.
				if (dataType == 1)
				{
					object  s = packet.ReadFrame();
					if (StdErr != null)
					{
						try
						{
							StdErr.WriteBlock((byte[])s, 0, ((byte[])s).Length);
						}
						catch (IOException ex)
						{
							OnResult(304, "Could not write to StdErrStream: " + ConnectionException.GetExceptionText((IOException)ex));
							StdErr = null;
						}
					}
					if (this.Filter != null)
					{
						s = this.Filter.Filter((byte[])s);
					}
					WriteStdErr((byte[])s);
				}
				else
				{
					OnResult(304, "Unexpected channel extended data type: " + dataType + ".");
				}
			}
		}

		protected internal override void OnChannelRequest(SshChannel channel, string name, PacketBuffer2 packet, bool[] result)
		{
			if (channel == Channel)
			{
				if (TextHelper2.Matches(name, "exit-status", 740, 723))
				{
					ExitStatus = packet.ReadInt32();
				}
				else if (TextHelper2.Matches(name, "exit-signal", 212, 227))
				{
					// Exit-signal is read as string, boolean, string, string; only the third field
					// is kept as ExitSignal, and the other fields are read to move past them.
					packet.ReadStringValue();
					packet.ReadBool();
					ExitSignal = packet.ReadDecodedString("UTF-8");
					packet.ReadStringValue();
				}
				else if (GetOpenSshCompatible() && TextHelper2.Matches(name, "keepalive@openssh.com", 412, 427))
				{
					result[0] = false;
					return;
				}
			}
			result[0] = true;
		}

        public abstract void RunCommand(string command);
        public abstract void WriteStdErr(byte[] data);
        public abstract void WriteStdOut(byte[] data);
    }
}
