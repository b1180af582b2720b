/*
 * Relays bytes between a proxied connection and an SshChannel through two ByteBuffer5 queues held
 * in serverState. PrimaryHandler collects data arriving through OnDataReceived, and PumpInput
 * writes it to the channel. SecondaryHandler collects bytes passed to QueueOutput, and FlushOutput
 * sends them with SendData. Each queue has a high-water mark in serverState.Port: reaching it
 * pauses the producing side, and draining below it resumes that side. The event overrides move the
 * state field, and each RunStateMachine call acts on it. It pumps both directions, drains what is
 * left after one side closes, or times out and closes the channel. Flags and state are guarded by
 * syncObject, while each buffer is locked on itself.
 */
using System;
using System.Threading;
namespace QuadeRix {
	/// <summary>
	/// totalBytesRead, hasSessionStarted and syncObject are not declared here, so they come from
	/// ProxyClient.
	/// </summary>
	internal sealed class TransferPump : ProxyClient
	{
		/// <summary>
		/// State values read by RunStateMachine. OnError sets 3 and OnClosed sets 4, and every
		/// state from 2 on leads to 6. In state 0 a call does nothing, and in state 6 each call
		/// only empties both buffers.
		/// </summary>
		public const Int32 StateIdle6 = 0;
		public const Int32 StateWaiting2 = 1;
		public const Int32 StateNotifying = 2;
		public const Int32 StateChecking = 3;
		public const Int32 StateDraining = 4;
		public const Int32 StateFlushing = 5;
		public const Int32 StateCompleted = 6;
		private SshChannel channel;
		private FileAttributeHelper fileHelper;
		private Boolean isOpen;
		/// <summary>
		/// Written under syncObject by SetState; the constructor sets the initial 0 directly.
		/// </summary>
		private Int32 state;
		/// <summary>
		/// Its fields are reused: Port is the buffer limit in bytes, Retries the timeout in
		/// seconds, and IsEnabled whether PumpInput may forward input.
		/// </summary>
		private MelmeTro.help.mft.pg_serverintromft_rst.ServerState serverState;

		public TransferPump(Object parent, Object context, SshChannel channel, FileAttributeHelper fileHelper) : base(parent, context)
		{
			this.serverState = new MelmeTro.help.mft.pg_serverintromft_rst.ServerState();
			this.channel = null;
			this.fileHelper = null;
			ByteBuffer5 inputBuffer = new ByteBuffer5();
			this.serverState.PrimaryHandler = inputBuffer;
			ByteBuffer5 outputBuffer = new ByteBuffer5();
			this.serverState.SecondaryHandler = outputBuffer;
			// 81920 bytes is the high-water mark used by QueueInput, QueueOutput, FlushOutput and
			// PumpInput.
			Int32 bufferLimit = 81920;
			this.serverState.Port = bufferLimit;
			// 60 seconds is the idle limit that IsTimedOut compares against.
			Int32 timeoutSeconds = 60;
			this.serverState.Retries = timeoutSeconds;
			// totalBytesRead holds a millisecond timestamp set by StampTick, not a count. While it
			// is 0, IsTimedOut reports true for any current clock.
			this.totalBytesRead = 0L;
			// hasSessionStarted marks a flush in progress, so a second FlushOutput caller returns
			// at once.
			this.hasSessionStarted = false;
			this.isOpen = true;
			// IsEnabled gates PumpInput; error 135 from the channel turns it off.
			Boolean autoRetry = true;
			this.serverState.IsEnabled = autoRetry;
			this.state = 0;
			this.Attach(channel, fileHelper);
			this.SetTimeout(0);
		}

		/// <summary>
		/// Replaces both references without taking syncObject. Null is allowed, because every use
		/// is guarded by a null check.
		/// </summary>
		public void Attach(SshChannel channel, FileAttributeHelper fileHelper) {
			this.channel = channel;
			this.fileHelper = fileHelper;
		}

		/// <summary>
		/// Reads state without the lock that SetState takes.
		/// </summary>
		public Int32 GetState() {
			Int32 value = this.state;
			return value;
		}

