/*
 * Holds a byte sequence either in a memory buffer or in a random-access file, and lets callers
 * write it, rewind it, read it back, measure it and finally release it. The first constructor
 * picks memory mode when the directory is empty; otherwise it creates a temporary file in that
 * directory and owns it. The second constructor opens an existing file read-only and does not own
 * it. Every member branches on the shared state: IsRoot selects the memory buffer, Source is the
 * file, and IsDone marks an owned temporary file that Finish deletes. Callers write, call Rewind
 * before reading back, and call Finish last.
 */
using System.IO;
using System.Reflection;

namespace QuadeRix
{
    internal sealed partial class TempBackedStream
    {
        private TextBuffer2 tempDirectory;
        private TextBuffer2 tempFilePath;
        /// <summary>
        /// Next index into the memory buffer for ReadByte; file mode uses the file's own position
        /// instead.
        /// </summary>
        private long readPosition;
        private EdiBuilder.MapState state;

        public TempBackedStream(string directory, string prefix)
        {
            state = new EdiBuilder.MapState();
            state.Node = new ByteBuffer5();
            state.IsRoot = true;
            tempDirectory = new TextBuffer2();
            tempFilePath = new TextBuffer2();
            state.Source = null;
            readPosition = 0L;
            state.IsDone = false;
            tempDirectory.SetText(directory);
            // An empty directory keeps everything in memory, while a non-empty one switches to a
            // temporary file that this instance owns.
            if (EncodingHelper.IsNullOrEmpty(directory))
            {
                state.IsRoot = true;
            }
            else
            {
                state.IsRoot = false;
                state.IsDone = true;
                if (EncodingHelper.IsNullOrEmpty(prefix))
                {
                    prefix = EncodingHelper.GetDefaultText();
                    tempFilePath.SetText(prefix);
                }
                // The child file is named from the prefix with "as4temp" and opened read-write.
                // Its real path is stored so Finish can delete it, and that path replaces any
                // default prefix text stored just above.
                FileWrapper file = FileWrapper.CreateChild(prefix, "as4temp", new FileWrapper(directory));
                state.Source = new RandomAccessFile(file, "rw");
                tempFilePath.SetText(file.GetPathOrFallback());
            }
        }

        public TempBackedStream(string path)
        {
            state = new EdiBuilder.MapState();
            state.Node = new ByteBuffer5();
            tempDirectory = new TextBuffer2();
            tempFilePath = new TextBuffer2();
            readPosition = 0L;
            state.IsRoot = false;
            state.IsDone = false;
            // IsDone stays false here, so Finish closes this file but never deletes it, and
            // IsEmpty always reports false for it.
            state.Source = new RandomAccessFile(path, "r");
        }

        public bool IsFileBacked()
        {
            // True only for an owned temporary file, not for memory mode or for a file opened by
            // path.
            return state.IsDone;
        }

        public void Rewind()
        {
            readPosition = 0L;
            if (state.Source != null)
            {
                state.Source.Seek(0L);
            }
        }

        public void Flush()
        {
            // Memory mode resets the buffer through ResetCapacity and restarts reading. File mode
            // only seeks back to offset 0, so later writes land at the start of the file.
            if (state.IsRoot)
            {
                state.Node.ResetCapacity();
                readPosition = 0L;
            }
            else if (state.Source != null)
            {
                state.Source.SeekSafe(0L);
            }
        }

        public void Finish()
        {
            state.Node.ResetCapacity();
            readPosition = 0L;
            if (state.Source != null)
            {
                try
                {
                    // Close comes before the delete so the file is no longer held open when it is
                    // removed. An IOException from either step is swallowed, so Finish returns
                    // normally even when cleanup fails.
                    state.Source.Close();
                    if (state.IsDone)
                    {
                        new FileWrapper(tempFilePath.GetText()).TryRemove();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public bool IsEmpty()
        {
            if (state.IsRoot)
            {
                return state.Node.Length() == 0;
            }
            if (state.Source == null)
            {
                return true;
            }
            // An owned temporary file counts as empty at length 0, and it also counts as empty
            // when the length query throws.
            if (state.IsDone)
            {
                try
                {
                    return state.Source.Length == 0L;
                }
                catch (IOException)
                {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(TextBuffer2 target)
        {
            // Reading always starts from offset 0, whatever was read before. The copy then loops
            // in 4096-byte chunks until Read returns 0 or less.
            Rewind();
            StreamWrapper reader = CreateWriter();
            byte[] buffer = new byte[4096];
            int read;
            while ((read = reader.Read(buffer)) > 0)
            {
                target.Append(buffer, read);
            }
        }

        public void WriteRange(byte[] data, int offset, int count)
        {
            // Flush runs first, so the block goes to the start of the file or into a freshly reset
            // memory buffer.
            Flush();
            CreateReader().WriteBlock(data, offset, count);
        }

        public void WriteBytes(byte[] data)
        {
            WriteRange(data, 0, data.Length);
        }

        public void WriteByte(int value)
        {
            // Unlike WriteRange, this does not call Flush, so single bytes are written at the
            // current position.
            if (state.IsRoot)
            {
                state.Node.AppendPair(value, 1);
            }
            else
            {
                state.Source.WriteByte(value);
            }
        }

        public int ReadByte()
        {
            int value = -1;
            if (state.IsRoot)
            {
                if (readPosition < state.Node.Length())
                {
                    // The mask keeps the result in 0..255, so a stored byte never collides with
                    // the -1 end marker. readPosition only advances when a byte is returned.
                    value = 255 & state.Node.ByteAt((int)readPosition);
                    readPosition++;
                }
            }
            else if (state.Source != null)
            {
                value = state.Source.ReadByte();
            }
            return value;
        }

        public long GetLength()
        {
            if (state.IsRoot)
            {
                return state.Node.Length();
            }
            if (state.Source != null)
            {
                try
                {
                    return state.Source.Length;
                }
                catch (IOException)
                {
                    // A failing length query reports 0, the same as the no-file case.
                    return 0L;
                }
            }
            return 0L;
        }

        public StreamWrapper CreateReader()
        {
            // WriteRange writes through the stream returned here, while CopyTo reads from the one
            // that CreateWriter returns.
            return new AppendingStream(this);
        }

        public StreamWrapper CreateWriter()
        {
            return new ReadingStream(this);
        }

        internal static object GetFieldValue<T0, T1>(T1 field, T0 target, int d, int f) where T1 : FieldInfo
        {
            return field.GetValue(target);
        }
    }
}
