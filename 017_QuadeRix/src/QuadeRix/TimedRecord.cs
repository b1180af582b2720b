using System;
using MelmeTro;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using dlt = QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// A record keyed by text with a stamp and an extra count. The alias and the extra count are
    /// stored in a FileStreamService.S3Connection.DigestState.
    /// </summary>
    internal sealed class TimedRecord : System.ICloneable
    {
        #region Properties

        private TextBuffer2 key;
        private TextBuffer2 label;
        private TextBuffer2 note;
        private TextBuffer2 hint;
        private long stamp;
        private FileStreamService.S3Connection.DigestState digest;
        #endregion

        #region Constructors
        public TimedRecord(string key, string alias, string label, long stamp, long extraCount, string note, string hint)
        {
            // The digest state is created before its F buffer is assigned, or the alias setters
            // would dereference null.
            this.digest = new FileStreamService.S3Connection.DigestState();
            this.key = new TextBuffer2();
            this.digest.F = new TextBuffer2();
            this.label = new TextBuffer2();
            this.note = new TextBuffer2();
            this.hint = new TextBuffer2();
            this.key.Set(key);
            this.digest.F.Set(alias);
            this.label.Set(label);
            this.note.Set(note);
            this.hint.Set(hint);
            this.stamp = stamp;
            // The extra count is stored in the digest state, not in a field of this class.
            this.digest.k = extraCount;
        }
        public TimedRecord()
        {
            this.digest = new FileStreamService.S3Connection.DigestState();
            this.key = new TextBuffer2();
            this.digest.F = new TextBuffer2();
            this.label = new TextBuffer2();
            this.note = new TextBuffer2();
            this.hint = new TextBuffer2();
            ClearValues();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears all properties.
        /// </summary>
        public void ClearValues()
        {
            this.key.Reset();
            this.digest.F.Reset();
            this.label.Reset();
            this.note.Reset();
            this.hint.Reset();
            this.stamp = 0L;
            this.digest.k = 0L;
        }
        public string GetKey()
        {
            return this.key.GetText();
        }
        public string GetAlias()
        {
            return this.digest.F.GetText();
        }
        public string GetLabel()
        {
            return this.label.GetText();
        }
        public string GetNote()
        {
            return this.note.GetText();
        }
        public string GetHint()
        {
            return this.hint.GetText();
        }
        public long GetStamp()
        {
            return this.stamp;
        }
        public long GetExtraCount()
        {
            return this.digest.k;
        }
        public void SetKey(string value)
        {
            this.key.Set(value);
        }
        public void SetAlias(string value)
        {
            this.digest.F.Set(value);
        }
        public void SetLabel(string value)
        {
            this.label.Set(value);
        }
        public void SetNote(string value)
        {
            this.note.Set(value);
        }
        public void SetHint(string value)
        {
            this.hint.Set(value);
        }
        public void SetStamp(long value)
        {
            this.stamp = value;
        }
        public void SetExtraCount(long value)
        {
            this.digest.k = value;
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // Arguments follow the constructor's order: key, alias, label, stamp, extra count,
            // note, hint. Swapping two strings would swap the values silently.
            object copy = new TimedRecord(this.key.GetText(), this.digest.F.GetText(), this.label.GetText(), this.stamp, this.digest.k, this.note.GetText(), this.hint.GetText());
            return copy;
        }
        #endregion
    }
}