		public void SetState(Int32 value) {
			Object syncRoot = this.syncObject;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				this.state = value;
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// A new limit only takes effect at the next queue, flush or pump; lowering it does not
		/// pause a producer by itself.
		/// </summary>
		public void SetBufferLimit(Int32 value) {
			this.serverState.Port = value;
		}

		/// <summary>
		/// Returns the buffer limit, serverState.Port.
		/// </summary>
		public Int32 GetAttachments() {
			Int32 value = this.serverState.Port;
			return value;
		}

		public SshChannel GetSink() {
			SshChannel value = this.channel;
			return value;
		}

		/// <summary>
		/// Returns the timeout in seconds, serverState.Retries.
		/// </summary>
		public Int32 HasValidHeader() {
			Int32 value = this.serverState.Retries;
			return value;
		}

		public void SetTimeoutSeconds(Int32 value) {
			this.serverState.Retries = value;
		}

		public Boolean IsAutoRetry() {
			Boolean value = this.serverState.IsEnabled;
			return value;
		}

		public void SetAutoRetry(Boolean value) {
			Object syncRoot = this.syncObject;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				this.serverState.IsEnabled = value;
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Returns isOpen, which FlushOutput requires and clears on error 135.
		/// </summary>
		public Boolean GetDefaultHost() {
			Boolean value = this.isOpen;
			return value;
		}

		public void SetOpen(Boolean value) {
			Object syncRoot = this.syncObject;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				this.isOpen = value;
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Appends under the buffer's own lock, so the data is never refused. Once the queue holds
		/// at least Port bytes, the channel stops receiving until FlushOutput drains below the
		/// limit. With limit 81920, a queue of 80000 plus a 4000-byte append gives 84000, so
		/// receiving is paused.
		/// </summary>
		public void QueueOutput(Byte[] data) {
			Object syncRoot = this.serverState.SecondaryHandler;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				this.serverState.SecondaryHandler.Append(data);
				Boolean skip = this.serverState.SecondaryHandler.Length() < this.serverState.Port;
				if (!(skip)) {
					skip = this.channel == null || this.channel.IsClosed() || !this.channel.IsReceiving();
					if (!(skip)) {
						this.channel.SetReceiving(false);
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Called from OnDataReceived for bytes headed to the channel. The append always succeeds
		/// even past the limit; only the pause depends on the size.
		/// </summary>
		public void QueueInput(Byte[] data) {
			Object syncRoot = this.serverState.PrimaryHandler;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				this.serverState.PrimaryHandler.Append(data);
				// Same threshold on the input side; SetAcceptingData(false) is skipped unless both IsSessionConnected() and GetAcceptingData()
				// hold.
				Boolean skip = this.serverState.PrimaryHandler.Length() < this.serverState.Port;
				if (!(skip)) {
					skip = !(this.IsSessionConnected()) || !(this.GetAcceptingData());
					if (!(skip)) {
						this.SetAcceptingData(false);
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// Sends the queued output through SendData and trims what was accepted. The busy flag is
		/// set and cleared under syncObject around the send.
		/// </summary>
		private void FlushOutput() {
			Byte[] data = null;
			Object syncRoot;
			Int32 written;
			syncRoot = this.syncObject;
			Boolean skip;
			System.Threading.Monitor.Enter(syncRoot);
			try {
				skip = !(this.hasSessionStarted);
				if (!(skip)) {
					return;
				}
			}
			finally {
				System.Threading.Monitor.Exit(syncRoot);
			}
			// Nothing is sent unless IsSessionConnected() holds, output is queued and the side is still open.
			skip = !(this.IsSessionConnected()) || this.serverState.SecondaryHandler.Length() <= 0 || !(this.isOpen);
			if (!(skip)) {
				syncRoot = this.syncObject;
				System.Threading.Monitor.Enter(syncRoot);
				try {
					this.hasSessionStarted = true;
				}
				finally {
					System.Threading.Monitor.Exit(syncRoot);
				}
				Object bufferLock;
				try {
					data = null;
					ByteBuffer5 outputBuffer = this.serverState.SecondaryHandler;
					bufferLock = outputBuffer;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						// Sends a snapshot, so the buffer lock is not held during SendData. Bytes
						// appended meanwhile stay queued behind the snapshot.
						data = this.serverState.SecondaryHandler.ToArray();
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
					this.SendData(data);
				}
				catch (ConnectionException error) {
					// Error 135 closes the output side and is absorbed, so the trimming below
					// still runs. Any other error clears the busy flag and rethrows, leaving the
					// queue untouched.
					skip = !(error.ReadErrorCode() == 135);
					if (!(skip)) {
						syncRoot = this.syncObject;
						System.Threading.Monitor.Enter(syncRoot);
						try {
							this.isOpen = false;
						}
						finally {
							System.Threading.Monitor.Exit(syncRoot);
						}
					}
					else {
						syncRoot = this.syncObject;
						System.Threading.Monitor.Enter(syncRoot);
						try {
							this.hasSessionStarted = false;
						}
						finally {
							System.Threading.Monitor.Exit(syncRoot);
						}
						throw error;
					}
				}
				syncRoot = this.syncObject;
				System.Threading.Monitor.Enter(syncRoot);
				try {
					this.hasSessionStarted = false;
				}
				finally {
					System.Threading.Monitor.Exit(syncRoot);
				}
				// GetLastSentCount() may report fewer bytes than were queued. With 100 queued and 60 written,
				// RemoveRange leaves 40 for the next flush.
				written = this.GetLastSentCount();
				ByteBuffer5 sentBuffer = this.serverState.SecondaryHandler;
				bufferLock = sentBuffer;
				System.Threading.Monitor.Enter(bufferLock);
				try {
					// When the written count equals the whole queue, the buffer is reset instead
					// of shifted.
					skip = !(written == this.serverState.SecondaryHandler.Length());
					if (!(skip)) {
						this.serverState.SecondaryHandler.ResetCapacity();
					}
					else {
						this.serverState.SecondaryHandler.RemoveRange(0, written);
					}
					// Below the limit again, receiving resumes only if the channel is open and
					// currently paused, the reverse of QueueOutput.
					skip = this.serverState.SecondaryHandler.Length() >= this.serverState.Port;
					if (!(skip)) {
						skip = this.channel == null || this.channel.IsClosed() || this.channel.IsReceiving();
						if (!(skip)) {
							this.channel.SetReceiving(true);
						}
					}
				}
				finally {
					System.Threading.Monitor.Exit(bufferLock);
				}
			}
		}

		/// <summary>
		/// Writes the whole input queue to the channel in one call. Nothing is sent while
		/// fileHelper reports rekeying, when the channel is missing or closed, when the queue is
		/// empty, or after forwarding was disabled.
		/// </summary>
		private void PumpInput() {
			Byte[] data = null;
			Int32 length;
			Boolean skip = this.fileHelper != null && this.fileHelper.IsRekeying();
			if (!(skip)) {
				skip = this.channel == null || this.channel.IsClosed() || this.serverState.PrimaryHandler.Length() <= 0 || !(this.serverState.IsEnabled);
				if (!(skip)) {
					data = null;
					length = -1;
					Object bufferLock;
					try {
						ByteBuffer5 inputBuffer = this.serverState.PrimaryHandler;
						bufferLock = inputBuffer;
						System.Threading.Monitor.Enter(bufferLock);
						try {
							data = this.serverState.PrimaryHandler.ToArray();
							length = data.Length;
						}
						finally {
							System.Threading.Monitor.Exit(bufferLock);
						}
						this.channel.SendData(data);
					}
					catch (ConnectionException error) {
						// Error 135 disables forwarding (IsEnabled false) but is absorbed. Other
						// errors propagate before any bytes are removed.
						skip = !(error.ReadErrorCode() == 135);
						if (!(skip)) {
							Object syncRoot = this.syncObject;
							System.Threading.Monitor.Enter(syncRoot);
							try {
								Boolean enabled = false;
								this.serverState.IsEnabled = enabled;
							}
							finally {
								System.Threading.Monitor.Exit(syncRoot);
							}
						}
						else {
							throw error;
						}
					}
					ByteBuffer5 sentBuffer = this.serverState.PrimaryHandler;
					bufferLock = sentBuffer;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						// The full snapshot length is removed, since channel.SendData returns no
						// count here. Bytes appended after the snapshot remain, and after error
						// 135 the snapshot is dropped as well.
						this.serverState.PrimaryHandler.RemoveRange(0, length);
						skip = this.serverState.PrimaryHandler.Length() >= this.serverState.Port;
						if (!(skip)) {
							// SetAcceptingData(true) resumes only when IsSessionConnected() holds and GetAcceptingData() is false, the
							// opposite of the pause condition in QueueInput.
							skip = !(this.IsSessionConnected()) || this.GetAcceptingData();
							if (!(skip)) {
								this.SetAcceptingData(true);
							}
						}
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
				}
			}
		}

		/// <summary>
		/// Marks the start of the idle period that IsTimedOut measures, in milliseconds.
		/// </summary>
		public void StampTick() {
			this.totalBytesRead = UtilityHelpers.CurrentUnixMillis();
		}

		/// <summary>
		/// True once at least Retries seconds have passed since the last stamp. With Retries 60 and
		/// a stamp of 1,000,000 ms, a reading of 1,059,999 is still within time, and 1,060,000
		/// times out.
		/// </summary>
		private Boolean IsTimedOut() {
			Int64 now = UtilityHelpers.CurrentUnixMillis();
			Boolean result;
			Boolean withinTimeout = now - this.totalBytesRead < this.serverState.Retries * 1000;
			if (!(withinTimeout)) {
				result = true;
			}
			else {
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Performs one step per call. Unfinished work, such as output still queued, is retried on
		/// the following calls.
		/// </summary>
		public void RunStateMachine() {
			Int32 current = this.state;
			Boolean skip;
			Object bufferLock;
			switch (current)
			{
				case StateIdle6: {
				}
				break;
				case StateWaiting2: {
					// Waiting ends only by timeout: the connection is toggled off, and the channel
					// is closed on the next call.
					skip = !(this.IsTimedOut());
					if (!(skip)) {
						this.ToggleConnection(false);
						this.SetState(StateNotifying);
					}
				}
				break;
				case StateNotifying: {
					// Closes the channel by the id from y() when both references exist; completion
					// follows either way.
					skip = this.fileHelper == null || this.channel == null;
					if (!(skip)) {
						this.fileHelper.CloseChannelById(this.channel.y());
					}
					this.SetState(StateCompleted);
				}
				break;
				case StateChecking: {
					// Once IsSessionConnected() is false the output side is gone, so only the remaining input is
					// drained. A closed channel switches to flushing the output instead. With both
					// still up, one pump cycle runs in each direction.
					skip = this.IsSessionConnected();
					if (!(skip)) {
						this.SetState(StateDraining);
					}
					else {
						skip = this.channel != null && !(this.channel.IsClosed());
						if (!(skip)) {
							this.SetState(StateFlushing);
						}
						else {
							this.FlushOutput();
							this.PumpInput();
						}
					}
				}
				break;
				case StateDraining: {
					// The proxy side is gone, so queued output has nowhere to go and is discarded.
					bufferLock = this.serverState.SecondaryHandler;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						skip = this.serverState.SecondaryHandler.Length() <= 0;
						if (!(skip)) {
							this.serverState.SecondaryHandler.ResetCapacity();
						}
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
					// With the channel missing or closed, there is nothing to drain into, so the
					// pump completes at once.
					skip = this.channel != null && !(this.channel.IsClosed());
					if (!(skip)) {
						this.SetState(StateCompleted);
					}
					else {
						this.PumpInput();
						// The channel is closed only once the input queue is empty. Otherwise the
						// state stays at draining for the next call.
						skip = !(this.serverState.PrimaryHandler.Length() == 0);
						if (!(skip)) {
							skip = this.fileHelper == null || this.channel == null;
							if (!(skip)) {
								this.fileHelper.CloseChannelById(this.channel.y());
							}
							this.SetState(StateCompleted);
						}
					}
				}
				break;
				case StateFlushing: {
					// The channel is closed, so queued input is discarded and only output is still
					// sent.
					bufferLock = this.serverState.PrimaryHandler;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						skip = this.serverState.PrimaryHandler.Length() <= 0;
						if (!(skip)) {
							this.serverState.PrimaryHandler.ResetCapacity();
						}
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
					skip = this.IsSessionConnected();
					if (!(skip)) {
						this.SetState(StateCompleted);
					}
					else {
						this.FlushOutput();
						bufferLock = this.serverState.SecondaryHandler;
						System.Threading.Monitor.Enter(bufferLock);
						try {
							// Once output is empty, the connection is toggled off and the pump
							// completes; otherwise the next call flushes again.
							skip = !(this.serverState.SecondaryHandler.Length() == 0);
							if (!(skip)) {
								this.ToggleConnection(false);
								this.SetState(StateCompleted);
							}
						}
						finally {
							System.Threading.Monitor.Exit(bufferLock);
						}
					}
				}
				break;
				case StateCompleted: {
					// Any bytes still queued, for example from later OnDataReceived calls, are
					// dropped on every call.
					bufferLock = this.serverState.PrimaryHandler;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						skip = this.serverState.PrimaryHandler.Length() <= 0;
						if (!(skip)) {
							this.serverState.PrimaryHandler.ResetCapacity();
						}
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
					bufferLock = this.serverState.SecondaryHandler;
					System.Threading.Monitor.Enter(bufferLock);
					try {
						skip = this.serverState.SecondaryHandler.Length() <= 0;
						if (!(skip)) {
							this.serverState.SecondaryHandler.ResetCapacity();
						}
					}
					finally {
						System.Threading.Monitor.Exit(bufferLock);
					}
				}
				break;
			}
		}

		/// <summary>
		/// Input is queued before the base class sees it.
		/// </summary>
		public override void OnDataReceived(Byte[] data, Boolean isFinal) {
			this.QueueInput(data);
			base.OnDataReceived(data, isFinal);
		}

		/// <summary>
		/// On the next RunStateMachine call, StateChecking chooses between draining, flushing or
		/// continuing both directions.
		/// </summary>
		public override void OnError(Int32 code, String description) {
			this.SetState(StateChecking);
			base.OnError(code, description);
		}

		/// <summary>
		/// Reopens the output side that error 135 may have closed.
		/// </summary>
		public override void OnConnected() {
			this.SetOpen(true);
			base.OnConnected();
		}

		/// <summary>
		/// Closing the proxy side starts draining the remaining input into the channel.
		/// </summary>
		public override void OnClosed(Int32 code, String description) {
			this.SetState(StateDraining);
			base.OnClosed(code, description);
		}

		/// <summary>The keys select the operation: 12 (their exclusive or) replaces second with third in first, 77 replaces what the pattern second matches; else the three are joined.</summary>
		internal static string ReplaceText<T0, T1, T2>(T0 first, T1 second, T2 third, int key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			// The branch depends on the exclusive or of the keys: key1 5 and key2 72 give 77, the
			// regex branch. Each argument is cast to string, so a non-string argument throws
			// InvalidCastException.
			if ((key1 ^ key2) == 77)
			{
				return System.Text.RegularExpressions.Regex.Replace((string)(object)first, (string)(object)second, (string)(object)third);
			}
			if ((key1 ^ key2) == 12)
			{
				return ((string)(object)first).Replace((string)(object)second, (string)(object)third);
			}
			return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
		}

		/// <summary>
		/// Ignores both keys and always concatenates; string.Concat treats a null argument as
		/// empty.
		/// </summary>
		internal static string FormatMessage<T0, T1, T2>(T0 first, T1 second, T2 third, int key1, int key2) where T0 : class where T1 : class where T2 : class
		{
			return string.Concat((string)(object)first, (string)(object)second, (string)(object)third);
		}
		/// <summary>
		/// Both keys are unused, and date is read through ref but not changed; the result is its
		/// local-time conversion.
		/// </summary>
		internal static System.DateTime ToLocalDate(ref System.DateTime date, int key1, char key2) { return date.ToLocalTime(); }
	}
}
