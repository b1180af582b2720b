/*
 * Tracks one read on MockSocket: the caller's callback, buffer and range, with Position moving
 * from Start toward End (offset plus count) as bytes are copied; the one-argument form keeps only
 * the state.
 */
using System;

namespace QuadeRix
{
    internal sealed class PendingOperation : AsyncResult
    {
        internal AsyncCallback Callback;
        internal byte[] Buffer;
        internal int Start;
        internal int Position;
        internal int End;

        internal PendingOperation(object b) : base(b) { }

        internal PendingOperation(AsyncCallback b, object c, byte[] f, int h, int j) : base(c)
        {
            Callback = b;
            Buffer = f;
            Start = this.Position = h;
            End = h + j;
        }
    }
}
