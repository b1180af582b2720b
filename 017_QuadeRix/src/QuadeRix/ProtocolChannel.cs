/*
 * Runs a byte-level command protocol on top of TransferConnection. A state machine scans incoming
 * bytes for 255-escaped commands, plain data collects in a shared buffer and is passed up as
 * blocks, and each command goes to a virtual handler. The handlers forward to the host when the
 * host implements IStreamReceiver, and otherwise do nothing. The send helpers build the same
 * framing: a 255 prefix with one or two bytes, or a 255 250 … 255 240 frame around a payload.
 * Buffering mode turns parsing off and passes the remaining input through as data.
 */
namespace QuadeRix {
    class ProtocolChannel : TransferConnection
    {
        /// <summary>Base error code.</summary>
        internal const int BaseErrorCode = 4000;
        /// <summary>Protocol version number.</summary>
        public const int VersionNumber = 191;
        /// <summary>Error code returned for an invalid server response.</summary>
        public const int InvalidResponseError = 4001;

        // Protocol constants
        private const byte CmdIac = 255;
        private const byte CmdDo = 253;
        private const byte CmdDont = 254;
        private const byte CmdWill = 251;
        private const byte CmdWont = 252;
        private const byte CmdSubBegin = 250;
        private const byte CmdSubEnd = 240;

        // Parser states
        private const int StateData = 1;
        private const int StateIac = 2;
        private const int StateSub = 3;
        private const int StateSubIac = 4;
        private const int StateDo = 5;
        private const int StateDont = 6;
        private const int StateWill = 7;
        private const int StateWont = 8;

        // constants
        internal const int DefaultMode = 23;
        internal const int AlternateMode = 992;

        /// <summary>
        /// When true, OnDataReceived stops interpreting 255 sequences and hands everything it
        /// receives to OnBlockReceived.
        /// </summary>
        private bool buffering;
        /// <summary>
        /// Keeps parser state across OnDataReceived calls. Here index is the current parser state,
        /// owner collects pending data or block bytes, and parent is the optional event receiver.
        /// </summary>
        private TwoFieldSequence.SequenceState state;

        // constructor
        public ProtocolChannel(object host, object proxy) : base(host, proxy) {
            state = new TwoFieldSequence.SequenceState();
            int bufferSize;
            // Starts in state 1 (plain data), so the first byte received is treated as data unless
            // it is 255.
            state.index = 1;
            buffering = false;
            state.owner = new ByteBuffer5();
            state.parent = null;

            // set the client host to listen to events
            if (host is IStreamReceiver)
                state.parent = (IStreamReceiver)host;

            // Passes 992 to SetPortNumber when hasListener is set and 23 otherwise. A
            // ConnectionException thrown there is swallowed, so construction still finishes.
            try {
                bufferSize = DefaultMode;
                if (hasListener)
                    bufferSize = AlternateMode;
                SetPortNumber(bufferSize);
            } catch (ConnectionException) { }
            // ExpectedReply is always 23, whichever value went to SetPortNumber above.
            this.ExpectedReply = DefaultMode;
        }

        public void SendText(string text) {
            SetHeaderText(text);
            ToggleConnection(true);
        }

        /// <summary>
        /// MarkComplete runs before ThrowPendingErrors, so completion is recorded even when that
        /// call throws.
        /// </summary>
        internal void GetState() {
            MarkComplete();
            ThrowPendingErrors();
        }

        internal override void UpdateState() {
            negotiationMode = this.GetStartMode();
            // A start mode of 0 is replaced by 1, so negotiationMode is never 0 after this method.
            if (negotiationMode == 0)
                negotiationMode = 1;
        }

        // events you can override
        public override void OnDataReceived(byte[] data, bool flag) {
            // Because state.index persists between calls, a sequence split across reads still
            // parses. For example, if a 255 ends one chunk, that call leaves state 2, and a 253 at
            // the start of the next chunk moves the parser to state 5.
            int index = 0;
            while (index < data.Length) {
                // In buffering mode the rest of the input is passed on unparsed
                if (buffering) {
                    // Bytes from index onward are appended after whatever this call has already
                    // buffered, so the data stays in arrival order before one flush.
                    state.owner.AppendRange(data, index, data.Length - index);
                    FlushData();
                    return;
                }

                byte value = data[index];
                switch (state.index) {
                    case 1:
                        if (value == CmdIac) // 255
                            state.index = 2;
                        else
                            state.owner.AppendByte(value);
                        break;
                    case 2:
                        // Two 255 bytes in a row are an escaped literal 255 in the data.
                        if (value == CmdIac) { // 255
                            state.owner.AppendByte(255);
                            state.index = 1;
                        } else {
                            // Buffered data is flushed before any command is handled, so receivers
                            // see data and commands in the order they arrived, and the buffer is
                            // empty on entering a 250 block.
                            FlushData();
                            if (value == CmdDo) // 253
                                state.index = 5;
                            else if (value == CmdDont) // 254
                                state.index = 6;
                            else if (value == CmdWill) // 251
                                state.index = 7;
                            else if (value == CmdWont) // 252
                                state.index = 8;
                            else if (value == CmdSubBegin) // 250
                                state.index = 3;
                            else {
                                // Any other byte after 255 is a one-byte command. For example, 255
                                // 241 raises OnNumberReceived(241).
                                OnNumberReceived(value);
                                state.index = 1;
                            }
                        }
                        break;
                    // States 5 through 8 take the one byte that follows 255 253, 254, 251 or 252.
                    // For example, 255 253 24 calls OnIntegerReceived(24), and then the parser
                    // returns to plain data.
                    case 5: {
                            OnIntegerReceived(value);
                            state.index = 1;
                        } 
                        break;
                    case 6: {
                            OnShortReceived(value);
                            state.index = 1;
                        }
                        break;
                    case 7: {
                            OnCharReceived(value);
                            state.index = 1;
                        }
                        break;
                    case 8: {
                            OnByteReceived(value);
                            state.index = 1;
                        } 
                        break;
                    // Inside a 255 250 block, bytes collect in state.owner until a 255 arrives,
                    // which either escapes a literal 255 or starts the closing 255 240.
                    case 3:
                        if (value == CmdIac)
                            state.index = 4;
                        else
                            state.owner.AppendByte(value);
                        break;
                    case 4:
                        if (value == CmdIac) {
                            state.owner.AppendByte(255);
                            state.index = 3;
                        } else if (value == CmdSubEnd) { // 240
                            // An empty block raises nothing. A non-empty one is delivered without
                            // its framing and the buffer is cleared.
                            if (state.owner.Length() > 0) {
                                OnBufferReceived(state.owner.ToArray());
                                state.owner.ResetCapacity();
                            }
                            state.index = 1;
                        } else {
                            // After 255 inside a block, any byte other than 255 or 240 reports
                            // error 4001 and drops the rest of this input. state.index stays at 4
                            // and nothing is flushed.
                            ReportResult(new ConnectionException(4001, "Invalid server response."));
                            return;
                        }
                        break;
                }

                index++;
            }
            // Delivers data left over after the loop, so a chunk with no commands produces a
            // single OnBlockReceived.
            FlushData();
        }

