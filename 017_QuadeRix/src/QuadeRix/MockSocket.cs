/*
 * Replays a recorded socket conversation in place of a live connection. The constructor loads
 * every chunk from ChunkReader into flg. Advance splits recorded sent chunks into expected lines
 * in flh and stops at the next received chunk, which becomes currentChunk only once no expected
 * lines remain. Send compares the caller's outgoing bytes line by line with flh, carrying
 * incomplete lines in pendingSent and f. BeginSend and EndSend copy currentChunk bytes into the
 * caller's buffer, and a 100 ms timer holds those reads back while an outgoing line is shorter
 * than the expected one.
 */
using System;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Threading;

namespace QuadeRix {
    internal sealed class MockSocket : ContextProvider {
        private ChunkReader reader;
        /// <summary>
        /// When true, a mismatch between two complete lines that no entry of R excuses throws;
        /// otherwise it is passed over.
        /// </summary>
        private bool failOnMismatch;
        /// <summary>
        /// Received chunk being handed out to reads; replayState.length counts how many of its
        /// bytes are already copied.
        /// </summary>
        private DataChunk currentChunk;
        /// <summary>
        /// Outgoing bytes of an incomplete line, held from one Send until the rest arrives.
        /// </summary>
        private byte[] pendingSent;
        /// <summary>
        /// Read operations that could not finish when started; CompletePending retries them.
        /// </summary>
        private Queue pendingReceives;
        /// <summary>
        /// While set, Advance refuses to move on and FillReceive finishes no read that got zero
        /// bytes.
        /// </summary>
        private Timer flushTimer;
        private PathNode.ScanState replayState;
        /// <summary>
        /// Line prefixes for which a difference between outgoing and expected lines does not throw.
        /// </summary>
        private string[] R;
        private bool K;
        private bool d;
        /// <summary>
        /// Expected outgoing lines from recorded sent chunks, in order, not yet compared.
        /// </summary>
        private ArrayList flh;
        /// <summary>
        /// Incomplete expected line carried between Send calls.
        /// </summary>
        private byte[] f;
        /// <summary>
        /// Ticks counted by OnTimer; the wait ends at 30.
        /// </summary>
        private int g;
        private ArrayList flg;
        private bool flf;
        /// <summary>
        /// h sets failOnMismatch. The Advance call at the end queues the expected lines that
        /// precede the first received chunk, or takes that chunk directly when it comes first.
        /// </summary>
        internal MockSocket(ChunkReader a, bool h) : base(null) {
            replayState = new PathNode.ScanState();
            R = new string[] { " ", "--boundary", "message-id: ",
                "authorization: ", "date: ", "content-type: ",
                "content-length: ", "helo", "ehlo" };
            failOnMismatch = false;
            K = false;
            bool k = false;
            replayState.found = k;
            d = true;
            flh = new ArrayList();
            this.pendingSent = new byte[0];
            f = new byte[0];
            pendingReceives = new Queue(1);
            this.g = 0;
            flg = a.ReadChunks();
            failOnMismatch = h;
            Advance();
        }

        public override void Bind(System.Net.EndPoint a) {}

        public override void Connect(System.Net.EndPoint a) {}

        /// <summary>
        /// Completes at once with no network step and marks the socket connected before the
        /// callback and operation go to KeyStoreClient2.C.
        /// </summary>
        public override System.IAsyncResult BeginConnect(System.Net.EndPoint a, AsyncCallback callback, object state) {
            PendingOperation operation = new PendingOperation(state);
            operation.CompletedFlag = operation.FinishedFlag = true;
            flf = true;
            KeyStoreClient2.C<IAsyncResult, AsyncCallback>(callback, operation, 657, 726);
            return operation;
        }

        public override void EndConnect(System.IAsyncResult a) {}

        public override bool IsConnected {
            get {
                return flf;
            }
        }

