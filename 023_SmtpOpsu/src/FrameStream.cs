using System;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
    /// <summary>
    /// Holds a sequence of child elements that are decoded one by one, possibly across several
    /// Decode calls.
    /// </summary>
    internal abstract class FrameStream : AsnElement
    {
        internal ExtendedArrayList Frames;
        private QueuedMessageFilter.RetryState progress;

        public abstract override void Encode(Asn1Codec codec);

        protected internal abstract AsnElement CreateFrame();

        /// <summary>
        /// The running byte total must start at zero, because AdvancePosition compares it against
        /// M.
        /// </summary>
        public FrameStream()
        {
            progress = new QueuedMessageFilter.RetryState();
            progress.attempts = 0;
            Frames = new ExtendedArrayList();
            ExpectedTag = 49;
        }

        public void AddFrame(AsnElement frame)
        {
            Frames.Add(frame);
        }

        public int FrameCount()
        {
            return Frames.GetSize();
        }

        public AsnElement FrameAt(int index)
        {
            return Frames.ItemAt(index) as AsnElement;
        }

        /// <summary>
        /// Resumable: if the last child is still incomplete, it is reused rather than replaced.
        /// Returns the offset reached so far when the data runs out.
        /// </summary>
        protected internal override int Decode(byte[] data, int offset)
        {
            while (!IsComplete)
            {
                int count = Frames.GetSize();
                AsnElement frame;
                if (count <= 0 || FrameAt(count - 1).IsComplete)
                {
                    frame = CreateFrame();
                    Frames.Add(frame);
                }
                else
                {
                    frame = FrameAt(count - 1);
                }
                // Resets the child's state before reading, both for a new child and for one being
                // resumed.
                frame.SetCheckLength(false);
                offset = frame.ReadFrom(data, offset);
                if (!frame.IsComplete)
                {
                    return offset;
                }
                frame.CaptureTag();
                // Adds the child's header length and content length to the running total. For
                // example, I=2 and M=5 add 7.
                offset = AdvancePosition(frame.HeaderLength + frame.ContentLength, data, offset);
            }
            return offset;
        }

        protected internal int AdvancePosition(int length, byte[] data, int offset)
        {
            progress.attempts += length;
            // With G set, the end is marked by two zero bytes, and both are consumed. Otherwise
            // the stream is complete once the child totals reach M.
            if (IsIndefinite)
            {
                // Checks that two bytes remain, so a marker split across buffers is not read past
                // the end.
                if (data.Length > offset + 1 && ReadByte(data, offset) == 0 && ReadByte(data, offset + 1) == 0)
                {
                    IsComplete = true;
                    offset += 2;
                }
            }
            else if (progress.attempts >= ContentLength)
            {
                IsComplete = true;
            }
            return offset;
        }

        internal static int QueryAttributes<T0>(T0 handle, ref IntPtr attributes, int check1, int check2) where T0 : SecHandle
        {
            return SSLSockFilter.QueryContextAttributes(handle, ref attributes);
        }
    }
}
