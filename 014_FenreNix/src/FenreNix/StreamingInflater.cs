using System;

namespace FenreNix
{
    /// <summary>
    /// Inflater that takes its output from a decoder stream built over the
    /// input, copying the decoded bytes into the output window.
    /// </summary>
    internal sealed class StreamingInflater : Inflater
    {
        protected internal const int StateStarting = 1;
        protected internal const int StateFinished = 14;

        internal static byte[] ScratchBuffer;

        private SessionCookie.CookieLink streamLink;

        /// <summary>
        /// Creates a new inflater.
        /// </summary>
        public StreamingInflater()
        {
            streamLink = new SessionCookie.CookieLink();

            streamLink.source = null;

            callback = null;
            ToLongHandle = null;
        }

        /// <summary>
        /// Copies decoded bytes into the output window until it is full or
        /// the decoder stream ends.
        /// </summary>

        protected internal override bool DecodeBlock()
        {
            try
            {
                switch (State)
                {
                    // The decoder stream is built only once input is present; with no bytes, the
                    // call returns false and waits.
                    case 0:
                        if (Input.AvailableBytes() < 1)
                        {
                            return false;
                        }

                        ToLongHandle = new BufferedTransform(Input, callback);
                        streamLink.source = new StreamAdapter((ByteSink)ToLongHandle);
                        streamLink.source.ReadHeader();

                        State = StateStarting;
                        break;
                    case StateStarting:
                        break;
                    // Entered through ThrowEndedEarly; the next call reports the end by moving to
                    // state 7.
                    case StateFinished:
                        State = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new CodecException(199, "End of case statement!");
                }

                // Bytes are copied one at a time until the window is full; returning false then
                // lets Inflate drain the window before calling again.
                while (Window.FreeSpace() > 0)
                {
                    int value = streamLink.source.ReadByte();

                    /* Was the end of the stream found yet? */
                    if (value == -1)
                    {
                        // The end of the decoder stream ends this inflater's output; no further
                        // blocks are read.
                        State = 7;
                        return true;
                    }

                    Window.WriteLiteral(value);
                }
                return false;
            }
            catch (CodecException ex)
            {
                // As in the base class, code 130 means more input is needed, so the state is kept.
                if (ex.GetCode() == 130)
                {
                    return false;
                }
                throw;
            }
            catch (Exception)
            {
                throw new CodecException(104, "Error decoding compressed data.");
            }
        }

        /// <summary>
        /// Called when the compressed stream reaches the end.
        /// </summary>

        public override void ThrowEndedEarly()
        {
            // Unlike the base class, an early end does not throw; it marks the stream finished.
            State = StateFinished;
        }

        public void SetCallback(BZip2Stream value)
        {
            callback = value;
        }
    }
}