        /// <summary>
        /// Cuts data[start..end) after each LF and after the last byte. Example: "a\nb" with start
        /// 0 and end 3 gives "a\n" at r = 1 and "b" at r = 2; an empty range gives no lines.
        /// </summary>
        private ArrayList SplitLines(byte[] data, int start, int end) {
            ArrayList lines = new ArrayList();
            int r = start;

            while (r < end) {
                if (data[r] == 10 || (r + 1 == end)) {
                    byte[] line = new byte[r + 1 - start];
                    Array.Copy(data, start, line, 0, line.Length);
                    start = r + 1;
                    lines.Add(line);
                }
                r++;
            }
            return lines;
        }

        /// <summary>
        /// When a is empty, h itself is returned, not a copy.
        /// </summary>
        private byte[] Concat(byte[] a, byte[] h) {
            byte[] j = null;
            if (a.Length != 0) {
                j = new byte[a.Length + h.Length];
                Array.Copy(a, 0, j, 0, a.Length);
                Array.Copy(h, 0, j, a.Length, h.Length);
            } else {
                j = h;
            }
            return j;
        }

        private bool BytesEqual(byte[] a, byte[] h) {
            int j = CommonPrefixLength(a, h);
            return (j == a.Length) && (j == h.Length);
        }

        /// <summary>
        /// True when h begins with all of a; an a longer than h gives false.
        /// </summary>
        private bool StartsWith(byte[] a, byte[] h) {
            int j = CommonPrefixLength(a, h);
            return (j == a.Length);
        }

        /// <summary>
        /// True when h ends with a. Send passes a = {10} to test for a trailing LF; an h shorter
        /// than a gives false, so an empty h never counts as a whole line.
        /// </summary>
        private bool EndsWith(byte[] a, byte[] h) {
            int j = h.Length - a.Length;
            if (j < 0)
                return false;
            int k = a.Length - 1;
            while (k >= 0) {
                if (a[k] != h[j + k])
                    return false;
                k--;
            }
            return true;
        }

        private int CommonPrefixLength(byte[] a, byte[] h) {
            int j = 0;
            while (j < a.Length && j < h.Length && a[j] == h[j])
                j++;
            return j;
        }

        /// <summary>
        /// A line counts as blank only when it is a lone LF or a CR LF.
        /// </summary>
        private bool IsBlankLine(byte[] a) {
            if (a[a.Length - 1] != 10)
                return false;
            if (a.Length == 1 || (a.Length == 2 && a[0] == 13))
                return true;
            return false;
        }

        private string Decode(byte[] a) {
            return MelmeTro.SellanexOps.WebStart.GetDecodedString<System.Text.Encoding>(QuadeRix.StringLiteral.GetEncoding('Ť', 304), a, 0, a.Length, 480, 511);
        }

        /// <summary>
        /// Returns false while the recording is used up, the current received chunk still has
        /// undelivered bytes, expected lines remain, or the timer runs. Otherwise it moves each
        /// sent chunk's lines onto flh and stops at the first received chunk, which becomes
        /// currentChunk only if flh is still empty. Example: with [sent "EHLO\n", received
        /// "250\n"], one call fills flh and leaves position at 1, so the reply is released only
        /// after Send has matched that line and a later call runs.
        /// </summary>
        private bool Advance() {
            if (replayState.position == flg.Count) return false;
            if (currentChunk != null && replayState.length != currentChunk.Data.Length) return false;
            if (flh.Count != 0) return false;
            if (flushTimer != null) return false;
            while (replayState.position != flg.Count) {
                DataChunk chunk = (DataChunk)flg[replayState.position];
                if (chunk.Kind == 1) {
                    if (flh.Count == 0) {
                        replayState.length = 0;
                        currentChunk = chunk;
                        replayState.position++;
                    }
                    break;
                }
                ExtensionSetEncoder.AppendAll<ArrayList, ICollection>(flh, SplitLines(chunk.Data, 0, chunk.Data.Length), 369, 361);
                replayState.position++;
            }

            return true;
        }