        // send a custom command
        public void SendRange(byte[] arBytes, int aiOffset, int aiSize) {
            Send(arBytes, aiOffset, aiSize);
        }

        // send a command with two bytes
        public void SendCommandBytes(byte aiB1, byte aiB2) {
            // Builds the frame 255 aiB1 aiB2. For example, SendCommandBytes(253, 1) sends 255 253
            // 1.
            byte[] arBytes = new byte[3] { 255, aiB1, aiB2 };
            this.SendData(arBytes);
        }

        public void SetBuffering(bool p) {
            buffering = p;
        }
        public bool GetSigningCertificate() {
            return buffering;
        }

        // send a custom command
        public void SendAll(byte[] arBytes) {
            SendRange(arBytes, 0, arBytes.Length);
        }

        // send a command
        public void SendSingleByte(int aiB1) {
            // The cast keeps only the low 8 bits of aiB1, so 256 is sent as 0.
            byte[] arBytes = new byte[2] { (byte)255, (byte)aiB1 };
            this.SendData(arBytes);
        }

        /// <summary>
        /// These four wrappers each send 255, a fixed command byte and the option byte: 253, 254,
        /// 251 and 252 in that order. The option value is truncated to 8 bits.
        /// </summary>
        public void SendIntCommand(int j) {
            SendCommandBytes(253, (byte)j);
        }

        public void SendShortCommand(int j) {
            SendCommandBytes(254, (byte)j);
        }

        public void SendByteCommand(int j) {
            SendCommandBytes(251, (byte)j);
        }

        public void SendCharCommand(int j) {
            SendCommandBytes(252, (byte)j);
        }

        // send user data to the server
        public void SendBlock(byte[] arBytes) {
            SendWrappedBlock(arBytes, 0, arBytes.Length);
        }

        // send user data to the server
        public void SendWrappedBlock(byte[] arBytes, int aiOffset, int aiSize) {
            // Sends the payload raw between a 255 250 frame start and a 255 240 frame end, using
            // three separate send calls.
            this.SendData(new byte[2] { 255, 250 });
            Send(arBytes, aiOffset, aiSize);
            this.SendData(new byte[2] { 255, 240 });
        }

        // read the input packet
        void FlushData() {
            // Hands all buffered data up as one block and then clears the buffer. An empty buffer
            // raises no event.
            if (state.owner.Length() > 0) {
                OnBlockReceived(state.owner.ToArray());
                state.owner.ResetCapacity();
            }
        }

        // events
        public virtual void OnNumberReceived(int ai) {
            if (state.parent != null)
                state.parent.RaiseCode(ai);
        }
        public override void OnError(int ai, string a) {
            if (state.parent != null)
                state.parent.RaiseCodeText(ai, a);
        }
        public override void OnMessageReceived(string m, int ai, string f3, string c) {
            if (state.parent != null)
                state.parent.RaiseNamedValue(m, ai, f3);
        }
        public override void OnClosed(int ai, string m) {
            if (state.parent != null)
                state.parent.RaiseIdText(ai, m);
        }
        public virtual void OnBlockReceived(byte[] ar) {
            if (state.parent != null)
                state.parent.RaiseData(ar);
        }
        public virtual void OnIntegerReceived(int ai) {
            if (state.parent != null)
                state.parent.RaiseStatus(ai);
        }
        public virtual void OnShortReceived(int ai) {
            if (state.parent != null)
                state.parent.RaiseCount(ai);
        }
        public override void OnResult(int ai, string m) {
            if (state.parent != null)
                state.parent.RaiseStatusText(ai, m);
        }
        public override void OnConnected() {
            // The base connection handling runs before the host is notified through RaiseComplete.
            base.OnConnected();
            if (state.parent != null)
                state.parent.RaiseComplete();
        }
        public virtual void OnBufferReceived(byte[] arBytes) {
            if (state.parent != null)
                state.parent.RaiseChunk(arBytes);
        }
        public virtual void OnCharReceived(int ai) {
            if (state.parent != null)
                state.parent.RaiseSize(ai);
        }
        public virtual void OnByteReceived(int ai) {
            if (state.parent != null)
                state.parent.RaiseTimeout(ai);
        }
    }
}
