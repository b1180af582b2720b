using System;
using MelmeTro;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Resources;
using System.Xml.Serialization;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Four text values plus a count and a total. The middle and base texts, the count and the
    /// total are stored in a SignedQueryRequest.PendingSignature.
    /// </summary>
    internal sealed class TextRecord : System.ICloneable
    {
        #region Properties

        private TextBuffer2 head;
        private TextBuffer2 tail;
        private SignedQueryRequest.PendingSignature pending;
        #endregion

        #region Constructors
        public TextRecord(string head, string middle, string baseText, string tail, int count, long total)
        {
            this.head = new TextBuffer2();
            // pending is never assigned with new here, yet its members are set directly. This
            // works only if PendingSignature is a value type, whose field starts as a default
            // instance.
            this.pending.Key = new TextBuffer2();
            this.pending.Value = new TextBuffer2();
            this.tail = new TextBuffer2();
            this.head.Set(head);
            this.pending.Key.Set(middle);
            this.pending.Value.Set(baseText);
            this.tail.Set(tail);
            // The count is stored in Kind and the total in Ticks.
            this.pending.Kind = count;
            this.pending.Ticks = total;
        }
        public TextRecord()
        {
            this.head = new TextBuffer2();
            this.pending.Key = new TextBuffer2();
            this.pending.Value = new TextBuffer2();
            this.tail = new TextBuffer2();
            ResetFields();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears all properties.
        /// </summary>
        public void ResetFields()
        {
            this.head.Reset();
            this.pending.Key.Reset();
            this.pending.Value.Reset();
            this.tail.Reset();
            this.pending.Kind = 0;
            this.pending.Ticks = 0L;
        }
        public string GetHead()
        {
            return this.head.GetText();
        }
        public string GetMiddle()
        {
            return this.pending.Key.GetText();
        }
        public string GetBase()
        {
            return this.pending.Value.GetText();
        }
        public string GetTail()
        {
            return this.tail.GetText();
        }
        public int GetCount()
        {
            return this.pending.Kind;
        }
        public long GetTotal()
        {
            return this.pending.Ticks;
        }
        public void SetHead(string value)
        {
            this.head.Set(value);
        }
        public void SetMiddle(string value)
        {
            this.pending.Key.Set(value);
        }
        public void SetBase(string value)
        {
            this.pending.Value.Set(value);
        }
        public void SetTail(string value)
        {
            this.tail.Set(value);
        }
        public void SetCount(int value)
        {
            this.pending.Kind = value;
        }
        public void SetTotal(long value)
        {
            this.pending.Ticks = value;
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // The clone receives copies of the text values and the two numbers through the full
            // constructor.
            object copy = new TextRecord(this.head.GetText(), this.pending.Key.GetText(), this.pending.Value.GetText(), this.tail.GetText(), this.pending.Kind, this.pending.Ticks);
            return copy;
        }
        #endregion
    }
}