        /// <summary>
        /// Copies as many bytes of currentChunk as fit between the operation's Position and End,
        /// calling Advance first when the chunk is used up. With 4096 bytes of room and 10 left in
        /// the chunk, 10 are copied and replayState.length reaches the chunk's length.
        /// </summary>
        private bool FillReceive(PendingOperation a) {
            if (a.Position != a.End) {
                bool available = currentChunk != null && replayState.length != currentChunk.Data.Length;
                if (!available) {
                    available = Advance() && currentChunk != null && replayState.length != currentChunk.Data.Length;
                }
                if (available) {
                    int h = System.Math.Min(a.End - a.Position, currentChunk.Data.Length - replayState.length);
                    Array.Copy(currentChunk.Data, replayState.length, a.Buffer, a.Position, h);
                    replayState.length += h;
                    a.Position += h;
                }
            }
            // Done if anything was copied, or if nothing waits on the outgoing side (no timer, no
            // expected lines); the latter lets a read finish with zero bytes once the recording
            // runs out.
            bool j = (flushTimer == null && flh.Count == 0) || (a.Position != a.Start);
            return j;
        }

        /// <summary>
        /// Fills the caller's buffer from recorded received data rather than writing anything. A
        /// call FillReceive cannot satisfy is queued; otherwise the queue is retried first, then
        /// this operation is marked complete and passed with its callback to KeyStoreClient2.C.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override System.IAsyncResult BeginSend(byte[] a, int h, int j, SocketFlags k, AsyncCallback r, System.Object s) {
            PendingOperation operation = new PendingOperation(r, s, a, h, j);

            if (FillReceive(operation)) {
                CompletePending();
                operation.CompletedFlag = operation.FinishedFlag = true;
                KeyStoreClient2.C<System.IAsyncResult, System.AsyncCallback>(r, operation, 146, 213);
            } else {
                pendingReceives.Enqueue(operation);
            }

            return operation;
        }

        /// <summary>
        /// Reports how many bytes were copied, Position minus Start; zero when nothing was left to
        /// replay.
        /// </summary>
        public override int EndSend(System.IAsyncResult a) {
            PendingOperation h = (PendingOperation)(a);
            int j = (h.Position - h.Start);
            return j;
        }

