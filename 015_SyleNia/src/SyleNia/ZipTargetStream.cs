/*
 * Sends archive bytes straight to a FileWriter and keeps a list of named marks, each recording
 * target.Q() when AddEntry is called. SeekEntry saves target.Q() in MarkedPosition and moves to
 * the newest mark with the given name, and RestorePosition moves back to the saved value.
 * ZipArchiveWriter uses this to fill header placeholders and to return to a restore mark.
 */
using System.Collections;

namespace SyleNia
{
    internal sealed class ZipTargetStream : IBufferedSink
    {
        private FileWriter target;

        public void SetActive(bool value)
        {
            active = value;
        }

        private bool active = false;
        internal long MarkedPosition = 0L;
        internal ObjectList MarkNames = new ObjectList();
        internal ObjectList MarkPositions = new ObjectList();

        public ZipTargetStream(FileWriter file)
        {
            target = file;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            target.H(buffer, offset, count);
        }

        public void WriteByte(int value)
        {
            target.V(value);
        }

        /// <summary>
        /// Does nothing, so ZipArchiveWriter's Finish calls have no effect here.
        /// </summary>
        public void Finish()
        {
        }

        public void Close()
        {
            try
            {
                target.P(target.Q());
            }
            finally
            {
                // target.D() runs only after SetActive(true), and it still runs if the call above
                // throws.
                if (active == true)
                {
                    target.D();
                }
            }
        }

        public void AddEntry(string name)
        {
            // Names may repeat: each call adds a new mark and none is replaced, so the lists only
            // grow.
            Md5HmacKey.AppendToList<System.Collections.ArrayList, object>(MarkNames, name, 275, 310);
            MarkPositions.Add((object)target.Q());
        }

        public bool SeekEntry(string name)
        {
            MarkedPosition = target.Q();
            // Searching from the end makes the newest mark with a given name win.
            for (int index = MarkNames.GetCount() - 1; index >= 0; index--)
            {
                if (OidMatcher.E<string, string>(MarkNames.GetValue(index) as string, name, 1005, 908))
                {
                    target.A((long)MarkPositions.GetValue(index));
                    return true;
                }
            }
            return false;
        }

        public void RestoreToMark()
        {
            target.P(target.Q());
        }

        public void RestorePosition()
        {
            target.A(MarkedPosition);
        }

        public bool CanSeek()
        {
            bool result = false;
            return result;
        }

        static ZipTargetStream()
        {
            AsnResolverElement.RegisterResolver();
        }
    }
}
