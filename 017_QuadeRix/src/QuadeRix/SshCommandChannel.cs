/*
 * Runs one command on the server over an SSH session channel with an exec request, feeding queued
 * stdin and then sending EOF. Output, errors and warnings go to an IQueueWriter taken from the
 * constructor's sink or a later settings object, and are dropped when none is attached or after
 * Detach. When timeoutSeconds is above zero, the call blocks until the remote process exits and
 * calls OpenConnection(false) on a connection it opened itself. When it is zero, the call returns
 * once the channel is started.
 */
using System;

    
using System.Net.Sockets;


   
using System.Security;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Permissions;


using MelmeTro;




namespace QuadeRix
{
    /// <summary>
	/// Launch processes on a server, and be informed of output and process events.
	/// </summary>
	internal class SshCommandChannel : SshChannelBase
    {
        /// <summary>
        /// Null until a sink or settings object that implements IQueueWriter is supplied; every
        /// event invoker checks it.
        /// </summary>
        private IQueueWriter events = null;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SshCommandChannel(object sink, object context) : base(sink, context)
		{
			if (sink is IQueueWriter)
				events = (IQueueWriter)sink;
			SetAutoJapanese(true);
			((ExpectSession)this).SetPrintEnabled(true);
		}

		/// <summary>
		/// Sets the object to use for event firing, etc.
		/// </summary>
		public override void SetSettingsObject(object settings)
		{
            if (settings is IQueueWriter)
            {
                this.events = (IQueueWriter)settings;
            }
            base.SetSettingsObject(settings);
        }

		public override void Detach()
		{
			events = null;
			base.Detach();
		}

		#region Protected Members

		/// <summary>
		/// Gets whether the command is currently running.
		/// </summary>
		public bool IsDeliveryMode()
		{
			return Channel != null && !Channel.IsClosed();
		}

		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			if (option.Is("CommandHasExited"))
			{
				// Returns the flag both when it is read and when it is set, so a set does nothing.
				return HasExited.ToString();
			}
			else if (option.Is("CloseStdIn"))
			{
				try
				{
					// Blocks until the command exits; pending proxy-layer errors are thrown in the
					// finally block even when the wait itself threw.
					WaitForExit();
				}
				finally
				{
					((ProxyClient)this).ThrowPendingErrors();
				}
			}
			else
			{
				return base.ApplyConfigProperty(option);
			}
			return "";
		}

		#endregion

		#region Public Members

		/// <summary>
		/// Executes a command.
		/// </summary>
		public override void RunCommand(string command)
		{
			lock (syncObject)
			{
				// Computed before any connect: true only when this call opens the connection
				// itself and waits, so OpenConnection(false) afterwards leaves a caller's existing
				// connection alone.
				bool closeAfter = (!IsSessionConnected() && timeoutSeconds > 0);
				if (command != null && EncodeStream.GetStringLength(command, 1012, 963) > 0)
				{
					try
					{
						GetClientEncryption();
						// When MatchesSuffix reports false, the current line end from
						// ReadIntSetting is appended before the command is stored.
						if (!MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(command, ReadIntSetting(), 136, '\u0095'))
						{
							command = command + ReadIntSetting();
						}
						Command = command;
						if (!IsSessionConnected())
						{
							OpenConnection(true);
						}
						// Blocks until the session reports connected, whether it already was or
						// was opened just above.
						while (!IsSessionConnected())
						{
							WaitRemaining();
						}
						if (timeoutSeconds == 0)
						{
							((ProxyClient)this).ThrowPendingErrors();
						}
						Channel = OpenChannel("session");
						StartChannelService(Channel, "exec", Command);
						// Stdin is pushed after the exec request and before SendEof, so the remote
						// process sees all queued input followed by end of file.
						GetKexList();
						Channel.SendEof();
						if (timeoutSeconds > 0)
						{
							WaitForExit();
						}
					}
					catch (Exception ex)
					{
						// Every failure is stored with code 1033; when the inner
						// ConnectionException has code 301, its own text is kept without the
						// prefix.
						string message = "Error executing command: " + ConnectionException.GetExceptionText(ex);
						if (ex is ConnectionException)
						{
							if (((ConnectionException)ex).ReadErrorCode() == 301)
							{
								message = ConnectionException.GetExceptionText(ex);
							}
						}
						SetError(new ConnectionException(ex, 1033, message));
					}
					finally
					{
						if (closeAfter)
						{
							OpenConnection(false);
						}
						if (timeoutSeconds > 0)
						{
							((ProxyClient)this).ThrowPendingErrors();
						}
						((SessionBase)this).ThrowPendingErrors();
					}
				}
			}
		}

		private void WaitForExit()
		{
			lock (syncObject)
			{
				// HasExited is set by OnChannelClosed; if the session drops first, the channel
				// reference is cleared and error 1001 is thrown rather than waiting on.
				while (!HasExited)
				{
					WaitRemaining();
					if (!IsSessionConnected())
					{
						Channel = null;
						string message = "Command execution failed: server disconnected before the process exited.";
						throw new ConnectionException(1001, message);
					}
				}
				try
				{
					if (Channel != null)
					{
						Channel.Close();
					}
				}
				catch (ConnectionException ex)
				{
					// A failure while closing is reported as a warning, not thrown, and Channel is
					// cleared either way.
					OnResult(ex.ReadErrorCode(), ex.Describe());
				}
				finally
				{
					Channel = null;
				}
			}
		}

		#endregion
		#region Event Invokers

		/// <summary>
		/// Each invoker forwards to the matching IQueueWriter callback and drops the event when no
		/// writer is attached.
		/// </summary>
		public override void OnError(int StatusCode, string Description)
		{
			if (events != null)
			{
				events.OnStatusChanged(StatusCode, Description);
			}
		}

		public override void OnClosed(int ConnectionId, string Description)
		{
			if (events != null)
			{
				events.OnPromptReceived(ConnectionId, Description);
			}
		}

		public override void OnResult(int ErrorCode, string Description)
		{
			if (events != null)
			{
				events.OnWarningReceived(ErrorCode, Description);
			}
		}

		public override void WriteStdErr(byte[] RawStdErr)
		{
			if (events != null)
			{
				events.OnBytesReceived(RawStdErr);
			}
		}

		public override void WriteStdOut(byte[] RawStdOut)
		{
			if (events != null)
			{
				events.OnBytesWritten(RawStdOut);
			}
		}

		#endregion
	}
}