        /// <summary>
        /// Each tick raises g; the wait ends once the outgoing partial line is at least as long as
        /// the expected one, or after 30 ticks, about 3 s at the 100 ms period set in Send. The
        /// timer is then handed to DeleteTemplate.y and cleared so Advance and FillReceive may
        /// proceed, and queued reads are retried. Send also calls this directly, which counts as a
        /// tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void OnTimer(object a) {
            // A tick arriving after the timer was cleared does nothing.
            if (flushTimer == null)
                return;
            this.g++;
            if (this.g == 30 || this.pendingSent.Length >= f.Length) {
                MelmeTro.DatabaseOps.DeleteTemplate.y<Timer>(flushTimer, '\u007F', 3);
                flushTimer = null;
                this.g = 0;
                CompletePending();
            }
        }

        /// <summary>
        /// Tries each operation queued at entry once: w is fixed at the start, so operations put
        /// back at the tail are not retried again in the same pass. Zero-length operations finish
        /// without any copy.
        /// </summary>
        private void CompletePending() {
            int w = pendingReceives.Count;
            while (w > 0) {
                if (pendingReceives.Count == 0) break;
                PendingOperation h = (PendingOperation)pendingReceives.Dequeue();
                if (h.End == h.Start || FillReceive(h)) {
                    h.FinishedFlag = true;
                    KeyStoreClient2.C<System.IAsyncResult, System.AsyncCallback>(h.Callback, h, 589, 522);
                } else {
                    pendingReceives.Enqueue(h);
                }
                w--;
            }
        }

        /// <summary>
        /// Consumes the caller's bytes one line at a time and compares each completed outgoing line
        /// with the next expected line. Returns the bytes consumed, fewer than requested when no
        /// expected lines are left.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public override int Send(byte[] a, int h, int j, SocketFlags k) {
            int r = h;
            int s = h + j;
            ArrayList lines = SplitLines(a, h, s);

            while (h != s) {
                // Advance is asked for more only when no expected lines are queued and f is not
                // already a whole line; if it adds none and f is empty, the rest of the input is
                // left unconsumed.
                if (flh.Count == 0 && !EndsWith(new byte[1] { 10 }, f)) {
                    Advance();
                    if (flh.Count == 0 && f.Length == 0)
                        break;
                }

                byte[] received = this.pendingSent;
                this.pendingSent = new byte[0];
                // Joins the held partial with new lines until it ends in LF; h moves past each
                // line taken.
                while (!EndsWith(new byte[1] { 10 }, received) && lines.Count != 0) {
                    received = Concat(received, (byte[])lines[0]);
                    h += ((byte[])lines[0]).Length;
                    BusException.RemoveItemAt<ArrayList>(lines, 0, 'ϡ', 'Χ');
                }

                byte[] expected = f;
                f = new byte[0];
                while (!EndsWith(new byte[1] { 10 }, expected) && flh.Count != 0) {
                    expected = Concat(expected, (byte[])flh[0]);
                    BusException.RemoveItemAt<ArrayList>(flh, 0, 'F', '\0');
                }

                // K and replayState.found latch once a blank line is seen on the outgoing and on
                // the expected side.
                if (!K) {
                    K = this.IsBlankLine(received);
                }

                if (!replayState.found) {
                    replayState.found = this.IsBlankLine(expected);
                }

                // Two complete lines that differ: if TextHelper2.Matches holds for both against
                // the same entry of R, x is nulled and nothing is thrown; otherwise only
                // failOnMismatch makes it throw. Either way both lines are dropped and the loop
                // goes on.
                if (!BytesEqual(received, expected)) {
                    if (received[received.Length - 1] == 10 && expected[expected.Length - 1] == 10) {
                        string x = TransferEventsBase.EncodeValue<string>(Decode(received), '\u0095', 142);
                        string y = TransferEventsBase.EncodeValue<string>(Decode(expected), 'Á', 218);
                        foreach (string prefix in R) {
                            if (TextHelper2.Matches<string, string>(x, prefix, 633, 577) && TextHelper2.Matches<string, string>(y, prefix, 731, 739)) {
                                x = null;
                                break;
                            }
                        }

                        if (x != null && failOnMismatch) {
                            throw new System.Exception(MelmeTro.ScpportOps.DownloadFile.JoinStrings(
                                new string[] { "Expected:  <", Decode(expected), ">. Received:  <", Decode(received), ">." }, 173, 146));
                        }
                        continue;
                    }
                    // If either line is incomplete, both are kept for the next Send; a complete
                    // outgoing line with no complete expected line to compare ends this call.
                    this.pendingSent = received;
                    f = expected;
                    if (received[received.Length - 1] == 10) {
                        break;
                    }
                }
            }

            // A running timer gets a tick now; otherwise a timer starts only when the outgoing
            // partial is shorter than the expected partial, holding reads back until more bytes
            // come or it expires.
            if (flushTimer != null) {
                OnTimer(null);
            } else if (this.pendingSent.Length < f.Length) {
                flushTimer = new Timer(new TimerCallback(OnTimer), null, 100, 100);
            }

            CompletePending();
            return h - r;
        }

        public override bool Blocking {
            get {
                return d;
            }
            set {
                d = value;
            }
        }

        public override object GetSocketOption(System.Net.Sockets.SocketOptionLevel a, System.Net.Sockets.SocketOptionName h) {
            object j = null;
            return j;
        }

        public override System.Net.EndPoint LocalEndPoint {
            get {
                object a = null;
                return (EndPoint)a;
            }
        }

        /// <summary>
        /// Always reports ready, so a caller's poll never waits.
        /// </summary>
        public override bool Poll(int a, System.Net.Sockets.SelectMode h) {
            bool j = true;
            return j;
        }

        public override System.Net.EndPoint RemoteEndPoint {
            get {
                object a = null;
                return (EndPoint)a;
            }
        }

        public override void SetSocketOption(System.Net.Sockets.SocketOptionLevel a, System.Net.Sockets.SocketOptionName h, int j) {}

        public override void SetSocketOption(System.Net.Sockets.SocketOptionLevel a, System.Net.Sockets.SocketOptionName h, object j) {}

        /// <summary>
        /// Disconnect and Shutdown only clear the flag IsConnected reports.
        /// </summary>
        public override void Disconnect() {
            flf = false;
        }

        public override void Shutdown(System.Net.Sockets.SocketShutdown a) {
            flf = false;
        }
    }
}
