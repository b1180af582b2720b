using System;
using MelmeTro;
using System.Resources;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Holds one category: label, subtitle, header, footer and rank. The label and header are
    /// stored in a UdpConnection.ReceiveSlot.
    /// </summary>
    internal sealed class CategoryRecord : System.ICloneable
    {
        #region Properties

        private TextBuffer2 subtitle;
        private TextBuffer2 footer;
        private int rank;
        private UdpConnection.ReceiveSlot slot;
        #endregion

        #region Constructors
        public CategoryRecord(string label, string subtitle, string header, string footer, int rank)
        {
            // The slot must exist before its c and s buffers are assigned.
            this.slot = new UdpConnection.ReceiveSlot();
            this.slot.c = new TextBuffer2();
            this.subtitle = new TextBuffer2();
            this.slot.s = new TextBuffer2();
            this.footer = new TextBuffer2();
            this.slot.c.Set(label);
            this.subtitle.Set(subtitle);
            this.slot.s.Set(header);
            this.footer.Set(footer);
            this.rank = rank;
        }
        /// <summary>
        /// Allocates every buffer before the reset, so the getters never return through a null
        /// buffer.
        /// </summary>
        public CategoryRecord()
        {
            this.slot = new UdpConnection.ReceiveSlot();
            this.slot.c = new TextBuffer2();
            this.subtitle = new TextBuffer2();
            this.slot.s = new TextBuffer2();
            this.footer = new TextBuffer2();
            ResetValues();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears all properties.
        /// </summary>
        public void ResetValues()
        {
            this.slot.c.Reset();
            this.subtitle.Reset();
            this.slot.s.Reset();
            this.footer.Reset();
            this.rank = 0;
        }
        public string GetLabel()
        {
            return this.slot.c.GetText();
        }
        public string GetSubtitle()
        {
            return this.subtitle.GetText();
        }
        public string GetHeader()
        {
            return this.slot.s.GetText();
        }
        public string GetFooter()
        {
            return this.footer.GetText();
        }
        public int GetRank()
        {
            return this.rank;
        }
        public void SetLabel(string value)
        {
            this.slot.c.Set(value);
        }
        public void SetSubtitle(string value)
        {
            this.subtitle.Set(value);
        }
        public void SetHeader(string value)
        {
            this.slot.s.Set(value);
        }
        public void SetFooter(string value)
        {
            this.footer.Set(value);
        }
        public void SetRank(int value)
        {
            this.rank = value;
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // Copies the text values into fresh buffers through the constructor. The clone shares
            // no buffer with the original.
            object copy = new CategoryRecord(this.slot.c.GetText(), this.subtitle.GetText(), this.slot.s.GetText(), this.footer.GetText(), this.rank);
            return copy;
        }
        #endregion

    }
}
