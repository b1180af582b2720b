/*
 * Keeps one record's three long positions, a version and a key text, and can copy itself into an
 * independent instance. The created, modified and accessed values live in an EdiSink.OffsetState
 * as Start, End and Current. Each getter and setter pair reads or writes just one of those fields,
 * the version or the key text.
 */
using System;

namespace QuadeRix {
    /// <summary>
    /// Holds three position values, a version number and a key text.
    /// </summary>
    internal sealed class RecordState : ICloneable {
        // version
        private long version;
        
        // key text
        private TextBuffer2 keyText;
        
        // positions
        private EdiSink.OffsetState offsets;
        
        /// <summary>
        /// Maps created to offsets.Start, modified to End and accessed to Current. The getters,
        /// setters and Clone all use this same mapping, so changing it here alone would swap values
        /// between them.
        /// </summary>
        public RecordState(long created,
                  long modified,
                  long accessed,
                  long version,
                  string keyText)        {
            offsets = new EdiSink.OffsetState();
            
            this.keyText = new TextBuffer2();
            
            long start = created;
            offsets.Start = start;
            long end = modified;
            offsets.End = end;
            long current = accessed;
            offsets.Current = current;
            this.version = version;
            this.keyText.Set(keyText);
            
        }
        
        /// <summary>
        /// Starts with all three positions and the version at zero and the key text set to an empty
        /// string.
        /// </summary>
        public RecordState()        {
            offsets = new EdiSink.OffsetState();
            
            keyText = new TextBuffer2();
            
            long start = 0;
            offsets.Start = start;
            long end = 0;
            offsets.End = end;
            long current = 0;
            offsets.Current = current;
            version = 0;
            keyText.Set("");
            
        }
        
        public long GetCreated() {
            long retval = offsets.Start;
            return retval;
        }
        
        public long GetModified() {
            long retval = offsets.End;
            return retval;
        }
        
        public long GetAccessed() {
            long retval = offsets.Current;
            return retval;
        }
        
        public long GetVersion()        {
            long retval = version;
            return retval;
        }
        
        public string GetKeyText()        {
        string retval = (keyText.GetText() as string);
            return retval;
        }
        
        public void SetCreated(long value)        {
            offsets.Start = value;
            
        }
        
        public void SetModified(long value)        {
            offsets.End = value;
            
        }
        
        public void SetAccessed(long value)        {
            offsets.Current = value;
            
        }
        
        public void SetVersion(long value)        {
            version = value;
            
        }
        
        public void SetKeyText(string value)        {
            keyText.Set(value);
            
        }
        
        /// <summary>
        /// Builds a new instance from the current values instead of using MemberwiseClone, so the
        /// copy gets its own OffsetState and TextBuffer2 and a setter on one does not reach the
        /// other.
        /// </summary>
        public object Clone()        {
        object retval = new RecordState(offsets.Start,
                               offsets.End,
                               offsets.Current,
                               version,
                               (keyText.GetText() as string));
            
            return retval;
        }

        /// <summary>
        /// Plain holder whose fields keep their default values (null, null, false) until code
        /// outside this class sets them.
        /// </summary>
        internal sealed class RecordBuffer {
            internal StreamWrapper Handle;
            internal byte[] Bytes;
            internal bool IsDirty;

            internal RecordBuffer() {
            }
        }

        internal sealed class FormatHolder {
            internal MelmeTro.GalveMexFormatter Formatter;

            internal FormatHolder() {
            }
        }
    }
}
