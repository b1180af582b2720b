/**
 * @file ConnectionInfo.cs
 * @brief This file implements the ConnectionInfo class.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Holds a title plus primary and secondary text values; the latter two live in the c and s
    /// fields of a UdpConnection.ReceiveSlot that this object creates and owns.
    /// </summary>
    internal sealed class ConnectionInfo : EdiNodeBase
    {
        private TextBuffer2 title;
        private UdpConnection.ReceiveSlot slot;

        //
        // Constructors
        //
        public ConnectionInfo()
        {
            // The slot and all three buffers are created before InitializeMembers runs, because it
            // calls Reset on each of them and a null buffer would fail there.
            this.slot = new UdpConnection.ReceiveSlot();
            this.title = new TextBuffer2();
            this.slot.c = new TextBuffer2() as TextBuffer2;
            this.slot.s = new TextBuffer2() as TextBuffer2;
            this.InitializeMembers();
        }

        public ConnectionInfo(string title, string primary, string secondary)
        {
            this.slot = new UdpConnection.ReceiveSlot();
            this.title = new TextBuffer2();
            this.slot.c = new TextBuffer2() as TextBuffer2;
            this.slot.s = new TextBuffer2() as TextBuffer2;
            this.InitializeMembers();

            // Values are set after InitializeMembers so the reset does not clear them; the strings
            // are passed to Set with no check in this class.
            this.title.Set(title);
            this.slot.c.Set(primary);
            this.slot.s.Set(secondary);
        }

        //
        // Private method to initialize data members.
        //
        private void InitializeMembers()
        {
            this.title.Reset();
            this.slot.c.Reset();
            this.slot.s.Reset();
        }

        //
        // This method gets title.
        //
        public string GetTitle()
        {
            // The as cast yields null rather than throwing when the stored text is not a string.
            System.IConvertible titleText = this.title.GetText();
            return titleText as string;
        }

        //
        // This method sets title.
        //
        public void SetTitle(string title)
        {
            this.title.Set(title);
        }

        //
        // This method gets primary value.
        //
        public string GetPrimary()
        {
            return this.slot.c.GetText() as string;
        }

        //
        // This method sets primary value.
        //
        public void SetPrimary(string primary)
        {
            // Primary maps to slot.c and secondary to slot.s, so each getter and setter must stay
            // paired on the same field.
            this.slot.c.Set(primary);
        }

        //
        // This method gets secondary value.
        //
        public string GetSecondary()
        {
            // Same null-on-mismatch cast as GetTitle.
            System.IComparable<string> secondaryText = this.slot.s.GetText();
            return secondaryText as string;
        }

        //
        // This method sets secondary value.
        //
        public void SetSecondary(string secondary)
        {
            this.slot.s.Set(secondary);
        }
    }
}
