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
            this.head.L(head);
            this.pending.Key.L(middle);
            this.pending.Value.L(baseText);
            this.tail.L(tail);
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
            this.head.L();
            this.pending.Key.L();
            this.pending.Value.L();
            this.tail.L();
            this.pending.Kind = 0;
            this.pending.Ticks = 0L;
        }
        public string GetHead()
        {
            return this.head.y();
        }
        public string GetMiddle()
        {
            return this.pending.Key.y();
        }
        public string GetBase()
        {
            return this.pending.Value.y();
        }
        public string GetTail()
        {
            return this.tail.y();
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
            this.head.L(value);
        }
        public void SetMiddle(string value)
        {
            this.pending.Key.L(value);
        }
        public void SetBase(string value)
        {
            this.pending.Value.L(value);
        }
        public void SetTail(string value)
        {
            this.tail.L(value);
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
            object copy = new TextRecord(this.head.y(), this.pending.Key.y(), this.pending.Value.y(), this.tail.y(), this.pending.Kind, this.pending.Ticks);
            return copy;
        }
        #endregion
    }
}
